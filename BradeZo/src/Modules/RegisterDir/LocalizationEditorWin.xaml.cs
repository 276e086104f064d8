/*
 * Edits the application's localization resource dictionary. On load, each string key becomes an
 * editor control in StackList, with the key stored in ItemOrDataModel: a color picker for brushes
 * and colors, and a text box for numbers, strings, thicknesses and corner radii. Apply reads each
 * control back into the dictionary under that key and serializes the dictionary to XAML. It then
 * writes the XAML to the chosen language file, reloads it into the same slot of the application's
 * merged dictionaries, and asks the main window to refresh its resources.
 */
using BradeZo.Model;
using BradeZo.Modules.RegisterDir;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml.Linq;
using System.IO;
using BradeZo.UControl;
using BradeZo.Dispatch.PPT;

namespace BradeZo.Modules.RegisterDir
{
    /// <summary>
    /// LocalizationEditorWin.xaml 的交互逻辑
    /// </summary>
    public partial class LocalizationEditorWin : Window
    {
        /// <summary>
        /// Dictionary being edited; when it is null, load closes the window and Apply does nothing.
        /// </summary>
        public ResourceDictionary Dic { set; get; }
        /// <summary>
        /// Live view of the editor controls; Apply walks it to collect the edited values.
        /// </summary>
        public UIElementCollection Models { get => StackList.Children; }
        public LocalizationEditorWin(ResourceDictionary dic)
        {
            InitializeComponent();
            Dic = dic;
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }


        private bool success = false;
        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            if(Dic == null)
                return;
            foreach (var item in this.Models)
            {
                if(item is IPPTBase ppt)
                {
                    // The current entry's runtime type tells the control what type to convert its
                    // input into.
                    var 原值 = Dic[ppt.ItemOrDataModel];
                    var 现值 = ppt.GetValueEx(原值.GetType());
                    // The != on object compares references, so any newly returned object replaces
                    // the entry even when its value is equal.
                    if (现值 != null && 现值 != 原值)
                    {
                        Dic[ppt.ItemOrDataModel] = 现值;
                    }
                }
            }
            //保存
            var text = XamlWriter.Save(Dic);
            // Parsing and reprinting through XDocument formats the XAML with indentation before it
            // is written.
            var newText = XDocument.Parse(text).ToString();

            // 指定要保存的路径           
            // 保存本地化字典到文件
            string savePath = "";
            // An imported language file is used only when it already exists. Otherwise the
            // built-in file is picked by language name, and any other name leaves savePath empty,
            // so nothing is written.
            if (ThemeConfig.Instance.UseImportLanguage)
            {
                if(ThemeConfig.Instance.ImportLanguage != null && File.Exists(ThemeConfig.Instance.ImportLanguage))
                    savePath = ThemeConfig.Instance.ImportLanguage;
            }
            else
            {
                if (ThemeConfig.Instance.CurrentLanguage == "中文")
                    savePath = Associate.GetApplicationDirectory() + @"\Localizations\中文.xaml";
                else if (ThemeConfig.Instance.CurrentLanguage == "英文")
                    savePath = Associate.GetApplicationDirectory() + @"\Localizations\英文.xaml";
            }

            // The first merged dictionary with no Source, or with "localization" in its lowercased
            // path, is taken as the localization dictionary.
            ResourceDictionary? Lanzation = Application.Current.Resources.MergedDictionaries
            .Where(x => x.Source == null || x.Source.AbsolutePath.ToLower().Contains("localization"))
            .FirstOrDefault();

