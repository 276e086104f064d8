/*
 * Loads a saved project into the canvas and its shared singletons, replacing whatever project was
 * open before. OpenProcess accepts either a file path or, when fn is empty, only JSON text. For an
 * .rpjx archive it unpacks the archive and reads the inner .rpj; for any other path the caller
 * supplies the JSON. After parsing, it tears down the previous project's communication channels,
 * script bindings, tasks and module collections and reinitialises them. It then deserializes each
 * JSON section in a fixed order: types, networks, layers, global settings, items, scripts, rules,
 * communications, arrays, configs, low-code networks and templates.
 * Global.Instance.LoadingProject, StopDrawing and IgnoreAnalysis are raised during loading and
 * lowered once items are restored, and a single GlobalAnalysis pass follows.
 */
using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json.Linq;
using BradeZo.Dispatch;
using BradeZo.Items;
using BradeZo.Model;
using BradeZo.Model.Commu;
using BradeZo.Model.Navigation;
using BradeZo.Modules;
using BradeZo.Modules.Commu;
using BradeZo.Modules.ConfigCenter;
using BradeZo.Modules.Database;
using BradeZo.Modules.Database.DB;
using BradeZo.Modules.ElevatorDir;
using BradeZo.Modules.FrpClient;
using BradeZo.Modules.LikeRedis;
using BradeZo.Modules.Property;
using static BradeZo.Modules.RegisterDir.ArrayBindingWin;
using BradeZo.Modules.ScriptEditor;
using BradeZo.Modules.Solar;
using BradeZo.Modules.UndoRedo;
using BradeZo.Modules.Warning;
using BradeZo.Viewer.View.Controls;
using QRCoder;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using static BradeZo.Model.API;
using Global = BradeZo.Model.Global;

namespace BradeZo.Viewer.View
{
    /// <summary>
    /// SCanvas.xaml 的交互逻辑
    /// </summary>
    public partial class SCanvas : UserControl, INotifyPropertyChanged, ISCanvas
    {
       

