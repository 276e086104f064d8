/*
 * Main window of the application. The constructor prepares folders and applies the configured
 * language, and Window_Loaded sizes the window to the work area, hooks the keyboard and runs a
 * fixed chain of singleton initializers. It then applies the theme, opens any requested project
 * and starts a loop that pushes global flags to TransferGlobalProperty once per second. The
 * Active* methods switch five content areas and share the static tab brushes. IDockItem controls
 * move between three dock StackPanels and floating DockWindows, and ShowWindow and CloseWindow
 * keep one tracked instance per type in properties of DataModel.model.
 */
using SkiaSharp.Views.WPF;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Collections;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Diagnostics;
using BradeZo.Windows;
using BradeZo.Page.KeyHandler;
using System.Reflection;
using System.Linq;
using BradeZo.Viewer.View;
using BradeZo.Model;
using Newtonsoft.Json.Linq;
using BradeZo.UControl;
using System.Windows.Threading;
using Color = System.Windows.Media.Color;
using Window = System.Windows.Window;
using System.Collections.Specialized;
using System.Threading.Tasks;
using BradeZo.Modules.ScriptEditor;

namespace BradeZo
{
    public partial class MainWindow : System.Windows.Window
    {
        /// <summary>
        /// Tab brushes shared by the Active* methods and the tab hover handlers. unselectColor and
        /// mouseLeaveBorderColor are overwritten from theme resources by RefreshAllResources and by
        /// every Active* call, so these hex values hold only until the first theme or tab refresh.
        /// selecttedColor and mouseOnBorderColor are never reassigned in this class, so they keep
        /// their initial values.
        /// </summary>
        public static System.Windows.Media.Brush unselectColor = CoreHelper.ToBrush("#404040");
        public static System.Windows.Media.Brush selecttedColor = CoreHelper.ToBrush("#6755C9");
        public static System.Windows.Media.Brush mouseLeaveBorderColor = CoreHelper.ToBrush("#282828");
        public static System.Windows.Media.Brush mouseOnBorderColor = CoreHelper.ToBrush("#FF9200");
        /// <summary>
        /// Global low-level keyboard hook, created in Window_Loaded. It is null before the window
        /// loads, so HookKeyBoard and UnHookKeyBoard do nothing when called earlier.
        /// </summary>
        private BradeZo.Page.KeyHandler.LowLevelKeyboardListener listener;

        /// <summary>
        /// Selects which attach indicator ShowAttachBorder makes visible. None, like any value
        /// other than Left, Right or Bottom, hides all three indicators.
        /// </summary>
        public enum ShowAttachBorderEnum : int
        {
            Left = 0,
            Right = 1,
            Bottom = 2,
            None = 3,
        }

        /// <summary>
        /// The config and language are applied before InitializeComponent, so the chosen
        /// localization dictionary is already merged into the application resources when the
        /// window's XAML is loaded. The window registers itself as DataModel.mainWin only after its
        /// named controls exist.
        /// </summary>
        public MainWindow()
        {
            // The four working folders are created only when missing. CreateDirectory also creates
            // the Temp parent folder when the Temp subfolders are requested first.
            if(!Directory.Exists(Associate.GetApplicationDirectory() + "\\Themes"))
            {
                Directory.CreateDirectory(Associate.GetApplicationDirectory() + "\\Themes");
            }
            if (!Directory.Exists(Associate.GetApplicationDirectory() + "\\Localizations"))
            {
                Directory.CreateDirectory(Associate.GetApplicationDirectory() + "\\Localizations");
            }
            if (!Directory.Exists(Associate.GetApplicationDirectory() + "\\Temp\\Themes"))
            {
                Directory.CreateDirectory(Associate.GetApplicationDirectory() + "\\Temp\\Themes");
            }
            if (!Directory.Exists(Associate.GetApplicationDirectory() + "\\Temp\\Localizations"))
            {
                Directory.CreateDirectory(Associate.GetApplicationDirectory() + "\\Temp\\Localizations");
            }


            // When the config file is absent, ThemeConfig.Instance?.Save() is expected to write
            // it. ReadAllText sits before the try, so only the parsing and the applying of
            // settings are guarded.
            string configThemePath = Associate.GetApplicationDirectory() + "\\themesConfig.ini";
            if (!File.Exists(configThemePath))
            {
                BradeZo.Modules.RegisterDir.ThemeConfig.Instance?.Save();
            }
            string text = File.ReadAllText(configThemePath);
            // Any exception while parsing or applying the settings is swallowed. Language, title
            // and update text then stay at their defaults, and InitializeComponent still runs.
            try
            {
                JObject parent = JObject.Parse(text);
                BradeZo.Modules.RegisterDir.ThemeConfig.Instance.Load(parent);

                // An imported language file takes precedence over the built-in choice, but it is
                // applied only if the file exists. When it is missing, no language change is made
                // at all, and there is no fallback to CurrentLanguage.
                if (BradeZo.Modules.RegisterDir.ThemeConfig.Instance.UseImportLanguage)
                {
                    if (File.Exists(BradeZo.Modules.RegisterDir.ThemeConfig.Instance.ImportLanguage))
                        ChangeLocalization(BradeZo.Modules.RegisterDir.ThemeConfig.Instance.ImportLanguage);
                }
                else
                {
                    // CurrentLanguage is compared with two built-in names, each mapping to a .xaml
                    // file of the same name under Localizations. Any other value leaves the
                    // current localization dictionary in place.
                    if (BradeZo.Modules.RegisterDir.ThemeConfig.Instance.CurrentLanguage == "中文")
                        ChangeLocalization(Associate.GetApplicationDirectory() + "\\Localizations\\中文.xaml");
                    else if (BradeZo.Modules.RegisterDir.ThemeConfig.Instance.CurrentLanguage == "英文")
                        ChangeLocalization(Associate.GetApplicationDirectory() + "\\Localizations\\英文.xaml");
                }

                // Example: with NotShowBradeZo set, the title is just the version string.
                // Otherwise the version follows "BradeZo AMHS ".
                BradeZo.Model.Global.Instance.WindowsTitle = (BradeZo.Modules.RegisterDir.ThemeConfig.Instance.NotShowBradeZo ? "" :"BradeZo AMHS ") + BradeZo.Model.Global.Version;

                // Records the running version under the key "Version" through LHelper.Write.
                BradeZo.Modules.LikeRedis.LHelper.Write("Version", Global.Version, "");

                // With updates disabled, the update status text is replaced by the message passed
                // through CoreHelper.Map.
                if (BradeZo.Modules.RegisterDir.ThemeConfig.Instance.DisableUpdate)
                    BradeZo.Modules.Update.UpdateProcess.Instance.UpdateString = CoreHelper.Map("关闭更新功能!");
            }
            catch 
            { 
            }
            
            // InitializeComponent must run before DataModel.mainWin is set. Handlers in this class
            // reach the window through DataModel.mainWin and touch its named controls.
            InitializeComponent();
            BradeZo.Model.DataModel.mainWin = this;
        }

        /// <summary>
        /// async void Loaded handler. The only await is Register.Instance.Init, so everything after
        /// that line runs once registration finishes. It resumes on the UI thread through WPF's
        /// synchronization context, which the control access further down relies on.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The window is sized to the work area by hand instead of WindowState.Maximized.
            // Btn_Max_Click's saved bounds start as these same values.
            this.Left = System.Windows.SystemParameters.WorkArea.Left;
            this.Top = System.Windows.SystemParameters.WorkArea.Top;
            this.Height = System.Windows.SystemParameters.WorkArea.Height;
            this.Width = System.Windows.SystemParameters.WorkArea.Width;
            
            // Global.MainWin is assigned here, later than DataModel.mainWin, which is set in the
            // constructor. Code using Global.MainWin sees null until the window has loaded.
            BradeZo.Model.Global.MainWin = this;
            // Called from the Loaded handler, so InitDispatcher runs on the UI thread.
            BradeZo.Dispatch.ThreadInvoker.Instance.InitDispatcher();
            // 启动全局键盘监听
            this.listener = new BradeZo.Page.KeyHandler.LowLevelKeyboardListener();
            // Each key seen by the global hook reaches KeyHandlerListener_OnKeyPressed. That
            // method handles the Alt+digit tab shortcuts itself and forwards all other keys
            // through HookKeyDown.
            this.listener.OnKeyPressed += new EventHandler<BradeZo.Page.KeyHandler.KeyPressedArgs>(KeyHandlerListener_OnKeyPressed);
            // 启动钩子键盘
            if (this.listener != null)
            {
                // Unhooking before hooking, the same order HookKeyBoard uses, makes the hook call
                // start from an unhooked listener.
                this.listener.UnHookKeyboard();
                this.listener.HookKeyboard();
            }

            // Both branches end with AssociateReal. When no association is detected, any earlier
            // association is removed first and then registered again.
            if (Associate.IsAssociated())
                Associate.AssociateReal();
            else
            {
                //先移除
                Associate.AssociateRemove();
                Associate.AssociateReal();
            }
            // Reads HttpServer.Instance at this point of startup, so any construction work of that
            // singleton happens before the remaining initializers.
            var wbServer= PublicAPI.WebHttp.HttpServer.Instance; 

            Global.Instance.Init();
            // Changes to CommuEntitys are mirrored into AllCommus by
            // CommuEntitys_CollectionChanged. The handler is attached after Global.Instance.Init,
            // so items added before this line are not mirrored by it.
            Global.Instance.CommuEntitys.CollectionChanged += CommuEntitys_CollectionChanged;
            // Registration is awaited before anything that depends on it. If RegNotThrough is set,
            // Shutdown is requested, but this handler keeps running the rest of the startup
            // sequence after that call returns.
            await Modules.RegisterDir.Register.Instance.Init();
            Modules.GitDir.git.Instance.Init();
            Modules.GitDir.Windows.GitProjectDirMapping.Instance.Init();
            Model.API.InitStatistic();
            if (Modules.RegisterDir.Register.Instance.RegNotThrough)
                System.Windows.Application.Current?.Shutdown();
            // The following initializers run one after another on the UI thread in the order
            // written. Recovery runs after LRedis init and before ConfigModel loads, and the data
            // center comes up before the collections that follow it.
            BradeZo.Modules.LikeRedis.LRedis.Instance.Init();
            Model.API.Recovery();
            BradeZo.Model.ConfigModel.Instance.Load();
            Global.Instance.InitDataCenter();
            BradeZo.Items.MovementModuleGlobal.Instance.Init();
            Modules.Database.AllData.Instance.SystemInit();
            BradeZo.Items.RouteAPICollection.Instance.Init();
            BradeZo.Modules.Warning.ScreenWarningCollection.Instance.Init();
            BradeZo.Modules.Property.GlobalPropertyCollection.Instance.Init();
            DotInfoCollection.Instance.Init();
            Modules.ElevatorDir.ElevatorConfigCollection.Instance.Init();
            Items.CargoInfoCollection.Instance.Init();
            Modules.Solar.TrackTypes.Instance.Init();
            Modules.UndoRedo.UnRedo.Instance.Init();
            Modules.Solar.RailTypes.Instance.Init();
            Modules.Castle.WorkFlowHelper.DefaultTempleteFactory();
            Modules.FrpClient.frpc.Instance.Init();
            Model.API.DataLockerCollection.Instance.Init();
            Modules.ConfigCenter.ConfigType.InitStatic();
            Modules.Update.UpdateProcess.Instance.Process();
            // PCLoaderGlobal is disposed only after every initializer above has run.
            Global.Instance.PCLoaderGlobal.Dispose();
            Items.DecisionHelper.InitMovements();
            // Reading Instance makes sure the device monitor collection singleton has been
            // constructed during startup.
            Modules.Information.DeviceMonitorCollection deviceCollection = Modules.Information.DeviceMonitorCollection.Instance;
            ctrl_Script.HideHeader();


            // All five tab borders share the same hover, leave and press handlers.
            // Tab_Map_MouseDown picks the area to show from the Border's Name, so each tab's Name
            // must match one of the strings tested there.
            Tab_Map.MouseMove += this.Tab_Map_MouseMove;
            Tab_LowCode.MouseMove += this.Tab_Map_MouseMove;
            Tab_Script.MouseMove += this.Tab_Map_MouseMove;
            Tab_BS.MouseMove += this.Tab_Map_MouseMove;
            Tab_VideosWall.MouseMove += this.Tab_Map_MouseMove;

            Tab_Map.MouseLeave += this.Tab_Map_MouseLeave;
            Tab_LowCode.MouseLeave += this.Tab_Map_MouseLeave;
            Tab_Script.MouseLeave += this.Tab_Map_MouseLeave;
            Tab_BS.MouseLeave += this.Tab_Map_MouseLeave;
            Tab_VideosWall.MouseLeave += this.Tab_Map_MouseLeave;

            Tab_Map.MouseDown += this.Tab_Map_MouseDown;
            Tab_LowCode.MouseDown += this.Tab_Map_MouseDown;
            Tab_Script.MouseDown += this.Tab_Map_MouseDown;
            Tab_BS.MouseDown += this.Tab_Map_MouseDown;
            Tab_VideosWall.MouseDown += this.Tab_Map_MouseDown;

            // Theme choice follows the same rules as the language choice in the constructor. An
            // existing imported theme file wins, otherwise CurrentTheme is matched against two
            // built-in names under Themes. ChangeTheme ends with RefreshAllResources, which copies
            // theme colours into the static fields of other classes.
            if (BradeZo.Modules.RegisterDir.ThemeConfig.Instance.UseImportTheme)
            {
                if (File.Exists(BradeZo.Modules.RegisterDir.ThemeConfig.Instance.ImportTheme))
                    ChangeTheme(BradeZo.Modules.RegisterDir.ThemeConfig.Instance.ImportTheme);
            }
            else
            {
                if (BradeZo.Modules.RegisterDir.ThemeConfig.Instance.CurrentTheme == "明亮")
                    ChangeTheme(Associate.GetApplicationDirectory() + "\\Themes\\明亮.xaml");
                else if (BradeZo.Modules.RegisterDir.ThemeConfig.Instance.CurrentTheme == "灰暗")
                    ChangeTheme(Associate.GetApplicationDirectory() + "\\Themes\\灰暗.xaml");
            }
            // Requests a fresh arrange pass after the theme dictionary has been swapped.
            this.InvalidateArrange();
            // One-way binding to Global.Instance.LoginAuthority, so logging in or out updates the
            // status text through change notification.
            TBK_LoginStatus.SetBinding(TextBlock.TextProperty, new Binding("LoginAuthority") { Source = Global.Instance, Mode = BindingMode.OneWay, StringFormat = "{0}" });

