/*
 * Keeps a set of named values that outlive the process in a SQLite table named KeepData. The
 * constructor creates the table, starts a background loop that inserts items flagged NeedWrite
 * every 500 ms, and loads stored rows back as ROMItemBase or RomItem<T> objects. Rows marked as
 * coming from global properties are also recorded in GPCollections, which GPCollectionsParse later
 * applies to network items or paths with a matching ID and property name. Add and the indexer
 * guard ROMItems with lockROMItems.
 */
using System.Threading.Tasks;
using BradeZo.Items;
using static BradeZo.Model.Global;
using BradeZo.Modules.Database.DB;
using BradeZo.Modules.Property;
using BradeZo.Viewer.View;

namespace BradeZo.Modules.Database;

/// <summary>
/// Readonly Memory并自动维护，采用KeeData数据表，track键采用类似.net core中Keyed Dependency Injection风格，本质是字符串
/// </summary>
public class ROM : IDisposable
{
    public static ROM Current { get => instance; set => instance = value; }

    /// <summary>
    /// Built by the static initializer, so the first use of ROM opens the database, starts the
    /// write loop and loads stored rows.
    /// </summary>
    private static ROM instance = new ROM();
    public DataCenter DataCenter { get; set; }
    public DTable Table { get; set; }

    /// <summary>
    /// Each entry is (owner ID, property name, stored value), taken from rows whose name has the
    /// form ownerGuid_propertyName.
    /// </summary>
    public SafeList<(Guid gpid, string name, object value)> GPCollections { get; set; } = new SafeList<(Guid, string, object)>();

    private readonly object lockGUID = new object();

    public void Dispose()
    {
        ROMItems.Foreach(item => { item.Dispose(); });

        ROMItems.Clear();

        GPCollections.Clear();
    }

    /// <summary>
    /// 全局属性载入
    /// </summary>
    /// <typeparam name="TOwner"></typeparam>
    /// <typeparam name="T"></typeparam>
    /// <param name="name"></param>
    public void GPCollectionsParse<TOwner, T>(string name)
    {
        GPCollectionsParse<T>(typeof(TOwner), name);
    }

    /// <summary>
    /// 全局属性载入
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="ownerType"></param>
    /// <param name="name"></param>
    public void GPCollectionsParse<T>(Type ownerType, string name)
    {
        // An owner must have exactly ownerType as its runtime type, so subclasses do not match;
        // IPath objects are searched only when no IItem matches.
        List<IItem> items = BradeZo.Model.Global.Instance.CurrentNetwork.Items.Where(x => x.GetType() == ownerType).ToList();
        if (items.Count == 0)
        {
            //如果pathControl找不到，那就会检查IPath
            List<IPath> path = BradeZo.Model.Global.Instance.CurrentNetwork.IPathList.Where(x => x.GetType() == ownerType).ToList();
            foreach (var item in GPCollections)
            {
                // An entry is applied only when both the owner ID and the property name match.
                IPath path1 = path.Where(x => x.ID == item.gpid).FirstOrDefault();
                if (path1 != null && item.name == name)
                {
                    try
                    {
                        // The stored value goes through its string form into T; a null value or a
                        // failed conversion throws, the exception is swallowed, and that property
                        // stays unchanged.
                        T t = (T)CoreHelper.fromString(item.value.ToString(), typeof(T), null);
                        GlobalPropertyHelper.SetValue<T, IPath>(path1, name, t);
                    }
                    catch (Exception)
                    {

                    }
                }
            }
        }
        else
        {
            foreach (var item in GPCollections)
            {
                IItem owner = items.Where(x => x.ID == item.gpid).FirstOrDefault();
                if (owner != null && item.name == name)
                {
                    try
                    {
                        T t = (T)CoreHelper.fromString(item.value.ToString(), typeof(T), null);
                        GlobalPropertyHelper.SetValue<T, IItem>(owner, name, t);
                    }
                    catch (Exception)
                    {

                    }
                }
            }
        }
    }

    public Guid GetGUID()
    {
        // The lock makes calls produce IDs one at a time.
        lock (lockGUID)
        {
            return Guid.NewGuid();
        }
    }


    private readonly object lockROMItems = new object();
    public SafeListObserverable<ROMItemBase> ROMItems { get; set; } = new SafeListObserverable<ROMItemBase>();
    /// <summary>
    /// 添加新ROM
    /// </summary>
    /// <param name="item"></param>
    public void Add(ROMItemBase item)
    {
        // Appends without checking for an existing name, so duplicates are possible and the
        // indexer returns the first.
        lock (lockROMItems)
        {
            ROMItems.Add(item);
        }
    }

    /// <summary>
    /// 取值
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public ROMItemBase this[string name]
    {
        get
        {
            lock (lockROMItems)
            {
                return ROMItems.Where(x => x.Name == name).FirstOrDefault();
            }
        }
        set
        {
            lock (lockROMItems)
            {
                // Replaces the first item with that name at its current position. The name must
                // already exist: IndexOf of null gives -1, and the list assignment then fails.
                ROMItemBase old = ROMItems.Where(x => x.Name == name).FirstOrDefault();
                int oldindex = ROMItems.IndexOf(old);
                ROMItems[oldindex] = value;
            }
        }
    }

    bool breakFlag = false;
    Task task = null;
    CancellationTokenSource cancellationTokenSource = null;