        /// <summary>
        /// fn may be null or empty, in which case only json is loaded: the project path, file
        /// history, association check and save directory are skipped, and the database keeps the
        /// ProjectName already set. Two early returns leave the previous project running: a failed
        /// archive unpack, or JSON that does not parse. By then, though, CurrentProjectPath and the
        /// file history already point at fn. loadMap keeps the four script collections from being
        /// disposed and skips reloading application scripts.
        /// </summary>
        public void OpenProcess(string fn, string json, bool loadMap = false)
        {
            // Set once ProjectName has been taken from the archive's file name, so the later name
            // step does not derive it again from the redirected temp path.
            bool isRpajx = false;
            if(!string.IsNullOrEmpty(fn))
            {
                Global.Instance.CurrentProjectPath = fn;
                FileHistory.Instance.Add(fn);

                // The file's associated executable is compared with the application's own
                // executable as an exact string. Any difference in form or casing counts as a
                // mismatch and opens the system "open with" dialog for the extension.
                string exeName = FileExtensionAssociate.FindExecutable(fn);
                if (exeName != $"{Associate.GetApplicationDirectory()}\\BradeZo.exe")
                {
                    try
                    {
                        // Only .rpj and .rpjx raise the dialog; other extensions pass through with
                        // no prompt.
                        if (fn.EndsWith(".rpj")) 
                            FileExtensionAssociate.ShowOpenWithDialog(".rpj");
                        if (fn.EndsWith(".rpjx")) 
                            FileExtensionAssociate.ShowOpenWithDialog(".rpjx");
                    }
                    catch
                    {
                        //行为不灵敏 命令行已执行 这里忽略 
                    }
                }

                // Archive path. Everything below runs before any teardown, so a failure here still
                // leaves the old project loaded.
                if (fn.EndsWith(".rpjx"))
                {
                    try
                    {
                        //解压缩rpjx到temp目录
                        isRpajx = true;
                        DataModel.model.ProjectName = Path.GetFileNameWithoutExtension(fn);
                        // The temp folder is named after the archive and is wiped and recreated
                        // each time, so files left by an earlier unpack of the same name cannot
                        // mix in. For example, D:\p\Line1.rpjx unpacks into <appdir>\Temp\Line1.
                        if (Directory.Exists($"{Associate.GetApplicationDirectory()}\\Temp\\{DataModel.model.ProjectName}"))
                            Directory.Delete($"{Associate.GetApplicationDirectory()}\\Temp\\{DataModel.model.ProjectName}", true);
                        Directory.CreateDirectory($"{Associate.GetApplicationDirectory()}\\Temp\\{DataModel.model.ProjectName}");
                        string dir = $"{Associate.GetApplicationDirectory()}\\Temp\\{DataModel.model.ProjectName}";

                        // The .rpjx is the temp project folder zipped by SCanvas.MergeAndSave.cs (ZipFile.CreateFromDirectory).
                        System.IO.Compression.ZipFile.ExtractToDirectory(fn, dir, true);
                        //如果覆盖 确定是否覆盖目标目录: Images 
                        string workPath = Path.GetDirectoryName(fn);
                        // Each prompt covers one group of folders. Images and Text go beside the
                        // .rpjx file, while the script folders go under the application directory.
                        // Answering No keeps whatever is already there.
                        if (MessageBox.Show(CoreHelper.Map("是否覆盖现有的资源文件"), CoreHelper.Map("询问"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        {
                            CopyDirectoryFile($"{dir}\\Images", $"{workPath}\\Images", true);
                            CopyDirectoryFile($"{dir}\\Text", $"{workPath}\\Text", true);
                        }
                        //确定是否覆盖目标目录: AppScript 
                        if (MessageBox.Show(CoreHelper.Map("是否覆盖现有的应用脚本?"), CoreHelper.Map("询问"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                            CopyDirectoryFile($"{dir}\\AppScript", $"{Associate.GetApplicationDirectory()}\\script", true);
                        //确定是否覆盖目标目录: CommuScript 
                        if (MessageBox.Show(CoreHelper.Map("是否覆盖现有的通讯脚本?"), CoreHelper.Map("询问"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                            CopyDirectoryFile($"{dir}\\CommuScript", $"{Associate.GetApplicationDirectory()}\\CommuScript\\", true);
                        //确定是否覆盖目标目录: InitScript 
                        if (MessageBox.Show(CoreHelper.Map("是否覆盖现有的初始化脚本?"), CoreHelper.Map("询问"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                            CopyDirectoryFile($"{dir}\\InitScript", $"{Associate.GetApplicationDirectory()}\\InitScript\\", true);
                        //强制覆盖目标目录 LikeRedis
                        CopyDirectoryFile($"{dir}\\LikeRedis", $"{Associate.GetApplicationDirectory()}\\LikeRedis\\", true);
                        // LikeRedis and DataBase are copied with overwrite and without asking,
                        // unlike the script folders above.
                        CopyDirectoryFile($"{dir}\\DataBase", $"{Associate.GetApplicationDirectory()}\\DataBase\\", true);
                        // AppTask is the only target given a per-project subfolder, so task files
                        // land in <appdir>\AppTask\<ProjectName> rather than in a shared folder.
                        if (!Directory.Exists($"{Associate.GetApplicationDirectory()}\\AppTask\\{DataModel.model.ProjectName}")) 
                            Directory.CreateDirectory($"{Associate.GetApplicationDirectory()}\\AppTask\\{DataModel.model.ProjectName}");

                        // The AppTask copy fills the per-project subfolder created just above.
                        CopyDirectoryFile($"{dir}\\AppTask", $"{Associate.GetApplicationDirectory()}\\AppTask\\{DataModel.model.ProjectName}", true);
                        // From here fn points at the unpacked copy, and the caller's json is
                        // replaced by that file's text. The archive must hold <name>.rpj at its
                        // root, matching the archive's own file name; otherwise ReadAllText throws
                        // and the catch below reports a load failure.
                        fn = $"{Associate.GetApplicationDirectory()}\\Temp\\{DataModel.model.ProjectName}\\{DataModel.model.ProjectName}.rpj";
                        json = File.ReadAllText(fn);
                    }catch
                    {
                        // Catches any failure from extraction, copying or reading. Copies already
                        // made by then stay in place.
                        MessageBox.Show(CoreHelper.Map("加载项目故障"));
                        return;
                    }
                }
            }

            JObject jobj = null;
            try
            {
                // Parsing happens before teardown, so invalid JSON never leaves the canvas
                // half-cleared.
                jobj = JObject.Parse(json);
            }
            catch
            {
                MessageBox.Show(CoreHelper.Map("数据解释错误"), CoreHelper.Map("警告"));
                return;
            }

            if(!string.IsNullOrEmpty(fn))
                if(fn != null)
                {
                    // For an .rpj the name comes from the file, e.g. D:\p\Line1.rpj gives Line1.
                    if (!isRpajx)
                        DataModel.model.ProjectName = Path.GetFileNameWithoutExtension(fn);
                    // For an archive this receives the temp copy's path, not the original .rpjx.
                    CreateSaveDir(fn, DataModel.model.ProjectName);
                }

            //设置未载入状态
            DataModel.model.IsOpenedProject = false;
            // Simulation is reset to virtual mode at rate 1 and disabled. The project's own
            // settings may change this later when Global is deserialized.
            Global.Instance.SimulatorEnable = false;
            Global.Instance.SimulatorMode = Global.SimulatorModeEnum.Virtual;
            Global.Instance.SimulatorRate = 1;
            // Area locks of both the real and the virtual runs are dropped so the new map starts
            // with none held.
            RouteHelper.AreaLockCollections.Clear();
            RouteHelper.VirtualAreaLockCollections.Clear();
            // The handler is detached so that disposing and refilling CommuEntitys during the load
            // does not trigger it; it is reattached once loading is done.
            Global.Instance.CommuEntitys.CollectionChanged -= CommuEntitys_CollectionChanged;//取消通讯变化事件
            Global.Instance.StopDrawing = true;
            // Stays true until all sections up to ConfigObjs are read.
            Global.Instance.LoadingProject = true;

            var scwindow = Global.Canvas;
            // Module singletons are disposed here and reinitialised further down, once the new
            // database is set.
            SubCategoryCollection.Instance.Dispose();
            MovementModuleGlobal.Instance.Dispose();
            MapAnalysisInfo.Instance.Dispose();

            // Undo history is disposed now but rebuilt only after every item exists, so undo
            // recording starts from the loaded state.
            UnRedo.Instance.Dispose();

            // With loadMap the script collections of the current session survive. System-init and
            // protocol-init sections are still deserialized later if present in the JSON.
            if (!loadMap)
            {
                AppScriptCollection.Instance.Dispose();
                SystemInitCollection.Instance.Dispose();
                ProtocolInitCollection.Instance.Dispose();
                SamplesScriptCollection.Instance.Dispose();
            }

            ElevatorConfigCollection.Instance.Dispose();
            CargoInfoCollection.Instance.Dispose();
            //清空RFID数据
            RailTypes.Instance.Dispose();
            TrackTypes.Instance.Dispose();

            try
            {
                RightMenus.Clear();
                ShowListInfos.Clear();
                // The icon buttons are WPF elements, so clearing them is marshalled to the UI
                // thread.
                ThreadInvoker.Instance.RunByUiThread(() =>
                {
                    Global.MainWin.IconButtonContainer.Children.Clear();
                });

                // Each loop walks a copy of its channel list, so the list can change during
                // Shutdown without breaking the loop. An exception in any Shutdown goes to the
                // outer catch and skips every step after it in this block.
                foreach (var item in HttpCommus.ToList())
                    item.Shutdown();
                HttpCommus.Clear();
                foreach (var item in ModbusCommus.ToList())
                    item.Shutdown();
                ModbusCommus.Clear();
                foreach (var item in MQTTClients.ToList())
                    item.Shutdown();
                MQTTClients.Clear();
                foreach (var item in MQTTServers.ToList())
                    item.Shutdown();
                MQTTServers.Clear();
                foreach (var item in OPC_UA_Clients.ToList())
                    item.Shutdown();
                OPC_UA_Clients.Clear();
                foreach (var item in TcpClientCommus.ToList())
                    item.Shutdown();
                TcpClientCommus.Clear();
                foreach (var item in TcpServerCommus.ToList())
                    item.Shutdown();
                TcpServerCommus.Clear();
                foreach (var item in UdpCommus.ToList())
                    item.Shutdown();
                UdpCommus.Clear();
                foreach (var item in S7Nets.ToList())
                    item.Shutdown();
                S7Nets.Clear();
                // Inner try blocks keep a failure in one cleanup step from skipping the ones that
                // follow.
                try
                {
                    Agvs.Foreach((Agv agv) =>
                    {
                        agv.API.EventClearScriptAll();//清空小车脚本绑定
                    });
                }
                catch
                {
                    // ignored 
                }

                try
                {
                    // Each entry records the sender, event and delegate, which RemoveEventHandler
                    // needs to detach that script subscription. Entries with a null event are
                    // skipped.
                    foreach ((object sender, EventInfo eventInfo, string script, Delegate handler) in ScriptHandler)
                        eventInfo?.RemoveEventHandler(sender, handler);
                    ScriptHandler.Clear();
                }
                catch
                {
                    // ignored 
                }

                try
                {
                    // Running tasks are cancelled by name before the map is dropped; null controls
                    // are skipped.
                    foreach ((string name, TaskControl taskControl) in TaskControls)
                        taskControl?.Cancel();
                    TaskControls.Clear();
                }
                catch
                {
                    // ignored 
                }
                MQTTServersInfos.Clear();
                MQTTClientsInfos.Clear();
                OPC_UA_ClientInfos.Clear();
            }
            catch
            {
                // ignored 
            }

            // Array infos are deleted before Global is cleared, ahead of the fresh set read from
            // ArrayInfos.
            Global.Instance.ArrayInfos.Foreach((ArrayInfo info) =>
            {
                info.Delete();
            });
            DisposeStatistic();

            LRedis.Instance.Dispose();
            Global.Instance.PCLoaderGlobal.Dispose();
            // The previous ROM is disposed and replaced with a new instance rather than reused.
            ROM.Current.Dispose();
            ROM.Current = new ROM();
            Global.Instance.Init();

            GlobalPropertyCollection.Instance.Dispose();
            RouteAPICollection.Instance.Dispose();
            ScreenWarningCollection.Instance.Dispose();

            DotInfoCollection.Instance.Dispose();

            // Global's items, nets, layers, channels and low-code networks are all released before
            // Global.Instance.Dispose runs.
            Global.Instance.Delete();
            DataLockerCollection.Instance.Dispose();
            Global.Instance.ClearAllNetsAndLayers();
            Global.Instance.CommuEntitys.Foreach((ICommuMedia commu) =>
            {
                commu.Dispose();
            });
            Global.Instance.LowCodes.Foreach((Dispatch.LowCode.Network net)=> 
            {
                net.Delete();
            });
            Global.Instance.LowCodes.Clear();
            Global.Instance.Dispose();

            //变更数据库
            Global.Instance.DataCenter = DataCenterHelper.DataCenterFactory<DBSqlite>(DataModel.model.ProjectName, (DBSqlite db) =>
            {
                // Each project gets its own SQLite database named after ProjectName. When fn was
                // empty, this is whatever name was already set.
                db.DbName = DataModel.model.ProjectName;
            });

            //各模块初始化
            Global.Instance.AreaList.Map.Clear();
            // Every module is initialised before its section is deserialized, so a section missing
            // from the JSON leaves that module empty but usable.
            TrackTypes.Instance.Init();
            RailTypes.Instance.Init();
            MovementModuleGlobal.Instance.Init();
            GlobalPropertyCollection.Instance.Init();
            RouteAPICollection.Instance.Init();
            ScreenWarningCollection.Instance.Init();
            DotInfoCollection.Instance.Init();
            ElevatorConfigCollection.Instance.Init();
            DataLockerCollection.Instance.Init();
            // Absent sections are skipped; a section that is present but not an object is passed
            // on as null.
            if (jobj["SystemInitCollection"] != null)
                SystemInitCollection.Instance.Deserialize(null, jobj["SystemInitCollection"] as JObject);
            if (jobj["ProtocolInitCollection"] != null)
                ProtocolInitCollection.Instance.Deserialize(null, jobj["ProtocolInitCollection"] as JObject);
            if (jobj["ScreenWarningCollection"] != null)
                ScreenWarningCollection.Instance.Deserialize(null, jobj["ScreenWarningCollection"] as JObject);
            if (jobj["CargoInfoCollection"] != null)
                CargoInfoCollection.Instance.Deserialize(null, jobj["CargoInfoCollection"] as JObject);
            if (jobj["TrackTypes"] != null)
                TrackTypes.Instance.Deserialize(null, jobj["TrackTypes"] as JObject);
            if (jobj["RailTypes"] != null)
                RailTypes.Instance.Deserialize(null, jobj["RailTypes"] as JObject);
            //添加当前网络到列表
            Network.Deserialize(jobj);
            // Each entry is built from GUID when present, otherwise from its integer ID. For
            // example, {"ID":3,"WareHouseFloorNumber":"2F"} becomes Network(3) on floor 2F and is
            // added to the warehouse list.
            if (jobj["WareHouseNetworks"] != null)
            {
                JArray jarr = jobj["WareHouseNetworks"] as JArray;
                foreach (JToken jtk in jarr)
                {
                    INetwork network = null;
                    if (jtk["GUID"] != null) network = new Network(jtk["GUID"].ToObject<Guid>());
                    else network = new Network(jtk["ID"].ToObject<int>());
                    if (jtk["WareHouseFloorNumber"] != null) network.WareHouseFloorNumber = jtk["WareHouseFloorNumber"].ToObject<string>();
                    Global.Instance.WareHouseNetworks.Add(network);//载入多库位网络
                }
            }

            DWarningHelper.WarningFactory(WarningTypeEnum.Info, CoreHelper.Map("加载网络"), CoreHelper.Map("系统"), CoreHelper.Map("加载网络成功"));
            // Layers are read after networks, with false passed as the second argument.
            Layer.Deserialize(jobj, false);
            DWarningHelper.WarningFactory(WarningTypeEnum.Info, CoreHelper.Map("加载层"), CoreHelper.Map("系统"), CoreHelper.Map("加载层成功"));
            if (jobj["Global"] != null)
                Global.Deserialize((JObject)jobj["Global"]);
            // Auto-login runs only after the Global section has been applied.
            Global.Instance.TryAutoLogin();//尝试自动登陆
            DWarningHelper.WarningFactory(WarningTypeEnum.Info, CoreHelper.Map("加载全局"), CoreHelper.Map("系统"), CoreHelper.Map("加载全局成功"));
            if (jobj["AgvTypes"] != null)
                Global.Instance.AgvTypes.Deserialize(null, (JObject)jobj["AgvTypes"]);
            if (jobj["StationTypes"] != null)
                Global.Instance.StationTypes.Deserialize(null, (JObject)jobj["StationTypes"]);

            // A non-empty Current_NetGUID takes priority; otherwise Current_NetID selects the
            // network. Whenever either key exists, Current_NetID and Current_Layer are both read.
            if (jobj["Current_NetID"] != null || jobj["Current_NetGUID"] != null)
            {
                Guid netGUID = System.Guid.Empty;
                if (jobj["Current_NetGUID"] != null) netGUID = jobj["Current_NetGUID"].ToObject<Guid>();
                int currNetID = jobj["Current_NetID"].ToObject<int>();
                string currLayerName = jobj["Current_Layer"].ToString();
                if (netGUID != System.Guid.Empty) Global.Instance.CurrentNetwork = Global.Instance.GetNetFromID(netGUID);
                else Global.Instance.CurrentNetwork = Global.Instance.GetNetFromID(currNetID);
                Global.Instance.CurrentLayer = Global.Instance.GetLayerFromName(currLayerName);

            }

            // Items are loaded after types, networks, layers and the current network are set. Each
            // entry of ItemsInWareHouseNet is then deserialized on its own.
            Global.DeserializeAllItem(jobj); //载入全部组件将对应的层指针添上
            if (jobj["ItemsInWareHouseNet"] != null)
            {
                JArray jarr = jobj["ItemsInWareHouseNet"] as JArray;
                foreach (JToken jtk in jarr)
                {
                    Global.DeserializeItems(jtk as JObject);
                }
            }


            //处理完成所有组件之后 构建撤销相关的机制
            UnRedo.Instance.Init();
            //由于所有Item都构建完成了，则可以处理对应的脚本. 同名脚本自动覆盖
            if (!loadMap)
            {
                if (jobj["AppScriptCollection"] != null)
                    AppScriptCollection.Instance.Deserialize(null, jobj["AppScriptCollection"] as JObject);
            }

            ((CheckBox)scwindow.CWN_ShowSimData.FindChild<CheckBox>()).IsChecked = Global.Instance.ShowSimData;
            ((CheckBox)scwindow.CWN_RelationDrag.FindChild<CheckBox>()).IsChecked = Global.Instance.RelationDrag;
            ((CheckBox)scwindow.CWN_ShowAgvName.FindChild<CheckBox>()).IsChecked = Global.Instance.ShowAgvName;
            ((CheckBox)scwindow.CWN_ShowStationName.FindChild<CheckBox>()).IsChecked = Global.Instance.ShowStationMarkText;
            ((CheckBox)scwindow.CWN_ShowRoadLength.FindChild<CheckBox>()).IsChecked = Global.Instance.ShowRoadLength;
            ((CheckBox)scwindow.CWN_ShowStationCoordinate.FindChild<CheckBox>()).IsChecked = Global.Instance.ShowStationCoordinate;

            // Any view or model still carrying an empty Guid gets an ID from Global.GetID.
            DWarningHelper.WarningFactory(WarningTypeEnum.Info, CoreHelper.Map("加载所有组件"), CoreHelper.Map("系统"), CoreHelper.Map("加载所有组件成功"));
            foreach (var v in Global.Instance.Views)
            {
                Item model = v.Model;
                if (model.ID == Guid.Empty) model.ID = Global.GetID();
                if (v.ID == Guid.Empty) v.ID = Global.GetID();
            }

            // When the project stores no log filters, every value of the log type enum is shown by
            // default.
            if (Global.Instance.Log_ViewType == null || Global.Instance.Log_ViewType.Count == 0)//载入日志显示类型
            {
                Global.Instance.Log_ViewType = new List<string>();
                foreach (SLogTypeEnum suit in Enum.GetValues(typeof(SLogTypeEnum)))
                {
                    Global.Instance.Log_ViewType.Add(suit.ToString());
                }
            }
            // Log sources get the same default: every enum value when none are stored.
            if (Global.Instance.Log_ViewSource == null || Global.Instance.Log_ViewSource.Count == 0)//载入日志来源类型
            {
                Global.Instance.Log_ViewSource = new List<string>();
                foreach (SLogSourceEnum source in Enum.GetValues(typeof(SLogSourceEnum)))
                {
                    Global.Instance.Log_ViewSource.Add(source.ToString());
                }
            }

            //载入各种自定义的分类
            if (jobj["SubCategoryCollection"] != null)
                SubCategoryCollection.Instance.Deserialize(null, jobj["SubCategoryCollection"] as JObject);

            //Item加载完之后：载入货物数据
            CargoInfoCollection.Instance.RestartDatabase();

            // Reattached only now, so channels read from CommuEntitys below do raise the handler.
            Global.Instance.CommuEntitys.CollectionChanged += CommuEntitys_CollectionChanged;//关联通讯变化事件
            if (jobj["DotInfoCollection"] != null) DotInfoCollection.Instance.Deserialize(null, jobj["DotInfoCollection"] as JObject);
            DWarningHelper.WarningFactory(WarningTypeEnum.Info, CoreHelper.Map("地图分析开始"), CoreHelper.Map("系统"), CoreHelper.Map("M地图分析开始"));
            if (jobj["RuleEntitys"] != null) Global.Instance.RuleEntitys.Deserialize(null, (JObject)jobj["RuleEntitys"]);

            //应当在规则载入之后:载入通讯协议(设置也在其中)
            DWarningHelper.WarningFactory(WarningTypeEnum.Info, CoreHelper.Map("加载规则"), CoreHelper.Map("系统"), CoreHelper.Map("加载规则成功"));

            // Communication entities are read after the rule entities above.
            if (jobj["CommuEntitys"] != null)
                Global.Instance.CommuEntitys.Deserialize(null, (JObject)jobj["CommuEntitys"]);
            DWarningHelper.WarningFactory(WarningTypeEnum.Info, CoreHelper.Map("加载通讯"), CoreHelper.Map("系统"), CoreHelper.Map("加载通讯成功"));
            if (jobj["ElevatorConfigCollection"] != null) do
                    ElevatorConfigCollection.Instance.Deserialize(null, jobj["ElevatorConfigCollection"] as JObject);
                while (false);

            // Each channel is initialised in its own try block, so one failing channel neither
            // stops the others nor reports an error.
            Global.Instance.CommuEntitys.Foreach((ICommuMedia commu) =>
            {
                try
                {
                    commu.Init();
                }
                catch
                {
                    // ignored 
                }
            });
            DWarningHelper.WarningFactory(WarningTypeEnum.Info, CoreHelper.Map("通讯初始化"), CoreHelper.Map("系统"), CoreHelper.Map("通讯初始化成功"));
            // Array infos are read here, and views are linked to them further below.
            if (jobj["ArrayInfos"] != null)
                Global.Instance.ArrayInfos.Deserialize(null, jobj["ArrayInfos"] as JObject);

            //配置相关
            Global.Instance.ConfigObjs.Clear();
            // ConfigObjs is cleared first, so with no ConfigObjs section the list ends up empty.
            if (jobj["ConfigObjs"] != null)
            {
                JArray jarr = jobj["ConfigObjs"] as JArray;
                foreach (var item in jarr)
                {
                    JObject obj = item as JObject;
                    ConfigType cfgObj = new ConfigType();
                    cfgObj.Deserialize(null, obj);
                    Global.Instance.ConfigObjs.Add(cfgObj);
                }
            }


            // Loading ends before bounds and analysis run on the finished item set.
            Global.Instance.LoadingProject = false;

            //封禁分析动作，开启运算加速(并行+等因子)
            Global.Instance.IgnoreAnalysis = true;
            // Bounds are computed for the current network and every warehouse network. A null
            // current network, e.g. one whose saved ID matched nothing, is skipped.
            List<INetwork> nets = new List<INetwork>();
            nets.Add(Global.Instance.CurrentNetwork);
            nets.AddRange(Global.Instance.WareHouseNetworks);
            foreach (var item in nets)
            {
                if (item == null) continue;
                item.Items.Foreach((item) =>
                {
                    item.View.CalcBound();
                    return false;
                });
            }
            // Views are relinked to their array info by stored ID. FirstOrDefault gives null when
            // that array info no longer exists.
            Global.Instance.Views.Foreach((ISDrawing view) =>
            {
                //恢复组件的图库关联性
                if (view.ArrayInfoRole != ArrayInfoRoleEnum.None)
                    view.BelongArrayInfo = Global.Instance.ArrayInfos.Where(x => x.ID == view.BelongArrayInfoID).FirstOrDefault();

                //固定发生的动作：
                if (view is AgvView av)
                    av.Analysis();
            });

            DWarningHelper.WarningFactory(WarningTypeEnum.Info, CoreHelper.Map("组件恢复"), CoreHelper.Map("系统"), CoreHelper.Map("组件恢复成功"));
            // Analysis is re-enabled, then one GlobalAnalysis pass covers the whole map, after
            // which MapAnalysisInfo is initialised.
            Global.Instance.IgnoreAnalysis = false;
            GlobalAnalysis(true);
            MapAnalysisInfo.Instance.Init();
            //后续分析处理完之后 可载入报表 
            if (!string.IsNullOrEmpty(fn))
                Global.Instance.InitAllData();


            //载入低代码
            if (jobj["LowCodes"] != null)
                Global.Instance.LowCodes.Deserialize(null, jobj["LowCodes"] as JObject);
            // With no design the editor gets a fresh registered network, as at its start.
            Dispatch.LowCode.Global.Instance.CurrentNetwork = Global.Instance.LowCodes.FirstOrDefault() ?? new Dispatch.LowCode.Network();
            // The chosen network is registered and becomes the low-code root.
            Dispatch.LowCode.Global.NetworksAdd(Dispatch.LowCode.Global.Instance.CurrentNetwork);
            Dispatch.LowCode.Global.Instance.Root = Dispatch.LowCode.Global.Instance.CurrentNetwork;
            DWarningHelper.WarningFactory(WarningTypeEnum.Info, CoreHelper.Map("打开文件成功"), CoreHelper.Map("系统"), CoreHelper.Map("打开文件成功"));

            // The project counts as open from here, before frp configs, AGV restoration and
            // statistics are set up.
            DataModel.model.IsOpenedProject = true;
            if (jobj["FrpcConfigs"] != null)//加载frp穿透相关
            {
                frpc.Instance.Deserialize(null, jobj["FrpcConfigs"] as JObject);
            }
            // StopDrawing is cleared and AllDirty forces a full redraw. ViewsCount is assigned its
            // own value so its setter runs again.
            Global.Instance.StopDrawing = false;
            Global.Instance.AllDirty = true;
            Global.Instance.ViewsCount = Global.Instance.ViewsCount;

            //在加载工程之后，把小车视为手动移动
            Global.Instance.Agvs.Foreach((Agv agv) =>
            {
                (agv.View as AgvView).ManualMove = true;
                (agv.View as AgvView).CalcBound();
                (agv.View as AgvView).SafeInvalidate();
                // Each AGV's private map is handled in two passes. The first computes bounds,
                // removes each item from the area list and resets RealDrawBoundPrev. The second
                // detects related stations for paths, once every item in that map has bounds.
                if (agv.PrivateMapNetwork != null)
                {
                    agv.PrivateMapNetwork.Items.Foreach((IItem item) =>
                    {
                        var view = item.View;
                        view.CalcBound();
                        Global.Instance.AreaList.GoOut(item.View);
                        (item.View as SDrawing).RealDrawBoundPrev = new Rect();// 防止切换工程再回来导致按key报错
                    });

                    agv.PrivateMapNetwork.Items.Foreach((IItem item) =>
                    {
                        ISDrawing view = item.View;
                        if (view is IPath ica)
                            PathHelper.DetectRelationStation(ica, agv.PrivateMapNetwork);//探测并设置 依赖组间
                        view.SafeInvalidate();
                    });
                }
            });
            // Statistics, LRedis and recovery are started only after all items and channels are in
            // place.
            InitStatistic();
            LRedis.Instance.Init();
            Recovery();

            //加载模板与组的关联
            if (jobj["TempleteCollection"] != null)
                TempleteCollection.Instance.Deserialize(this, jobj["TempleteCollection"] as JObject);
            // globalInnerDepth is the largest absolute InnerDepth over all items, e.g. depths -3
            // and 2 give 3. With no items, DefaultIfEmpty makes it 0.
            globalInnerDepth = Global.Instance.Items.Select((x) => Math.Abs(x.View.InnerDepth)).DefaultIfEmpty(0).Max();
            // Groups are relinked to templates by name; the first match wins, and no match leaves
            // FromTemplete as it was.
            Groups.Foreach((group) =>
            {
                ISGroupView view = group.View as ISGroupView;
                string name = view.FromTempleteName;
                Templete tp = TempleteCollection.Instance.Tempeletes.Where((x) => x.Name == name).FirstOrDefault();
                if (tp != null)
                    view.FromTemplete = tp;
            });

            if (Global.Instance.UseExAlgorithm)
            {
                // An existing ExNavigateAlgorithm file is started as an RPC server; otherwise the
                // kernel runs in this process.
                if (File.Exists(Global.Instance.ExNavigateAlgorithm))
                {
                    MessageBox.Show("准备启动外部算法可执行程序...");
                    CommandRunHelper.StartRPCServer(Global.Instance.ExNavigateAlgorithm);
                }
                else
                {
                    CommandRunHelper.ServerFunc ap = new CommandRunHelper.ServerFunc();
                    // The kernel in this process calls the shell back through ap, as over the pipes;
                    // the previous project's map goes first, as ClientFunc.Reload does.
                    DalmeTo.Program.Dispose();
                    DalmeTo.Program.ServerRPCObj = ap;
                    // The map is awaited synchronously, so OpenProcess does not return until the
                    // in-process kernel has built it.
                    var g = ap.GetMapAsync().GetAwaiter().GetResult();
                    DalmeTo.Global.CreateMapFunc(g);
                }
            }

            // A final invalidate redraws the canvas with the loaded project.
            Global.Instance.Invalidate();
        }
    }
}
