/*
 * Keeps one shared in-memory set of cargo types, cargo kinds, container kinds, cargo areas,
 * containers and cargos, and mirrors most of it into a SQLite, MySQL or SQL Server database.
 * Definition lists and connection settings travel through Serialize and Deserialize, while
 * RestartDatabase rebuilds the database tables from the protected field lists and reloads rows
 * into the lists in dependency order. The Add, Modify and Remove methods change a list and write
 * the matching row through MainDataCenter. Init must run before RestartDatabase so ProtectFields
 * holds the column list for every table.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json.Nodes;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Newtonsoft.Json.Linq;
using BradeZo.Model;
using static BradeZo.Model.Global;
using BradeZo.Model.Navigation;
using BradeZo.Modules.Database;
using BradeZo.Modules.Algorithm;
using BradeZo.Viewer.View;

namespace BradeZo.Items
{
    /// <summary>
    /// The shared instance is the one normally used; all lists are public, settable and shared with
    /// whatever UI binds to them through PropertyChanged.
    /// </summary>
    public class CargoInfoCollection : IDisposable, DalmeTo.ISerialize, IDataProtect, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Serialize stores this value as an int and Deserialize casts it back, so reordering or
        /// inserting members changes what saved settings load as.
        /// </summary>
        public enum DataTypeEnum
        {
            Mysql,

            Sqlite,

            SqlServer,

        }

        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so each setter below raises the
        /// event for itself without passing a string; every set raises it, even if the value is
        /// unchanged.
        /// </summary>
        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Created when the type is first used, before any settings are read, so its lists start
        /// empty and MainDataCenter stays null until RestartDatabase succeeds.
        /// </summary>
        private static CargoInfoCollection instance = new CargoInfoCollection();
        public static CargoInfoCollection Instance { get => instance; }

        [DataProtectProperty]
        public SafeListObserverable<CargoType> CargoTypes { get; set; } = new SafeListObserverable<CargoType>();

        [DataProtectProperty]
        public SafeListObserverable<CargoInfo> CargoInfos { get; set; } = new SafeListObserverable<CargoInfo>();

        /// <summary>
        /// Not marked for data protection and has no table of its own; these area definitions reach
        /// disk only through Serialize, and RestartDatabase reads them to attach Info to loaded
        /// areas.
        /// </summary>
        public SafeListObserverable<CargoAreaInfo> CargoAreaInfos { get; set; } = new SafeListObserverable<CargoAreaInfo>();

        [DataProtectProperty]
        public SafeListObserverable<CargoArea> CargoAreas { get; set; } = new SafeListObserverable<CargoArea>();

        /// <summary>
        /// Cargos and Containers are keyed in the database by name plus area ID, not by object
        /// identity, which is why the load code matches rows by those values.
        /// </summary>
        [DataProtectProperty]
        public RouteHelper.SmartArray<Cargo> Cargos { get; set; } = new RouteHelper.SmartArray<Cargo>();

        [DataProtectProperty]
        public SafeListObserverable<ContainerInfo> ContainerInfos { get; set; } = new SafeListObserverable<ContainerInfo>();

        [DataProtectProperty]
        public RouteHelper.SmartArray<Container> Containers { get; set; } = new RouteHelper.SmartArray<Container>();

        /// <summary>
        /// Connection settings; RestartDatabase reads them all but only the ones its chosen branch
        /// needs must be non-empty.
        /// </summary>
        DataTypeEnum dataType = DataTypeEnum.Mysql;
        public DataTypeEnum DataType 
        { 
            get => dataType;
            set { dataType = value;  OnPropertyChanged(); }
        }
        string dbName = "";
        public string DbName
        {
            get => dbName;
            set { dbName = value; OnPropertyChanged(); }
        }
        string url = "";
        public string Url
        {
            get => url;
            set { url = value; OnPropertyChanged(); }
        }
        string server = "";
        public string Server
        {
            get => server;
            set { server = value; OnPropertyChanged(); }
        }
        int port = 0;
        public int Port
        {
            get => port;
            set { port = value; OnPropertyChanged(); }
        }
        string user = "";
        public string User
        {
            get => user;
            set { user = value; OnPropertyChanged(); }
        }
        string password = "";
        public string Password
        {
            get => password;
            set { password = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Builds a DataCenter for the chosen engine, makes it current, creates the six tables,
        /// then reads rows back in a fixed order: types, cargo kinds, container kinds, areas,
        /// containers, cargos, because each later step looks up earlier objects by name or ID. Rows
        /// whose key already exists in memory update that object instead of adding a new one.
        /// </summary>
        public void RestartDatabase()
        {
            // No database name means nothing is done and MainDataCenter keeps its previous value,
            // which may be null.
            if (string.IsNullOrEmpty(DbName)) return;
            DataCenter? mainDataCenter = null;
            // SQLite needs only DbName; the server engines below also need their address and user
            // before a DataCenter is built.
            if (DataType == DataTypeEnum.Sqlite)
            {
                mainDataCenter = DataCenterHelper.DataCenterFactory<BradeZo.Modules.Database.DB.DBSqlite>("CargoInfo",db =>
                {
                    db.DbName = DbName;
                });
            }
            else if(DataType == DataTypeEnum.Mysql)
            {
                // A missing URL, a port of 0 or no user makes MySQL setup return silently; the
                // password may be empty.
                if (string.IsNullOrEmpty(Url)) return;
                if (Port == 0) return;
                if (string.IsNullOrEmpty(User)) return;
                mainDataCenter = DataCenterHelper.DataCenterFactory<BradeZo.Modules.Database.DB.DBMySql>("CargoInfo", db =>
                {
                    db.DbName = DbName;
                    db.ServerUrl = Url;
                    db.ServerPort = Port;
                    db.UserName = User;
                    db.Password = Password;
                });
            }
            else if (DataType == DataTypeEnum.SqlServer)
            {
                // SQL Server is addressed by Server name, not Url and Port, and receives DbName as
                // both DbName and DatabaseName.
                if (string.IsNullOrEmpty(Server)) return;
                if (string.IsNullOrEmpty(User)) return;
                mainDataCenter = DataCenterHelper.DataCenterFactory<BradeZo.Modules.Database.DB.DBSqlServer>("CargoInfo", db =>
                {
                    db.DbName = DbName;
                    db.ServerName = Server;
                    db.DatabaseName = DbName;
                    db.UserName = User;
                    db.Password = Password;
                });
            }
            // Stays null when DataType matches none of the three branches, in which case the old
            // MainDataCenter and the lists are left untouched.
            if (mainDataCenter != null)
            {
                MainDataCenter = mainDataCenter;
                DTable tableCargoTypes = new DTable("CargoTypes", "");
                DTable tableCargoInfos = new DTable("CargoInfos", "");
                DTable tableContainerInfos = new DTable("ContainerInfos", "");
                DTable tableCargoAreas = new DTable("CargoAreas", "");
                DTable tableCargos = new DTable("Cargos", "");
                DTable tableContainers = new DTable("Containers", "");
                // Each table takes its columns from the field list ProtectInit recorded for the
                // matching type, so Init must have run; FirstOrDefault on the tuple list yields a
                // default pair with no field list when a type was never recorded.
                tableCargoTypes.Fields.AddRange(ProtectFields.Where(x => x.Item1 == typeof(CargoType)).FirstOrDefault().Item2);
                tableCargoInfos.Fields.AddRange(ProtectFields.Where(x => x.Item1 == typeof(CargoInfo)).FirstOrDefault().Item2);
                tableContainerInfos.Fields.AddRange(ProtectFields.Where(x => x.Item1 == typeof(ContainerInfo)).FirstOrDefault().Item2);
                tableCargoAreas.Fields.AddRange(ProtectFields.Where(x => x.Item1 == typeof(CargoArea)).FirstOrDefault().Item2);
                tableCargos.Fields.AddRange(ProtectFields.Where(x => x.Item1 == typeof(Cargo)).FirstOrDefault().Item2);
                tableContainers.Fields.AddRange(ProtectFields.Where(x => x.Item1 == typeof(Container)).FirstOrDefault().Item2);
                MainDataCenter.CreateTable(tableCargoTypes);
                MainDataCenter.CreateTable(tableCargoInfos);
                MainDataCenter.CreateTable(tableContainerInfos);
                MainDataCenter.CreateTable(tableCargoAreas);
                MainDataCenter.CreateTable(tableCargos);
                MainDataCenter.CreateTable(tableContainers);

                // Cargo types load first because cargo kinds and container kinds link to them by
                // name further down.
                QueryResult queryResult = MainDataCenter.Query("CargoTypes", "", "", "");
                if (queryResult != null && queryResult.Count > 0)
                {
                    foreach (var item in queryResult)
                    {
                        string typeName = item["Name"].ToObject<string>();
                        string addition = item["Addition"].ToObject<string>();
                        CargoAInfos infos = new CargoAInfos();
                        // Infos is stored as JSON text; a missing or empty column leaves infos as
                        // a fresh empty CargoAInfos rather than skipping the row.
                        if (item["Infos"] != null)
                        {
                            string infosJson = item["Infos"].ToObject<string>();
                            if (!string.IsNullOrEmpty(infosJson))
                            {
                                JObject jobj = JObject.Parse(infosJson);
                                infos.Deserialize(null, jobj);
                            }
                        }
                        // Names act as the key: a second row with a known name overwrites Addition
                        // and Infos of the existing type instead of adding a duplicate.
                        if (!CargoTypes.Where(x=>x.Name==typeName).Any())
                        {
                            CargoType cargoType = new CargoType() { Name = typeName, Addition = addition, Infos = infos };
                            CargoTypes.Add(cargoType);
                        }
                        else
                        {
                            CargoType exist = CargoTypes.Where(x => x.Name == typeName).FirstOrDefault();
                            exist.Addition = addition;
                            exist.Infos = infos;
                        }
                    }
                }

                queryResult = MainDataCenter.Query("CargoInfos", "", "", "");
                if (queryResult != null && queryResult.Count > 0)
                {
                    foreach (var item in queryResult)
                    {
                        string name = item["Name"].ToObject<string>();
                        double Quality = item["Quality"].ToObject<double>();
                        double imageRotate = item["ImageRotate"].ToObject<double>();
                        string sizeString = item["Size"].ToObject<string>();
                        // Paths are saved with forward slashes by CargoInfoAdd and CargoInfoModify
                        // and turned back into backslashes here.
                        string imagePath = item["ImagePath"].ToObject<string>().Replace("/", "\\");
                        CargoSize? cargoSize = null;
                        // Only the exact text "NULL" leaves Size null; any other value must hold
                        // at least three space-separated parts or the indexing below throws.
                        if (sizeString != "NULL")
                        {
                            string[] arr = sizeString.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                            cargoSize = new CargoSize(Convert.ToDouble(arr[1].Substring(arr[1].IndexOf(":") + 1)), Convert.ToDouble(arr[0].Substring(arr[0].IndexOf(":") + 1)), Convert.ToDouble(arr[2].Substring(arr[2].IndexOf(":") + 1)));
                        }
                        string cargoTypeString = item["CargoType"].ToObject<string>();
                        // The CargoType column is a comma-joined list of type names; names not
                        // found among CargoTypes are dropped when linking.
                        string[] types = cargoTypeString.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        CargoAInfos infos = new CargoAInfos();
                        if (item["Infos"] != null)
                        {
                            string infosJson = item["Infos"].ToObject<string>();
                            if (!string.IsNullOrEmpty(infosJson))
                            {
                                JObject jobj = JObject.Parse(infosJson);
                                infos.Deserialize(null, jobj);
                            }
                        }
                        if (!CargoInfos.Where(x => x.Name==name).Any())
                        {
                            CargoInfo cargoInfo = new CargoInfo() { Name = name, Quality = Quality, Size = cargoSize, ImagePath = imagePath, Infos = infos, ImageRotate=imageRotate };
                            foreach (string tmp in types)
                            {
                                var cargoType = CargoTypes.Where(x => x.Name == tmp).FirstOrDefault();
                                if (cargoType != null)
                                    cargoInfo.CargoType.Add(cargoType);
                            }
                            CargoInfos.Add(cargoInfo);
                        }
                        else
                        {
                            // For a kind already in memory only the scalar values and Infos are
                            // refreshed; its CargoType links stay as they were.
                            CargoInfo exist = CargoInfos.Where(x => x.Name == name).FirstOrDefault();
                            exist.Quality = Quality;
                            exist.Size = cargoSize;
                            exist.ImagePath = imagePath;
                            exist.Infos = infos;
                            exist.ImageRotate = imageRotate;
                        }
                    }
                }

                // Container kinds come after cargo kinds and types because LimitedCargo and
                // LimitedCargoType are rebuilt by name from those lists.
                queryResult = MainDataCenter.Query("ContainerInfos", "", "", "");
                if (queryResult != null && queryResult.Count > 0)
                {
                    foreach (var item in queryResult)
                    {
                        string name = item["Name"].ToObject<string>();
                        double Quality = item["Quality"].ToObject<double>();
                        string sizeString = item["Size"].ToObject<string>();
                        string imagePath = item["ImagePath"].ToObject<string>().Replace("/", "\\");
                        ContainerInfo.DefaultTypeEnum defaultType = (ContainerInfo.DefaultTypeEnum)(item["DefaultType"].ToObject<int>());
                        // Same size layout as cargo kinds, but without the "NULL" check, so every
                        // container row needs a parsable three-part size.
                        string[] arr = sizeString.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        CargoSize cargoSize = new CargoSize(Convert.ToDouble(arr[1].Substring(arr[1].IndexOf(":") + 1)), Convert.ToDouble(arr[0].Substring(arr[0].IndexOf(":") + 1)), Convert.ToDouble(arr[2].Substring(arr[2].IndexOf(":") + 1)));
                        string cargoString = item["LimitedCargo"].ToObject<string>();
                        string[] cargoArr = cargoString.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        string cargoTypeString = item["LimitedCargoType"].ToObject<string>();
                        string[] types = cargoTypeString.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        if (!ContainerInfos.Where(x => x.Name==name).Any())
                        {
                            ContainerInfo cargoInfo = new ContainerInfo() { Name = name, Quality = Quality, Size = cargoSize, ImagePath = imagePath, DefaultType = defaultType };
                            foreach (string info in cargoArr)
                            {
                                CargoInfo exist = CargoInfos.Where(x => x.Name == info).FirstOrDefault();
                                if (exist != null) cargoInfo.LimitedCargo.Add(exist);
                            }
                            foreach (string type in types)
                            {
                                CargoType? exist = CargoTypes.Where(x => x.Name==type).FirstOrDefault();
                                if (exist != null) cargoInfo.LimitedCargoType.Add(exist);
                            }
                            ContainerInfos.Add(cargoInfo);
                        }
                        else
                        {
                            // An existing container kind keeps its LimitedCargo and
                            // LimitedCargoType lists; only Quality, Size, ImagePath and
                            // DefaultType are refreshed.
                            ContainerInfo exist = ContainerInfos.Where(x => x.Name == name).FirstOrDefault();
                            exist.Quality = Quality;
                            exist.Size = cargoSize;
                            exist.ImagePath = imagePath;
                            exist.DefaultType = defaultType;
                        }
                    }
                }

                // A saved ID comes back unless an earlier row took it. The items' areas were rebuilt with
                // fresh IDs, so an area holding a saved ID moves on and takes its own when its row comes.
                List<int> savedIds = new List<int>();
                // Example: a row saved with ID 5 where AddID returns 9 and 5 has not been seen:
                // the area now holding 5 moves to 9 and the row gets 5 back. A later row also
                // saved as 5 finds 5 in savedIds, so it keeps the new number AddID gave and its
                // row is rewritten.
                int RestoreID(int id)
                {
                    int newid = CargoAreaInfo.AddID(id);
                    if (newid != id && !savedIds.Contains(id))
                    {
                        CargoArea holder = CargoAreas.Where(x => x.ID == id).FirstOrDefault();
                        if (holder != null) holder.ID = newid;
                        newid = id;
                    }
                    // The ID actually handed out is recorded, so later rows see it as taken.
                    savedIds.Add(newid);
                    return newid;
                }
                // Areas load before containers and cargos because both attach to a parent found by
                // ID through SearchCargoContainer.
                queryResult = MainDataCenter.Query("CargoAreas", "", "", "");
                if (queryResult != null && queryResult.Count > 0)
                {
                    foreach (var item in queryResult)
                    {
                        int id = item["ID"].ToObject<int>();
                        bool idchange = false;
                        // An ID of 0 or -1 counts as unassigned: a fresh one is drawn from the
                        // shared area ID pool and written back to the row.
                        if (id == -1 || id == 0)
                        {
                            id = CargoAreaInfo.GetCargoAreaID();
                            idchange = true;
                        }
                        else
                        {
                            int newid = RestoreID(id);
                            if (newid != id) idchange = true;
                            id = newid;
                        }
                        string name = item["Name"].ToObject<string>();
                        string unionName = item["UnionName"].ToObject<string>();
                        // An area is keyed by definition name plus owner UnionName; both info and
                        // owner may be null here if no definition or owner of that name exists.
                        if (!CargoAreas.Where(x => x.Name == name && x.UnionName == unionName).Any())
                        {
                            CargoAreaInfo? info = CargoAreaInfos.Where(x=>x.Name == name).FirstOrDefault();
                            ICargoAreaOwner? owner = GetOwner(unionName);
                            CargoArea cargoArea = new CargoArea(info, owner) { ID = id };
                            // A changed ID is written back only when the area found a definition,
                            // because the update is matched on Info.Name.
                            if (idchange)
                            {
                                if(cargoArea.Info!=null)MainDataCenter?.InsertUpdate("CargoAreas", f =>
                                {
                                    f["ID"] = cargoArea.ID;
                                }, "Name='{0}' AND UnionName='{1}'", cargoArea.Info.Name, cargoArea.UnionName);
                            }
                            if (owner != null) owner.CargoAreas.Add(cargoArea);
                            CargoAreas.Add(cargoArea);
                        }
                        else
                        {
                            CargoArea exist = CargoAreas.Where(x=>x.Name == name && x.UnionName==unionName).FirstOrDefault();
                            exist.ID = id;
                            if (idchange)
                            {
                                if (exist.Info != null) MainDataCenter?.InsertUpdate("CargoAreas", f =>
                                {
                                    f["ID"] = exist.ID;
                                }, "Name='{0}' AND UnionName='{1}'", exist.Info.Name, exist.UnionName);
                            }
                        }
                    }
                }

                // Containers draw IDs from the same pool as areas, so one ID can name either kind
                // of parent in SearchCargoContainer.
                queryResult = MainDataCenter.Query("Containers", "", "", "");
                if (queryResult != null && queryResult.Count > 0)
                {
                    foreach (var item in queryResult)
                    {
                        int id = item["ID"].ToObject<int>();
                        int areaId = item["AreaID"].ToObject<int>();
                        bool idchange = false;
                        if (id == -1 || id == 0)
                        {
                            id = CargoAreaInfo.GetCargoAreaID();
                            idchange = true;
                        }
                        else
                        {
                            int newid = RestoreID(id);
                            if (newid != id) idchange = true;
                            id = newid;
                        }
                        string name = item["Name"].ToObject<string>();
                        // The parent must already be loaded: a container inside a container whose
                        // row comes later finds no parent and, being new, is not created.
                        ICargosContainer? cargosContainer = SearchCargoContainer(areaId);
                        // New containers need both an unused ID-name pair and a parent; otherwise
                        // the else branch can only refresh an existing one and does nothing when
                        // none exists.
                        if (!Containers.Where(x => x.ID==id && x.Name == name).Any() && cargosContainer != null)
                        {
                            ContainerInfo? info = ContainerInfos.Where(x=>x.Name == name).FirstOrDefault();
                            if (info != null)
                            {
                                Container container = new Container() { Info = info, ParentContainer= cargosContainer, ID = id };
                                container.ParentContainer = cargosContainer;
                                if (idchange)
                                {
                                    MainDataCenter?.InsertUpdate("Containers", f =>
                                    {
                                        f["ID"] = id;
                                    }, "Name='{0}' AND AreaID='{1}'", name, areaId);
                                }
                                Containers.Add(container);
                                cargosContainer.Children.Add(container);
                            }
                        }
                        else
                        {
                            // An existing container gets its Info, parent and ID refreshed only if
                            // its definition is still present, but a changed ID is written back
                            // either way.
                            Container exist = Containers.Where(x => x.ID == id && x.Name == name).FirstOrDefault();
                            if(exist!=null)
                            {
                                ContainerInfo? info = ContainerInfos.Where(x => x.Name == name).FirstOrDefault();
                                if (info != null)
                                {
                                    exist.Info = info;
                                    exist.ParentContainer = cargosContainer;
                                    exist.ID = id;
                                }
                                if (idchange)
                                {
                                    MainDataCenter?.InsertUpdate("Containers", f =>
                                    {
                                        f["ID"] = id;
                                    }, "Name='{0}' AND AreaID='{1}'", name, areaId);
                                }
                            }
                        }
                    }
                }

                // Cargos load last so their parent may be an area or any container loaded above;
                // rows whose kind or parent is missing are skipped.
                queryResult = MainDataCenter.Query("Cargos", "", "", "");
                if (queryResult != null && queryResult.Count > 0)
                {
                    foreach (var item in queryResult)
                    {
                        string name = item["Name"].ToObject<string>();
                        int areaID = item["AreaID"].ToObject<int>();
                        double Quanlity = item["Quanlity"].ToObject<double>();
                        CargoInfo? cargoInfo = CargoInfos.Where(x=>x.Name == name).FirstOrDefault();
                        ICargosContainer? cargosContainer = SearchCargoContainer(areaID);
                        if (cargoInfo != null && cargosContainer != null)
                        {
                            if (cargosContainer != null)
                            {
                                // A cargo already present for this name and area is left
                                // unchanged, so its in-memory Quanlity is not replaced by the
                                // stored one.
                                if (!Cargos.Where(x => x.Name == name && x.AreaID == areaID).Any())
                                {
                                    Cargo cargo = new Cargo() { Info = cargoInfo, Quanlity = Quanlity, ParentContainer = cargosContainer };
                                    cargo.ParentContainer = cargosContainer;
                                    Cargos.Add(cargo);
                                    cargosContainer.Children.Add(cargo);
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Looks up a parent by ID among areas first, then containers; returns null when neither
        /// holds the ID.
        /// </summary>
        public ICargosContainer? SearchCargoContainer(int areaID)
        {
            ICargosContainer? cargosContainer = CargoAreas.Where(x => x.ID == areaID).Cast<ICargosContainer>().FirstOrDefault();
            if (cargosContainer == null)
                cargosContainer = Containers.Where(x => x.ID == areaID).Cast<ICargosContainer>().FirstOrDefault();
            return cargosContainer;
        }
        /// <summary>
        /// Resolves an owner name in order: AGVs, then stations, then storage units; the first
        /// match wins and null means no owner of that name.
        /// </summary>
        public ICargoAreaOwner? GetOwner(string unionName)
        {
            ICargoAreaOwner? owner = null;
            if (Global.Instance.Agvs.Where(x=>x.UnionName == unionName).FirstOrDefault() is ICargoAreaOwner cargoAreaOwner1 && cargoAreaOwner1!=null) 
                return cargoAreaOwner1;
            if (Global.Instance.Stations.Where(x => x.UnionName == unionName).FirstOrDefault() is ICargoAreaOwner cargoAreaOwner2 && cargoAreaOwner2 != null) 
                return cargoAreaOwner2;
            // Storage units are searched last; owner is assigned inside the callback, which
            // returns true once a unit with the name is found.
            Global.Instance.Storages.Foreach(storage =>
            {
                owner = storage.StorageInfoStatus.Units.Where(x => x.UnionName == unionName).FirstOrDefault();
                if (owner != null && owner != null)
                    return true;
                return false;
            });
            return owner;
        }



        /// <summary>
        /// The parent's Children list is updated whenever it exists, apart from the duplicate
        /// check, which only decides whether the container is registered and inserted into the
        /// table.
        /// </summary>
        public void ContainerAdd(Container container, ICargosContainer parent)
        {
            if (parent.Children != null) parent.Children.Add(container);
            if (!Containers.Where(x => x.ID==container.ID && x.Name == container.Name).Any())
            {
                Containers.Add(container);
                MainDataCenter?.InsertCache("Containers", f =>
                {
                    f["Name"] = container.Name;
                    f["ID"] = container.ID;
                    f["AreaID"] = container.AreaID;
                });
            }
        }
        /// <summary>
        /// Only moves the stored row: it rewrites AreaID of the row matched by name and old area,
        /// and leaves the in-memory parent links to the caller.
        /// </summary>
        public void ContainerModify(Container container, int newAreaId, int oldAreaId)
        {
            MainDataCenter?.InsertUpdate("Containers", f =>
            {
                f["AreaID"] = newAreaId;
            }, "Name='{0}' AND AreaID={1}", container.Name, oldAreaId);
        }
        /// <summary>
        /// Detaches from the parent first; with dontRemove set the container is unregistered but
        /// not disposed, so the object stays usable.
        /// </summary>
        public void ContainerRemove(Container container, ICargosContainer parent, bool dontRemove=false)
        {
            parent.Children.Remove(container);
            if(!dontRemove)
            {
                container.Dispose();
            }
            // The table row is deleted by name and ID, unlike the update calls for containers,
            // which match by name and AreaID.
            if (Containers.Where(x => x.ID == container.ID && x.Name == container.Name).Any())
            {
                Containers.Remove(container);
                MainDataCenter?.Delete("Containers", "Name='{0}' AND ID='{1}'", container.Name, container.ID);
            }
        }
        /// <summary>
        /// The owner list gets the area even when it is already registered; the table row is
        /// written only for a new area that has a definition, since Info.Name is part of the key.
        /// </summary>
        public void CargoAreaAdd(CargoArea cargoArea, ICargoAreaOwner owner)
        {
            if (owner != null) owner.CargoAreas.Add(cargoArea);
            if (!CargoAreas.Where(x => x== cargoArea).Any())
            {
                CargoAreas.Add(cargoArea);                
                if(cargoArea.Info!=null) MainDataCenter?.InsertCache("CargoAreas", f =>
                {
                    f["Name"] = cargoArea.Info.Name;
                    f["UnionName"] = cargoArea.Owner.UnionName;
                    f["ID"] = cargoArea.ID;
                });
            }
        }
        /// <summary>
        /// Mirrors CargoAreaAdd: owner list first, then the shared list and the row, which is
        /// matched by definition name and UnionName.
        /// </summary>
        public void CargoAreaRemove(CargoArea cargoArea, ICargoAreaOwner owner)
        {
            if (owner != null) owner.CargoAreas.Remove(cargoArea);
            if (CargoAreas.Where(x=>x==cargoArea).Any())
            {
                CargoAreas.Remove(cargoArea);
                if (cargoArea.Info != null) MainDataCenter?.Delete("CargoAreas", "Name='{0}' AND UnionName='{1}'", cargoArea.Info.Name, cargoArea.UnionName);
            }
        }
        /// <summary>
        /// Duplicate check is by reference; unlike ContainerAdd, it does not touch the parent's
        /// Children, so the caller must add the cargo to its parent.
        /// </summary>
        public void CargoAdd(Cargo cargo)
        {
            if (!Cargos.Where(x => x==cargo).Any())
            {
                Cargos.Add(cargo);
                MainDataCenter?.InsertCache("Cargos", f =>
                {
                    f["Name"] = cargo.Name;
                    f["AreaID"] = cargo.AreaID;
                    f["Quanlity"] = cargo.Quanlity;
                });
            }
        }
        /// <summary>
        /// Writes only Quanlity, on the row matched by oldName and the cargo's current AreaID; the
        /// Name column itself is not changed.
        /// </summary>
        public void CargoModify(Cargo cargo, string oldName)
        {
            MainDataCenter?.InsertUpdate("Cargos", f =>
            {
                f["Quanlity"] = cargo.Quanlity;
            }, "Name='{0}' AND AreaID={1}", oldName, cargo.AreaID);
        }
        /// <summary>
        /// Moves the row of a cargo from oldAreaId to newAreaId; call it before the cargo's own
        /// AreaID changes are needed elsewhere, since the match uses oldAreaId.
        /// </summary>
        public void CargoModify(Cargo cargo, int newAreaId, int oldAreaId)
        {
            MainDataCenter?.InsertUpdate("Cargos", f =>
            {
                f["AreaID"] = newAreaId;
            }, "Name='{0}' AND AreaID={1}", cargo.Name, oldAreaId);
        }
        /// <summary>
        /// The cargo leaves its parent even if it was not registered; the delete uses the cargo's
        /// current AreaID, so it must still match the stored row.
        /// </summary>
        public void CargoRemove(Cargo cargo, ICargosContainer parent)
        {
            parent.Children.Remove(cargo);
            if (Cargos.Where(x => x==cargo).Any())
            {
                Cargos.Remove(cargo);
                MainDataCenter?.Delete("Cargos", "Name='{0}' AND AreaID={1}", cargo.Name, cargo.AreaID);
            }
        }
        /// <summary>
        /// Infos is serialized before the insert so the table holds the same JSON text that
        /// RestartDatabase later parses.
        /// </summary>
        public void CargoTypeAdd(CargoType cargoType)
        {
            if (!CargoTypes.Where(x => x==cargoType).Any())
            {
                CargoTypes.Add(cargoType);
                string infosString = (cargoType.Infos.Serialize()).ToString();
                MainDataCenter?.InsertCache("CargoTypes", f =>
                {
                    f["Name"] = cargoType.Name;
                    f["Addition"] = cargoType.Addition;
                    f["Infos"] = infosString;
                });
            }
        }
        /// <summary>
        /// The row is found by oldName, so a renamed type must be passed with its previous name; a
        /// null type is ignored.
        /// </summary>
        public void CargoTypeModify(CargoType cargoType, string oldName)
        {
            if (cargoType == null) return;
            string infosString = (cargoType.Infos.Serialize()).ToString();
            MainDataCenter?.InsertUpdate("CargoTypes", f =>
            {
                f["Name"] = cargoType.Name;
                f["Addition"] = cargoType.Addition;
                f["Infos"] = infosString;
            }, "Name='{0}'", oldName);
        }
        /// <summary>
        /// Deleting by name does not update cargo kinds or container kinds that list this type;
        /// their stored name lists still hold it.
        /// </summary>
        public void CargoTypeRemove(CargoType cargoType)
        {
            if (CargoTypes.Where(x => x==cargoType).Any())
            {
                CargoTypes.Remove(cargoType);
                MainDataCenter?.Delete("CargoTypes", "Name='{0}'", cargoType.Name);
            }
        }
        /// <summary>
        /// Stores type links as a comma-joined name list and the path with forward slashes, the
        /// format RestartDatabase splits and converts back.
        /// </summary>
        public void CargoInfoAdd(CargoInfo cargoInfo)
        {
            if (!CargoInfos.Where(x => x==cargoInfo).Any())
            {
                CargoInfos.Add(cargoInfo);
                string infosString = (cargoInfo.Infos.Serialize()).ToString();
                MainDataCenter?.InsertCache("CargoInfos", f =>
                {
                    f["Name"] = cargoInfo.Name;
                    f["Quality"] = cargoInfo.Quality;
                    f["ImagePath"] = cargoInfo.ImagePath.Replace("\\","/");
                    f["Size"] = cargoInfo.Size?.ToString();
                    f["CargoType"] = string.Join(',', cargoInfo.CargoType.Select(x => x.Name).ToList());
                    f["Infos"] = infosString;
                    f["ImageRotate"] = cargoInfo.ImageRotate;
                });
            }
        }
        /// <summary>
        /// Same columns as CargoInfoAdd, matched by oldName so a rename keeps the same row.
        /// </summary>
        public void CargoInfoModify(CargoInfo cargoInfo, string oldName)
        {
            if (cargoInfo == null) return;
            string infosString = (cargoInfo.Infos.Serialize()).ToString();
            MainDataCenter?.InsertUpdate("CargoInfos", f =>
            {
                f["Name"] = cargoInfo.Name;
                f["Quality"] = cargoInfo.Quality;
                f["ImagePath"] = cargoInfo.ImagePath.Replace("\\", "/");
                f["Size"] = cargoInfo.Size.ToString();
                f["CargoType"] = string.Join(',', cargoInfo.CargoType.Select(x => x.Name).ToList());
                f["Infos"] = infosString;
                f["ImageRotate"] = cargoInfo.ImageRotate;
            }, "Name='{0}'", oldName);
        }
        public void CargoInfoRemove(CargoInfo cargoInfo)
        {
            if (CargoInfos.Where(x => x==cargoInfo).Any())
            {
                CargoInfos.Remove(cargoInfo);
                MainDataCenter?.Delete("CargoInfos", "Name='{0}'", cargoInfo.Name);
            }
        }
        /// <summary>
        /// LimitedCargo and LimitedCargoType are saved as comma-joined names and relinked by name
        /// on load.
        /// </summary>
        public void ContainerInfosAdd(ContainerInfo containerInfo)
        {
            if (!ContainerInfos.Where(x => x==containerInfo).Any())
            {
                ContainerInfos.Add(containerInfo);
                MainDataCenter?.InsertCache("ContainerInfos", f =>
                {
                    f["Name"] = containerInfo.Name;
                    f["Quality"] = containerInfo.Quality;
                    f["ImagePath"] = containerInfo.ImagePath.Replace("\\", "/");
                    f["Size"] = containerInfo.Size.ToString();
                    f["DefaultType"] = (int)containerInfo.DefaultType;
                    f["LimitedCargo"] = string.Join(',', containerInfo.LimitedCargo.Select(x => x.Name).ToList());
                    f["LimitedCargoType"] = string.Join(',', containerInfo.LimitedCargoType.Select(x => x.Name).ToList());
                });
            }
        }
        /// <summary>
        /// Rewrites every column of the row matched by oldName, which lets a rename carry the row
        /// with it.
        /// </summary>
        public void ContainerInfosModify(ContainerInfo containerInfo, string oldName)
        {
            MainDataCenter?.InsertUpdate("ContainerInfos", f =>
            {
                f["Name"] = containerInfo.Name;
                f["Quality"] = containerInfo.Quality;
                f["ImagePath"] = containerInfo.ImagePath.Replace("\\", "/");
                f["Size"] = containerInfo.Size.ToString();
                f["DefaultType"] = (int)containerInfo.DefaultType;
                f["LimitedCargo"] = string.Join(',', containerInfo.LimitedCargo.Select(x => x.Name).ToList());
                f["LimitedCargoType"] = string.Join(',', containerInfo.LimitedCargoType.Select(x => x.Name).ToList());
            }, "Name='{0}'", oldName);
        }
        /// <summary>
        /// Removes the list entry and the row matched by name; containers using this kind keep
        /// their Info reference.
        /// </summary>
        public void ContainerInfosRemove(ContainerInfo containerInfo)
        {
            if (ContainerInfos.Where(x => x==containerInfo).Any())
            {
                ContainerInfos.Remove(containerInfo);
                MainDataCenter?.Delete("ContainerInfos", "Name='{0}'", containerInfo.Name);
            }
        }

        /// <summary>
        /// Disposes cargo kinds, area definitions and areas before clearing their lists; types and
        /// container kinds are only cleared. Cargos and Containers are left as they are.
        /// </summary>
        public void Dispose()
        {
            CargoTypes.Clear();
            CargoInfos.Foreach(cargoInfo =>
            {
                cargoInfo.Dispose();
            });
            CargoInfos.Clear();
            ContainerInfos.Clear();
            CargoAreaInfos.Foreach(cargoAreaInfo =>
            {
                cargoAreaInfo.Dispose();
            });
            CargoAreaInfos.Clear();
            CargoAreas.Foreach(cargoArea =>
            {
                cargoArea.Dispose();
            });
            CargoAreas.Clear();
        }

        /// <summary>
        /// Restores definition lists and connection settings from JSON but does not connect;
        /// RestartDatabase must be called afterwards to load areas, containers and cargos.
        /// </summary>
        public void Deserialize(object obj, JObject jobj)
        {
            if (jobj["CargoTypes"] != null)
                CargoTypes.Deserialize(this, jobj["CargoTypes"] as JObject);
            if (jobj["CargoInfos"] != null)
                CargoInfos.Deserialize(this, jobj["CargoInfos"] as JObject);
            if (jobj["ContainerInfos"] != null)
                ContainerInfos.Deserialize(this, jobj["ContainerInfos"] as JObject);
            if (jobj["CargoAreaInfos"] != null)
                CargoAreaInfos.Deserialize(this, jobj["CargoAreaInfos"] as JObject);
            // Computes each area definition's PositionCache from OwnerDot plus a polar offset of
            // Distance at Angle. A nested definition also adds its parent's PositionCache, so the
            // parent must come earlier in the list or its cached position is whatever it held
            // before this loop.
            foreach (var i in CargoAreaInfos)
            {
                if (i.OwnerType == OwnerTypeEnum.CargoArea)
                {
                    string name = i.ParentAreaName;
                    var area = CargoAreaInfos.Where(x => x.Name == name).FirstOrDefault();
                    if (area != null)
                    {
                        // Example with Angle 0: OwnerDot (1,2) and parent at (10,0) give ownerPos
                        // (11,2); Distance 5 yields position (16,2). DistanceCache and AngleCache
                        // are then taken from the parent's position (10,0) to (16,2), not from
                        // ownerPos.
                        Point ownerPos = i.OwnerDot + new Vector(area.PositionCache.X, area.PositionCache.Y);
                        Point position = ownerPos + new Vector(i.Distance * Math.Cos(GeometryHelper.AngleToRadian(i.Angle)), i.Distance * Math.Sin(GeometryHelper.AngleToRadian(i.Angle)));
                        i.PositionCache = position;
                        i.DistanceCache = GeometryHelper.Dist(area.PositionCache, position);
                        i.AngleCache = GeometryHelper.Radian(area.PositionCache, position, 0);
                    }
                }
                else
                {
                    // Definitions owned by something other than an area use OwnerDot alone as the
                    // origin and get no DistanceCache or AngleCache here.
                    Point ownerPos = i.OwnerDot;
                    Point position = ownerPos + new Vector(i.Distance * Math.Cos(GeometryHelper.AngleToRadian(i.Angle)), i.Distance * Math.Sin(GeometryHelper.AngleToRadian(i.Angle)));
                    i.PositionCache = position;
                }
            }
            // Each setting is applied only when present, so older JSON without a key keeps the
            // current value; each set raises PropertyChanged.
            if (jobj["DataType"] != null) DataType = (DataTypeEnum)(jobj["DataType"].ToObject<int>());
            if (jobj["DbName"] != null) DbName= jobj["DbName"].ToObject<string>();
            if (jobj["Url"] != null) Url = jobj["Url"].ToObject<string>();
            if (jobj["Server"] != null) Server = jobj["Server"].ToObject<string>();
            if (jobj["Port"] != null) Port = jobj["Port"].ToObject<int>();
            if (jobj["User"] != null) User = jobj["User"].ToObject<string>();
            if (jobj["Password"] != null) Password = jobj["Password"].ToObject<string>();
        }

        /// <summary>
        /// Writes the same keys Deserialize reads; areas, containers and cargos are not included
        /// because they are kept in the database.
        /// </summary>
        public JObject Serialize()
        {
            JObject jobj = new JObject();
            jobj.Add(new JProperty("CargoTypes", CargoTypes.Serialize()));
            jobj.Add(new JProperty("CargoInfos", CargoInfos.Serialize()));
            jobj.Add(new JProperty("ContainerInfos", ContainerInfos.Serialize()));
            jobj.Add(new JProperty("CargoAreaInfos", CargoAreaInfos.Serialize()));
            jobj.Add(new JProperty("DataType", (int)DataType));
            jobj.Add(new JProperty("DbName", DbName));
            jobj.Add(new JProperty("Url", Url));
            jobj.Add(new JProperty("Server", Server));
            jobj.Add(new JProperty("Port", Port));
            jobj.Add(new JProperty("User", User));
            jobj.Add(new JProperty("Password", Password));
            return jobj;
        }

        /// <summary>
        /// Must run before RestartDatabase, which builds its tables from the field lists filled
        /// here.
        /// </summary>
        public void Init()
        {
            ProtectInit();
        }



        /// <summary>
        /// Null until RestartDatabase builds one; every write method uses ?. so that without a
        /// database only the in-memory lists change.
        /// </summary>
        public DataCenter MainDataCenter { get; set; }
        public DataCenter BackupDataCenter { get; set; }

        public SafeList<PropertyInfo> ProtectProperties { get; set; } = new SafeList<PropertyInfo>();

        public SafeList<Type> ProtectTypes { get; set; } = new SafeList<Type>();

        /// <summary>
        /// Pairs of a type and its column list; RestartDatabase looks up the entry for each of the
        /// six table types by exact type.
        /// </summary>
        public SafeList<(Type, List<DFieldBase>)> ProtectFields { get; set; } = new SafeList<(Type, List<DFieldBase>)>();

        /// <summary>
        /// The three helper calls fill ProtectProperties, ProtectTypes and ProtectFields from this
        /// object.
        /// </summary>
        public void ProtectInit()
        {
            DataProtectHelper.GetAllProtectProperties(this);
            DataProtectHelper.GetAllProtectTypes(this);
            DataProtectHelper.GetAllTypeFields(this);
        }
    }
}
