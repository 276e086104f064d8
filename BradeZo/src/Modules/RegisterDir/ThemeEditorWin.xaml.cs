/*
 * Edits a theme ResourceDictionary supplied by the caller. On load, the window fills its option
 * checkboxes from ThemeConfig.Instance and shows the logo. It also adds one editor row to
 * StackList for each string key whose value is a brush, color, number, string, Thickness or
 * CornerRadius. Apply copies the rows back into Dic and writes Dic as formatted XAML to the theme
 * file chosen by ThemeConfig. It then reloads that file into the application's merged dictionaries
 * at the old slot and saves the checkbox flags. The logo handlers keep the key "Logo文件地址" in Dic,
 * the preview image and the main window's logo in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using Newtonsoft.Json;
using System.IO;
using System.Linq.Expressions;
using System.Globalization;
using BradeZo.Dispatch.PPT;
using BradeZo.Items;
using System.Xml.Linq;
using System.Windows.Input;
using System.Security.Policy;

namespace BradeZo.Modules.RegisterDir
{
    /// <summary>
    /// ThemeEditorWin.xaml 的交互逻辑
    /// </summary>
    public partial class ThemeEditorWin : Window
    {
        /// <summary>
        /// Set once by the constructor and shared by every handler; a null Dic makes Apply and
        /// upload return at once.
        /// </summary>
        public ResourceDictionary Dic { get; set; }
        /// <summary>
        /// Live view of StackList.Children; Apply casts each child to IPPTBase, so only such
        /// editors may be added here.
        /// </summary>
        public UIElementCollection Models => StackList.Children;
        public ThemeEditorWin(ResourceDictionary dic)
        {
            InitializeComponent();
            Dic = dic;
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        bool success = false;
        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            if (Dic == null) return;
            foreach (var m in Models)
            {
                IPPTBase p = m as IPPTBase;
                // ItemOrDataModel holds the key the row was built from, and the current entry's
                // type tells GetValueEx what type to produce.
                object model = Dic[p.ItemOrDataModel];
                object value = p.GetValueEx(model.GetType());
                // A null result leaves the entry as it is, and a result that is the same object is
                // not reassigned.
                if (value != null && value != model)
                {
                    Dic[p.ItemOrDataModel] = value;
                }
            }
            var xaml = XamlWriter.Save(Dic);
            // Parsing and printing through XDocument re-indents the single-line output of
            // XamlWriter before it is written.
            var xamlFormat = XDocument.Parse(xaml).ToString();

            string filename = "";
            // If an imported theme is set but its file does not exist, or the current theme
            // matches neither named file, filename stays empty.
            if (ThemeConfig.Instance.UseImportTheme)
            {
                if (ThemeConfig.Instance.ImportTheme != null && File.Exists(ThemeConfig.Instance.ImportTheme)) filename = ThemeConfig.Instance.ImportTheme;
            }
            else
            {
                if (ThemeConfig.Instance.CurrentTheme == "明亮")
                    filename = Associate.GetApplicationDirectory() + "\\Themes\\明亮.xaml";
                else if (ThemeConfig.Instance.CurrentTheme == "灰暗")
                    filename = Associate.GetApplicationDirectory() + "\\Themes\\灰暗.xaml";
            }
            // Takes the first merged dictionary that has no Source or whose path contains
            // "DarkTheme" or, in any case, "theme". Its index is the slot the rewritten theme goes
            // back into.
            var originDic = Application.Current.Resources.MergedDictionaries.Where(x => x.Source == null || x.Source.AbsolutePath.Contains("DarkTheme") || x.Source.AbsolutePath.ToLower().Contains("theme")).FirstOrDefault();
            int index = Application.Current.Resources.MergedDictionaries.IndexOf(originDic);
            // With no match or no target file, nothing is written or reloaded; only the
            // ThemeConfig flags below are saved.
            if (index != -1 && !string.IsNullOrEmpty(filename))
            {
                // Merged dictionaries that come later override earlier ones, so reinserting at the
                // same index keeps the theme's precedence.
                Application.Current.Resources.MergedDictionaries.Remove(originDic);
                try
                {
                    File.WriteAllText(filename, xamlFormat);
                    // The inserted dictionary is parsed again from the file just written, so the
                    // application uses what is on disk, not Dic itself.
                    using (var fs = new System.IO.FileStream(filename, System.IO.FileMode.Open))
                    {
                        var ResourceDictionary = (ResourceDictionary)XamlReader.Load(fs);
                        Application.Current.Resources.MergedDictionaries.Insert(index, ResourceDictionary);
                    }
                }
                catch (Exception ex)
                {
                    // A failed write or read-back puts the removed theme back, and shows the error.
                    Application.Current.Resources.MergedDictionaries.Insert(index, originDic);
                    MessageBox.Show(ex.Message);
                }
                // Runs after a success or a caught failure, as long as a dictionary and a file
                // name were found.
                Model.Global.MainWin.RefreshAllResources();
            }
            // The flags below are saved even when no theme file was written.
            if (Items.Common.FindChild<TextBox>(CB_CompileReplace) != null) 
                ThemeConfig.Instance.CompileReplace = Items.Common.FindChild<TextBox>(CB_CompileReplace).Text;
            ThemeConfig.Instance.NotShowBradeZo = Items.Common.FindChild<CheckBox>(CB_NotShowBradeZo).IsChecked.Value;
            ThemeConfig.Instance.NotShowQRCode = Items.Common.FindChild<CheckBox>(CB_NotShowQRCode).IsChecked.Value;
            ThemeConfig.Instance.NotShowWMS = Items.Common.FindChild<CheckBox>(CB_NotShowWMS).IsChecked.Value;
            ThemeConfig.Instance.NotShow3D = Items.Common.FindChild<CheckBox>(CB_NotShow3D).IsChecked.Value;
            ThemeConfig.Instance.NotShowUpdate = Items.Common.FindChild<CheckBox>(CB_NotShowUpdate).IsChecked.Value;
            ThemeConfig.Instance.NotShowLowCode = Items.Common.FindChild<CheckBox>(CB_NotShowLowCode).IsChecked.Value;
            ThemeConfig.Instance.NotShowTooltip = Items.Common.FindChild<CheckBox>(CB_NotShowTooltip).IsChecked.Value;
            ThemeConfig.Instance.NotShowVideosWall = Items.Common.FindChild<CheckBox>(CB_NotShowVideosWall).IsChecked.Value;
            ThemeConfig.Instance.NotShowUpCloud = Items.Common.FindChild<CheckBox>(CB_NotShowUpCloud).IsChecked.Value;
            ThemeConfig.Instance.NotShowGit = Items.Common.FindChild<CheckBox>(CB_NotShowGit).IsChecked.Value;
            ThemeConfig.Instance.NotShowRecord = Items.Common.FindChild<CheckBox>(CB_NotShowRecord).IsChecked.Value;
            ThemeConfig.Instance.NotShowOperateHistory = Items.Common.FindChild<CheckBox>(CB_NotShowOperateHistory).IsChecked.Value;
            ThemeConfig.Instance.Save();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        /// <summary>
        /// The checkboxes are filled before the editor rows are built. The rows then show the
        /// dictionary as it was passed in.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Close does not stop this method; the later key listing is skipped by its own null
            // check.
            if (Dic == null) Close();
            Items.Common.FindChild<CheckBox>(CB_NotShowBradeZo).IsChecked = ThemeConfig.Instance.NotShowBradeZo;
            Items.Common.FindChild<CheckBox>(CB_NotShowQRCode).IsChecked = ThemeConfig.Instance.NotShowQRCode;
            Items.Common.FindChild<CheckBox>(CB_NotShowVideosWall).IsChecked = ThemeConfig.Instance.NotShowVideosWall;
            Items.Common.FindChild<CheckBox>(CB_NotShowWMS).IsChecked = ThemeConfig.Instance.NotShowWMS;
            Items.Common.FindChild<CheckBox>(CB_NotShow3D).IsChecked = ThemeConfig.Instance.NotShow3D;
            Items.Common.FindChild<CheckBox>(CB_NotShowUpdate).IsChecked = ThemeConfig.Instance.NotShowUpdate;
            Items.Common.FindChild<CheckBox>(CB_NotShowLowCode).IsChecked = ThemeConfig.Instance.NotShowLowCode;
            Items.Common.FindChild<CheckBox>(CB_NotShowTooltip).IsChecked = ThemeConfig.Instance.NotShowTooltip;
            Items.Common.FindChild<CheckBox>(CB_NotShowUpCloud).IsChecked = ThemeConfig.Instance.NotShowUpCloud;
            Items.Common.FindChild<CheckBox>(CB_NotShowGit).IsChecked = ThemeConfig.Instance.NotShowGit;
            Items.Common.FindChild<CheckBox>(CB_NotShowRecord).IsChecked = ThemeConfig.Instance.NotShowRecord;
            Items.Common.FindChild<CheckBox>(CB_NotShowOperateHistory).IsChecked = ThemeConfig.Instance.NotShowOperateHistory;
            if (Items.Common.FindChild<TextBox>(CB_CompileReplace) != null)
                Items.Common.FindChild<TextBox>(CB_CompileReplace).Text = ThemeConfig.Instance.CompileReplace;
            try
            {
                // Only the file name of the stored path is kept and looked for in the application
                // directory, where the upload handler copies logos. Any failure, such as a missing
                // key or file, is swallowed and leaves the preview empty.
                string path = Dic["Logo文件地址"] as string;
                string filename = System.IO.Path.GetFileName(path);
                string local = Associate.GetApplicationDirectory() + "\\" + filename;
                ImageSource imageSource = Viewer.View.Controls.PictureView.PathToImageSrc(local);
                TB_Image.Source = imageSource;
                // Pushes the same image to the main window so its logo matches the preview.
                Model.Global.MainWin.SetLogImage(imageSource);
            }
            catch { }

            if (Dic != null)
            {
                CultureInfo culture = new CultureInfo("zh-cn");
                // Only string keys are listed, so entries keyed by a type are not editable. Keys
                // are sorted with a case-sensitive zh-cn comparer, and the length is used only to
                // break ties.
                var keyData = Dic.Keys.OfType<string>().OrderBy(x => x, StringComparer.Create(culture, false)).ThenBy(y => y.Length);
                foreach (var key in keyData)
                {
                    if (key == null) continue;
                    try
                    {
                        var val = key;
                        object data = Dic[val];
                        // SolidColorBrush and Color values get a color picker, and double, int,
                        // string, Thickness and CornerRadius get a text box. Entries of any other
                        // type get no row, so Apply never changes them.
                        if (data is SolidColorBrush b)
                        {
                            PPTColorPicker picker = new PPTColorPicker();
                            picker.ItemOrDataModel = key;
                            picker.SetName(val);
                            picker.SetValueEx(b);
                            Models.Add(picker);
                        }
                        else if (data is double dou)
                        {
                            PPTTextBox picker = new PPTTextBox();
                            picker.ItemOrDataModel = key;
                            picker.SetName(val);
                            picker.SetValueEx(dou);
                            Models.Add(picker);
                        }
                        else if (data is int i)
                        {
                            PPTTextBox picker = new PPTTextBox();
                            picker.ItemOrDataModel = key;
                            picker.SetName(val);
                            picker.SetValueEx(i);
                            Models.Add(picker);
                        }
                        else if (data is string s)
                        {
                            PPTTextBox picker = new PPTTextBox();
                            picker.ItemOrDataModel = key;
                            picker.SetName(val);
                            picker.SetValueEx(s);
                            Models.Add(picker);
                        }
                        else if (data is Thickness thick)
                        {
                            PPTTextBox picker = new PPTTextBox();
                            picker.ItemOrDataModel = key;
                            picker.SetName(val);
                            picker.SetValueEx(thick);
                            Models.Add(picker);
                        }
                        else if (data is CornerRadius corner)
                        {
                            PPTTextBox picker = new PPTTextBox();
                            picker.ItemOrDataModel = key;
                            picker.SetName(val);
                            picker.SetValueEx(corner);
                            Models.Add(picker);
                        }
                        else if (data is Color color)
                        {
                            PPTColorPicker picker = new PPTColorPicker();
                            picker.ItemOrDataModel = key;
                            picker.SetName(val);
                            picker.SetValueEx(color);
                            Models.Add(picker);
                        }
                    }
                    catch (System.Exception) { }
                }
            }
        }

        /// <summary>
        /// Lets the user drag the window by this border. After DragMove returns, a left-button-up
        /// event is raised on the window so handlers waiting for the release still run.
        /// </summary>
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            DragMove();
            RaiseEvent(new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, MouseButton.Left) { RoutedEvent = MouseLeftButtonUpEvent });
        }

        private void UploadImage_Click(object sender, RoutedEventArgs e)
        {
            if (Dic == null) return;
            System.Windows.Forms.OpenFileDialog openFile = new System.Windows.Forms.OpenFileDialog();
            openFile.Title = "文件打开路径";
            openFile.Filter = "图片文件 (*.jpg, *.jpeg, *.jpe, *.jfif, *.png) | *.jpg; *.jpeg; *.jpe; *.jfif; *.png;";
            openFile.AddExtension = true;
            if (openFile.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string path = openFile.FileName;
                if (File.Exists(path))
                {
                    try
                    {
                        if (File.Exists(path))
                        {
                            // Drops the shown image, forces a collection and finalizers, and
                            // pauses briefly. File.Copy may then overwrite the Logo file that the
                            // image was read from.
                            TB_Image.Source = null;
                            GC.Collect();
                            GC.WaitForPendingFinalizers();
                            System.Threading.Thread.Sleep(100);
                            string type = System.IO.Path.GetExtension(path);
                            // The copy is named Logo plus the source extension, so picking "a.png"
                            // yields "Logo.png" in the application directory. Choosing a picture
                            // with the same extension replaces the previous copy.
                            string local = Associate.GetApplicationDirectory() + "\\Logo" + type;
                            File.Copy(path, local, true);
                            Dic["Logo文件地址"] = local;
                            // The row for the logo key is updated too. Otherwise Apply would write
                            // the row's old path back over the new one in Dic.
                            var b = Models.OfType<IPPTBase>().Where(x => x.Name == "Logo文件地址").FirstOrDefault();
                            if (b != null) b.SetValueEx(local);
                            var imageSource = Viewer.View.Controls.PictureView.PathToImageSrc(local);
                            TB_Image.Source = imageSource;
                        }
                    }
                    catch (System.Exception) { }
                }
            }
        }

        /// <summary>
        /// Sets the key to an empty string instead of removing it, so the entry keeps its string
        /// type. Clears both the preview and the main window's logo.
        /// </summary>
        private void ClearImage_Click(object sender, RoutedEventArgs e)
        {
            Dic["Logo文件地址"] = "";
            TB_Image.Source = null;
            Model.Global.MainWin.ClearLogImage();
        }
    }
}