            // Command-line arguments are joined with spaces to rebuild a path that the shell
            // split. For example, arguments "C:\My" and "Plant.rpj" become "C:\My Plant.rpj" after
            // TrimEnd. Only .rpj files are read here, and other paths reach OpenProcess with null
            // text. Args is cleared so the project is not opened a second time.
            if (BradeZo.Model.AppStartupInfo.Instance.Args != null)
            {
                string projectName = "";
                for (int i = 0; i < BradeZo.Model.AppStartupInfo.Instance.Args.Length; i++)
                {
                    projectName += BradeZo.Model.AppStartupInfo.Instance.Args[i] + " ";
                }
                string text = null;
                projectName = projectName.TrimEnd();
                if (projectName.EndsWith(".rpj"))
                    text = File.ReadAllText(projectName);
                BradeZo.Model.AppStartupInfo.Instance.Args = null;
                Model.Global.Canvas.OpenProcess(projectName, text, false);
                projectName = null;
                text = null;
            }
            //default set Log Type And Source
            BradeZo.Model.FileHistory.Instance.Load();
            BradeZo.Model.Global.Instance.RunInfoEntity.Init();

            // With no saved log type filter, every SLogTypeEnum name is added, so all log types
            // are visible by default. The source filter below follows the same rule with
            // SLogSourceEnum.
            if (Global.Instance.Log_ViewType == null || Global.Instance.Log_ViewType.Count == 0)
            {
                Global.Instance.Log_ViewType = new List<string>();
                foreach (var item in Enum.GetValues(typeof(SLogTypeEnum)))
                {
                    Global.Instance.Log_ViewType.Add(item.ToString());
                }
            }

            if (Global.Instance.Log_ViewSource == null || Global.Instance.Log_ViewSource.Count == 0)
            {
                Global.Instance.Log_ViewSource = new List<string>();
                foreach (var item in Enum.GetValues(typeof(SLogSourceEnum)))
                {
                    Global.Instance.Log_ViewSource.Add(item.ToString());
                }
            }

            Global.Instance.GetDefaultProperties();
            // Clears every frame-rate check and then sets the ones matching ThemeConfig. A
            // FixedFPSValue other than 30, 60, 90 or 120 leaves no fixed-rate item checked. Only
            // the menu checks change here.
            foreach (var item in ScreenFPSMenuItem.Items.Cast<MenuItem>())
            {
                item.IsChecked = false;
            }
            if (BradeZo.Modules.RegisterDir.ThemeConfig.Instance.ImproveFPS)
                MI_ImproveFPS.IsChecked = true;

            if (!BradeZo.Modules.RegisterDir.ThemeConfig.Instance.FixedFPS)
            {
                MI_AutoFPS.IsChecked = true;
            }
            else
            {
                if (BradeZo.Modules.RegisterDir.ThemeConfig.Instance.FixedFPSValue == 30)
                    MI_Fixed30.IsChecked = true;
                else if (BradeZo.Modules.RegisterDir.ThemeConfig.Instance.FixedFPSValue == 60)
                    MI_Fixed60.IsChecked = true;
                else if (BradeZo.Modules.RegisterDir.ThemeConfig.Instance.FixedFPSValue == 90)
                    MI_Fixed90.IsChecked = true;
                else if (BradeZo.Modules.RegisterDir.ThemeConfig.Instance.FixedFPSValue == 120)
                    MI_Fixed120.IsChecked = true;
            }

            // Auto-opens the configured project only when the path exists and ends with .rpj, and
            // then sets OpenWithSystem. When a command-line project was given as well, both reach
            // OpenProcess, the command-line one first.
            if (!string.IsNullOrEmpty(BradeZo.Modules.RegisterDir.ThemeConfig.Instance.OpenSystemWithProject))
            {
                if (File.Exists(BradeZo.Modules.RegisterDir.ThemeConfig.Instance.OpenSystemWithProject))
                {
                    string text = "";
                    if (BradeZo.Modules.RegisterDir.ThemeConfig.Instance.OpenSystemWithProject.EndsWith(".rpj"))
                    {
                        text = File.ReadAllText(BradeZo.Modules.RegisterDir.ThemeConfig.Instance.OpenSystemWithProject);
                        Model.Global.Canvas.OpenProcess(BradeZo.Modules.RegisterDir.ThemeConfig.Instance.OpenSystemWithProject, text, false);
                        Global.Instance.OpenWithSystem = true;

                    }
                    text = null;
                }
            }

            // Thread-pool loop with no exit condition, repeating every 1000 ms for the life of the
            // process. When UseExAlgorithm is true, it reads nine Global flags from that thread
            // and sends them as one JSON string, such as {"EnableCollisionArea": true,
            // "EnablePush": false, ...}, to TransferGlobalProperty. When UseExAlgorithm is false,
            // it only waits.
            Task.Run(async () =>
            {
                while (true)
                {
                    if (BradeZo.Model.Global.Instance.UseExAlgorithm)
                    {
                        JObject json = new JObject();
                        json.Add(new JProperty("EnableCollisionArea", BradeZo.Model.Global.Instance.EnableCollisionArea));
                        json.Add(new JProperty("EnablePush", BradeZo.Model.Global.Instance.EnablePush));
                        json.Add(new JProperty("CollisionOnlyByPlan", BradeZo.Model.Global.Instance.CollisionOnlyByPlan));
                        json.Add(new JProperty("Scale", BradeZo.Model.Global.Instance.Scale));
                        json.Add(new JProperty("DontRoutingTest", BradeZo.Model.Global.Instance.DontRoutingTest));
                        json.Add(new JProperty("UseHardwareAcc", BradeZo.Model.Global.Instance.UseHardwareAcc));
                        json.Add(new JProperty("EnablePocketLine", BradeZo.Model.Global.Instance.EnablePocketLine));
                        json.Add(new JProperty("EnableSameDirectionRatio", BradeZo.Model.Global.Instance.EnableSameDirectionRatio));
                        json.Add(new JProperty("EnableResPoint", BradeZo.Model.Global.Instance.EnableResPoint));
                        DalmeTo.Program.TransferGlobalProperty(json.ToString());
                    }
                    await Task.Delay(1000);
                }
            });
        }

        /// <summary>
        /// The login dialog is shown modally. LoginProject then runs with the values the dialog
        /// holds after it closes, and a false return shows the mapped failure message.
        /// </summary>
        private void Btn_ChangeLogin(object sender, RoutedEventArgs e)
        {
            BradeZo.Modules.Authority.AuthorityFrm loginFrm = new BradeZo.Modules.Authority.AuthorityFrm();
            loginFrm.ShowDialog();
            if (!Global.Instance.LoginProject(loginFrm.Name, loginFrm.Password, loginFrm.RememberMe))
            {
                MessageBox.Show(BradeZo.Viewer.View.CoreHelper.Map("登录失败"));
            }
        }

        private void Btn_Logout(object sender, RoutedEventArgs e)
        {
            Global.Instance.LogoutProject();
        }

        /// <summary>
        /// Closing handler for every plain Window opened by ShowWindow, which attaches it at the
        /// Win_Closing subscription. For each such window the exit dialog is shown, and a confirmed
        /// close disposes logs, data lockers and frpc and then shuts the whole application down.
        /// </summary>
        public void Win_Closing(object sender, CancelEventArgs e)
        {
            // Only Window senders are processed. Any other sender returns without cancelling the
            // close.
            if (sender == null) return;
            if (!(sender is Window)) return;

            BradeZo.Modules.Exit.ExitConfirm exitConfirm=new BradeZo.Modules.Exit.ExitConfirm();
            exitConfirm.ShowDialog();

            // The exit dialog is shown even when ForceExit is set. ForceExit only makes its answer
            // irrelevant, and the close is cancelled only when neither ForceExit nor ExitResult is
            // true.
            if (!BradeZo.Model.Global.Instance.ForceExit&&!exitConfirm.ExitResult)
            {
                e.Cancel = true;
                return;
            }
            SLogs.Instance.Dispose();
            Window win = sender as Window;
            // The handler is detached before Shutdown, which closes the remaining windows, so this
            // window is not sent back through the confirmation.
            win.Closing -= this.Win_Closing;
            DataModel.model.OpenedWindowsRemove(win);
            // The first managed property that still references the closing window is cleared. This
            // stops GetFrmFromType and ShowWindow from handing back a closed window.
            foreach (System.Reflection.PropertyInfo item in DataModel.ManageWindowsPropertiesList)
            {
                object obj = item.GetValue(DataModel.model);
                Window managedWindow = obj as Window;
                if(managedWindow!=null)
                {
                    if(managedWindow==win)
                    {
                        item.SetValue(DataModel.model, null);
                        break;
                    }
                }
            }
            BradeZo.Model.API.DataLockerCollection.Instance.Dispose();
            BradeZo.Modules.FrpClient.frpc.Instance.Dispose();
            Application.Current.Shutdown();

        }

