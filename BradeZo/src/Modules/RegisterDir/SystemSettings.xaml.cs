/*
 * Hosts a settings window whose menu buttons swap settings pages into Container. Before each swap,
 * the current page's Apply runs. Window_Loaded clones ThemeConfig.Instance into Config.
 * Apply_Click then either commits Config, clears cached update data and applies theme and
 * language, or, in register mode, posts the account credentials and serial to a remote service.
 * Register() enters that mode: it disables the other pages, hides the exit controls and opens the
 * account page, and Close_Click does nothing until the server accepts the registration.
 */
using BradeZo.Dispatch;
using BradeZo.Model;
using BradeZo.Modules.Settings;
using BradeZo.PublicAPI;
using BradeZo.UControl;
using BradeZo.Viewer.View;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ButtonBase = System.Windows.Controls.Primitives.ButtonBase;
using MessageBox = System.Windows.MessageBox;

namespace BradeZo.Modules.RegisterDir
{
    /// <summary>
    /// SystemSettings.xaml 的交互逻辑
    /// </summary>
    public partial class SystemSettings : Window
    {
        public ThemeConfig Config { get; set; }

        /// <summary>
        /// True while in register mode. It blocks Close_Click and routes Apply_Click to the online
        /// registration branch, and it is cleared only when the server reports success.
        /// </summary>
        private bool register = false;
        /// <summary>
        /// Lets the caller learn, after the window closes, whether the online registration was
        /// accepted.
        /// </summary>
        public bool RegisterSuccess { get; set; } = false;
        /// <summary>
        /// The page currently shown in Container; null until Menu_Click first runs.
        /// </summary>
        private ISettingsChild child = null;

