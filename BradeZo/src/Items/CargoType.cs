/*
 * Describes a cargo type by a name, a free-text addition and a collection of extra named
 * attributes, raising PropertyChanged when Name or Addition changes. Serialize nests the attribute
 * collection's own JSON under Infos, and Deserialize builds a new attribute collection from it.
 * The AInfos helpers edit that collection directly by attribute name.
 */
using Newtonsoft.Json.Linq;
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using BradeZo.Modules.Database;

namespace BradeZo.Items
{
    /// <summary>
    /// 货物类型
    /// </summary>
    public class CargoType : ICargoType, DalmeTo.ISerialize, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        [DataProtectItem(SqlDbType.Text)]
        public string Name { get => name; set { name = value; OnPropertyChanged(); } }

        [DataProtectItem(SqlDbType.Text)]
        public string Addition { get => addition; set { addition = value; OnPropertyChanged(); } }
        /// <summary>
        /// Assigning a new collection raises no PropertyChanged event, unlike Name and Addition.
        /// </summary>
        [DataProtectItem(SqlDbType.Text)]
        public CargoAInfos Infos { get; set; } = new CargoAInfos();
        /// <summary>
        /// Name starts as an empty string, so a new type prints as empty text rather than null.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }


        private string name = string.Empty;
        private string addition = string.Empty;


        public void Deserialize(object obj, JObject jobj)
        {
            if (jobj["Name"] != null) Name = jobj["Name"].ToObject<string>();
            if (jobj["Addition"] != null) Addition = jobj["Addition"].ToObject<string>();
            // Absent keys leave the current values in place. When Infos is present, a fresh
            // collection replaces the old one instead of being merged into it.
            if (jobj["Infos"] != null)
            {
                var ainfos = new CargoAInfos();
                ainfos.Deserialize(this, jobj["Infos"] as JObject);
                Infos = ainfos;
            }
        }

        public JObject Serialize()
        {
            var info = new JObject();
            info.Add(new JProperty("Name", Name));
            info.Add(new JProperty("Addition", Addition));
            info.Add(new JProperty("Infos", Infos.Serialize()));
            return info;
        }



        /// <summary>
        /// 通用属性-添加
        /// </summary>
        /// <param name="name"></param>
        /// <param name="val"></param>
        public void AInfosAdd(string name,object val)
        {
            // An existing attribute with the same name blocks the add, so the first value stored
            // under a name wins and later calls with that name change nothing.
            var ainfo = Infos.Infos.Where((x)=>x.Name == name).FirstOrDefault();
            if (ainfo == null)
            {
                Infos.Infos.Add(new CargoAInfo()
                {
                    Name=name,
                    Type = val.GetType(),
                    Value = val
                });
            }
        }

        /// <summary>
        /// 通用属性-移除
        /// </summary>
        /// <param name="name"></param>
        public void AInfosRemove(string name)
        {
            // Only the first entry with the given name is removed.
            var ainfo = Infos.Infos.Where((x) => x.Name == name).FirstOrDefault();
            Infos.Infos.Remove(ainfo);
        }


        /// <summary>
        /// 通用属性-清除
        /// </summary>
        public void AInfosClear()
        {
            Infos.Infos.Clear();
        }

    }
}