        /// <summary>
        /// A left double-click toggles the window bounds through Btn_Max_Click, and any other press
        /// starts DragMove. DragMove throws when the left button is no longer down, and that
        /// exception is swallowed.
        /// </summary>
        private void Header_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if(e.ChangedButton== MouseButton.Left&&e.ClickCount==2)
            {
                Btn_Max_Click(sender, e);
            }
            else
            {
                try
                {
                    this.DragMove();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Drag state for the three dock resize handles. A *MouseDown flag is set by the handle's
        /// press handler only while that dock is shown. A *MouseMove flag is set once the pointer
        /// has moved at least 8 units, and it makes the handle's mouse-up handler skip its show or
        /// hide toggle. Each *InitPoint holds the press position relative to Grid_MainContent.
        /// </summary>
        private bool dockLeftMouseDown = false;
        private bool dockRightMouseDown = false;
        private bool dockBottomMouseDown = false;
        private bool dockLeftMouseMove = false;
        private bool dockRightMouseMove = false;
        private bool dockBottomMouseMove = false;

        private System.Windows.Point dockLeftInitPoint = new System.Windows.Point();
        private System.Windows.Point dockRightInitPoint = new System.Windows.Point();
        private System.Windows.Point dockBottomInitPoint = new System.Windows.Point();
        /// <summary>
        /// While the left button stays down after a handle press, a preview line is drawn 5 units
        /// before the pointer. The mouse is captured to the line so moves keep arriving. The
        /// else-if chain means only one dock is dragged at a time.
        /// </summary>
        private void main_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if(dockLeftMouseDown)
                {
                    // Threshold check. For a press at (300, 400), a pointer at (305, 405) is about
                    // 7.07 away and does not start the drag, while (306, 406) is about 8.49 away
                    // and does.
                    double dif = (dockLeftInitPoint - e.GetPosition(Grid_MainContent)).Length;
                    if(dif>=8)//防止误操作
                    {
                        dockLeftMouseMove = true;
                        System.Windows.Point pos = e.GetPosition(Grid_MainContent);
                        double offsetX = pos.X-5;
                        ResizeHorizontal.Margin = new Thickness(offsetX, 0, 0, 0);
                        ResizeHorizontal.Visibility = Visibility.Visible;
                        System.Windows.Input.Mouse.Capture(ResizeHorizontal);
                    }
                }
                else if (dockRightMouseDown)
                {
                    double dif = (dockRightInitPoint - e.GetPosition(Grid_MainContent)).Length;
                    if (dif >= 8)//防止误操作
                    {
                        dockRightMouseMove = true;
                        System.Windows.Point pos = e.GetPosition(Grid_MainContent);
                        double offsetX = pos.X - 5;
                        ResizeHorizontal.Margin = new Thickness(offsetX, 0, 0, 0);
                        ResizeHorizontal.Visibility = Visibility.Visible;
                        System.Windows.Input.Mouse.Capture(ResizeHorizontal);
                    }
                }
                else if (dockBottomMouseDown)
                {
                    double dif = (dockBottomInitPoint - e.GetPosition(Grid_MainContent)).Length;
                    if (dif >= 8)//防止误操作
                    {
                        dockBottomMouseMove = true;
                        System.Windows.Point pos = e.GetPosition(Grid_MainContent);
                        double offsetY = pos.Y - 5;
                        ResizeVertical.Margin = new Thickness(0, offsetY, 0, 0);
                        ResizeVertical.Visibility = Visibility.Visible;
                        System.Windows.Input.Mouse.Capture(ResizeVertical);
                    }
                }
            }
        }
        /// <summary>
        /// Ends a handle press and releases capture from both preview lines. The new size is
        /// applied only if the drag passed the 8-unit threshold. Sizes are clamped to at least 200
        /// and handed to RefreshDockGridSize with the dock's current show flag, which stores them
        /// while the dock is shown.
        /// </summary>
        private void main_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if(dockLeftMouseDown)
            {
                dockLeftMouseDown = false;
            }
            else if(dockRightMouseDown)
            {
                dockRightMouseDown=false;
            }
            else if(dockBottomMouseDown)
            {
                dockBottomMouseDown = false;
            }
            ResizeHorizontal.ReleaseMouseCapture();
            ResizeVertical.ReleaseMouseCapture();
            if (dockLeftMouseMove)
            {
                dockLeftMouseMove = false;
                ResizeHorizontal.Visibility = Visibility.Collapsed;
                System.Windows.Point pos = e.GetPosition(Grid_MainContent);
                double offsetX = pos.X - 5;
                if (offsetX<200) offsetX = 200;
                RefreshDockGridSize(EmbeddedModeEnum.LeftDock, DataModel.model.DockLeftShow, offsetX);
            }
            else if(dockRightMouseMove)
            {
                dockRightMouseMove=false;
                ResizeHorizontal.Visibility = Visibility.Collapsed;
                System.Windows.Point pos = e.GetPosition(Grid_MainContent);
                // The right dock width is measured from the right edge of Grid_MainContent. For
                // example, a width of 1600 with release at X 1200 gives 1600 − 1205 = 395. The
                // bottom dock height below is derived the same way from ActualHeight.
                double offsetX = Grid_MainContent.ActualWidth - (pos.X + 5);
                if (offsetX < 200) offsetX = 200;
                RefreshDockGridSize(EmbeddedModeEnum.RightDock, DataModel.model.DockRightShow, offsetX);
            }
            else if(dockBottomMouseMove)
            {
                dockBottomMouseMove = false;
                ResizeVertical.Visibility=Visibility.Collapsed;
                System.Windows.Point pos = e.GetPosition(Grid_MainContent);
                double offsetY = Grid_MainContent.ActualHeight - (pos.Y + 5);
                if (offsetY < 200) offsetY = 200;
                RefreshDockGridSize(EmbeddedModeEnum.BottomDock, DataModel.model.DockBottomShow, offsetY);
            }
        }

        /// <summary>
        /// Exposes the hook listener so it can be replaced. HookKeyBoard and UnHookKeyBoard act on
        /// whichever listener is set at the time.
        /// </summary>
        public BradeZo.Page.KeyHandler.LowLevelKeyboardListener KeyListener
        {
            get { return this.listener; }
            set { this.listener = value; }
        }

        public void UnHookKeyBoard()
        {
            if (this.listener != null)
                this.listener.UnHookKeyboard();
        }

        /// <summary>
        /// Always unhooks before hooking again, so calling it while already hooked starts from an
        /// unhooked listener.
        /// </summary>
        public void HookKeyBoard()
        {
            if (this.listener != null)
            {
                this.listener.UnHookKeyboard();
                this.listener.HookKeyboard();
            }
        }

        /// <summary>
        /// Last key reported by the global hook. The Alt+digit shortcuts are recognised as LeftAlt
        /// reported immediately before the digit, not by checking modifier state. For example,
        /// LeftAlt then D3 opens the script tab, but LeftAlt, A, D3 does not.
        /// </summary>
        private System.Windows.Input.Key PrevKeyPress = System.Windows.Input.Key.None;
        public delegate void HookKeyDownEventHandler(object sender, BradeZo.Page.KeyHandler.KeyPressedArgs args);
        /// <summary>
        /// Raised for every hooked key that the tab shortcuts did not mark as handled.
        /// </summary>
        public event HookKeyDownEventHandler HookKeyDown;
        /// <summary>
        /// 接收global hook 到的keyDown 信息。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void KeyHandlerListener_OnKeyPressed(object sender, BradeZo.Page.KeyHandler.KeyPressedArgs e)
        {
            System.Windows.Input.Key currentKey = e.KeyPressed;
            string keyText=currentKey.ToString();

            // Shortcuts apply only while some element in this window has focus, and not when that
            // element is exactly a TextBox. The type comparison is exact, so subclasses of TextBox
            // do not block the shortcuts.
            if (FocusManager.GetFocusedElement(this) != null)
                {
                    var t = FocusManager.GetFocusedElement(this).GetType();
                    if (t != null && !t.Equals(typeof(System.Windows.Controls.TextBox)))
                    {
                        if (PrevKeyPress == Key.LeftAlt && e.KeyPressed == Key.D1)
                        {
                            ActiveMap();
                            e.Handler = true;
                        }
                        else if (PrevKeyPress == Key.LeftAlt && e.KeyPressed == Key.D2)
                        {
                            ActiveLowCode();
                            e.Handler = true;
                        }
                        else if (PrevKeyPress == Key.LeftAlt && e.KeyPressed == Key.D3)
                        {
                            ActiveScript();
                            e.Handler = true;
                        }
                        else if (PrevKeyPress == Key.LeftAlt && e.KeyPressed == Key.D4)
                        {
                            ActiveBS();
                            e.Handler = true;
                        }
                        else if (PrevKeyPress == Key.LeftAlt && e.KeyPressed == Key.D5)
                        {
                            ActiveVideoWall();
                            e.Handler = true;
                        }
                    }
                }
            // PrevKeyPress is updated for every key, including keys typed into a TextBox, before
            // the early return. The next digit is always judged against the true previous key.
            PrevKeyPress = e.KeyPressed;
            if (e.Handler) return;

            if (HookKeyDown != null)
                HookKeyDown(this, e);
        }

        #region 编辑界面
        /// <summary>
        /// 新建 编辑器界面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ScriptEditor_Click(object sender, RoutedEventArgs e)
        {
            // ShowWindow reuses the instance stored in a managed property when one exists, so
            // repeated clicks bring back the same editor instead of opening another.
            BradeZo.Model.DataModel.mainWin.ShowWindow<Modules.ScriptEditor.ScriptEditor>();
        }
        #endregion
        #region 命令输出界面
        private void Console_Click(object sender, RoutedEventArgs e)
        {
            BradeZo.Model.DataModel.mainWin.ShowWindow<Modules.UConsole.ConsoleCtrl>();
        }
        #endregion
        #region 权限设置界面
        private void Authority_Click(object sender, RoutedEventArgs e)
        {
            BradeZo.Model.DataModel.mainWin.ShowWindow<Modules.Authority.AuthorityEditFrm>();
        }
        #endregion
        #region 最近任务界面
        private void TaskViewer_Click(object sender, RoutedEventArgs e)
        {
            // If a task viewer is already tracked, it is retargeted to Global.Instance. Otherwise
            // a new one is created with Global.Instance as its constructor argument.
            // TaskMonitor_Click follows the same logic.
            var openFrame = BradeZo.Model.DataModel.mainWin.GetFrmFromType(typeof(BradeZo.View.Task.TaskViewer));
            if (openFrame != null)
                (openFrame as BradeZo.View.Task.TaskViewer).ChangeTarget(Global.Instance);
            else BradeZo.Model.DataModel.mainWin.ShowWindow<BradeZo.View.Task.TaskViewer>(para: new object[]{Global.Instance});
        }
        #endregion
        /// <summary>
        /// Rebuilds ContextMenuOpen on every click. It holds the open-project entry, a separator, a
        /// templates submenu with one entry per Samples subfolder holding a project file, and a
        /// separator followed by one entry per recent file when history is not empty. Recent
        /// entries take the first tuple item as header and the second as the path in Tag.
        /// </summary>
        private void OpenProject_Click(object sender, RoutedEventArgs e)
        {

            var projectInfos = FileHistory.Instance.GetFileNames();
            ContextMenuOpen.Items.Clear();
            MenuItem mItem = new MenuItem
            {
                Header = CoreHelper.Map("打开项目")
            };
            BradeZo.Core.ControlAttachProperty.SetFIcon(mItem, "\uE75A");
            BradeZo.Core.ControlAttachProperty.SetFIconSize(mItem, 13);
            mItem.Click += MenuItem_Click;
            ContextMenuOpen.Items.Add(mItem);
            Separator sp = new Separator();
            sp.Style = FindResource("HorizontalSeparatorStyle") as System.Windows.Style;
            ContextMenuOpen.Items.Add(sp);

            MenuItem templatesMenu = new MenuItem
            {
                Header = CoreHelper.Map("打开模板")
            };
            mItem = templatesMenu;
            BradeZo.Core.ControlAttachProperty.SetFIcon(mItem, "\uE702");
            BradeZo.Core.ControlAttachProperty.SetFIconSize(mItem, 15);
            ContextMenuOpen.Items.Add(mItem);

            // Samples is created when missing, so GetDirectories always has a folder to list.
            if (!Directory.Exists(Associate.GetApplicationDirectory() + "\\Samples")) Directory.CreateDirectory(Associate.GetApplicationDirectory() + "\\Samples");
            string[] sampleDir = Directory.GetDirectories(Associate.GetApplicationDirectory() + "\\Samples", "*.*", SearchOption.TopDirectoryOnly);
            foreach (string dir in sampleDir)
            {
                DirectoryInfo dirInfo = new DirectoryInfo(dir);
                FileInfo[] files = dirInfo.GetFiles();
                if (files != null && files.Length > 0)
                {
                    // A subfolder qualifies when any file name contains ".rpj" anywhere, not only
                    // as the extension. That same test picks the file to open in
                    // MenuItem_OpenTemplete_Click.
                    if (files.Where(x => x.Name.Contains(".rpj")).Any())
                    {
                        MenuItem templateItem = new MenuItem();
                        templateItem.Header = Path.GetFileName(dir);
                        templateItem.Tag = dir;
                        mItem = templateItem;
                        BradeZo.Core.ControlAttachProperty.SetFIcon(mItem, "\uE7A3");
                        mItem.Click += MenuItem_OpenTemplete_Click;
                        templatesMenu.Items.Add(mItem);
                    }
                }
            }

            int cacheCount = projectInfos.Count;
            if (cacheCount > 0)
            {
                sp = new Separator();
                sp.Style = FindResource("HorizontalSeparatorStyle") as System.Windows.Style;
                ContextMenuOpen.Items.Add(sp);
            }
            foreach (var projectInfo in projectInfos)
            {
                MenuItem mi = new MenuItem();
                mi.Header = projectInfo.Item1;
                mi.Tag = projectInfo.Item2;
                mItem = mi;
                BradeZo.Core.ControlAttachProperty.SetFIcon(mItem, "\uE8FD");
                mItem.Click += MenuItem_Click;
                ContextMenuOpen.Items.Add(mItem);
            }

            // The menu is opened here and anchored to OpenButton through PlacementTarget.
            ContextMenuOpen.IsOpen = true;
            ContextMenuOpen.PlacementTarget = OpenButton;
        }

        /// <summary>
        /// Opens a template folder taken from the menu item's Tag. If the folder has a ScriptUsed
        /// subfolder, each of its subfolders is copied under script in the application folder, any
        /// loaded AppScriptEntity for it is disposed and the script is recompiled. After that, the
        /// first file whose name contains ".rpj" is opened.
        /// </summary>
        private void MenuItem_OpenTemplete_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            string projectInfo = mi.Tag as string;

            DirectoryInfo dirInfo = new DirectoryInfo(projectInfo);
            FileInfo[] files = dirInfo.GetFiles();
            if (files != null && files.Length > 0)
            {
                DirectoryInfo[] pyFiles = dirInfo.GetDirectories("ScriptUsed", SearchOption.TopDirectoryOnly);
                if (pyFiles != null && pyFiles.Length>0)
                {
                    DirectoryInfo dir=new DirectoryInfo(pyFiles.FirstOrDefault().FullName);
                    DirectoryInfo[] pyFile = dir.GetDirectories("", SearchOption.TopDirectoryOnly);
                    foreach (var item in pyFile)
                    {
                        // Each script is copied and compiled inside its own try, so one failing
                        // script does not stop the others or the project opening below.
                        try
                        {
                            string pyName = Path.GetFileNameWithoutExtension(item.FullName);
                            SCanvas.CopyDirectoryFile(item.FullName, Associate.GetApplicationDirectory() + "\\script\\" + pyName, true);
                            // The collection lookup and Compile are given the template's folder
                            // path, not the copied location under script.
                            BradeZo.Modules.ScriptEditor.AppScriptEntity appScript = BradeZo.Modules.ScriptEditor.AppScriptCollection.Instance[item.FullName, pyName];
                            if (appScript != null)
                                appScript.Dispose();
                            string re = BradeZo.Modules.ScriptEditor.AppScriptHelper.Compile(BradeZo.Modules.ScriptEditor.AppScriptCollection.Instance, pyName, item.FullName);
                            BradeZo.Model.Global.Instance.ScriptEditor?.ScriptTreeViewCtrl?.RefreshTreeView();
                            BradeZo.Model.Global.Instance.ScriptEditor?.ScriptTreeViewCtrl?.RefreshLabelRunStatus();
                        }
                        catch { }
                    }
                }
                if (files.Where(x => x.Name.Contains(".rpj")).Any())
                {
                    FileInfo file = files.Where(x => x.Name.Contains(".rpj")).FirstOrDefault();
                    string text = File.ReadAllText(file.FullName);
                    Model.Global.Canvas.OpenProcess(file.FullName, text, false);
                }
            }
        }


        /// <summary>
        /// Menu items are told apart by comparing the header text with the mapped labels. The
        /// open-project entry shows the canvas open dialog, and the templates parent does nothing
        /// because it only hosts its submenu. Any other entry is a recent file whose path is in
        /// Tag. Only .rpj files are read, and other paths reach OpenProcess with null text.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            if (mi.Header.ToString() == CoreHelper.Map("打开项目"))
            {
                Model.Global.Canvas.Open_Click(sender, e);
                return;
            }
            if (mi.Header.ToString() == CoreHelper.Map("打开模板"))
            {
                return;
            }
            string fileName = mi.Header.ToString();
            string filePath = mi.Tag.ToString();
            string text = null;
            if (filePath.EndsWith(".rpj"))
                text = File.ReadAllText(filePath);
            Model.Global.Canvas.OpenProcess(filePath, text, false);
        }

        private void SaveProject_Click(object sender, RoutedEventArgs e)
        {
           Model.Global.Canvas.Save_Click(sender, e);
        }

        private void StatusMonitor_Click(object sender, RoutedEventArgs e)
        {
            BradeZo.Model.DataModel.mainWin.ShowWindow<BradeZo.Modules.Information.Viewer.DeviceStatusViewer>();
        }

        private void WarningMonitor_Click(object sender, RoutedEventArgs e)
        {
            BradeZo.Model.DataModel.mainWin.ShowWindow<BradeZo.Modules.WarningViewer>();
        }

        private void TaskMonitor_Click(object sender, RoutedEventArgs e)
        {
            var openFrame = BradeZo.Model.DataModel.mainWin.GetFrmFromType(typeof(BradeZo.View.Task.TaskViewer));
            if (openFrame != null)
                (openFrame as BradeZo.View.Task.TaskViewer).ChangeTarget(Global.Instance);
            else BradeZo.Model.DataModel.mainWin.ShowWindow<BradeZo.View.Task.TaskViewer>(para: new object[]{Global.Instance});
        }

        private void AuthorityManager_Click(object sender, RoutedEventArgs e)
        {
            BradeZo.Model.DataModel.mainWin.ShowWindow<BradeZo.Modules.Authority.AuthorityEditFrm>();
        }

        private void SystemRegiter_Click(object sender, RoutedEventArgs e)
        {
            Modules.RegisterDir.RegisterFrm registerFrm = new Modules.RegisterDir.RegisterFrm();
            registerFrm.ShowDialog();
        }

        private void SystemConfig_Click(object sender, RoutedEventArgs e)
        {
            Modules.RegisterDir.SystemSettings systemSettings = new Modules.RegisterDir.SystemSettings();
            systemSettings.ShowDialog();
        }

        private void SystemRegiterView_Click(object sender, RoutedEventArgs e)
        {
            Modules.RegisterDir.ActiveFrm activeFrm = new Modules.RegisterDir.ActiveFrm();
            activeFrm.ShowDialog();
        }

        /// <summary>
        /// Buffer of key names typed while the window has keyboard focus. Key.ToString gives names
        /// such as "W", so W, H, O, S builds "WHOS", which matches case-insensitively. The whole
        /// buffer must equal the word, so "AWHOS" never matches. The buffer resets on Escape or at
        /// 20 characters, and a revealed control stays visible.
        /// </summary>
        private string hideCommand="";

        private void self_KeyDown(object sender, KeyEventArgs e)
        {
            hideCommand += e.Key.ToString();
            if (hideCommand.Length >= 20) hideCommand = "";
            if (e.Key == Key.Escape) hideCommand = "";
            if (hideCommand.ToLower() == "whos")
            {
                Btn_GeneratorAPIs.Visibility = Visibility.Visible;
            }
            if (hideCommand.ToLower() == "themes")
            {
                Menu_ChangeTheme.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Shows at most one attach indicator and records the choice in currentAttachBorder, which
        /// GetCurrentAttachBorder returns.
        /// </summary>
        public void ShowAttachBorder(ShowAttachBorderEnum type)
        {
            if (type == ShowAttachBorderEnum.Left)
            {
                AttachToLeft.Visibility = Visibility.Visible;
                AttachToRight.Visibility = Visibility.Collapsed;
                AttachToBottom.Visibility = Visibility.Collapsed;
            }
            else if (type == ShowAttachBorderEnum.Right)
            {
                AttachToRight.Visibility = Visibility.Visible;
                AttachToLeft.Visibility = Visibility.Collapsed;
                AttachToBottom.Visibility = Visibility.Collapsed;
            }
            else if(type== ShowAttachBorderEnum.Bottom)
            {
                AttachToBottom.Visibility = Visibility.Visible;
                AttachToLeft.Visibility = Visibility.Collapsed;
                AttachToRight.Visibility = Visibility.Collapsed;
            }
            else
            {
                AttachToLeft.Visibility = Visibility.Collapsed;
                AttachToRight.Visibility = Visibility.Collapsed;
                AttachToBottom.Visibility = Visibility.Collapsed;
            }
            currentAttachBorder = type;
        }

        /// <summary>
        /// Starts as None, matching all three indicators being hidden until ShowAttachBorder is
        /// first called.
        /// </summary>
        private ShowAttachBorderEnum currentAttachBorder = ShowAttachBorderEnum.None;

        public ShowAttachBorderEnum GetCurrentAttachBorder()
        {
            return currentAttachBorder;
        }

        /// <summary>
        /// Moves an IDockItem into the dock panel named by its EmbeddedMode. A floating DockWindow
        /// is first removed from the open list and its ContentBorder child cleared before Close. A
        /// WPF element can have only one parent, so it could not be added to the panel while still
        /// held there.
        /// </summary>
        public void DockInSide(IDockItem dockItem)
        {
            if (dockItem == null) return;
            UIElement element= dockItem as UIElement;
            if (element == null) return;
            if (dockItem.DockWin != null)
            {
                DataModel.model.OpenedWindowsRemove(dockItem.DockWin);
                dockItem.DockWin.ContentBorder.Child = null;
                dockItem.DockWin.Close();
            }
            dockItem.DockWin = null;
            // With any EmbeddedMode other than the three docks, the floating window is still
            // closed and Mode set to Control, but the element is not placed in any panel.
            dockItem.Mode = ModeEnum.Control;
            if (dockItem.EmbeddedMode == EmbeddedModeEnum.LeftDock)
            {
                DockLeftSP.Children.Add(element);
                RefreshHeight(DockLeftSP, dockItem.EmbeddedMode);
            }
            else if(dockItem.EmbeddedMode == EmbeddedModeEnum.RightDock)
            {
                DockRightSP.Children.Add(element);
                RefreshHeight(DockRightSP, dockItem.EmbeddedMode);
            }
            else if(dockItem.EmbeddedMode == EmbeddedModeEnum.BottomDock)
            {
                DockBottomSP.Children.Add(element);
                RefreshHeight(DockBottomSP, dockItem.EmbeddedMode);
            }
            // After the Add above the panel holds at least one child, so the dock is shown at the
            // size saved in DataModel.model.
            if (dockItem.EmbeddedMode == EmbeddedModeEnum.LeftDock)
            {
                if (DockLeftSP.Children.Count > 0)
                    RefreshDockGridSize(EmbeddedModeEnum.LeftDock, true, DataModel.model.DockLeftSize);
            }
            else if (dockItem.EmbeddedMode == EmbeddedModeEnum.RightDock)
            {
                if (DockRightSP.Children.Count > 0)
                    RefreshDockGridSize(EmbeddedModeEnum.RightDock, true, DataModel.model.DockRightSize);
            }
            else if (dockItem.EmbeddedMode == EmbeddedModeEnum.BottomDock)
            {
                if (DockBottomSP.Children.Count > 0)
                    RefreshDockGridSize(EmbeddedModeEnum.BottomDock, true, DataModel.model.DockBottomSize);
            }
        }

        /// <summary>
        /// Removes an IDockItem from the main window. A docked item leaves its panel, and an Other
        /// item leaves its parent Panel. ClosingDock runs next, the managed property holding the
        /// item is cleared so ShowWindow creates a fresh one next time, and CloseDock runs last.
        /// Any floating DockWindow is not closed here, which is why CloseWindow&lt;T&gt; calls
        /// DockInSide first.
        /// </summary>
        public void DockClose(IDockItem dockItem)
        {
            if (dockItem == null) return;
            UIElement element = dockItem as UIElement;
            if (element == null) return;
            if (dockItem.Mode == ModeEnum.Control)
            {
                if (dockItem.EmbeddedMode == EmbeddedModeEnum.LeftDock)
                {
                    DockLeftSP.Children.Remove(element);
                    RefreshHeight(DockLeftSP, dockItem.EmbeddedMode);
                }
                else if (dockItem.EmbeddedMode == EmbeddedModeEnum.RightDock)
                {
                    DockRightSP.Children.Remove(element);
                    RefreshHeight(DockRightSP, dockItem.EmbeddedMode);
                }
                else if (dockItem.EmbeddedMode == EmbeddedModeEnum.BottomDock)
                {
                    DockBottomSP.Children.Remove(element);
                    RefreshHeight(DockBottomSP, dockItem.EmbeddedMode);
                }
                else if(dockItem.EmbeddedMode== EmbeddedModeEnum.Other)
                {
                    Control control = element as Control;
                    if (control != null)
                    {
                        if (control.Parent != null)
                        {
                            Control parentControl = control.Parent as Control;
                            Panel parentPanel = control.Parent as Panel;
                            // Only a parent that is a Panel can give up the control here. Other
                            // parent types leave it attached.
                            if (parentPanel != null)
                            {
                                parentPanel.Children.Remove(control);
                            }
                        }
                        
                    }
                }
            }
            dockItem.ClosingDock();
            foreach (PropertyInfo item in DataModel.ManageWindowsPropertiesList)
            {
                object obj = item.GetValue(DataModel.model);
                IDockItem managedDockItem = obj as IDockItem;
                if (managedDockItem != null)
                {
                    if (managedDockItem == dockItem)
                    {
                        item.SetValue(DataModel.model, null);
                        break;
                    }
                }
            }
            dockItem.CloseDock();
            dockItem = null;
        }

        /// <summary>
        /// Lets a docked item ask for its panel's heights to be recomputed, for example after its
        /// Fold state changes. Items in any other mode are ignored.
        /// </summary>
        public void RefreshDockSideHeight(IDockItem dockItem)
        {
            if (dockItem == null) return;
            UIElement element = dockItem as UIElement;
            if (element == null) return;
            if (dockItem.EmbeddedMode == EmbeddedModeEnum.LeftDock)
            {
                RefreshHeight(DockLeftSP, dockItem.EmbeddedMode);
            }
            else if (dockItem.EmbeddedMode == EmbeddedModeEnum.RightDock)
            {
                RefreshHeight(DockRightSP, dockItem.EmbeddedMode);
            }
            else if (dockItem.EmbeddedMode == EmbeddedModeEnum.BottomDock)
            {
                RefreshHeight(DockBottomSP, dockItem.EmbeddedMode);
            }
        }

        /// <summary>
        /// Turns an item into a floating DockWindow. A docked item is first removed from its panel,
        /// and the new window is registered in the open list and takes its title, MaxFlag, icon,
        /// restore size and topmost setting from the item. An element that is not a UserControl
        /// stops after the window is registered, so it is never shown.
        /// </summary>
        public void DockOutSide(IDockItem dockItem)
        {
            if (dockItem == null) return;
            UIElement element = dockItem as UIElement;
            if (element == null) return;
            if (dockItem.Mode == ModeEnum.Control)
            {
                if (dockItem.EmbeddedMode == EmbeddedModeEnum.LeftDock)
                {
                    DockLeftSP.Children.Remove(element);
                    RefreshHeight(DockLeftSP, dockItem.EmbeddedMode);
                }
                else if (dockItem.EmbeddedMode == EmbeddedModeEnum.RightDock)
                {
                    DockRightSP.Children.Remove(element);
                    RefreshHeight(DockRightSP, dockItem.EmbeddedMode);
                }
                else if (dockItem.EmbeddedMode == EmbeddedModeEnum.BottomDock)
                {
                    DockBottomSP.Children.Remove(element);
                    RefreshHeight(DockBottomSP, dockItem.EmbeddedMode);
                }
            }
            dockItem.Mode = ModeEnum.Windows;
            DockWindow dockWin = new DockWindow();
            DataModel.model.OpenedWindowsAdd(dockWin);
            UserControl control = element as UserControl;
            if (control == null) return;
            // RefreshHeight gave the control a fixed height in the panel. NaN returns it to
            // automatic sizing so it fills the floating window.
            control.Height = double.NaN;
            dockItem.DockWin = dockWin;
            dockWin.Title = dockItem.Title;
            dockWin.MaxFlag = dockItem.MaxFlag;
            dockWin.Icon = dockItem.Icon;
            dockWin.DockItem = dockItem;
            dockItem.Mode = ModeEnum.Windows;
            dockWin.Width = dockItem.RestoreWidth;
            dockWin.Height = dockItem.RestoreHeight;
            dockWin.Topmost= dockItem.TopMost;
            // AllowsTransparency can only be set before a window is first shown, so it is applied
            // ahead of Show.
            if (dockItem.Transparent)
                dockWin.AllowsTransparency = true;
            dockWin.Show();
            dockWin.Activate();
        }

        /// <summary>
        /// Creates a standalone DockWindow for an item in NotDock mode, and returns for items in
        /// any other mode. It sets up the window like DockOutSide but does not copy MaxFlag or
        /// change Mode.
        /// </summary>
        public void CreateWindows(IDockItem dockItem)
        {
            if (dockItem == null) return;
            UIElement element = dockItem as UIElement;
            if (element == null) return;
            if (dockItem.Mode != ModeEnum.NotDock) return;
            DockWindow dockWin = new DockWindow();
            DataModel.model.OpenedWindowsAdd(dockWin);
            UserControl control = element as UserControl;
            if (control == null) return;
            control.Height = double.NaN;
            dockItem.DockWin = dockWin;
            dockWin.Title = dockItem.Title;
            dockWin.Icon = dockItem.Icon;
            dockWin.DockItem = dockItem;
            dockWin.Width = dockItem.RestoreWidth;
            dockWin.Height = dockItem.RestoreHeight;
            dockWin.Topmost = dockItem.TopMost;
            if (dockItem.Transparent)
                dockWin.AllowsTransparency = true;
            dockWin.Show();
            dockWin.Activate();
        }

        /// <summary>
        /// The left dock is column 0 and the right dock column 4 of Grid_MainContent, and the
        /// bottom dock is row 2 of Grid_CenterContent. Hiding sets the size to 0 and ignores size.
        /// Showing applies size and saves it unless it is 0. A left dock dragged to 350, hidden and
        /// shown again returns at 350 once the caller passes back DockLeftSize.
        /// </summary>
        public void RefreshDockGridSize(EmbeddedModeEnum dock, bool show, double size)
        {
            if (dock == EmbeddedModeEnum.LeftDock)
            {
                if (!show)
                {
                    Grid_MainContent.ColumnDefinitions[0].Width = new GridLength(0);
                    DockLeftSP.Visibility = Visibility.Collapsed;
                    DataModel.model.DockLeftShow = false;
                }
                else
                {
                    DockLeftSP.Visibility = Visibility.Visible;
                    DataModel.model.DockLeftShow = true;
                    Grid_MainContent.ColumnDefinitions[0].Width = new GridLength(size);
                    if(size!=0)
                        DataModel.model.DockLeftSize = size;
                }
            }
            else if(dock== EmbeddedModeEnum.RightDock)
            {
                if (!show)
                {
                    Grid_MainContent.ColumnDefinitions[4].Width = new GridLength(0);
                    DockRightSP.Visibility = Visibility.Collapsed;
                    DataModel.model.DockRightShow = false;
                }
                else
                {
                    DockRightSP.Visibility = Visibility.Visible;
                    DataModel.model.DockRightShow=true;
                    Grid_MainContent.ColumnDefinitions[4].Width = new GridLength(size);
                    if (size != 0)
                        DataModel.model.DockRightSize = size;
                }
            }
            else if(dock== EmbeddedModeEnum.BottomDock)
            {
                if (!show)
                {
                    Grid_CenterContent.RowDefinitions[2].Height = new GridLength(0);
                    DockBottomSP.Visibility = Visibility.Collapsed;
                    DataModel.model.DockBottomShow = false;
                }
                else
                {
                    DockBottomSP.Visibility = Visibility.Visible;
                    DataModel.model.DockBottomShow=true;
                    Grid_CenterContent.RowDefinitions[2].Height = new GridLength(size);
                    if (size != 0)
                        DataModel.model.DockBottomSize = size;
                }
            }
        }

        /// <summary>
        /// Folded items are fixed at 26 units and the rest of sp.Height is shared evenly among
        /// unfolded items. For a 600-high panel with 4 children and 1 folded, subHeight is 574 and
        /// each unfolded item gets 574 / 3 ≈ 191.33. Every UserControl child must implement
        /// IDockItem. Non-UserControl children are skipped but still counted in spChildCount.
        /// </summary>
        public void RefreshHeight(StackPanel sp, EmbeddedModeEnum mode)
        {
            if (sp == null) return;
            double totalHeight = sp.Height;
            int spChildCount = sp.Children.Count;
            double average = totalHeight / spChildCount;
            double subHeight = totalHeight;
            int FoldCount = 0;
            foreach (object item in sp.Children)
            {
                if(!(item is UserControl control))
                {
                    continue;
                }
                IDockItem dockItem = item as IDockItem;
                if (dockItem.Fold)
                {
                    control.Height = 26;
                    FoldCount++;
                    subHeight -= 26;
                }
            }
            // When folded headers use all the height, the fallback gives unfolded items the plain
            // average of totalHeight over all children. When every child is folded, nothing more
            // changes.
            if (subHeight > 0 && FoldCount < spChildCount)
            {
                //除去固定的标题外，已展开的模块所占高度
                average = subHeight / (spChildCount - FoldCount);
                foreach (object item in sp.Children)
                {
                    if (!(item is UserControl control))
                    {
                        continue;
                    }
                    IDockItem dockItem = item as IDockItem;
                    if (!dockItem.Fold)
                    {
                        control.Height = average;
                    }
                }
            }
            else
            {
                foreach (object item in sp.Children)
                {
                    if (!(item is UserControl control))
                    {
                        continue;
                    }
                    IDockItem dockItem = item as IDockItem;
                    if (!dockItem.Fold)
                    {
                        control.Height = average;
                    }
                }
            }
            // An empty panel hides its dock. The size argument has no effect in the hidden branch
            // of RefreshDockGridSize.
            if(sp.Children.Count==0)
            {
                if(mode== EmbeddedModeEnum.LeftDock)
                {
                    RefreshDockGridSize(EmbeddedModeEnum.LeftDock, false, DataModel.model.DockLeftSize);
                }
                else if(mode== EmbeddedModeEnum.RightDock)
                {
                    RefreshDockGridSize(EmbeddedModeEnum.RightDock, false, DataModel.model.DockLeftSize);
                }
                else if(mode== EmbeddedModeEnum.BottomDock)
                {
                    RefreshDockGridSize(EmbeddedModeEnum.BottomDock, false, DataModel.model.DockLeftSize);
                }
            }
        }

        /// <summary>
        /// A click on the bottom handle that did not turn into a drag toggles the bottom dock. With
        /// no docked items the dock stays hidden and the grid row is left as it is. The left and
        /// right handle handlers below work the same way.
        /// </summary>
        private void DockBottom_HandlerMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (!dockBottomMouseMove)
            {
                DataModel.model.DockBottomShow = !DataModel.model.DockBottomShow;
                if (DockBottomSP.Children.Count == 0)
                {
                    DataModel.model.DockBottomShow = false;
                }
                else
                    RefreshDockGridSize(EmbeddedModeEnum.BottomDock, DataModel.model.DockBottomShow, DataModel.model.DockBottomSize);
            }
        }

        /// <summary>
        /// Drag tracking starts only while the dock is shown, so a hidden dock can be toggled by a
        /// click but not resized.
        /// </summary>
        private void DockBottom_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                if (DataModel.model.DockBottomShow)
                {
                    dockBottomInitPoint = e.GetPosition(Grid_MainContent);
                    dockBottomMouseDown = true;
                }
            }
        }

        /// <summary>
        /// Copies the new size onto DockLeftSP before RefreshHeight, because RefreshHeight divides
        /// sp.Height and needs an explicit value. The bottom and right size handlers do the same.
        /// </summary>
        private void DockLeft_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            DockLeftSP.Height = e.NewSize.Height;
            DockLeftSP.Width = e.NewSize.Width;
            RefreshHeight(DockLeftSP,EmbeddedModeEnum.LeftDock);
        }

        private void DockLeft_HandlerMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (!dockLeftMouseMove)
            {
                DataModel.model.DockLeftShow = !DataModel.model.DockLeftShow;
                if (DockLeftSP.Children.Count == 0)
                {
                    DataModel.model.DockLeftShow = false;
                }
                else
                    RefreshDockGridSize(EmbeddedModeEnum.LeftDock, DataModel.model.DockLeftShow, DataModel.model.DockLeftSize);
            }
        }

        private void DockLeft_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                if (DataModel.model.DockLeftShow)
                {
                    dockLeftInitPoint = e.GetPosition(Grid_MainContent);
                    dockLeftMouseDown = true;
                }
            }
        }

        private void DockBottom_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            DockBottomSP.Height = e.NewSize.Height;
            DockBottomSP.Width = e.NewSize.Width;
            RefreshHeight(DockBottomSP,EmbeddedModeEnum.BottomDock);
        }

        private void DockRight_HandlerMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (!dockRightMouseMove)
            {
                DataModel.model.DockRightShow = !DataModel.model.DockRightShow;
                if (DockRightSP.Children.Count == 0)
                {
                    DataModel.model.DockRightShow = false;
                }
                else
                    RefreshDockGridSize(EmbeddedModeEnum.RightDock, DataModel.model.DockRightShow, DataModel.model.DockRightSize);
            }
        }

        private void DockRight_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                if (DataModel.model.DockRightShow)
                {
                    dockRightInitPoint = e.GetPosition(Grid_MainContent);
                    dockRightMouseDown = true;
                }
            }
        }

        private void DockRight_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            DockRightSP.Height = e.NewSize.Height;
            DockRightSP.Width = e.NewSize.Width;
            RefreshHeight(DockRightSP,EmbeddedModeEnum.RightDock);
        }

        /// <summary>
        /// Returns false only for null, and true once Close has been called.
        /// </summary>
        public bool CloseWindow(Window win)
        {
            if (win != null)
            {
                win.Close();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the value of the first managed property whose declared type equals type exactly.
        /// Both "no such property" and "property currently empty" give null, so callers cannot tell
        /// them apart.
        /// </summary>
        public object GetFrmFromType(Type type)
        {
            foreach (PropertyInfo item in DataModel.ManageWindowsPropertiesList)
            {
                if (item.PropertyType == type)
                {
                    return item.GetValue(DataModel.model);
                }
            }
            return null;
        }

        /// <summary>
        /// With frm given, a DockWindow has its item docked back and then closed, and an IDockItem
        /// is docked back first only if it floats before being closed. A plain Window is simply
        /// closed. Without frm, the first managed property of type T is used the same way. Docking
        /// back first closes the floating window and puts the element into a panel that DockClose
        /// can remove it from.
        /// </summary>
        public void CloseWindow<T>(object frm = null)
        {
            if (frm != null)
            {
                DockWindow dockWin = frm as DockWindow;
                if (dockWin != null)
                {
                    if (dockWin.DockItem != null)
                    {
                        DockInSide(dockWin.DockItem);
                        DockClose(dockWin.DockItem);
                    }
                }
                else
                {
                    IDockItem dockItem = frm as IDockItem;
                    if (dockItem != null)
                    {
                        if (dockItem.DockWin != null)
                        {
                            DockInSide(dockItem);
                        }
                        DockClose(dockItem);
                    }
                    else
                    {
                        Window win = frm as Window;
                        if (win != null)
                        {
                            CloseWindow(win);
                        }
                    }
                }
            }
            else
            {
                foreach (PropertyInfo item in DataModel.ManageWindowsPropertiesList)
                {
                    if (item.PropertyType == typeof(T))
                    {
                        var obj = item.GetValue(DataModel.model);
                        DockWindow dockWin = obj as DockWindow;
                        if (dockWin != null)
                        {
                            if (dockWin.DockItem != null)
                            {
                                DockInSide(dockWin.DockItem);
                                DockClose(dockWin.DockItem);
                            }
                        }
                        else
                        {
                            IDockItem dockItem = obj as IDockItem;
                            if(dockItem != null)
                            {
                                if (dockItem.DockWin != null)
                                {
                                    DockInSide(dockItem);
                                }
                                DockClose(dockItem);
                            }
                            else
                            {
                                Window win = obj as Window;
                                if(win != null)
                                {
                                    CloseWindow(win);
                                }
                            }
                        }

                        // Stops at the first property of type T even when its value is null, so at
                        // most one instance is closed.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Forwards typeof(T). Any frm passed in is replaced inside ShowWindow by the
        /// managed-property lookup.
        /// </summary>
        public object ShowWindow<T>(object[] para = null, object frm = null)
        {
            return ShowWindow(typeof(T), para,frm);
        }

        /// <summary>
        /// Returns the tracked instance of type, bringing it forward, or creates one with
        /// Activator.CreateInstance, using para as constructor arguments when given. For a generic
        /// type the lookup uses the generic type itself, but creation uses its first type argument
        /// and isgeneric forces creation on every call. ShowWindow(typeof(Foo&lt;Bar&gt;))
        /// therefore builds a new Bar each time.
        /// </summary>
        public object ShowWindow(Type type, object[] para = null, object frm = null)
        {
            bool isgeneric = false;
            if (type.IsGenericType)
            {
                frm = GetFrmFromType(type);
                if (type.GenericTypeArguments.Length > 0)
                {
                    Type type2 = type;
                    type = type.GenericTypeArguments[0];
                    isgeneric = true;
                }
            }
            else
            {
                frm = GetFrmFromType(type);
            }
            if (frm == null | isgeneric)
            {
                if (type != null)
                {
                    object frmObject = null;
                    if (para == null)
                    {
                        frmObject = Activator.CreateInstance(type);
                    }
                    else
                    {
                        frmObject = Activator.CreateInstance(type, para);
                    }
                    // The new object is stored in the first managed property whose type equals its
                    // runtime type. A type with no such property is still shown but not tracked,
                    // so each later call creates another instance.
                    if (frmObject != null)
                    {
                        foreach (PropertyInfo item in DataModel.ManageWindowsPropertiesList)
                        {
                            if (item.PropertyType == frmObject.GetType())
                            {
                                IDockItem dockItem = frmObject as IDockItem;
                                if (dockItem != null)
                                {
                                    item.SetValue(DataModel.model, dockItem);
                                    break;
                                }
                                else
                                {
                                    Window win = frmObject as Window;
                                    if (win != null)
                                    {
                                        item.SetValue(DataModel.model, win);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    IDockItem frmDockItem = null;
                    frmDockItem = frmObject as IDockItem;
                    // Control mode goes into a dock panel, Windows mode into a floating DockWindow
                    // and NotDock mode into a standalone window. An item in any other mode is
                    // returned without being shown.
                    if (frmDockItem != null)
                    {
                        if (frmDockItem.Mode == ModeEnum.Control)
                            DockInSide(frmDockItem);
                        else if (frmDockItem.Mode == ModeEnum.Windows)
                            DockOutSide(frmDockItem);
                        else if (frmDockItem.Mode == ModeEnum.NotDock)
                            CreateWindows(frmDockItem);

                        return frmDockItem;
                    }
                    else
                    {
                        Window win = frmObject as Window;
                        if (win != null)
                        {
                            // Plain windows get Win_Closing, so closing one goes through the exit
                            // dialog and, once confirmed, shuts the application down.
                            win.Closing += Win_Closing;
                            DataModel.model.OpenedWindowsAdd(win);
                            win.Show();
                            return win;
                        }
                    }
                }
            }
            else
            {
                // For an existing item, a floating or standalone DockWin is brought to the front,
                // while a docked item is returned unchanged. An existing Window is restored from
                // minimized and focused.
                IDockItem frmDockItem = frm as IDockItem;
                if (frmDockItem != null)
                {
                    if (frmDockItem.Mode == ModeEnum.Windows)
                    {
                        if (frmDockItem.DockWin != null)
                            frmDockItem.DockWin.FocusFront();
                    }
                    else if (frmDockItem.Mode == ModeEnum.NotDock)
                    {
                        if (frmDockItem.DockWin != null)
                            frmDockItem.DockWin.FocusFront();
                    }
                    return frmDockItem;
                }
                else
                {
                    Window win = frm as Window;
                    if (win != null)
                    {
                        if (win.WindowState == WindowState.Minimized)
                            win.WindowState = WindowState.Normal;
                        win.Focus();
                        return win;
                    }
                }
            }
            return null;
        }
        #region 帮助文档
        /// <summary>
        /// Parses the interfaces into API documentation text and shows it in a modal viewer. The
        /// button is revealed by typing the hidden command handled in self_KeyDown.
        /// </summary>
        private void GeneratorAPIs_Click(object sender, RoutedEventArgs e)
        {
            BradeZo.Modules.APIDocuments.APIDocGenerator APIGenerator = new BradeZo.Modules.APIDocuments.APIDocGenerator();
            string apiDocs = APIGenerator.InterfaceParse();

            Modules.APIDocuments.APIDocsViewer apidv = new Modules.APIDocuments.APIDocsViewer();
            apidv.APIDocs = apiDocs;
            apidv.ShowDialog();
        }
        #endregion
        private void Btn_Min_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Starts true and with work-area bounds because Window_Loaded sizes the window to the work
        /// area. The first restore therefore finds saved bounds equal to the work area and uses the
        /// 800 × 600 fallback.
        /// </summary>
        private bool maxFlag = true;
        private double leftPrev = SystemParameters.WorkArea.Left;
        private double topPrev = SystemParameters.WorkArea.Top;
        private double widthPrev = SystemParameters.WorkArea.Width;
        private double heightPrev = SystemParameters.WorkArea.Height;
        /// <summary>
        /// Toggles between filling the work area and the saved bounds. WindowState is forced to
        /// Normal first so a system-maximized or minimized state does not override the bounds set
        /// by hand. Before filling, the current position and actual size are saved for the next
        /// restore.
        /// </summary>
        private void Btn_Max_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Normal;
            if (!maxFlag)
            {
                leftPrev = Left;
                topPrev = Top;
                widthPrev = ActualWidth;
                heightPrev = ActualHeight;
                Left = SystemParameters.WorkArea.Left;
                Top = SystemParameters.WorkArea.Top;
                this.Height = SystemParameters.WorkArea.Height;
                this.Width = SystemParameters.WorkArea.Width;
                maxFlag = true;
            }
            else
            {
                // Saved bounds that fill the work area, as at start, fall back to 800 × 600
                // centred in the work area. Example: a 1920 × 1040 work area
                // gives Left 560 and Top 220.
                if (leftPrev == SystemParameters.WorkArea.Left && topPrev == SystemParameters.WorkArea.Top && heightPrev == SystemParameters.WorkArea.Height &&
                    widthPrev == SystemParameters.WorkArea.Width)
                {
                    this.Width = 800;
                    this.Height = 600;
                    this.Left = SystemParameters.WorkArea.Width / 2 - this.Width / 2;
                    this.Top = SystemParameters.WorkArea.Height / 2 - this.Height / 2;
                }
                else
                {
                    this.Left = leftPrev;
                    this.Top = topPrev;
                    this.Height = heightPrev;
                    this.Width = widthPrev;
                }
                maxFlag = false;
            }
        }

        /// <summary>
        /// Close raises the window's Closing event before the window closes.
        /// </summary>
        private void Btn_Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #region 二维码生成模块
        /// <summary>
        /// Picks an IPv4 address on an interface that is up, not loopback and has at least one
        /// gateway. The first DNS-eligible address assigned by DHCP is returned at once. Otherwise
        /// the first DNS-eligible non-DHCP address is used, then the first non-eligible one, and
        /// finally "localhost".
        /// </summary>
        public static string GetLocalIpAddress()
        {
            System.Net.NetworkInformation.UnicastIPAddressInformation mostSuitableIp = null;

            var networkInterfaces = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();

            foreach (var network in networkInterfaces)
            {
                if (network.OperationalStatus != System.Net.NetworkInformation.OperationalStatus.Up)
                    continue;

                var properties = network.GetIPProperties();

                if (network.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Loopback || properties.GatewayAddresses.Count == 0)
                    continue;

                foreach (var address in properties.UnicastAddresses)
                {
                    if (address.Address.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork)
                        continue;

                    if (System.Net.IPAddress.IsLoopback(address.Address))
                        continue;

                    if (!address.IsDnsEligible)
                    {
                        if (mostSuitableIp == null) mostSuitableIp = address;
                        continue;
                    }

                    if (address.PrefixOrigin != System.Net.NetworkInformation.PrefixOrigin.Dhcp)
                    {
                        // A DNS-eligible non-DHCP address replaces an earlier non-eligible
                        // candidate, but never an earlier eligible one.
                        if (mostSuitableIp == null || !mostSuitableIp.IsDnsEligible) mostSuitableIp = address;
                        continue;
                    }
                    return address.Address.ToString();
                }
            }
            return mostSuitableIp != null ? mostSuitableIp.Address.ToString() : "localhost";
        }

        /// <summary>
        /// Encodes the local HTTP server address on port 10001 as a QR code with QRCoder's highest
        /// error correction level (H), at 20 pixels per module. It is shown with the URL in a modal
        /// window.
        /// </summary>
        private void Btn_ShowQRcode(object sender, RoutedEventArgs e)
        {
            string ip = GetLocalIpAddress();
            string url = $"http://{ip}:10001/";

            QRCoder.QRCodeGenerator qrCode = new QRCoder.QRCodeGenerator();
            QRCoder.QRCodeData data = qrCode.CreateQrCode(url, QRCoder.QRCodeGenerator.ECCLevel.H, false, false);
            QRCoder.Xaml.XamlQRCode qrXml = new QRCoder.Xaml.XamlQRCode(data);
            DrawingImage dr = qrXml.GetGraphic(20);
            Modules.QRCode.QRCodeWin qRCodeWin = new Modules.QRCode.QRCodeWin(dr, url);
            qRCodeWin.ShowDialog();
        }

        /// <summary>
        /// Asks the local HTTP server singleton to refresh the pages it serves.
        /// </summary>
        private void RefreshBSPages_Click(object sender, RoutedEventArgs e)
        {
            PublicAPI.WebHttp.HttpServer.Instance.RefreshPages();
        }
        #endregion

        /// <summary>
        /// The cargo definition windows below are created afresh on every click and not tracked by
        /// ShowWindow, so repeated clicks open more copies. Only the database config window is
        /// modal.
        /// </summary>
        private void CargoType_Click(object sender, RoutedEventArgs e)
        {
            BradeZo.Viewer.View.CargoDir.CargoTypeDefineWin cargoTypeDefineWin = new BradeZo.Viewer.View.CargoDir.CargoTypeDefineWin();
            cargoTypeDefineWin.Show();
        }

        private void CargoArea_Click(object sender, RoutedEventArgs e)
        {
            BradeZo.Viewer.View.CargoDir.CargoAreaDefineWin cargoAreaDefineWin = new BradeZo.Viewer.View.CargoDir.CargoAreaDefineWin();
            cargoAreaDefineWin.Show();
        }

        private void CargoInfo_Click(object sender, RoutedEventArgs e)
        {
            BradeZo.Viewer.View.CargoDir.CargoInfoDefineWin cargoInfoDefineWin = new BradeZo.Viewer.View.CargoDir.CargoInfoDefineWin();
            cargoInfoDefineWin.Show();
        }

        private void CargoData_Click(object sender, RoutedEventArgs e)
        {
            BradeZo.Viewer.View.CargoDir.CargoDatabaseConfigWin cargoDatabaseConfigWin = new Viewer.View.CargoDir.CargoDatabaseConfigWin();
            cargoDatabaseConfigWin.ShowDialog();

        }

        private void ContainerType_Click(object sender, RoutedEventArgs e)
        {
            BradeZo.Viewer.View.CargoDir.ContainerInfoDefineWin containerInfoDefineWin = new BradeZo.Viewer.View.CargoDir.ContainerInfoDefineWin();
            containerInfoDefineWin.Show();
        }

        /// <summary>
        /// The canvas save and open handlers are called with null sender and null event args.
        /// </summary>
        private void SaveProj_Click(object sender, RoutedEventArgs e)
        {
            Model.Global.Canvas.Save_Click(null, null);
        }

        private void OpenProj_Click(object sender, RoutedEventArgs e)
        {
            Model.Global.Canvas.Open_Click(null, null);
        }

        private void OpenCAD_Click(object sender, RoutedEventArgs e)
        {
            Model.Global.Canvas.OpenCAD_Click();
        }

        private void OpenJson_Click(object sender, RoutedEventArgs e)
        {
            Model.Global.Canvas.OpenJson_Click();
        }

        /// <summary>
        /// Loads DarkTheme.xaml from the application folder when present. String keys found only in
        /// the current theme dictionary are copied into it when the key counts differ, and the
        /// theme editor opens on the result. For example, a current dictionary with A, B, C and a
        /// file with A, B gains C. Without the file the editor opens on the current dictionary, and
        /// ChangeTheme then only refreshes static colours.
        /// </summary>
        private void RefreshTheme_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.ResourceDictionary oldd = System.Windows.Application.Current.Resources.MergedDictionaries.Where(x => x.Source == null ||
            x.Source.AbsolutePath.Contains("DarkTheme")).FirstOrDefault();
            string fileName = Associate.GetApplicationDirectory() + "\\DarkTheme.xaml";
            if (File.Exists(fileName))
            {
                using (FileStream fs = new FileStream(fileName, FileMode.Open))
                {
                    ResourceDictionary newResource = (ResourceDictionary)System.Windows.Markup.XamlReader.Load(fs);
                    try
                    {
                        // The current theme is the first merged dictionary with no Source or whose
                        // path contains DarkTheme. Key copying is guarded by the try, so a failure
                        // there still opens the editor.
                        if (oldd != null && oldd.Count != newResource.Count)
                        {
                            IEnumerable<string> en=oldd.Keys.OfType<string>().Except(newResource.Keys.OfType<string>());
                            if(en.Any())
                            {
                                foreach (string item in en)
                                {
                                    object obj = oldd[item];
                                    newResource.Add(item, obj);
                                }
                            }
                        }
                    }
                    catch { }
                    ShowResources(newResource);
                }
            }
            else
            {
                System.Windows.ResourceDictionary currentResource = System.Windows.Application.Current.Resources.MergedDictionaries.Where(x => x.Source == null ||
                x.Source.AbsolutePath.Contains("DarkTheme")).FirstOrDefault();
                ShowResources(currentResource);
            }
            ChangeTheme(fileName);
            this.InvalidateArrange();
        }

        /// <summary>
        /// Same flow as RefreshTheme_Click but for Localization.xaml. It opens the localization
        /// editor and finishes with ChangeLocalization, which does not refresh static colours.
        /// </summary>
        private void RefreshLocalization_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.ResourceDictionary oldd = System.Windows.Application.Current.Resources.MergedDictionaries.Where(x => x.Source == null ||
            x.Source.AbsolutePath.Contains("Localization")).FirstOrDefault();
            string fileName = Associate.GetApplicationDirectory() + "\\Localization.xaml";
            if (File.Exists(fileName))
            {
                using (FileStream fs = new FileStream(fileName, FileMode.Open))
                {
                    ResourceDictionary newResource = (ResourceDictionary)System.Windows.Markup.XamlReader.Load(fs);
                    try
                    {
                        if (oldd.Count != newResource.Count)
                        {
                            IEnumerable<string> en = oldd.Keys.OfType<string>().Except(newResource.Keys.OfType<string>());
                            if (en.Any())
                            {
                                foreach (string item in en)
                                {
                                    object obj = oldd[item];
                                    newResource.Add(item, obj);
                                }
                            }
                        }
                    }
                    catch { }
                    ShowLocalization(newResource);
                }
            }
            else
            {
                System.Windows.ResourceDictionary currentResource = System.Windows.Application.Current.Resources.MergedDictionaries.Where(x => x.Source == null ||
                x.Source.AbsolutePath.Contains("Localization")).FirstOrDefault();
                ShowLocalization(currentResource);
            }
            ChangeLocalization(fileName);
            this.InvalidateArrange();
        }

        private void OpenV6Proj_Click(object sender, RoutedEventArgs e)
        {
            Model.Global.Canvas.OpenV6_Click(null, null);
        }

        private void ImportV8Proj_Click(object sender, RoutedEventArgs e)
        {
            Model.Global.Canvas.ImportV8_Click(null, null);
        }

        /// <summary>
        /// When the file exists, the first merged dictionary with no Source or whose path contains
        /// "theme" in any case is removed. The file is loaded and keeps string keys the old
        /// dictionary had but the file lacks, and it is inserted at the old index.
        /// RefreshAllResources runs in every case, even when the file is missing or loading fails.
        /// </summary>
        public void ChangeTheme(string fileName)
        {
            System.Windows.ResourceDictionary oldd = null;
            if (File.Exists(fileName))
            {
                System.Windows.ResourceDictionary target = System.Windows.Application.Current.Resources.MergedDictionaries.Where(x => x.Source == null ||
                x.Source.AbsolutePath.Contains("DarkTheme")||x.Source.AbsolutePath.ToLower().Contains("theme")).FirstOrDefault();
                if (oldd == null) oldd = target;
                // Reinserting at the same index keeps the dictionary's precedence, since later
                // merged dictionaries win resource lookups in WPF.
                int idx = System.Windows.Application.Current.Resources.MergedDictionaries.IndexOf(target);
                System.Windows.Application.Current.Resources.MergedDictionaries.Remove(target);
                try
                {
                    using (FileStream fs = new FileStream(fileName, FileMode.Open))
                    {
                        ResourceDictionary newResource = (ResourceDictionary)System.Windows.Markup.XamlReader.Load(fs);
                        // Setting Source to the file path lets the Source-based predicates in this
                        // class find this dictionary on later swaps.
                        newResource.Source = new Uri(fileName);
                        try
                        {
                            if (oldd.Count != newResource.Count)
                            {
                                IEnumerable<string> en = oldd.Keys.OfType<string>().Except(newResource.Keys.OfType<string>());
                                if (en.Any())
                                {
                                    foreach (string item in en)
                                    {
                                        object obj = oldd[item];
                                        newResource.Add(item, obj);
                                    }
                                }
                            }
                        }
                        catch { }
                        System.Windows.Application.Current.Resources.MergedDictionaries.Insert(idx, newResource);
                        try
                        {
                            // Only the file name of the logo resource is used, so the image must
                            // sit in the application folder. A value of "a\b\logo.png" is looked
                            // up as logo.png there. A missing file or a failed load leaves the
                            // current logo unchanged.
                            string logo = newResource["Logo文件地址"] as string;
                            if (!string.IsNullOrEmpty(logo))
                            {
                                string logoFileName = System.IO.Path.GetFileName(logo);
                                string logoPath = Associate.GetApplicationDirectory() + "\\" + logoFileName;
                                if (System.IO.File.Exists(logoPath))
                                {
                                    System.Windows.Media.ImageSource img = Viewer.View.Controls.PictureView.PathToImageSrc(logoPath);
                                    SetLogImage(img);

                                }
                            }
                        }
                        catch { }
                    }
                }
                catch { }
            }
            RefreshAllResources();
        }

        /// <summary>
        /// Swaps the localization dictionary the same way ChangeTheme swaps the theme, matching
        /// paths containing "localization" in any case. It copies missing string keys forward and
        /// inserts at the old index, but refreshes no static colours or logo, and does nothing when
        /// the file is missing.
        /// </summary>
        public void ChangeLocalization(string fileName)
        {
            System.Windows.ResourceDictionary oldd = null;
            if (File.Exists(fileName))
            {
                System.Windows.ResourceDictionary target = System.Windows.Application.Current.Resources.MergedDictionaries.Where(x => x.Source == null ||
                x.Source.AbsolutePath.Contains("Localization") || x.Source.AbsolutePath.ToLower().Contains("localization")).FirstOrDefault();
                if (oldd == null) oldd = target;
                int idx = System.Windows.Application.Current.Resources.MergedDictionaries.IndexOf(target);
                System.Windows.Application.Current.Resources.MergedDictionaries.Remove(target);
                try
                {
                    using (FileStream fs = new FileStream(fileName, FileMode.Open))
                    {
                        ResourceDictionary newResource = (ResourceDictionary)System.Windows.Markup.XamlReader.Load(fs);
                        newResource.Source = new Uri(fileName);
                        try
                        {
                            if (oldd.Count != newResource.Count)
                            {
                                IEnumerable<string> en = oldd.Keys.OfType<string>().Except(newResource.Keys.OfType<string>());
                                if (en.Any())
                                {
                                    foreach (string item in en)
                                    {
                                        object obj = oldd[item];
                                        newResource.Add(item, obj);
                                    }
                                }
                            }
                        }
                        catch { }
                        System.Windows.Application.Current.Resources.MergedDictionaries.Insert(idx, newResource);
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Copies theme resources into static fields of canvas, converter, editor, low-code and map
        /// view classes. Those fields are plain statics, so a theme swap does not update them by
        /// itself. The first group reads string resources converted with CoreHelper.ToColor and
        /// ToSKColor. The map group reads Color resources, casting them and converting most to
        /// SKColor.
        /// </summary>
        public void RefreshAllResources()
        {
            SCanvas.bgColor = CoreHelper.ToColor(Application.Current.FindResource("地图画布背景") as string).ToSKColor();
            SCanvas.gridColor = CoreHelper.ToColor(Application.Current.FindResource("地图栅格颜色") as string).ToSKColor();
            mouseLeaveBorderColor = Application.Current.FindResource("TAB深色边框颜色") as System.Windows.Media.SolidColorBrush;
            unselectColor = Application.Current.FindResource("TAB未选中背景颜色") as System.Windows.Media.SolidColorBrush;
            Converter.BooleanToConsoleColorConverter.color2 = Application.Current.FindResource("专用列表颜色") as System.Windows.Media.SolidColorBrush;
            BradeZo.Modules.WarningTypeToColorConverter.WarningTypeColorInfo = System.Windows.Application.Current.FindResource("告警元素标题栏底色") as System.Windows.Media.SolidColorBrush;
            BradeZo.Modules.WarningTypeToColorConverter.WarningTypeColorWarning = System.Windows.Application.Current.FindResource("告警元素标题栏告警底色") as System.Windows.Media.SolidColorBrush;
            BradeZo.Modules.WarningTypeToColorConverter.WarningTypeColorError = System.Windows.Application.Current.FindResource("告警元素标题栏错误底色") as System.Windows.Media.SolidColorBrush;
            BradeZo.Modules.ScriptEditor.ShowSymbolInfo.textColor = Application.Current.FindResource("文本前景") as System.Windows.Media.SolidColorBrush;
            BradeZo.Modules.ScriptEditor.ShowSymbolInfo.titleColor = Application.Current.FindResource("文本前景") as System.Windows.Media.SolidColorBrush;
            try
            {
                // Adds alpha to the title brush through AddAlphaBrush with 80. If that fails, the
                // opaque text brush assigned just above remains.
                BradeZo.Modules.ScriptEditor.ShowSymbolInfo.titleColor=BradeZo.Viewer.View.CoreHelper.AddAlphaBrush(BradeZo.Modules.ScriptEditor.ShowSymbolInfo.titleColor, 80);
            }
            catch { }
            BradeZo.Modules.Information.Viewer.DeviceStatusItemViewer.UnselecttedBrush = System.Windows.Application.Current.FindResource("一级容器边框颜色") as System.Windows.Media.SolidColorBrush;
            Dispatch.LowCode.ConnectionView.normalConnectionColor = System.Windows.Application.Current.FindResource("低代码连接线普通颜色") as System.Windows.Media.SolidColorBrush;
            Dispatch.LowCode.ConnectionView.normalConnectionColor_State = System.Windows.Application.Current.FindResource("低代码状态机线普通颜色") as System.Windows.Media.SolidColorBrush;
            Dispatch.LowCode.ConnectionView.removeConnectionColor = System.Windows.Application.Current.FindResource("低代码连接线删除颜色") as System.Windows.Media.SolidColorBrush;
            Dispatch.LowCode.ConnectionView.selectConnectionColor = System.Windows.Application.Current.FindResource("低代码连接线选择颜色") as System.Windows.Media.SolidColorBrush;
            Dispatch.LowCode.Controls.NetworkView.normalConnectionColor = System.Windows.Application.Current.FindResource("低代码结构功能块准备连接线颜色") as System.Windows.Media.SolidColorBrush;
            Dispatch.LowCode.Controls.LowCodeControl.NodeSelecttedColor = System.Windows.Application.Current.FindResource("低代码结构功能块已选择边框颜色") as System.Windows.Media.SolidColorBrush;
            Dispatch.LowCode.Controls.LowCodeControl.NodeUnSelecttedColor = System.Windows.Application.Current.FindResource("低代码结构功能块未选择边框颜色") as System.Windows.Media.SolidColorBrush;
            Dispatch.LowCode.Controls.LowCodeControl.StateNodeRunning = System.Windows.Application.Current.FindResource("低代码结构功能块状态机运行边框颜色") as System.Windows.Media.SolidColorBrush;
            Dispatch.LowCode.Endpoint.LineBoolColor= System.Windows.Application.Current.FindResource("低代码连接线布尔值连接线颜色") as System.Windows.Media.SolidColorBrush;
            Dispatch.LowCode.Endpoint.LineNumberColor = System.Windows.Application.Current.FindResource("低代码连接线数值连接线颜色") as System.Windows.Media.SolidColorBrush;
            Dispatch.LowCode.Endpoint.LineStringColor = System.Windows.Application.Current.FindResource("低代码连接线字符串连接线颜色") as System.Windows.Media.SolidColorBrush;
            Dispatch.LowCode.Endpoint.LineObjectColor = System.Windows.Application.Current.FindResource("低代码连接线一般对象连接线颜色") as System.Windows.Media.SolidColorBrush;
            Dispatch.LowCode.Endpoint.LineNormalColor = System.Windows.Application.Current.FindResource("低代码连接线默认连接线颜色") as System.Windows.Media.SolidColorBrush;
            Dispatch.LowCode.Endpoint.FIconDefaultColor = System.Windows.Application.Current.FindResource("低代码端子颜色") as System.Windows.Media.SolidColorBrush;

            if (Application.Current.FindResource("地图画布矩形选择框边框颜色") != null) Viewer.View.Controls.Info.SelectionBorder.SelecttedRectanglePaint.Color = ((Color)Application.Current.FindResource("地图画布矩形选择框边框颜色")).ToSKColor();
            if (Application.Current.FindResource("地图画布矩形选择框背景颜色") != null) Viewer.View.Controls.Info.SelectionBorder.SelecttedRectangleFillPaint.Color = ((Color)Application.Current.FindResource("地图画布矩形选择框背景颜色")).ToSKColor();
            if (Application.Current.FindResource("地图画布矩形已选择框边框颜色") != null) Viewer.View.Controls.Info.SelectBorder.SelecttedRectanglePaint.Color = ((Color)Application.Current.FindResource("地图画布矩形已选择框边框颜色")).ToSKColor();
            if (Application.Current.FindResource("地图画布矩形已选择框背景颜色") != null) Viewer.View.Controls.Info.SelectBorder.SelecttedRectangleFillPaint.Color = ((Color)Application.Current.FindResource("地图画布矩形已选择框背景颜色")).ToSKColor();
            if (Application.Current.FindResource("地图画布单向线颜色") != null) Viewer.View.PathHelper.ArrowPathPaint.Color = ((Color)Application.Current.FindResource("地图画布单向线颜色")).ToSKColor();
            if (Application.Current.FindResource("地图画布单向线颜色") != null) Viewer.View.PathHelper.ArrowPathPaintInvert.Color = ((Color)Application.Current.FindResource("地图画布单向线颜色")).ToSKColor();
            
            if (Application.Current.FindResource("地图画布信号发生器圆圈前景色") != null) Viewer.View.Controls.SignalGeneratorView.TextColor = (Color)Application.Current.FindResource("地图画布信号发生器圆圈前景色");
            if (Application.Current.FindResource("地图画布信号发生器圆圈填充") != null) Viewer.View.Controls.SignalGeneratorView.ButtonFill = ((Color)Application.Current.FindResource("地图画布信号发生器圆圈填充")).ToSKColor();

            if (Application.Current.FindResource("地图画布电梯文本颜色") != null) Viewer.View.Controls.ElevatorView.textColor = (Color)Application.Current.FindResource("地图画布电梯文本颜色");
            if (Application.Current.FindResource("地图画布电梯楼层颜色") != null) Viewer.View.Controls.ElevatorView.floorColor = (Color)Application.Current.FindResource("地图画布电梯楼层颜色");
            if (Application.Current.FindResource("地图画布电梯连接线颜色") != null) Viewer.View.Controls.ElevatorPathView.linePaint.Color = ((Color)Application.Current.FindResource("地图画布电梯连接线颜色")).ToSKColor();
            

            if (Application.Current.FindResource("地图画布立库文本颜色") != null) Viewer.View.Controls.StorageView.whiteColor = ((Color)Application.Current.FindResource("地图画布立库文本颜色")).ToSKColor();
            if (Application.Current.FindResource("地图画布立库当前操作颜色") != null) Viewer.View.Controls.StorageView.greenColor = ((Color)Application.Current.FindResource("地图画布立库当前操作颜色")).ToSKColor();
        }

        /// <summary>
        /// Hides the built-in logo and shows the custom image. ClearLogImage reverses the
        /// visibility but leaves LogoImage.Source set.
        /// </summary>
        public void SetLogImage(ImageSource img)
        {
            OriginLogo.Visibility = Visibility.Collapsed;
            LogoImage.Visibility = Visibility.Visible;
            LogoImage.Source = img;
        }

        public void ClearLogImage()
        {
            OriginLogo.Visibility = Visibility.Visible;
            LogoImage.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Both editors open non-modally on the dictionary passed in, so edits act on that
        /// dictionary object.
        /// </summary>
        public void ShowResources(ResourceDictionary dic)
        {
            BradeZo.Modules.RegisterDir.ThemeEditorWin themeEditorWin = new BradeZo.Modules.RegisterDir.ThemeEditorWin(dic);
            themeEditorWin.Show();
        }

        public void ShowLocalization(ResourceDictionary dic)
        {
            BradeZo.Modules.RegisterDir.LocalizationEditorWin localizationEditorWin = new BradeZo.Modules.RegisterDir.LocalizationEditorWin(dic);
            localizationEditorWin.Show();
        }

        /// <summary>
        /// Every Active* method shows one content area, hides the other four, disables the hidden
        /// low-code and script areas, marks its tab with selecttedColor, records ActiveTabName and
        /// hides the script find-and-replace panel. Tab brushes are re-read from resources first so
        /// tab colours follow the current theme.
        /// </summary>
        public void ActiveMap()
        {
            mouseLeaveBorderColor = Application.Current.FindResource("TAB深色边框颜色") as System.Windows.Media.SolidColorBrush;
            unselectColor = Application.Current.FindResource("TAB未选中背景颜色") as System.Windows.Media.SolidColorBrush;
            border_map.Visibility = Visibility.Visible;
            border_lowCode.Visibility = Visibility.Collapsed;
            border_lowCode.IsEnabled = false;
            webView.Visibility = Visibility.Collapsed;
            border_BS.Visibility = Visibility.Collapsed;
            webView_videoWall.Visibility = Visibility.Collapsed;
            border_VideosWall.Visibility = Visibility.Collapsed;
            border_Script.IsEnabled = false;
            border_Script.Visibility = System.Windows.Visibility.Collapsed;
            Tab_Map.Background = selecttedColor;
            Tab_LowCode.Background = unselectColor;
            Tab_BS.Background = unselectColor;
            Tab_Script.Background = unselectColor;
            Tab_VideosWall.Background = unselectColor;
            Model.Global.Instance.ActiveTabName = "Tab_Map";
            if (Model.Global.Instance?.ScriptEditor?.ScriptEditorCtrl != null)
                Model.Global.Instance.ScriptEditor.ScriptEditorCtrl.Hide<ScriptFindAndReplace>();
        }

        public void ActiveLowCode()
        {
            mouseLeaveBorderColor = Application.Current.FindResource("TAB深色边框颜色") as System.Windows.Media.SolidColorBrush;
            unselectColor = Application.Current.FindResource("TAB未选中背景颜色") as System.Windows.Media.SolidColorBrush;
            border_map.Visibility = Visibility.Collapsed;
            border_lowCode.Visibility = Visibility.Visible;
            border_lowCode.IsEnabled = true;
            webView.Visibility = Visibility.Collapsed;
            border_BS.Visibility = Visibility.Collapsed;
            webView_videoWall.Visibility = Visibility.Collapsed;
            border_VideosWall.Visibility = Visibility.Collapsed;
            border_Script.IsEnabled = false;
            border_Script.Visibility = System.Windows.Visibility.Collapsed;
            Tab_Map.Background = unselectColor;
            Tab_LowCode.Background = selecttedColor;
            Tab_BS.Background = unselectColor;
            Tab_Script.Background = unselectColor;
            Tab_VideosWall.Background = unselectColor;
            Model.Global.Instance.ActiveTabName = "Tab_LowCode";
            if (Model.Global.Instance?.ScriptEditor?.ScriptEditorCtrl != null)
                Model.Global.Instance.ScriptEditor.ScriptEditorCtrl.Hide<ScriptFindAndReplace>();
        }

        public void ActiveBS()
        {
            mouseLeaveBorderColor = Application.Current.FindResource("TAB深色边框颜色") as System.Windows.Media.SolidColorBrush;
            unselectColor = Application.Current.FindResource("TAB未选中背景颜色") as System.Windows.Media.SolidColorBrush;
            border_map.Visibility = Visibility.Collapsed;
            border_lowCode.Visibility = Visibility.Collapsed;
            border_lowCode.IsEnabled = false;
            webView.Visibility = Visibility.Visible;
            border_BS.Visibility = Visibility.Visible;
            webView_videoWall.Visibility = Visibility.Collapsed;
            border_VideosWall.Visibility = Visibility.Collapsed;
            border_Script.IsEnabled = false;
            border_Script.Visibility= System.Windows.Visibility.Collapsed;
            Tab_Map.Background = unselectColor;
            Tab_LowCode.Background = unselectColor;
            Tab_BS.Background = selecttedColor;
            Tab_Script.Background = unselectColor;
            Tab_VideosWall.Background = unselectColor;
            Model.Global.Instance.ActiveTabName = "Tab_BS";
            // Navigation happens only while Source is still null. Later activations keep whatever
            // page the web view is showing.
            if (webView.Source==null)
            {//不能够放到加载函数里面，程序会慢3-4秒
                string ip = GetLocalIpAddress();
                string url = $"http://{ip}:10001/";
                webViewURL.Text = url;
                webView.Source = new Uri(url);
            }
            if (Model.Global.Instance?.ScriptEditor?.ScriptEditorCtrl != null)
                Model.Global.Instance.ScriptEditor.ScriptEditorCtrl.Hide<ScriptFindAndReplace>();
        }

        public void ActiveScript()
        {
            // The script tab needs read access to script editing. When access is denied nothing
            // changes, including the visible area and ActiveTabName.
            if (!BradeZo.Model.Global.Instance.AuthorityAccess(BradeZo.Modules.Authority.MainOperateEnum.ScriptEdit, BradeZo.Modules.Authority.AuthorityOperateEnum.Read, true)) return;

            mouseLeaveBorderColor = Application.Current.FindResource("TAB深色边框颜色") as System.Windows.Media.SolidColorBrush;
            unselectColor = Application.Current.FindResource("TAB未选中背景颜色") as System.Windows.Media.SolidColorBrush;
            border_map.Visibility = Visibility.Collapsed;
            border_lowCode.Visibility = Visibility.Collapsed;
            border_lowCode.IsEnabled = false;
            webView.Visibility = Visibility.Collapsed;
            border_BS.Visibility = Visibility.Collapsed;
            border_Script.Visibility = System.Windows.Visibility.Visible;
            border_Script.IsEnabled = true;
            webView_videoWall.Visibility = Visibility.Collapsed;
            border_VideosWall.Visibility = Visibility.Collapsed;
            Tab_Map.Background = unselectColor;
            Tab_LowCode.Background = unselectColor;
            Tab_BS.Background = unselectColor;
            Tab_Script.Background = selecttedColor;
            Tab_VideosWall.Background = unselectColor;
            Model.Global.Instance.ActiveTabName = "Tab_Script";
            // The flag is cleared before refreshing, so the script tree reloads once on the next
            // activation after NeedRefreshScripts is set.
            if (Model.Global.Instance.NeedRefreshScripts)
            {
                Model.Global.Instance.NeedRefreshScripts = false;
                ctrl_Script.ScriptTreeViewCtrl.RefreshTreeView();
            }
            // The code resources window is shown only when the script editor has an open document.
            if (Model.Global.Instance?.ScriptEditor?.ScriptEditorCtrl != null && 
                Model.Global.Instance?.ScriptEditor?.ScriptEditorCtrl?.ActiveDocument != null)
            {
                Model.Global.Instance?.ScriptEditor?.ScriptEditorCtrl.ShowCodeResourcesWin();
            }
        }

        public void ActiveVideoWall()
        {
            mouseLeaveBorderColor = Application.Current.FindResource("TAB深色边框颜色") as System.Windows.Media.SolidColorBrush;
            unselectColor = Application.Current.FindResource("TAB未选中背景颜色") as System.Windows.Media.SolidColorBrush;
            border_map.Visibility = Visibility.Collapsed;
            border_lowCode.Visibility = Visibility.Collapsed;
            border_lowCode.IsEnabled = false;
            webView.Visibility = Visibility.Collapsed;
            border_BS.Visibility = Visibility.Collapsed;
            webView_videoWall.Visibility = Visibility.Visible;
            border_VideosWall.Visibility = Visibility.Visible;
            border_Script.Visibility = System.Windows.Visibility.Collapsed;
            border_Script.IsEnabled = false;
            Tab_Map.Background = unselectColor;
            Tab_LowCode.Background = unselectColor;
            Tab_BS.Background = unselectColor;
            Tab_Script.Background = unselectColor;
            Tab_VideosWall.Background = selecttedColor;
            // Each activation starts clearing browsing data without awaiting it and reloads the
            // view, with any reload error ignored. It then sets Source to the address from
            // ThemeConfig.Server plus the page path, with AccountName as the query value.
            if (webView_videoWall?.CoreWebView2?.Profile != null)
                webView_videoWall.CoreWebView2.Profile.ClearBrowsingDataAsync();
            try
            {
                webView_videoWall?.Reload();
            }
            catch
            {

            }
            webView_videoWall.Source = new Uri(Modules.RegisterDir.ThemeConfig.Server("http://portal.vendor.example") + "/userCenter_iframe/testVideoWall.php?account="+Modules.RegisterDir.ThemeConfig.Instance.AccountName);
            Model.Global.Instance.ActiveTabName = "Tab_VideosWall";
            if (Model.Global.Instance?.ScriptEditor?.ScriptEditorCtrl != null)
                Model.Global.Instance.ScriptEditor.ScriptEditorCtrl.Hide<ScriptFindAndReplace>();
        }
        /// <summary>
        /// Shows the browser tab and navigates to url. On the first activation ActiveBS itself
        /// navigates to the local server first, and the assignment after it replaces that address.
        /// </summary>
        public void JumpToWebView(object config, string url)
        {
            webViewURL.Text = url;
            ActiveBS();
            webView.Source = new Uri(url);
        }
        /// <summary>
        /// A press on the already active tab returns at once. Otherwise the Border's Name selects
        /// the Active* method, and ActiveTabName is set to that name afterwards.
        /// </summary>
        private void Tab_Map_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Border border = sender as Border;
            if (Model.Global.Instance.ActiveTabName == border.Name) return;
            if (border.Name == "Tab_Map")
                ActiveMap();
            else if (border.Name == "Tab_LowCode")
                ActiveLowCode();
            else if (border.Name == "Tab_BS")
                ActiveBS();
            else if (border.Name == "Tab_Script")
                ActiveScript();
            else if (border.Name == "Tab_VideosWall")
                ActiveVideoWall();
            Model.Global.Instance.ActiveTabName = border.Name;
        }

        /// <summary>
        /// Leaving a tab restores the current mouseLeaveBorderColor, and moving over one sets
        /// mouseOnBorderColor on every mouse move.
        /// </summary>
        private void Tab_Map_MouseLeave(object sender, MouseEventArgs e)
        {
            Border border = sender as Border;
            border.BorderBrush = mouseLeaveBorderColor;
        }

        private void Tab_Map_MouseMove(object sender, MouseEventArgs e)
        {
            Border border = sender as Border;
            border.BorderBrush = mouseOnBorderColor;
        }
        /// <summary>
        /// Forward and back navigate only when the web view reports history in that direction.
        /// </summary>
        private void Web_GoForward_Click(object sender, RoutedEventArgs e)
        {
            if(webView.CanGoForward)
            webView.GoForward();
        }

        private void Web_GoBack_Click(object sender, RoutedEventArgs e)
        {
            if(webView.CanGoBack)
            webView.GoBack();
        }

        /// <summary>
        /// If the address box contains the local IP, the HTTP server pages are refreshed before the
        /// web view reloads. Any exception is swallowed.
        /// </summary>
        public void Web_Refresh_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string ip = GetLocalIpAddress();
                if (webViewURL.Text.IndexOf(ip) != -1)
                    PublicAPI.WebHttp.HttpServer.Instance.RefreshPages();
                webView.Reload();
            }
            catch
            { }
        }

        private void Web_DevTools_Click(object sender, RoutedEventArgs e)
        {
            webView?.CoreWebView2?.OpenDevToolsWindow();
        }

        private void Web_Navigation_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(webViewURL.Text))
            {
                try
                {
                    if (!webViewURL.Text.ToLower().StartsWith("http://") && !webViewURL.Text.ToLower().StartsWith("https://"))
                    {
                        webViewURL.Text = "https://" + webViewURL.Text;
                    }
                    webView.Source = new Uri(webViewURL.Text);
                }
                catch (Exception)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Starts clearing the browser profile's data without awaiting it, and only when the web
        /// view core and profile exist.
        /// </summary>
        public void Web_ClearCache_Click(object sender, RoutedEventArgs e)
        {
            if (webView?.CoreWebView2?.Profile != null)
                webView.CoreWebView2.Profile.ClearBrowsingDataAsync();
        }

        /// <summary>
        /// Points the web view at the local server's swagger page on port 10001.
        /// </summary>
        private void Web_API_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string ip = GetLocalIpAddress();
                string url = $"http://{ip}:10001/swagger/index.html";
                webView.Source = new Uri(url);
            }
            catch
            { }
        }

        private void Web_Leaf_Click(object sender, RoutedEventArgs e)
        {
            BradeZo.Model.DataModel.mainWin.ShowWindow<BradeZo.Modules.LeafEditorWin>();
        }
        

        /// <summary>
        /// Mirrors additions and removals of CommuEntitys into AllCommus. Replace, Move and Reset
        /// notifications are not mirrored.
        /// </summary>
        private void CommuEntitys_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                foreach (var item in e.NewItems)
                {
                    BradeZo.Model.Global.Instance.AllCommus.Add(item as BradeZo.Model.Commu.ICommuMedia);
                }
            }
            else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                foreach (var item in e.OldItems)
                {
                    BradeZo.Model.Global.Instance.AllCommus.Remove(item as BradeZo.Model.Commu.ICommuMedia);
                }
            }
        }

        private void OpenRFIDJson_Click(object sender, RoutedEventArgs e)
        {
        }
        private void OpenSettings_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// The windows opened below are created afresh on every click and not tracked by
        /// ShowWindow. The rail config dialog is modal and the others are not.
        /// </summary>
        private void SolarConfig_Click(object sender, RoutedEventArgs e)
        {
            Modules.Solar.RailConfig railConfig = new Modules.Solar.RailConfig();
            railConfig.ShowDialog();
        }

        private void DatabaseViewer_Click(object sender, RoutedEventArgs e)
        {
            Model.DataViewer dataViewer = new Model.DataViewer();
            dataViewer.Show();
        }

        private void VariableViewer_Click(object sender, RoutedEventArgs e)
        {
            Model.VariableViewer variableViewer = new Model.VariableViewer();
            variableViewer.Show();
        }

        private void CastleEditor_Click(object sender, RoutedEventArgs e)
        {
            Modules.Castle.Windows.CastleEditor castleEditor = new Modules.Castle.Windows.CastleEditor();
            castleEditor.Show();
        }

        private void OpenRecord_Click(object sender, RoutedEventArgs e)
        {
            // Forwards to the canvas's record-opening handler.
            Model.Global.Canvas.OpenRecord_Click();
        }

        /// <summary>
        /// On Yes, files listed with the Delete method in the update results are removed, and the
        /// OK.flag marker is deleted with errors ignored. UpdateVerify is set, and then
        /// UpdateTools.exe from the application folder is started and the application shut down.
        /// </summary>
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            var answer = MessageBox.Show("M请问是否立刻更新您也可以在下一次打开软件时更新".Map(), "有新的更新".Map(), MessageBoxButton.YesNo);
            if (answer == MessageBoxResult.Yes)
            {
                string baseFolder = Associate.GetApplicationDirectory();
                foreach (var item in Modules.Update.UpdateProcess.Instance.Results)
                {
                    if (item.Method == Modules.Update.UpdateProcess.UpdateMethod.Delete)
                    {
                        string fileName = baseFolder + Path.DirectorySeparatorChar + item.LocalFileName;
                        if (File.Exists(fileName))
                            File.Delete(fileName);
                    }
                }
                if (File.Exists(baseFolder + "\\update_info\\UpdateNotice\\OK.flag"))
                {
                    try
                    {
                        File.Delete(baseFolder + "\\update_info\\UpdateNotice\\OK.flag");
                    }
                    catch { }
                }

                Modules.Update.UpdateProcess.Instance.UpdateVerify = true;

                // The update tool start and the shutdown run through the application dispatcher at
                // Normal priority.
                System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    Process.Start(Associate.GetApplicationDirectory() + "\\UpdateTools.exe");
                    System.Windows.Application.Current.Shutdown();
                }));
            }
        }

        /// <summary>
        /// Points the web view at the local server root on port 10001.
        /// </summary>
        private void Web_HOME_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string ip = GetLocalIpAddress();
                string url = $"http://{ip}:10001";
                webView.Source = new Uri(url);
            }
            catch
            { }
        }

        /// <summary>
        /// Looks for an frpc entry forwarding local port 10001 from a loopback address. If none
        /// exists, one is created with TCP and a remote port from the floor of
        /// GetRandomNumber(8099, 10088). An existing entry is enabled. The public URL, built from
        /// the entry's ServerAddress and RemotePort, is copied to the clipboard and reported.
        /// </summary>
        private void Web_Cloud_Click(object sender, RoutedEventArgs e)
        {
            Modules.FrpClient.FrpcConfig config = Modules.FrpClient.frpc.Instance.FrpcConfigs.Where(x => (x.LocalIP == "127.0.0.1" || x.LocalIP == "localhost") && x.LocalPort == 10001).FirstOrDefault();
            if (config == null)
            {
                config = new Modules.FrpClient.FrpcConfig();
                config.LocalIP = "127.0.0.1";
                config.LocalPort = 10001;
                config.ProtocolType = Modules.FrpClient.FrpcConfig.ProtocolTypeEnum.Tcp;
                config.RemotePort = (int)Math.Floor(Model.Simulator.AgvVirtual.GetRandomNumber(8099, 10088));
                config.Enable = true;
                Modules.FrpClient.frpc.Instance.FrpcConfigs.Add(config);
            }
            else
            {
                if (!config.Enable)
                    config.Enable = true;
            }
            string url = $"http://{config.ServerAddress}:{config.RemotePort}";
            Clipboard.SetText(url);
            MessageBox.Show($"{"外网公开成功".Map()} {url} {"已经复制到剪贴板".Map()}", "信息".Map());
        }

        private void OpenPCD_Click(object sender, RoutedEventArgs e)
        {
            Model.Global.Canvas.OpenPCD_Click();
        }

        /// <summary>
        /// Opens the system open-with dialog for .rpj files, and any error is ignored.
        /// </summary>
        private void SettingAssociate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                BradeZo.Model.FileExtensionAssociate.ShowOpenWithDialog(".rpj");
            }
            catch { }
        }

        private void Task2Monitor_Click(object sender, RoutedEventArgs e)
        {
            Model.Task2ViewWin task2Win = new Model.Task2ViewWin();
            task2Win.Show();
        }


        /// <summary>
        /// Clears CloseQA and saves the config before enabling QA on the canvas, so the setting
        /// persists across restarts.
        /// </summary>
        private void EnableQA_Click(object sender, RoutedEventArgs e)
        {
            Modules.RegisterDir.ThemeConfig.Instance.CloseQA = false;
            Modules.RegisterDir.ThemeConfig.Instance.Save();
            Model.Global.Canvas.EnableQA(true);
        }

        /// <summary>
        /// Forwards window moves to the script editor control when a script editor exists.
        /// </summary>
        private void self_LocationChanged(object sender, EventArgs e)
        {
            Model.Global.Instance.ScriptEditor?.ScriptEditorCtrl?.Editor_LocationChanged(sender, e);
        }

        private void PLCconfig_Click(object sender, RoutedEventArgs e)
        {
            Modules.ConfigCenter.ConfigCenterViewer configCenterViewer = new Modules.ConfigCenter.ConfigCenterViewer();
            configCenterViewer.Show();
        }
        #region 窗口事件
        private void self_Deactivated(object sender, EventArgs e)
        {
        }

        private void self_Activated(object sender, EventArgs e)
        {
        }
        #endregion

        /// <summary>
        /// Each frame-rate handler saves the choice to ThemeConfig, sets the GlesRenderer's
        /// UseFixedFreq and Freq and calls RefreshEngine. It then unchecks every item in the menu
        /// and checks the clicked one. Auto uses UseFixedFreq false with Freq 60, and the fixed
        /// handlers set Freq to 30, 60, 90 or 120.
        /// </summary>
        private void Auto_Click(object sender, RoutedEventArgs e)
        {
            Modules.RegisterDir.ThemeConfig.Instance.FixedFPS = false;
            Modules.RegisterDir.ThemeConfig.Instance.Save();
            BradeZo.Model.Global.Instance.RenderImage.GlesRenderer.UseFixedFreq = false;
            BradeZo.Model.Global.Instance.RenderImage.GlesRenderer.Freq = 60;
            BradeZo.Model.Global.Instance.RenderImage.GlesRenderer.RefreshEngine();
            foreach (var item in ScreenFPSMenuItem.Items.Cast<MenuItem>())
            {
                item.IsChecked = false;
            }
            MenuItem mit = sender as MenuItem;
            mit.IsChecked = true;
        }

        private void Fixed30_Click(object sender, RoutedEventArgs e)
        {
            Modules.RegisterDir.ThemeConfig.Instance.FixedFPS = true;
            Modules.RegisterDir.ThemeConfig.Instance.FixedFPSValue = 30;
            Modules.RegisterDir.ThemeConfig.Instance.Save();
            BradeZo.Model.Global.Instance.RenderImage.GlesRenderer.UseFixedFreq = true;
            BradeZo.Model.Global.Instance.RenderImage.GlesRenderer.Freq = 30;
            BradeZo.Model.Global.Instance.RenderImage.GlesRenderer.RefreshEngine();
            foreach (var item in ScreenFPSMenuItem.Items.Cast<MenuItem>())
            {
                item.IsChecked = false;
            }
            MenuItem mit = sender as MenuItem;
            mit.IsChecked = true;
        }

        private void Fixed60_Click(object sender, RoutedEventArgs e)
        {
            Modules.RegisterDir.ThemeConfig.Instance.FixedFPS = true;
            Modules.RegisterDir.ThemeConfig.Instance.FixedFPSValue = 60;
            Modules.RegisterDir.ThemeConfig.Instance.Save();
            BradeZo.Model.Global.Instance.RenderImage.GlesRenderer.UseFixedFreq = true;
            BradeZo.Model.Global.Instance.RenderImage.GlesRenderer.Freq = 60;
            BradeZo.Model.Global.Instance.RenderImage.GlesRenderer.RefreshEngine();
            foreach (var item in ScreenFPSMenuItem.Items.Cast<MenuItem>())
            {
                item.IsChecked = false;
            }
            MenuItem mit = sender as MenuItem;
            mit.IsChecked = true;
        }

        private void Fixed90_Click(object sender, RoutedEventArgs e)
        {
            Modules.RegisterDir.ThemeConfig.Instance.FixedFPS = true;
            Modules.RegisterDir.ThemeConfig.Instance.FixedFPSValue = 90;
            Modules.RegisterDir.ThemeConfig.Instance.Save();
            BradeZo.Model.Global.Instance.RenderImage.GlesRenderer.UseFixedFreq = true;
            BradeZo.Model.Global.Instance.RenderImage.GlesRenderer.Freq = 90;
            BradeZo.Model.Global.Instance.RenderImage.GlesRenderer.RefreshEngine();
            foreach (var item in ScreenFPSMenuItem.Items.Cast<MenuItem>())
            {
                item.IsChecked = false;
            }
            MenuItem mit = sender as MenuItem;
            mit.IsChecked = true;
        }

        private void Fixed120_Click(object sender, RoutedEventArgs e)
        {
            Modules.RegisterDir.ThemeConfig.Instance.FixedFPS = true;
            Modules.RegisterDir.ThemeConfig.Instance.FixedFPSValue = 120;
            Modules.RegisterDir.ThemeConfig.Instance.Save();
            BradeZo.Model.Global.Instance.RenderImage.GlesRenderer.UseFixedFreq = true;
            BradeZo.Model.Global.Instance.RenderImage.GlesRenderer.Freq = 120;
            BradeZo.Model.Global.Instance.RenderImage.GlesRenderer.RefreshEngine();
            foreach (var item in ScreenFPSMenuItem.Items.Cast<MenuItem>())
            {
                item.IsChecked = false;
            }
            MenuItem mit = sender as MenuItem;
            mit.IsChecked = true;
        }

        /// <summary>
        /// Toggles and saves ImproveFPS, sets DrawInLowLevelCanvas to match and requests a one-time
        /// clear of the low-level canvas. It then invalidates the view and sets the menu check to
        /// the new value.
        /// </summary>
        private void MI_ImproveFPS_Click(object sender, RoutedEventArgs e)
        {
            Modules.RegisterDir.ThemeConfig.Instance.ImproveFPS = !Modules.RegisterDir.ThemeConfig.Instance.ImproveFPS;
            Modules.RegisterDir.ThemeConfig.Instance.Save();
            BradeZo.Viewer.View.SCanvas.DrawInLowLevelCanvas= Modules.RegisterDir.ThemeConfig.Instance.ImproveFPS;
            BradeZo.Viewer.View.SCanvas.NeedClearLowLevelCanvasOnce = true;
            BradeZo.Model.Global.Instance.Invalidate();
            if (Modules.RegisterDir.ThemeConfig.Instance.ImproveFPS)
                MI_ImproveFPS.IsChecked = true;
            else MI_ImproveFPS.IsChecked = false;
        }

        /// <summary>
        /// Clears the saved auto-open project and saves, so Window_Loaded opens no configured
        /// project on the next start.
        /// </summary>
        private void MI_RemoveOpenWithSystem_Click(object sender, RoutedEventArgs e)
        {
            Modules.RegisterDir.ThemeConfig.Instance.OpenSystemWithProject = "";
            Modules.RegisterDir.ThemeConfig.Instance.Save();
        }
    }
}
