/*
 * Opens project files and imports older map formats into the shared model held by Global.Instance
 * and its collection singletons. Open_Click hands a chosen .rpj or .rpjx file to OpenProcess, and
 * OpenRecord_Click shows a parsed .record file in a RecordPlayer window placed over the viewer.
 * ImportV8_Click reads a JSON .rpj file section by section while the StopDrawing, LoadingProject
 * and ImportV8Map flags are raised, then recomputes bounds, runs analysis and sets up the low-code
 * network. OpenV6_Click reads an XML .rwpj file into tuples first and then creates items from them
 * on the current layer and network. GetAgvOnsChangedItems reports the AgvOns of changed stations
 * and paths as JSON.
 */
#define DEBUG
#define TRACE
using AvalonDock;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using BradeZo.Items;
using BradeZo.Model;
using BradeZo.Model.Commu;
using BradeZo.Model.Interface;
using BradeZo.Model.Rule;
using BradeZo.Modules;
using BradeZo.Modules.Commu;
using BradeZo.Modules.ElevatorDir;
using BradeZo.Modules.Recorder;
using BradeZo.Modules.ScriptEditor;
using BradeZo.Modules.Warning;
using BradeZo.Viewer.View.Controls;
using QRCoder;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Policy;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.Linq;
using static System.Windows.Forms.VisualStyles.VisualStyleElement;
using static System.Windows.Input.Keyboard;
using Application = System.Windows.Application;
using Bitmap = System.Drawing.Bitmap;
using Button = System.Windows.Controls.Button;
using Cursor = System.Windows.Input.Cursor;
using Cursors = System.Windows.Input.Cursors;
using DataObject = System.Windows.DataObject;
using DragDrop = System.Windows.DragDrop;
using FileAccess = System.IO.FileAccess;
using FileDialog = System.Windows.Forms.FileDialog;
using FileMode = System.IO.FileMode;
using FileStream = System.IO.FileStream;
using FlowDirection = System.Windows.FlowDirection;
using Graphics = System.Drawing.Graphics;
using Label = System.Windows.Controls.Label;
using Line = BradeZo.Items.Line;
using ListBox = System.Windows.Controls.ListBox;
using Matrix = System.Windows.Media.Matrix;
using MessageBox = System.Windows.MessageBox;
using Orientation = System.Windows.Controls.Orientation;
using Panel = System.Windows.Controls.Panel;
using Path = System.Drawing.Drawing2D.GraphicsPath;
using Pen = System.Windows.Media.Pen;
using Point = System.Windows.Point;
using Size = System.Drawing.Size;
using TextBox = System.Windows.Controls.TextBox;
using Modbus.Device;
using Global = BradeZo.Model.Global;

namespace BradeZo.Viewer.View
{
    /// <summary>
    /// SCanvas.xaml 的交互逻辑
    /// </summary>
    public partial class SCanvas : System.Windows.Controls.UserControl, INotifyPropertyChanged, ISCanvas
    {

        /// <summary>
        /// Builds one JSON object with ID, Type and AgvOns for each item in AgvOnsChangedItems.
        /// AgvOns holds the names joined by commas, so a station whose AgvOns are named A1 and A2
        /// gives "A1,A2", and an empty collection gives an empty string. Items that are neither an
        /// IStation nor have an IPath view are skipped.
        /// </summary>
        public JArray GetAgvOnsChangedItems()
        {
            // The whole loop and the array build run under lockAgvOnsChangedDrawings, so code that
            // changes the collection under the same lock cannot do so during the enumeration.
            lock (lockAgvOnsChangedDrawings)
            {
                JArray jArray = new JArray();
                foreach (IItem item in AgvOnsChangedItems)
                {
                    // The station test is made on the item itself and comes first; the path test
                    // is made on the item's View.
                    if (item is Model.Interface.IStation station)
                    {
                        JObject json = new JObject();
                        json.Add(new JProperty("ID", station.ID));
                        json.Add(new JProperty("Type", "station"));
                        json.Add(new JProperty("AgvOns", string.Join(",", station.AgvOns.Select(x => x.Name))));
                        jArray.Add(json);
                    }
                    else if (item.View is IPath path)
                    {
                        JObject json = new JObject();
                        // The ID comes from the view cast to ISDrawing, not from the item, and the
                        // cast throws if an IPath view does not implement ISDrawing.
                        json.Add(new JProperty("ID", ((ISDrawing)path).ID));
                        json.Add(new JProperty("Type", "path"));
                        json.Add(new JProperty("AgvOns", string.Join(",", path.AgvOns.Select(x => x.Name))));
                        jArray.Add(json);
                    }
                }
                return jArray;
            }
        }