    public ROM()
    {
        breakFlag = false;
        if (task != null)
            cancellationTokenSource.Cancel();
        // Opens the ROM data center with the database name KeepData.
        DataCenter = DataCenterHelper.DataCenterFactory<DBSqlite>("ROM", db => { db.DbName = "KeepData"; });
        var ret = DataCenter.TableInfo("KeepData");
        // The KeepData table must have exactly the nine columns defined below; any other count
        // drops the table, so CreateTable rebuilds it empty and its stored rows are lost.
        if (ret.Count != 9) DataCenter.DeleteTable("KeepData");

        Table = new DTable("KeepData");
        // The id column has an empty Name, which AddField's duplicate check treats like any other
        // name; the other eight Names differ, so all nine columns are added, with GUID and name
        // UNIQUE.
        Table.AddField<int>("id", "", f => { f.PRIMARY_KEY = true; f.NOT_NULL = true; f.AUTO_INCREMENT = true; })
            .AddField<string>("GUID", "唯一ID", f => { f.UNIQUE = true; })
            .AddField<string>("name", "名称", f => { f.UNIQUE = true; })
            .AddField<int>("type", "值类型")
            .AddField<string>("typeName", "类型名称")
            .AddField<int>("int", "整数")
            .AddField<double>("double", "浮点数")
            .AddField<string>("string", "字符串")
            .AddField<int>("comefromGP", "来源于GProperty");




        DataCenter.CreateTable(Table);




        //启动自动维护，将内存与硬盘的资料对齐
        cancellationTokenSource = new CancellationTokenSource();

        task = Task.Run(async () =>
        {
            while (true)
            {
                //对于需要写的ROM，将其载入数据库中
                if (ROMItems != null && ROMItems.Count > 0)
                {
                    // This query runs over a copy taken under the list's lock, so an item added
                    // meanwhile cannot throw here and end the loop. It is lazy, so it is run again
                    // by Count and by the loop that follows, over the same copy.
                    var items = ROMItems.ToList();
                    // Only items flagged NeedWrite are written, and each row fills only the value
                    // column that matches its SaveType.
                    var list = items.Where(x => x.NeedWrite);
                    if (list.Count() > 0)
                    {
                        DataCenter.InsertMany(Table.Name, l =>
                        {
                            foreach (var item in list)
                            {
                                l.Add(f =>
                                {
                                    f["GUID"] = item.GUID;
                                    f["typeName"] = item.TypeName;
                                    f["comefromGP"] = item.FromGP;
                                    f["name"] = item.Name;
                                    f["type"] = (int)item.SaveType;
                                    if (item.SaveType == SaveTypeEnum.Integer)
                                        f["int"] = item.ValueCache;
                                    else if (item.SaveType == SaveTypeEnum.Real)
                                        f["double"] = item.ValueCache;
                                    else if (item.SaveType == SaveTypeEnum.Text)
                                        f["string"] = item.ValueCache;

                                });
                                // The flags are cleared as each row is built inside the InsertMany
                                // callback, so an item is queued once each time its NeedWrite is
                                // set.
                                item.NewWrite = false;
                                item.NeedWrite = false;
                            }
                        });
                    }
                }

                await Task.Delay(500);
                // Checked after each pause, so the loop ends within about 500 ms of breakFlag
                // becoming true.
                if (breakFlag)
                {
                    break;
                }
            }
        }, cancellationTokenSource.Token).ContinueWith(task =>
        {
        }, TaskContinuationOptions.NotOnCanceled);




        Type type = typeof(RomItem<>);
        QueryResult keepRows = DataCenter.QueryLow("select * from KeepData");
        foreach (var keepOriginData in keepRows)
        {
            string typename = keepOriginData["typeName"] as string;
            if (typename == null)
                continue;
            // typeName holds the assembly-qualified name written from ROMItemBase.TypeName. When
            // it resolves, a RomItem of that type is created through its parameterless
            // constructor; otherwise a plain ROMItemBase is created and ends with a null Type.
            Type ctype = Type.GetType(typename);
            ROMItemBase ritem = null;
            if (ctype != null)
            {
                ritem = Activator.CreateInstance(type.MakeGenericType(ctype)) as ROMItemBase;
            }
            else
            {
                ritem = new ROMItemBase();
                ritem.Type = Type.GetType(typename);
            }


            ritem.GUID = CoreHelper.StringToGuid(keepOriginData["GUID"].ToObject<string>());
            ritem.Name = keepOriginData["name"] as string;
            // comefromGP is 1 for global-property rows; any other value leaves FromGP false.
            int x = keepOriginData["comefromGP"].ToObject<int>();
            if (x == 1)
                ritem.FromGP = true;
            ritem.Type = ctype;

            ritem.SaveType = (SaveTypeEnum)int.Parse(keepOriginData["type"].ToString());
            // SaveType picks the one value column read into ValuePreview, and ValueCache is left
            // unset.
            if (ritem.SaveType == SaveTypeEnum.Integer)
                ritem.ValuePreview = keepOriginData["int"];
            else if (ritem.SaveType == SaveTypeEnum.Real)
                ritem.ValuePreview = keepOriginData["double"];
            else if (ritem.SaveType == SaveTypeEnum.Text)
                ritem.ValuePreview = keepOriginData["string"];





            ROMItems.Add(ritem);

            if (ritem.FromGP)
            {
                // For a name such as ownerGuid_Max_Speed, the first part must parse as a Guid and
                // the property name is everything after the first underscore, here Max_Speed. A
                // name without two non-empty parts, or whose first part is not a Guid, is skipped.
                string[] text = ritem.Name.Split(new char[] { '_' }, StringSplitOptions.RemoveEmptyEntries);
                if (text.Length >= 2)
                {
                    try
                    {
                        Guid gpid = Guid.Parse(text[0]);
                        string name = ritem.Name.Substring(ritem.Name.IndexOf('_') + 1);
                        GPCollections.Add((gpid, name, ritem.ValuePreview));
                    }
                    catch
                    {

                    }
                }
            }
        }


        //完成ROM载入！！！
    }

}
