/*
 * Describes a named configuration type: a tree of ConfigItem fields under a ConfigRoot, a Mode
 * that selects list or struct layout, and the stored values as JSON in ListData or ObjData.
 * InitStatic registers two sample types in the global collection. The indexers read values from
 * that JSON and return an empty JObject instead of null when nothing matches. Serialize and
 * Deserialize save and restore the name, mode, field tree and data, and change notifications keep
 * bound views of Name and Mode current.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using BradeZo.Viewer.View;
using BradeZo.Model;
using System.ComponentModel;

namespace BradeZo.Modules.ConfigCenter
{
    public class ConfigType : ISerialize, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name when no argument is given; the
        /// setters here pass names explicitly.
        /// </summary>
        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            if(PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }


        private string name = "";
        private ConfigModeEnum mode = ConfigModeEnum.Struct;

        /// <summary>
        /// ModeString looks up the current Mode here, so any Mode value without an entry makes that
        /// getter throw KeyNotFoundException.
        /// </summary>
        public static Dictionary<ConfigModeEnum,string> ModeMapping { get; set; } = new Dictionary<ConfigModeEnum, string>() {{ ConfigModeEnum.Struct, "结构"}, { ConfigModeEnum.List, "列表"}};


        /// <summary>
        /// Each call builds two sample types and appends them to Global.Instance.ConfigObjs, so
        /// calling it again adds another pair. Each field's Parent is set before it is added, which
        /// the viewer's insert logic depends on.
        /// </summary>
        public static void InitStatic()
        {
            ConfigType fa_config = new ConfigType();
            fa_config.Name = "三菱PLC地址配置器";
            fa_config.Mode = ConfigModeEnum.List;
            fa_config.Root = new ConfigRoot();

            ConfigItem fa_i1 = new ConfigItem();
            fa_i1.Name = "起始地址";
            fa_i1.Type = ConfigTypeEnum.String;
            fa_i1.Parent = fa_config.Root;
            fa_config.Root.Children.Add(fa_i1);

            ConfigItem fa_i2 = new ConfigItem();
            fa_i2.Name = "位宽度";
            fa_i2.Type = ConfigTypeEnum.Int;
            fa_i2.Parent = fa_config.Root;
            fa_config.Root.Children.Add(fa_i2);

            ConfigItem fa_i3 = new ConfigItem();
            fa_i3.Name = "名称";
            fa_i3.Type = ConfigTypeEnum.String;
            fa_i3.Parent = fa_config.Root;
            fa_config.Root.Children.Add(fa_i3);

            Global.Instance.ConfigObjs.Add(fa_config);

            ConfigType fb_config = new ConfigType();
            fb_config.Name = "样例结构";
            fb_config.Mode = ConfigModeEnum.Struct;
            fb_config.Root = new ConfigRoot();

            ConfigItem fb_i1 = new ConfigItem();
            fb_i1.Name = "名称";
            fb_i1.Type = ConfigTypeEnum.String;
            fb_i1.Parent = fb_config.Root;
            fb_config.Root.Children.Add(fb_i1);

            ConfigItem fb_i2 = new ConfigItem();
            fb_i2.Name = "整数数值";
            fb_i2.Type = ConfigTypeEnum.Int;
            fb_i2.Parent = fb_config.Root;
            fb_config.Root.Children.Add(fb_i2);

            ConfigItem fb_i3 = new ConfigItem();
            fb_i3.Name = "布尔值数值";
            fb_i3.Type = ConfigTypeEnum.Boolean;
            fb_i3.Parent = fb_config.Root;
            fb_config.Root.Children.Add(fb_i3);

            ConfigItem fb_i4 = new ConfigItem();
            fb_i4.Name = "浮点数数值";
            fb_i4.Type = ConfigTypeEnum.Double;
            fb_i4.Parent = fb_config.Root;
            fb_config.Root.Children.Add(fb_i4);

            ConfigItem fb_i5 = new ConfigItem();
            fb_i5.Name = "父节点";
            fb_i5.Type = ConfigTypeEnum.String;
            fb_i5.Parent = fb_config.Root;
            fb_config.Root.Children.Add(fb_i5);

            // The last sample field gets two nested children, so the sample contains a two-level
            // tree.
            ConfigItem fc_i1 = new ConfigItem();
            fc_i1.Name = "子节点1";
            fc_i1.Type = ConfigTypeEnum.String;
            fc_i1.Parent = fb_i5;
            fb_i5.Children.Add(fc_i1);

            ConfigItem fc_i2 = new ConfigItem();
            fc_i2.Name = "子节点2";
            fc_i2.Type = ConfigTypeEnum.String;
            fc_i2.Parent = fb_i5;
            fb_i5.Children.Add(fc_i2);

            Global.Instance.ConfigObjs.Add(fb_config);
        }

        /// <summary>
        /// Out-of-range indexes or a null ListData give an empty JObject; for example, idx 3 on a
        /// three-element array returns an empty JObject rather than throwing.
        /// </summary>
        public JToken this[int idx] { get { return ListData != null && idx >= 0 && idx < ListData.Count ? ListData[idx]: new JObject(); } }

        public JToken this[string _path]
        {
            get
            {
                if(ObjData == null) return new JObject();
                string path = _path;
                // Paths are relative to a top-level "Root" property, so "A.B" is looked up as
                // "Root.A.B", while a path that already starts with "Root." is used unchanged.
                if(!_path.StartsWith("Root."))
                    path = "Root."+_path;

                // SelectToken uses JSON path syntax, and when nothing matches, the method returns
                // an empty JObject instead of null.
                JToken tk = ObjData.SelectToken(path);
                return tk == null ? new JObject() : tk;
            }
        }

        public override string ToString()
        {
            // Only the JSON for the current Mode is returned, even if the other field also holds
            // data.
            if(Mode == ConfigModeEnum.List) return ListData == null ? "" : ListData.ToString();
            else if(Mode == ConfigModeEnum.Struct) return ObjData == null ? "" : ObjData.ToString();
            else return "";
        }

        public JArray ListData { get; set; }
        public JObject ObjData { get; set; }

        public ConfigRoot Root { get; set; }

        public string Name { get { return name; } set {  name = value; OnPropertyChanged("Name"); } }
        public ConfigModeEnum Mode 
        {
            get
            {
                return mode;
            }
            set
            {
                mode = value;
                OnPropertyChanged("Mode");
                // ModeString is derived from Mode, so bound views need a separate change notice
                // for it.
                OnPropertyChanged("ModeString");
            }
        }

        public string ModeString { get { return ModeMapping[Mode]; } }


        public void Deserialize(object obj,JObject jobj)
        {
            Name = jobj["Name"].ToString();
            Mode = (ConfigModeEnum)jobj["Mode"].ToObject<int>();

            // The field tree is always replaced with a new ConfigRoot, which keeps IsRoot true
            // even though it is not stored in the JSON.
            Root = new ConfigRoot();
            Root.Deserialize(this,jobj["Root"] as JObject);

            // A missing key leaves the current value in place; a key holding a JSON null passes
            // this check, but the "as" cast then gives null.
            if(jobj["ListData"] != null)
                ListData = jobj["ListData"] as JArray;
            if(jobj["ObjData"]  != null)
                ObjData = jobj["ObjData"] as JObject;
        }

        public JObject Serialize()
        {
            JObject obj = new JObject();

            obj.Add(new JProperty("Name",Name));
            obj.Add(new JProperty("Mode",Mode));

            // Root must be set before saving, because its Serialize result is embedded directly.
            obj.Add(new JProperty("Root",Root.Serialize()));

            // A null ListData or ObjData is written as a JSON null token, which Deserialize reads
            // back as null.
            obj.Add(new JProperty("ListData",ListData));
            obj.Add(new JProperty("ObjData",ObjData));

            return obj;
        }
    }
}