        public void AgvOns_CollectionChanged1(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (CommandRunHelper.ExCallMap)
            {

            }
        }

        public void AgvOns_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (CommandRunHelper.ExCallMap)
            {

            }
        }

        /// <summary>
        /// open file
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void Open_Click(object sender, RoutedEventArgs e)
        {
            // The chosen path reaches OpenProcess; nothing happens if the dialog is cancelled.
            OpenFileDialog openFile = new OpenFileDialog();
            openFile.Title = CoreHelper.Map("文件打开路径");
            openFile.Filter = "(*.rpj;*.rpjx)|*.rpj;*rpjx";
            openFile.AddExtension = true;
            if (openFile.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                var fileName = openFile.FileName;
                // ProjPath is set before loading starts, so it names the chosen file even if the
                // load later throws.
                ProjPath = fileName;
                DWarningHelper.WarningFactory(WarningTypeEnum.Info, CoreHelper.Map("打开文件"), CoreHelper.Map("系统"), CoreHelper.Map("准备打开文件"));

                // Only a name ending in ".rpj" has its text read here; for any other name
                // encryptText stays null and OpenProcess gets the path alone. EndsWith is
                // case-sensitive by default, so ".RPJ" also leaves the text null.
                string encryptText = null;
                if (fileName.EndsWith(".rpj")) encryptText = File.ReadAllText(fileName);
                OpenProcess(fileName, encryptText, false);
            }
        }

        public void OpenRecord_Click()
        {
            OpenFileDialog openFile = new OpenFileDialog();
            openFile.Title = CoreHelper.Map("打开记录");
            openFile.Filter = "(*.record)|*.record";
            openFile.AddExtension = true;
            if (openFile.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                var fileName = openFile.FileName;
                // JObject.Parse throws on text that is not valid JSON, and nothing in this method
                // catches it.
                string encryptText = File.ReadAllText(fileName);
                JObject json = JObject.Parse(encryptText);

                RecordPlayer recordPlayer = new RecordPlayer();
                recordPlayer.WindowStartupLocation = WindowStartupLocation.Manual;
                // pos is the viewer's top-left corner in main-window coordinates. Adding the main
                // window's Left and Top gives a screen position, and Top gets a further 28. For a
                // window at (100, 50) and a viewer at (200, 40), the player opens at (300, 118).
                var pos = Global.MainWin.viewer.TranslatePoint(new Point(0, 0), Global.MainWin);
                recordPlayer.Left = Application.Current.MainWindow.Left + pos.X ;
                recordPlayer.Top = Application.Current.MainWindow.Top + pos.Y + 28;
                // FilePath and Record are both set before Show, so the player has the parsed
                // record when it appears.
                recordPlayer.FilePath = fileName;
                recordPlayer.Record = json;
                recordPlayer.Show();
            }
        }