            // 在当前所有的ResourceDictionary中重新定位同样的ResourceDictionary
            int index = Application.Current.Resources.MergedDictionaries.IndexOf(Lanzation);
            // With no match, IndexOf returns -1, so, as with an empty path, saving is skipped,
            // though the main window's refresh after this block still runs.
            if (index != -1 && !string.IsNullOrEmpty(savePath))
            {
                // 删除原始的ResourceDictionary
                Application.Current.Resources.MergedDictionaries.Remove(Lanzation);
                try
                {
                    // 将ResourceDictionary保存到文件中
                    File.WriteAllText(savePath, newText);
                    // Reading the written file back yields a fresh dictionary; inserting it at the
                    // old index keeps its place in lookup order, where later merged dictionaries
                    // win.
                    using (FileStream fs = new FileStream(savePath, FileMode.Open))
                    {
                        // 通过复杂的这个XamlReader也是醉了，竟然不能Lodad文件
                        ResourceDictionary ret = (ResourceDictionary)XamlReader.Load(fs);
                        // 以合适的方式重新放回ResourceDictionary
                        Application.Current.Resources.MergedDictionaries.Insert(index, ret);
                    }
                }
                catch (Exception ex)
                {
                    // A failed write or read-back puts the removed dictionary back, so the app keeps
                    // its localized strings, and shows the error.
                    Application.Current.Resources.MergedDictionaries.Insert(index, Lanzation);
                    MessageBox.Show(ex.Message);
                    return;
                }
            }
      
            // 重新刷新所有用到本地化资源的控件
            Global.MainWin.RefreshAllResources();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // A null dictionary closes the window, and the following check keeps the rest from
            // running.
            if(Dic == null)
                Close();
            if (Dic != null)
            {
                // 使用一个明确的字符串排序方式来排序键名
                CultureInfo info = new CultureInfo("zh-cn");

                // Keys are sorted with a case-sensitive zh-cn comparer and then by length;
                // non-string keys are left out.
                foreach (var i in this.Dic.Keys.OfType<string>()
                                                .OrderBy(x => x, StringComparer.Create(info, false))
                                                .ThenBy(y => y.Length))
                {
                    if (i == null)
                        continue;

                    // A failure on one key is swallowed so the remaining keys still get controls;
                    // values of any type not matched below get no control.
                    try
                    {
                        var key = i;
                        var obj = Dic[key];

                        if (obj is SolidColorBrush brush)
                        {
                            var control = new PPTColorPicker();
                            control.ItemOrDataModel = i;
                            control.SetName(key);
                            control.SetValueEx(brush);
                            Models.Add(control);
                        }
                        else if (obj is double 浮点)
                        {
                            var control = new PPTTextBox();
                            control.ItemOrDataModel = i;
                            control.SetName(key);
                            control.SetValueEx(浮点);
                            Models.Add(control);
                        }
                        else if (obj is int 整数)
                        {
                            var control = new PPTTextBox();
                            control.ItemOrDataModel = i;
                            control.SetName(key);
                            control.SetValueEx(整数);
                            Models.Add(control);
                        }
                        else if (obj is string text)
                        {
                            var control = new PPTTextBox();
                            control.ItemOrDataModel = i;
                            control.SetName(key);
                            control.SetValueEx(text);
                            Models.Add(control);
                        }
                        else if (obj is Thickness thickness)
                        {
                            var control = new PPTTextBox();
                            control.ItemOrDataModel = i;
                            control.SetName(key);
                            control.SetValueEx(thickness);
                            Models.Add(control);
                        }
                        else if (obj is CornerRadius corner)
                        {
                            var control = new PPTTextBox();
                            control.ItemOrDataModel = i;
                            control.SetName(key);
                            control.SetValueEx(corner);
                            Models.Add(control);
                        }//颜色值Color
                        else if (obj is System.Windows.Media.Color color)
                        {
                            var control = new PPTColorPicker();
                            control.ItemOrDataModel = i;
                            control.SetName(key);
                            control.SetValueEx(color);
                            Models.Add(control);
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
            }
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the press handled stops it from travelling further before the drag starts.
            e.Handled = true;
            DragMove();
            // Once DragMove returns after the drag, a PreviewMouseLeftButtonUp with the same
            // device and timestamp is raised so handlers of that event still run.
            RaiseEvent(new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, MouseButton.Left) { RoutedEvent = PreviewMouseLeftButtonUpEvent });
        }
    }
}
