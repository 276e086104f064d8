/*
 * Describes a kind of carrier, such as a pallet, cargo car or box, by its name, weight, picture
 * and size, and by the cargo types and cargo items it is limited to, raising PropertyChanged for
 * bound views. Pictures are looked up by path in SKImageLib. Serialize stores the limits as lists
 * of names. Deserialize turns those names back into objects by searching
 * CargoInfoCollection.Instance, so that collection must already hold the matching cargo and types
 * when a container info is loaded; names it cannot find are dropped.
 */
using Newtonsoft.Json.Linq;
using static BradeZo.Model.Global;
using BradeZo.Viewer.View;
using static BradeZo.Viewer.View.DrawingAsset;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using BradeZo.Modules.Database;

namespace BradeZo.Items
{
    public class ContainerInfo : IContainerInfo, IInfo, DalmeTo.ISerialize, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// 载具类型
        /// </summary>
        public enum DefaultTypeEnum
        {
            /// <summary>
            /// 载具 - 托盘 
            /// </summary>
            Pallet,
            /// <summary>
            /// 载具 - 货架 
            /// </summary>
            CargoCar,
            /// <summary>
            /// 载具 - 盒子 
            /// </summary>
            CargoBox
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// 图片源
        /// </summary>
        public ImageSource ImageSource
        {
            get
            {
                // An empty path falls back to the library's NoPic placeholder image instead of
                // looking up a key.
                if (string.IsNullOrEmpty(ImagePath)) return SKImageLib.NoPic.ImageSource;
                else return SKImageLib[ImagePath].ImageSource;
            }
        }

        public string Base64Data
        {
            get
            {
                // A path with no entry in the library gives an empty string rather than image
                // data.
                if (SKImageLib[ImagePath]== null) return "";
                else  return SKImageLib[ImagePath].Base64ImgData;
            }
        }


        /// <summary>
        /// A new info starts as a pallet with zero quality, no picture, a 50 by 50 by 10 size and
        /// empty limit lists.
        /// </summary>
        private DefaultTypeEnum defaultType = DefaultTypeEnum.Pallet;
        private string name = "";
        private double quality = 0;
        private string imagePath = "";
        private CargoSize size = new CargoSize(50, 50, 10);
        private SafeList<ICargoType> limitedCargoType = new SafeList<ICargoType>();
        private SafeList<ICargoInfo> limitedCargo = new SafeList<ICargoInfo>();



        /// <summary>
        /// 标识是否使用简单图标，就是圆
        /// </summary>
        public bool UseSimpleIcon { get; set; } = false;

        [DataProtectItem(SqlDbType.Text)]
        public string Name { get => name; set { name = value; OnPropertyChanged(); } }




        [DataProtectItem(SqlDbType.Int)]
        public DefaultTypeEnum DefaultType { get => defaultType; set { defaultType = value; OnPropertyChanged(); } }

        [DataProtectItem(SqlDbType.Real)]
        public double Quality
        {
            get => quality;
            set
            {
                quality = value;
                OnPropertyChanged();
            }
        }

        [DataProtectItem(SqlDbType.Text)]
        public string ImagePath
        {
            get => imagePath;
            set
            {
                imagePath = value;
                OnPropertyChanged();
                // ImageSource is computed from the path, so it is announced as changed here so
                // that bound images reload.
                OnPropertyChanged("ImageSource");
            }
        }
        [DataProtectItem(SqlDbType.Text)]
        public CargoSize Size
        {
            get => size;
            set
            {
                size = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Setting a whole new list raises PropertyChanged, but adding or removing items in the
        /// list does not pass through this setter.
        /// </summary>
        [DataProtectItem(SqlDbType.Text)]
        public SafeList<ICargoType> LimitedCargoType { get => limitedCargoType; set { limitedCargoType = value; OnPropertyChanged(); } }

        [DataProtectItem(SqlDbType.Text)]
        public SafeList<ICargoInfo> LimitedCargo { get => limitedCargo; set { limitedCargo = value; OnPropertyChanged(); } }



        public void Deserialize(object obj, JObject jobj)
        {
            // The limit lists are emptied even when the JSON lacks their keys, while the other
            // properties keep their values when their keys are absent.
            LimitedCargoType.Clear();
            LimitedCargo.Clear();
            if (jobj["Name"] != null) Name = jobj["Name"].ToObject<string>();
            if (jobj["Quality"] != null) Quality = jobj["Quality"].ToObject<double>();
            // Paths are stored with forward slashes and turned back into backslashes here, so
            // "img/a.png" loads as "img\a.png"; Serialize does the reverse.
            if (jobj["ImagePath"] != null) ImagePath = jobj["ImagePath"].ToObject<string>().Replace("/", "\\");
            // The enum is stored as its integer: 0 is Pallet, 1 is CargoCar and 2 is CargoBox.
            if (jobj["DefaultType"] != null) DefaultType = (DefaultTypeEnum)jobj["DefaultType"].ToObject<int>();
            if (jobj["UseSimpleIcon"] != null) UseSimpleIcon = jobj["UseSimpleIcon"].ToObject<bool>();
            if (jobj["Size"] != null)
            {
                // A fresh CargoSize is filled and then assigned, so the old size object is
                // replaced rather than changed, and PropertyChanged fires for Size.
                var size = new CargoSize();
                size.Deserialize(this, jobj["Size"] as JObject);
                Size = size;
            }
            if (jobj["LimitedCargo"] != null)
            {
                var LimitedCargoNames = jobj["LimitedCargo"].ToObject<List<string>>();
                if (LimitedCargoNames != null && LimitedCargoNames.Count > 0)
                {
                    foreach (var limitedCargo in LimitedCargoNames)
                    {
                        // Only the first cargo with a matching name is added, so duplicate names
                        // in the collection resolve to one object.
                        var find = CargoInfoCollection.Instance.CargoInfos.Where((x) => x.Name == limitedCargo).FirstOrDefault();
                        if (find != null) LimitedCargo.Add(find);
                    }


                }
            }
            if (jobj["LimitedCargoType"] != null)
            {
                var LimitedCargoTypeNames = jobj["LimitedCargoType"].ToObject<List<string>>();
                if (LimitedCargoTypeNames != null && LimitedCargoTypeNames.Count > 0)
                {
                    foreach (var LimitedTypeCargo in LimitedCargoTypeNames)
                    {
                        var find = CargoInfoCollection.Instance.CargoTypes.Where((x) => x.Name == LimitedTypeCargo).FirstOrDefault();
                        if (find != null) LimitedCargoType.Add(find);
                    }
                }
            }
        }

        public void Dispose()
        {
        }

        public JObject Serialize()
        {
            JObject info = new JObject();
            info.Add(new JProperty("Name", Name));
            info.Add(new JProperty("Quality", Quality));
            info.Add(new JProperty("UseSimpleIcon", UseSimpleIcon));
            info.Add(new JProperty("ImagePath", ImagePath.Replace("\\", "/")));


            info.Add(new JProperty("DefaultType", (int)DefaultType));

            info.Add(new JProperty("Size", Size.Serialize()));

            // Only names are written, so a cargo type or cargo renamed before the next load is no
            // longer found and drops out of the limits.
            info.Add(new JProperty("LimitedCargoType", LimitedCargoType.Select((x) => x.Name).ToList()));
            info.Add(new JProperty("LimitedCargo", LimitedCargo.Select((x) => x.Name).ToList()));

            return info;
        }
    }
}