        public void ImportV8_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFile = new OpenFileDialog();
            openFile.Title = CoreHelper.Map("文件打开路径");
            openFile.Filter = "(*.rpj)|*.rpj";
            openFile.AddExtension = true;
            if (openFile.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                var fileName = openFile.FileName;
                DWarningHelper.WarningFactory(WarningTypeEnum.Info, CoreHelper.Map("打开文件"), CoreHelper.Map("系统"), CoreHelper.Map("准备打开文件"));

                // The whole file is parsed as plain JSON here, unlike Open_Click, which passes the
                // text on to OpenProcess.
                string encryptText = File.ReadAllText(fileName);

                JObject json = JObject.Parse(encryptText);


                // The three flags stay raised for the whole load. LoadingProject is cleared after
                // communication init, and StopDrawing and ImportV8Map are cleared only at the end;
                // none of them is reset if a step in between throws.
                Global.Instance.StopDrawing = true;
                Global.Instance.LoadingProject = true;
                Global.Instance.ImportV8Map = true;


                // Both collections are reset before any section is read. ScreenWarningCollection
                // is filled just below, while ElevatorConfigCollection is filled only much later,
                // after the communication entities.
                ScreenWarningCollection.Instance.Init();
                ElevatorConfigCollection.Instance.Init();
                // Each section is read only when its key is present. The "as JObject" cast passes
                // null when the token is not an object.
                if (json["SystemInitCollection"] != null)  SystemInitCollection.Instance.Deserialize(null, json["SystemInitCollection"] as JObject);
                if (json["ProtocolInitCollection"] != null)  ProtocolInitCollection.Instance.Deserialize(null, json["ProtocolInitCollection"] as JObject);
                if (json["ScreenWarningCollection"] != null)  ScreenWarningCollection.Instance.Deserialize(null, json["ScreenWarningCollection"] as JObject);
                if (json["CargoInfoCollection"] != null)  CargoInfoCollection.Instance.Deserialize(null, json["CargoInfoCollection"] as JObject);

                // Networks and layers receive the whole JSON object, not just one section.
                BradeZo.Items.Network.Deserialize(json);


                DWarningHelper.WarningFactory(WarningTypeEnum.Info, CoreHelper.Map("加载网络"), CoreHelper.Map("系统"), CoreHelper.Map("加载网络成功"));


                Layer.Deserialize(json,true);

                DWarningHelper.WarningFactory(WarningTypeEnum.Info, CoreHelper.Map("加载层"), CoreHelper.Map("系统"), CoreHelper.Map("加载层成功"));

              
                DWarningHelper.WarningFactory(WarningTypeEnum.Info, CoreHelper.Map("加载全局"), CoreHelper.Map("系统"), CoreHelper.Map("加载全局成功"));

             
                // These use an explicit (JObject) cast, which throws when the token is not an
                // object, unlike the "as" casts used for the collection sections.
                if (json["AgvTypes"] != null) Global.Instance.AgvTypes.Deserialize(null, (JObject)json["AgvTypes"]);
                if (json["StationTypes"] != null) Global.Instance.StationTypes.Deserialize(null, (JObject)json["StationTypes"]);









                // Only Current_NetID is checked. When it exists, Current_Layer is read without a
                // check, so a missing Current_Layer makes ToString throw on null. The ID and name
                // are resolved against the networks and layers loaded above.
                if (json["Current_NetID"] != null)
                {
                    int currnetnetid = json["Current_NetID"].ToObject<int>();
                    string currlayer = json["Current_Layer"].ToString();
                    Global.Instance.CurrentNetwork = Global.Instance.GetNetFromID(currnetnetid);
                    Global.Instance.CurrentLayer = Global.Instance.GetLayerFromName(currlayer);
                }

       

                // All items are read after the current network and layer are chosen.
                Global.DeserializeAllItem(json);


               

                if (json["AppScriptCollection"] != null) AppScriptCollection.Instance.Deserialize(null, json["AppScriptCollection"] as JObject);

                DWarningHelper.WarningFactory(WarningTypeEnum.Info, CoreHelper.Map("加载所有组件"), CoreHelper.Map("系统"), CoreHelper.Map("加载所有组件成功"));






                // Saved views or models whose ID is Guid.Empty get a fresh ID from Global.GetID.
                // The model and the drawing each get their own value, and IDs that are already set
                // are kept.
                foreach (ISDrawing drawing in Global.Instance.Views)
                {
                    var model = drawing.Model;
                    if (model.ID == Guid.Empty)
                        model.ID = Global.GetID();
                    if (drawing.ID == Guid.Empty)
                        drawing.ID = Global.GetID();
                }

                if (json["SubCategoryCollection"] != null) SubCategoryCollection.Instance.Deserialize(null, json["SubCategoryCollection"] as JObject);
                // The cargo database is restarted whether or not a CargoInfoCollection section was
                // present.
                CargoInfoCollection.Instance.RestartDatabase();
                if (json["DotInfoCollection"] != null) DotInfoCollection.Instance.Deserialize(null, json["DotInfoCollection"] as JObject);
               
                DWarningHelper.WarningFactory(WarningTypeEnum.Info, CoreHelper.Map("地图分析开始"), CoreHelper.Map("系统"), CoreHelper.Map("M地图分析开始"));

                // Rules and then communication entities are read only after all items exist.
                if (json["RuleEntitys"] != null) Global.Instance.RuleEntitys.Deserialize(null, (JObject)json["RuleEntitys"]);
                DWarningHelper.WarningFactory(WarningTypeEnum.Info, CoreHelper.Map("加载规则"), CoreHelper.Map("系统"), CoreHelper.Map("加载规则成功"));


                if (json["CommuEntitys"] != null) Global.Instance.CommuEntitys.Deserialize(null, (JObject)json["CommuEntitys"]);
                DWarningHelper.WarningFactory(WarningTypeEnum.Info, CoreHelper.Map("加载通讯"), CoreHelper.Map("系统"), CoreHelper.Map("加载通讯成功"));
                if (json["ElevatorConfigCollection"] != null) ElevatorConfigCollection.Instance.Deserialize(null, json["ElevatorConfigCollection"] as JObject);






                // Each communication entity is initialised on its own, and an exception from one
                // is swallowed so that the rest still run. The success message after the loop is
                // logged in every case.
                Global.Instance.CommuEntitys.Foreach(commu =>
                {
                    try
                    {
                        commu.Init();
                    }
                    catch
                    {
                    }
                });
                DWarningHelper.WarningFactory(WarningTypeEnum.Info, CoreHelper.Map("通讯初始化"), CoreHelper.Map("系统"), CoreHelper.Map("通讯初始化成功"));
                // IgnoreAnalysis stays set while bounds are recomputed and each AGV is analysed.
                // It is cleared before GlobalAnalysis runs, so the global pass runs with it off.
                Global.Instance.LoadingProject = false;
                Global.Instance.IgnoreAnalysis = true;


                // Bounds are recomputed only for the current network and the warehouse networks,
                // not for every loaded network.
                List<INetwork> nets = new List<INetwork>();
                nets.Add(Global.Instance.CurrentNetwork);
                nets.AddRange(Global.Instance.WareHouseNetworks);
                foreach (INetwork net in nets)
                {
                    net.Items.Foreach(item =>
                    {
                        item.View.CalcBound();
                        return false;
                    });
                }




                // Every AgvView in Global.Instance.Views runs Analysis(false); other view types
                // are passed over.
                Global.Instance.Views.Foreach(view =>
                {
                    if (view is AgvView agvView)
                        agvView.Analysis(false);
                });



                DWarningHelper.WarningFactory(WarningTypeEnum.Info, CoreHelper.Map("组件恢复"), CoreHelper.Map("系统"), CoreHelper.Map("组件恢复成功"));
                Global.Instance.IgnoreAnalysis = false;

                // GlobalAnalysis runs once after the per-AGV pass, and InitAllData runs after it.
                GlobalAnalysis(false);

                Global.Instance.InitAllData();

                if (json["LowCodes"] != null) Global.Instance.LowCodes.Deserialize(null, json["LowCodes"] as JObject);
                // With no LowCodes, CurrentNetwork and Root get a fresh registered network, as the
                // editor makes at its start.
                Dispatch.LowCode.Global.Instance.CurrentNetwork = Global.Instance.LowCodes.FirstOrDefault() ?? new Dispatch.LowCode.Network();
                // The chosen network is handed to NetworksAdd whether it came from LowCodes or was
                // newly made.
                Dispatch.LowCode.Global.NetworksAdd(Dispatch.LowCode.Global.Instance.CurrentNetwork);
                Dispatch.LowCode.Global.Instance.Root = Dispatch.LowCode.Global.Instance.CurrentNetwork;
                DWarningHelper.WarningFactory(WarningTypeEnum.Info, CoreHelper.Map("打开文件成功"), CoreHelper.Map("系统"), CoreHelper.Map("打开文件成功"));
 
                // Drawing restarts only after the project is marked as opened, and AllDirty is set
                // so the whole canvas counts as changed.
                DataModel.model.IsOpenedProject = true;
                Global.Instance.StopDrawing = false;
                Global.Instance.AllDirty = true;

                Global.Instance.ImportV8Map = false;

                // ViewsCount is assigned to itself, so its setter runs once with the current
                // value.
                Global.Instance.ViewsCount = Global.Instance.ViewsCount;
               

            }
        }
        /// <summary>
        /// 导入v6文件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OpenV6_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFile = new OpenFileDialog();
            openFile.Title = CoreHelper.Map("文件打开路径");
            openFile.Filter = "(*.rwpj)|*.rwpj";
            openFile.AddExtension = true;
            if (openFile.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                var fileName = openFile.FileName;
                // This import also sets Global.Instance.CurrentProjectPath, which Open_Click does
                // not do.
                ProjPath = fileName;
                Global.Instance.CurrentProjectPath = fileName;
                DWarningHelper.WarningFactory(WarningTypeEnum.Info, CoreHelper.Map("打开文件"), CoreHelper.Map("系统"), CoreHelper.Map("准备打开文件"));



                // XDocument.Load throws on a missing file or bad XML, and nothing in this method
                // catches it.
                XDocument docRoot = XDocument.Load(fileName);

                // Every item type is read into a list of tuples before any item is created. Each
                // value is read with GetAttributeValue under the "property" and "value" names, and
                // a missing DrawItems element makes the Element calls throw.
                List<(Point P1, Point P2, string RoadName, bool IsOneDirection, string OneDD, double SpeedInLine)> lines =
                    docRoot.Root.Element("DrawItems").Elements("Line").Select(x =>
                    (x.GetAttributeValue<Point>("P1", "property", "value"), x.GetAttributeValue<Point>("P2", "property", "value"), x.GetAttributeValue<string>("RoadName", "property", "value"), x.GetAttributeValue<bool>("IsOneDirection", "property", "value"), x.GetAttributeValue<string>("OneDD", "property", "value"), x.GetAttributeValue<double>("SpeedInLine", "property", "value"))
                    ).ToList();

                // Radius is read as a point, not a number, and is later used as a point on the
                // arc.
                List<(Point P1, Point P2, Point Radius, string RoadName, bool IsOneDirection, string OneDD, double SpeedInLine)> arcs =
                   docRoot.Root.Element("DrawItems").Elements("Arc").Select(x =>
                    (x.GetAttributeValue<Point>("P1", "property", "value"), x.GetAttributeValue<Point>("P2", "property", "value"), x.GetAttributeValue<Point>("Radius", "property", "value"), x.GetAttributeValue<string>("RoadName", "property", "value"), x.GetAttributeValue<bool>("IsOneDirection", "property", "value"), x.GetAttributeValue<string>("OneDD", "property", "value"), x.GetAttributeValue<double>("SpeedInLine", "property", "value"))
                    ).ToList();





                List<(string Name, Point Center, double Angle, double Width, double Length, string Type, bool IsOneDirection, bool SupportRotate)> Agvs =
                     docRoot.Root.Element("DrawItems").Elements("Agv").Select(x =>
                        (x.GetAttributeValue<string>("AgvName", "property", "value"), x.GetAttributeValue<Point>("AgvCenter", "property", "value"), x.GetAttributeValue<double>("Angle", "property", "value"), x.GetAttributeValue<double>("AgvWidthDistance", "property", "value"), x.GetAttributeValue<double>("AgvLengthDistance", "property", "value"), x.GetAttributeValue<string>("AgvWorkProperty", "property", "value"), x.GetAttributeValue<bool>("IsOneDirection", "property", "value"), x.GetAttributeValue<bool>("SupportRotate", "property", "value"))).ToList();


                List<(string ICNumber, Point StationCenter)> Stations =
                    docRoot.Root.Element("DrawItems").Elements("Station").Select(x =>
                        (x.GetAttributeValue<string>("ICNumber", "property", "value"), x.GetAttributeValue<Point>("StationCenter", "property", "value"))).ToList();


                // Only the centre of each picture is taken, and the second tuple value is always
                // 0.
                List<(Point PictureUnitCenter, int Unused)> pictures =
                    docRoot.Root.Element("DrawItems").Elements("PictureUnit").Select(x =>
                        (x.GetAttributeValue<Point>("PictureUnitCenter", "property", "value"), 0)).ToList();


                // The text body is read from TextImgInfo, and the size is read from
                // BorderUserDefiniteWidth and BorderUserDefiniteHeight.
                List<(string TextName, int TextArrangementSelIndex, double TextWeight, Point TextCenter, string Text, System.Windows.Media.Color TextColorUserDefinite, System.Windows.Media.Color BorderColorUserDefinite, System.Windows.Media.Color BackgroundColorUserDefinite, double Width, double Height)> texts =
                  docRoot.Root.Element("DrawItems").Elements("Text")
                  .Select(x =>
                      (x.GetAttributeValue<string>("TextName", "property", "value"), x.GetAttributeValue<int>("TextArrangementSelIndex", "property", "value"), x.GetAttributeValue<double>("TextWeight", "property", "value"),
                      x.GetAttributeValue<Point>("TextCenter", "property", "value"),
                    x.GetAttributeValue<string>("TextImgInfo", "property", "value"),
                    x.GetAttributeValue<System.Windows.Media.Color>("TextColorUserDefinite", "property", "value"),
                    x.GetAttributeValue<System.Windows.Media.Color>("BorderColorUserDefinite", "property", "value"),
                    x.GetAttributeValue<System.Windows.Media.Color>("BackgroundColorUserDefinite", "property", "value"),
                    x.GetAttributeValue<double>("BorderUserDefiniteWidth", "property", "value"),
                    x.GetAttributeValue<double>("BorderUserDefiniteHeight", "property", "value")
                      )).ToList();














                // Each item's bounds are computed before it is added. Every item is added to the
                // current layer and network, whatever layer it had in the file.
                foreach (var line in lines)
                {
                    Items.Line itemLine = new Items.Line();
                    itemLine.AgvSpeed = line.SpeedInLine;
                    (itemLine.View as LineView).P1 = line.P1;
                    (itemLine.View as LineView).P2 = line.P2;
                    itemLine.View.CalcBound();
                    Global.Instance.AddItems(itemLine, Global.Instance.CurrentLayer, Global.Instance.CurrentNetwork);
                }
                foreach (var textInfo in texts)
                {
                    Items.Text text = new Items.Text();
                    text.Name = textInfo.TextName;
                    var textView = text.View as TextView;

                    // A TextArrangementSelIndex of 0 gives horizontal text and 1 gives vertical
                    // text; any other value keeps the view's default.
                    if (textInfo.TextArrangementSelIndex == 0)
                        textView.IsVertical = false;
                    else if (textInfo.TextArrangementSelIndex == 1)
                        textView.IsVertical = true;
                    textView.FontSize = textInfo.TextWeight;
                    textView.Size = new System.Windows.Size(textInfo.Width, textInfo.Height);
                    // The file stores a centre, so half the size is subtracted to get the top-left
                    // position. A centre of (100, 50) with a size of 40 by 20 gives the position
                    // (80, 40).
                    textView.Position = textInfo.TextCenter + new Vector(-textView.Size.Width / 2, -textView.Size.Height / 2);
                    textView.Text = textInfo.Text;
                    // The font is set after the text and size, and bounds are computed only after
                    // that.
                    text.SetFont("Microsoft YaHei");

                    textView.CalcBound();
                    Global.Instance.AddItems(text, Global.Instance.CurrentLayer, Global.Instance.CurrentNetwork);
                }
                foreach (var arc in arcs)
                {
                    // For P1 (0, 0) and P2 (10, 0), the starting half circle has centre (5, 0) and
                    // radius 5 before ThroughPoint reshapes it.
                    var p1 = arc.P1;
                    var p2 = arc.P2;


                    // As when an arc is drawn: a half circle over P1P2 first, then bent through the
                    // file's Radius, the arc's radius point (a point it runs through, like
                    // ArcView's RadiusPoint handle), which sets its centre, radius and side.
                    Items.Arc itemArc = new Items.Arc(p1, p2, new Point((p1.X + p2.X) / 2, (p1.Y + p2.Y) / 2), (p2 - p1).Length / 2);
                    itemArc.AgvSpeed = arc.SpeedInLine;
                    (itemArc.View as ArcView).ThroughPoint(arc.Radius);

                    itemArc.View.CalcBound();
                    Global.Instance.AddItems(itemArc, Global.Instance.CurrentLayer, Global.Instance.CurrentNetwork);

                }



                foreach (var agv in Agvs)
                {
                    Items.Agv itemAgv = new Items.Agv();
                    itemAgv.Name = agv.Name;
                    var av = itemAgv.View as AgvView;
                    // Width goes to the view's width and Length to its height. The centre is then
                    // moved back by half of each, and the angle is applied after the position is
                    // set.
                    av.Size = new System.Windows.Size(agv.Width, agv.Length);
                    av.Position = agv.Center + new Vector(-av.Size.Width / 2, -av.Size.Height / 2);
                    av.Angle = agv.Angle;
                    av.CalcBound();
                    Global.Instance.AddItems(itemAgv, Global.Instance.CurrentLayer, Global.Instance.CurrentNetwork);
                }
                foreach (var st in Stations)
                {
                    Items.Station station = new Items.Station();
                    var sv = station.View as StationView;
                    // A station has no size in the file, so the view's own starting Size is used
                    // to centre it. The ICNumber becomes MarkPointValueMirror.
                    sv.Position = st.StationCenter + new Vector(-sv.Size.Width / 2, -sv.Size.Height / 2);
                    station.MarkPointValueMirror = st.ICNumber;
                    sv.CalcBound();
                    Global.Instance.AddItems(station, Global.Instance.CurrentLayer, Global.Instance.CurrentNetwork);

                }

                foreach (var pic in pictures)
                {
                    Items.Picture itemPic = new Items.Picture();
                    var pv = itemPic.View as PictureView;
                    // Pictures are centred the same way, using the view's own starting Size.
                    pv.Position = pic.PictureUnitCenter + new Vector(-pv.Size.Width / 2, -pv.Size.Height / 2);
                    pv.CalcBound();
                    Global.Instance.AddItems(itemPic, Global.Instance.CurrentLayer, Global.Instance.CurrentNetwork);
                }




                // The outer catch ends the parse quietly when UserDataModel or ClientCommuList is
                // missing. The items already added stay in place.
                try
                {


                    var clientCommuList = docRoot.Root.Element("UserDataModel").GetAttributeValue<string>("ClientCommuList", "property", "value");


                    // Records are separated by "$>", and empty records are dropped.
                    string[] arr = clientCommuList.Split(new string[] { "$>" }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var t in arr)
                    {
                        try
                        {
                            // Empty fields are dropped as well, so later indexes shift. Splitting
                            // "a$b$$c" gives ["a", "b", "c"], so "c" is at index 2, not 3.
                            string[] fields = t.Split(new char[] { '$' }, StringSplitOptions.RemoveEmptyEntries);
                            // Only records with at least 11 non-empty fields are read. A record
                            // that fails is skipped by the inner catch without stopping the
                            // others.
                            if (fields.Length > 10)
                            {
                                string targetIP = fields[5];

                                string targetPort = fields[6];

                                string serIP = fields[7];





                                string ifSerRun1 = fields[9];
                                string ifMachine2 = fields[10];
                               
                            }


                        }
                        catch
                        {


                        }
                    }
                }
                catch
                {
                }
            }
        }

       
    }
}
