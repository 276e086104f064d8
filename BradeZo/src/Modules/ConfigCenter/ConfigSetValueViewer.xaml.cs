/*
 * Shows one row of a configuration tree: name, type and remark, plus an editor for leaf items. A
 * leaf gets a check box for Boolean items and a text box for all other types. The editor reads its
 * starting value from Config.ObjData and writes every change back to it. Both use a dotted path
 * built from the item's name chain up to the top. StructSetValueViewer creates these rows, and its
 * RefreshExpandEvent makes each row check again whether to show its expand button.
 */
using BradeZo.Core;
using BradeZo.Model;
using BradeZo.UControl;
using BradeZo.Viewer.View;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace BradeZo.Modules.ConfigCenter
{
    /// <summary>
    /// ConfigSetValueViewer.xaml 的交互逻辑
    /// </summary>
    public partial class ConfigSetValueViewer : UserControl
    {
        /// <summary>
        /// Shared with the parent viewer and the other rows, so every row reads and writes the same
        /// ObjData.
        /// </summary>
        public ConfigType Config { get; set; }
        /// <summary>
        /// Must be set before the control loads, because Loaded reads it without a null check.
        /// </summary>
        public ConfigItem Item { get; set; }
        public StructSetValueViewer ParentView { get; set; }
        public ConfigSetValueViewer(StructSetValueViewer parentView, ConfigType config)
        {
            InitializeComponent();
            ParentView = parentView;
            Config = config;
        }

        /// <summary>
        /// The expand button is shown only for items that have children.
        /// </summary>
        public void DetectExpand()
        {
            if (Item.Children.Count > 0)
                Btn_Expand.Visibility = Visibility.Visible;
            else
                Btn_Expand.Visibility=Visibility.Collapsed;
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            TB_Name.Text = Item.Name;
            TB_Type.Text = Item.Type.ToString();
            TB_Remarks.Text = Item.Remark;

            DetectExpand();

            // Subscribed on every load; the parent clears all subscribers each time it renders
            // again.
            ParentView.RefreshExpandEvent += ParentView_RefreshExpandEvent;
            // Only leaf items get an editor; items with children are just headers for their nested
            // rows.
            if (Item.Children.Count == 0)
            {
                //绑定值
                List<string> relations = new();
                GetRelations(relations, Item);
                //逆序
                relations.Reverse();
                string path = string.Join(".", relations);
                if (Item.Type == ConfigTypeEnum.Boolean)
                {
                    checkBoxCtrl = new CheckBox();
                    checkBoxCtrl.Style = Application.Current.FindResource("普通勾选框") as Style;
                    checkBoxCtrl.Margin = new Thickness(2);
                    checkBoxCtrl.Height = 26;
                    Grid.SetColumn(checkBoxCtrl, 4);
                    // Checked and Unchecked share one handler, so both states are written to the
                    // data.
                    checkBoxCtrl.Checked += CheckBox_Checked;
                    checkBoxCtrl.Unchecked += CheckBox_Checked;
                    MainGrid.Children.Add(checkBoxCtrl);
                    //获取值
                    if (Config.ObjData!=null)
                    {
                        var token = Config.ObjData.SelectToken(path);
                        if (token!=null)
                        {
                            // A token that cannot be read as bool leaves the box unchecked.
                            try { checkBoxCtrl.IsChecked = token.ToObject<bool>(); } catch { }
                        }
                    }
                }
                else
                {
                    textBoxCtrl = new TextBox();
                    textBoxCtrl.Style = Application.Current.FindResource("普通文本框样式_UI") as Style;
                    textBoxCtrl.Margin = new Thickness(2);
                    textBoxCtrl.Height = 26;
                    ControlAttachProperty.SetWatermark(textBoxCtrl, "填写值");
                    Grid.SetColumn(textBoxCtrl, 4);
                    textBoxCtrl.TextChanged += TextBox_TextChanged;
                    MainGrid.Children.Add(textBoxCtrl);
                    //获取值
                    if (Config.ObjData != null)
                    {
                        var token = Config.ObjData.SelectToken(path);
                        if (token != null)
                        {
                            // A failed conversion leaves the text box empty. Because the handler
                            // is already attached, setting Text here also writes the value
                            // straight back through TextChanged.
                            try {
                                if (Item.Type == ConfigTypeEnum.Int)
                                    textBoxCtrl.Text = token.ToObject<int>().ToString();
                                else if (Item.Type == ConfigTypeEnum.Double)
                                    textBoxCtrl.Text = token.ToObject<double>().ToString();
                                else if (Item.Type == ConfigTypeEnum.String)
                                    textBoxCtrl.Text = token.ToObject<string>().ToString();
                                else
                                    textBoxCtrl.Text = token.ToObject<string>().ToString();
                            } catch { }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds names from the item up to the top, so callers reverse the list. For example, item b
        /// whose parent is a, with no parent above a, gives [b, a], which becomes "a.b".
        /// </summary>
        public void GetRelations(List<string> relations, ConfigItem item)
        {
            relations.Add(item.Name);
            if (item.Parent != null)
                GetRelations(relations, item.Parent);
        }
        //checkbox值变化
        private CheckBox checkBoxCtrl = null;
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if(Config.ObjData == null)
                Config.ObjData = new JObject();
            List<string> relations = new List<string>();
            GetRelations(relations, Item);
            //逆序
            relations.Reverse();
            string path = string.Join(".", relations);
            SetValue(path, checkBoxCtrl.IsChecked.Value);
        }
        /// <summary>
        /// If the insert throws, the data is rebuilt. The old object is copied, a new object with
        /// only the new value is made, and old leaves whose path is not yet taken are merged back.
        /// This way the new value wins over any old entry on the same path.
        /// </summary>
        public void SetValue(string path,object value)
        {
            try
            {
                API.DeepInsert(Config.ObjData, path, new JValue(value));
            }
            catch (Exception c)
            {
                JObject j = Config.ObjData.DeepClone() as JObject;
                Config.ObjData = new JObject();
                API.DeepInsert(Config.ObjData, path, new JValue(value));
                try
                {
                    string str = "";
                    SetJObjValue(str, j, Config.ObjData);
                }
                catch (Exception c1) { }
            }
        }
        /// <summary>
        /// Walks the old object and copies each leaf into need, under its dotted path, when that
        /// path is free. Nested objects add "key." to the prefix. For example, {"x":{"y":2}} with
        /// an empty prefix gives the path "x.y". Arrays and other token kinds are skipped.
        /// </summary>
        public void SetJObjValue(string _str, JObject jobj, JObject need)
        {
            string str = _str;
            foreach (var item in jobj)
            {
                // Resets the prefix on each pass so a sibling does not inherit the previous key's
                // nested prefix.
                str = _str;
                string _key = item.Key;
                JToken _value = item.Value;
                var jValue = _value as JValue;

                if (jValue != null)
                {
                    if (need.SelectToken($"{str}{_key}") == null)
                        API.DeepInsert(need, $"{str}{_key}", jValue);
                    continue;
                }

                var jObject = _value as JObject;
                if (jObject != null)
                {
                    str = $"{str}{_key}.";
                    SetJObjValue($"{str}", jObject, need);
                    continue;
                }
            }
        }

        /// <summary>
        /// Static, so one pair of brushes serves every row.
        /// </summary>
        private static System.Windows.Media.Brush errorBorder = CoreHelper.ToBrush("#ff0000");
        private static System.Windows.Media.Brush normalBorder = CoreHelper.ToBrush("#808080");
        //text值变化
        private TextBox textBoxCtrl = null;
        /// <summary>
        /// Int and Double text is stored only when it passes the number check; otherwise the border
        /// turns red and ObjData keeps its last valid value.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (Config.ObjData == null)
                Config.ObjData = new JObject();
            List<string> relations = new List<string>();
            GetRelations(relations, Item);
            //逆序
            relations.Reverse();
            string path = string.Join(".", relations);
            
            if (Item.Type == ConfigTypeEnum.String)
                SetValue(path, textBoxCtrl.Text);
            else if (Item.Type == ConfigTypeEnum.Int)
            {
                if (CoreHelper.isInteger(textBoxCtrl.Text))
                {
                    SetValue(path, Convert.ToInt32(textBoxCtrl.Text));
                    textBoxCtrl.BorderBrush = normalBorder;
                }
                else
                {
                    textBoxCtrl.BorderBrush = errorBorder;
                }
            }
            else if (Item.Type == ConfigTypeEnum.Double)
            {
                if (CoreHelper.isNumber(textBoxCtrl.Text))
                {
                    SetValue(path, Convert.ToDouble(textBoxCtrl.Text));
                    textBoxCtrl.BorderBrush = normalBorder;
                }
                else
                {
                    textBoxCtrl.BorderBrush = errorBorder;
                }
            }
            else
                SetValue(path, textBoxCtrl.Text);
        }

        /// <summary>
        /// Raised by the parent's RefreshExpand.
        /// </summary>
        private void ParentView_RefreshExpandEvent(object sender, RefreshExpandEventArgs e)
        {
            DetectExpand();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            
        }

        private void Expand_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