        private System.Windows.Media.Brush SelecttedColor = CoreHelper.ToBrush("#2d74ba");
        private System.Windows.Media.Brush SelecttedForeColor = CoreHelper.ToBrush("#FFFFFF");
        /// <summary>
        /// The highlighted menu button, whose colors are reset when another button is chosen.
        /// </summary>
        private FButton selecttedFtn = null;
        public SystemSettings()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Menu_Click is called directly, so the account page is shown and highlighted without a
        /// click, before register mode is switched on.
        /// </summary>
        public void Register()
        {
            this.Btn_Update.IsEnabled = false;
            this.Btn_Languages.IsEnabled = false;
            this.Btn_Themes.IsEnabled = false;
            this.Btn_Display.IsEnabled = false;

            this.ExitButton.Visibility = Visibility.Collapsed;
            this.Btn_CloseEx.Visibility = Visibility.Collapsed;

            this.Menu_Click(Btn_Account, new RoutedEventArgs());
            register = true;
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            if(register) return;
            this.Close();
        }
        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            // The current page applies its changes before either branch reads the configuration.
            if (child != null) child.Apply();
            if(!register)
            {
                // A change of update source or of DisableUpdate empties update_info\Remote so
                // nothing kept under the old setting remains. Any file error is swallowed and the
                // save continues.
                if (Config.UpdateSource != ThemeConfig.Instance.UpdateSource || Config.DisableUpdate != ThemeConfig.Instance.DisableUpdate)
                {
                    try
                    {
                        System.IO.DirectoryInfo updateInfo = new System.IO.DirectoryInfo(Associate.GetApplicationDirectory() +  "\\update_info\\Remote");
                        foreach (System.IO.FileInfo f in updateInfo.EnumerateFiles())
                        {
                            f.Delete();
                        }
                        foreach (System.IO.DirectoryInfo d in updateInfo.EnumerateDirectories())
                        {
                            d.Delete(true);
                        }
                    } catch ( Exception ) { }

                }

                // Config is copied into the shared instance and saved before themes and languages
                // are applied. The second Save at the end stores the paths rewritten by the moves
                // below.
                ThemeConfig.Instance.CopyFrom(Config);
                ThemeConfig.Instance.Save();
                
                MessageBox.Show(CoreHelper.Map("配置成功有些配置将在重启后生效"));

                // 将引用移动到程序运行目录
                if (ThemeConfig.Instance.UseImportTheme)
                {
                    // An imported theme file is moved, not copied, into Temp\Themes under the
                    // application directory, and the stored path is repointed there. A missing
                    // file leaves the theme unchanged.
                    if (System.IO.File.Exists(ThemeConfig.Instance.ImportTheme))
                    {
                        var fn = System.IO.Path.GetFileName(ThemeConfig.Instance.ImportTheme);
                        System.IO.File.Move(ThemeConfig.Instance.ImportTheme, Associate.GetApplicationDirectory() + "\\Temp\\Themes\\" + fn);
                        ThemeConfig.Instance.ImportTheme = Associate.GetApplicationDirectory() + "\\Temp\\Themes\\" + fn;
                        Global.MainWin.ChangeTheme(ThemeConfig.Instance.ImportTheme);
                    }
                }
                else
                {
                    // Only the two built-in names map to theme files; any other CurrentTheme
                    // leaves the current theme in place.
                    if (ThemeConfig.Instance.CurrentTheme == "明亮") Global.MainWin.ChangeTheme( Associate.GetApplicationDirectory() +  "\\Themes\\明亮.xaml");
                    else if (ThemeConfig.Instance.CurrentTheme == "灰暗") Global.MainWin.ChangeTheme( Associate.GetApplicationDirectory() +  "\\Themes\\灰暗.xaml");

                }

                if (ThemeConfig.Instance.UseImportLanguage)
                {
                    // Imported language files are handled like themes: moved into
                    // Temp\Localizations and the stored path repointed before loading.
                    if (System.IO.File.Exists(ThemeConfig.Instance.ImportLanguage))
                    {
                        var fn = System.IO.Path.GetFileName(ThemeConfig.Instance.ImportLanguage);
                        System.IO.File.Move(ThemeConfig.Instance.ImportLanguage, Associate.GetApplicationDirectory() +  "\\Temp\\Localizations\\" + fn);
                        ThemeConfig.Instance.ImportLanguage = Associate.GetApplicationDirectory() +  "\\Temp\\Localizations\\" + fn;
                        Global.MainWin.ChangeLocalization(ThemeConfig.Instance.ImportLanguage);
                    }
                }
                else
                {
                    if (ThemeConfig.Instance.CurrentLanguage == "中文") Global.MainWin.ChangeLocalization(Associate.GetApplicationDirectory() +  "\\Localizations\\中文.xaml");
                    else if (ThemeConfig.Instance.CurrentLanguage == "英文") Global.MainWin.ChangeLocalization(Associate.GetApplicationDirectory() +  "\\Localizations\\英文.xaml");
                }
                ThemeConfig.Instance.Save();
                // Asks the main window to lay itself out again after its theme and language
                // resources may have changed.
                Global.MainWin.InvalidateArrange();


                this.Close();
            }
            else
            {
                // In register mode, Config is copied into the shared instance without saving, so
                // the request below reads AccountName and Password from it.
                ThemeConfig.Instance.CopyFrom(Config);
                Settings.Settings_Account w = child as Settings.Settings_Account;
                if(w != null)
                {
                    // The request is sent only when the account page reports a successful login;
                    // otherwise Apply does nothing more.
                    if (w.LoginSuccess)
                    {
                        var obj = new Newtonsoft.Json.Linq.JObject();
                        obj.Add(new Newtonsoft.Json.Linq.JProperty("userName", ThemeConfig.Instance.AccountName));
                        obj.Add(new Newtonsoft.Json.Linq.JProperty("password", ThemeConfig.Instance.Password));
                        obj.Add(new Newtonsoft.Json.Linq.JProperty("registerCode", Global.Instance.SN));


                        // The body is a compact JSON object with userName, password and
                        // registerCode, the last being the serial held in Global.Instance.SN. An
                        // error response is ignored.
                        HttpTool.ajax(new AJAX()
                        {
                            type = "POST",
                            contentType = "application/json",
                            url = "https://oa.vendor-portal.example/Leaf2/BackEnd/Leaf2BE.php?fn=registerOneEvaluation&XDEBUG_SESSION_START=11600",
                            data = obj.ToString(Newtonsoft.Json.Formatting.None),
                            successWhole = (string responseStr, System.Net.HttpWebResponse response) =>
                            {
                                try
                                {
                                    var r = Newtonsoft.Json.Linq.JObject.Parse(responseStr);
                                    // A true result clears register, sets RegisterSuccess and
                                    // closes the window on the UI thread. A false result shows the
                                    // server's message. Parse errors are swallowed, and the window
                                    // stays open.
                                    if (r["result"].ToObject<bool>())
                                    {
                                        ThreadInvoker.Instance.RunByUiThread(() =>
                                        {
                                            register = false;
                                            this.RegisterSuccess = true;
                                            this.Close();
                                        });
                                    }
                                    else
                                    {
                                        MessageBox.Show(r["message"].ToString());
                                    }
                                }
                                catch { }
                            },
                            errorWhole = (string responseStr, System.Net.HttpWebResponse response) =>
                            {
                            }
                        });
                    }
                }
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {

        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Config starts as a clone, so edits stay apart from ThemeConfig.Instance until
            // Apply_Click copies them back. Apply_Click relies on this having run.
            this.Config = ThemeConfig.Instance.Clone();
        }

        private void Border_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The press is marked handled and the window dragged. DragMove returns once the button
            // is released, and a left-button-up event is then raised so handlers of that event
            // still see the release.
            e.Handled = true;
            DragMove();

            base.RaiseEvent(new System.Windows.Input.MouseButtonEventArgs(e.MouseDevice, e.Timestamp, System.Windows.Input.MouseButton.Left)
            {
                RoutedEvent = MouseLeftButtonUpEvent
            });
        }

        /// <summary>
        /// Switches pages: the old button is unhighlighted, the old page applies its changes, and a
        /// new page is chosen by a word contained in the clicked button's name.
        /// </summary>
        public void Menu_Click(object sender, RoutedEventArgs e)
        {
            FButton btn = sender as FButton;
            if (selecttedFtn != null)
            {
                // The old button takes the clicked button's foreground before that button is
                // recolored below, which restores the unselected look.
                selecttedFtn.Foreground = btn.Foreground;
                selecttedFtn.Background = System.Windows.Media.Brushes.Transparent;
            }
            if (Container.Child != null)
            {
                Container.Child = null;
            }
            if (child != null) child.Apply();

            selecttedFtn = (btn);

            selecttedFtn.Background = SelecttedColor;
            selecttedFtn.Foreground = SelecttedForeColor;

            // Names are matched with Contains in this order, so a name containing none of these
            // words reattaches the previous page object.
            if (selecttedFtn.Name.Contains("Update"))
            {
                child = new Settings.Settings_Update();
            }
            else if (selecttedFtn.Name.Contains("Languages"))
            {
                child = new Settings.Settings_Languages();
            }
            else if (selecttedFtn.Name.Contains("Account"))
            {
                child = new Settings.Settings_Account();
            }
            else if (selecttedFtn.Name.Contains("Themes"))
            {
                child = new Settings.Settings_Themes();
            }
            else if (selecttedFtn.Name.Contains("Display"))
            {
                child = new Settings.Settings_Display();
            }
            child.Parent = this;
            Container.Child = child as UserControl;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
