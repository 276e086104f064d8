/*
 * Handles clicks on the canvas's right-click menu: it picks one action from the clicked item's
 * header text and applies it to the current selection. The header is first offered to callbacks
 * registered in API.RightMenus. It then goes through one long else-if chain that compares it with
 * CoreHelper.Map of a key, either in full or as a prefix. Each branch reads ItemSelecttion, checks
 * the view types it holds and then changes drawings and models, opens a window, or arms a
 * two-click canvas operation through shared state such as UKeyNavigate, MoveCargo, PairStorageUnit
 * or DrawingItem. Branches that move drawings between networks pause map analysis on
 * Global.Instance and finish with one GlobalAnalysis(true).
 */
using BradeZo.Model;
using BradeZo.Model.Navigation;
using BradeZo.Model.Interface;
using BradeZo.Items;
using BradeZo.View.Configs;
using Newtonsoft.Json.Linq;
using BradeZo.Modules;
using BradeZo.Modules.Algorithm;
using BradeZo.Modules.APICallViewer;
using BradeZo.Modules.APIDocuments;
using BradeZo.Modules.DataParserViewer;
using BradeZo.Modules.DockingViewer;
using BradeZo.Modules.ElevatorDir;
using BradeZo.Modules.FloorViewer;
using BradeZo.Modules.RegisterDir;
using static BradeZo.Modules.RegisterDir.ArrayBindingWin;
using BradeZo.Viewer.View.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Media3D;
using System.Xml.Linq;
using System.Xml.Schema;
using MessageBox = System.Windows.MessageBox;
using Clipboard = System.Windows.Forms.Clipboard;
using System.Windows.Input.StylusPlugIns;
using ThreadTask = System.Threading.Tasks.Task;
using System.Net.Http.Headers;
using System.Windows.Interop;
using RestrictionType = BradeZo.Items.RestrictionType;

namespace BradeZo.Viewer.View
{
    /// <summary>
    /// SCanvas.xaml 的交互逻辑
    /// </summary>
    public partial class SCanvas : UserControl, ISCanvas
    {

        /*Mouse Event 全局右键菜单的绑定点击*/
        private void ContextMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The sender is cast directly, not with as, so this handler expects to be attached
            // only to MenuItem objects. Any other sender throws an InvalidCastException before the
            // registered menus or any built-in branch are reached.
            MenuItem menuItem = (MenuItem)sender;

            // Menus registered in API.RightMenus are called first with the header text. The
            // built-in branches below still run, so a registered header equal to a built-in one
            // triggers both.
            if (API.RightMenus?.Count > 0)
            {
                // Where followed by FirstOrDefault picks only the first registered menu whose
                // Header string equals the clicked header's text. A second registration with the
                // same header is never invoked from here.
                var menu = API.RightMenus.Where(x =>
                       x.Header == menuItem.Header.ToString()).FirstOrDefault();
                if (menu != null)
                {
                    // The callback receives the header text and null as its second argument. Func
                    // is null-checked, so a registration without a callback is skipped and the
                    // click still falls through to the built-in branches.
                    menu.Func?.Invoke(menuItem.Header.ToString(), null);
                }
            }

            // Exact-text and prefix branches share one else-if chain, so at most one built-in
            // branch runs per click, and the first test that passes wins. A StartsWith branch
            // would also catch a later header that begins with the same mapped text, so branch
            // order matters when adding new entries.
            if (menuItem.Header == CoreHelper.Map("M锁定"))
            {
                // An empty selection skips both the flag change and the log entry. The log below
                // reads Selections only after the flags have been set on every selected drawing.
                if (ItemSelecttion.Count > 0)
                {
                    // Every selected ISDrawing gets IsLock set and is invalidated right away, so
                    // the locked state is redrawn item by item. Selections that are not ISDrawing
                    // are passed over without error.
                    ItemSelecttion.Foreach((drawing) =>
                    {
                        ISDrawing isDrawing = drawing as ISDrawing;
                        if (isDrawing != null)
                        {
                            isDrawing.IsLock = true;
                            isDrawing.Invalidate();
                        }
                        return false;
                    });
                    // Names are logged only when fewer than 32 items are selected. A null
                    // Selections makes the comparison false, so the short form is written.
                    if (ItemSelecttion.Selections?.Count < 32)
                        SLogHelper.SLogCreate(
                        $"锁定了一些元素: {string.Join(",", ItemSelecttion.Selections.Select(x => (x as ISDrawing).ToString()))}",
                            SLogTypeEnum.Info, SLogSourceEnum.UI);
                    else
                        SLogHelper.SLogCreate(
                        $"锁定了一些元素: ...", SLogTypeEnum.Info, SLogSourceEnum.UI);
                }
            }
            else if (menuItem.Header.ToString().StartsWith(CoreHelper.Map("取消任务")))
            {
                // Branches tested with StartsWith also match headers carrying text after the
                // mapped prefix, which this branch and the floor switch rely on.
                if (ItemSelecttion.Count == 1 && ItemSelecttion[0] is AgvView)
                {
                    // Only a single selected AgvView reaches this point. With several items
                    // selected, or with a single item that is not an AGV, the click does nothing.
                    var agv = (ItemSelecttion[0] as AgvView).Model as Agv;
                    string currentHeader = menuItem.Header.ToString();
                    // The header is the mapped prefix, then " - ", then the task name, and both
                    // leading parts are stripped. Tasks are matched on their mapped name, so the
                    // comparison happens in display form. When nothing matches, no task is killed.
                    string taskName = CoreHelper.TrimStart(CoreHelper.TrimStart(currentHeader, CoreHelper.Map("取消任务")), " - ");
                    // Matching stops at the first task whose mapped name equals the header
                    // remainder. If two tasks share a mapped name, only the first of them in
                    // agv.Tasks is killed by this click.
                    var target = agv.Tasks.
                        Where(x => CoreHelper.Map(x.Name) == taskName).FirstOrDefault();
                    // TaskKill is handed the task object found in the list, not its name, so the
                    // AGV is told exactly which entry to end.
                    if (target != null)
                        agv.TaskKill(target);
                }
            }
            else if (menuItem.Header.ToString().StartsWith(CoreHelper.Map("取消所有路径")))
            {
                // Cancelling every route uses the same single-AGV rule as task cancellation.
                // Unlike that branch, any text after the prefix in the header is not parsed, so
                // all such headers act alike.
                if (ItemSelecttion.Count == 1 && ItemSelecttion[0] is AgvView)
                {
                    var agv = (ItemSelecttion[0] as AgvView).Model as Agv;
                    string currentHeader = menuItem.Header.ToString();
                    {
                        // KillAllRoute is called with false, and nothing else about the AGV or its
                        // tasks is changed by this branch.
                        agv.KillAllRoute(false);
                    }
                }
            }
            else if (menuItem.Header.ToString().StartsWith(CoreHelper.Map("建立新的子分类")))
            {
                // The create dialog is modal, so win.Name is read only after the user has closed
                // it, and the current selection is taken at that moment.
                var win = new Viewer.View.SubCategoryDir.SubCategoryCreateWin();
                win.ShowDialog();
                if (!string.IsNullOrEmpty(win.Name))
                {
                    // Names are compared exactly, including case, against every subcategory
                    // already held by the shared SubCategoryCollection instance.
                    var targetSub = SubCategoryCollection.Instance.SubCategorys.
                        Where(x => x.Name == win.Name).FirstOrDefault();
                    // An existing subcategory with the same name is left untouched, and the
                    // selection is not added to it. A dialog closed without a name does nothing.
                    if (targetSub == null)
                    {
                        targetSub = new SubCategory() { Name = win.Name };
                        // Only ISDrawing selections contribute, and it is their models, not the
                        // views, that join the subcategory. The subcategory is filled completely
                        // before it is registered with the collection.
                        var items = ItemSelecttion.Selections.Where(x => x is ISDrawing).
                      Cast<ISDrawing>().Select(x => x.Model).ToList();
                        foreach (var item in items)
                        {
                            targetSub.Add(item);
                        }

                        // Registration happens once, after all items were added, so the collection
                        // never sees a half-filled new subcategory.
                        SubCategoryCollection.Instance.Add(targetSub);
                    }
                }
            }
            else if (menuItem.Header.ToString().StartsWith(CoreHelper.Map("加入某个子分类")))
            {
                // The selector dialog is modal. Selectted is null when the user picks nothing, and
                // then the selection is left untouched.
                var win = new Viewer.View.SubCategoryDir.SubCategorySelecttorWin();
                win.ShowDialog();
                if (win.Selectted != null)
                {
                    // Like the create branch, this collects the models of the selected ISDrawing
                    // items. Non-drawing selections are filtered out before the cast.
                    var items = ItemSelecttion.Selections.Where(x => x is ISDrawing).
                     Cast<ISDrawing>().Select(x => x.Model).ToList();
                    foreach (var item in items)
                    {
                        // Items already in the subcategory are skipped, so none is added twice.
                        if (win.Selectted.Children.IndexOf(item) != -1) continue;
                        // Add is given the model, matching the Children list checked by IndexOf
                        // just above.
                        win.Selectted.Add(item);
                    }
                }
            }
            else if (menuItem.Header.ToString().StartsWith(CoreHelper.Map("从某个子分类中移除")))
            {
                // Removal uses the same modal selector. A null Selectted cancels it, and only
                // membership changes: the selected views stay on the canvas.
                var win = new Viewer.View.SubCategoryDir.SubCategorySelecttorWin();
                win.ShowDialog();
                if (win.Selectted != null)
                {
                    var items = ItemSelecttion.Selections.Where(x => x is ISDrawing).
                  Cast<ISDrawing>().Select(x => x.Model).ToList();
                    foreach (var item in items)
                    {
                        // Items not in the subcategory are skipped.
                        if (win.Selectted.Children.IndexOf(item) == -1) continue;
                        // Remove is reached only for models already in Children, because of the
                        // IndexOf test above.
                        win.Selectted.Remove(item);
                    }
                }
            }
            else if (menuItem.Header.ToString().StartsWith(CoreHelper.Map("查看对象的子分类")))
            {
                // Only the first selected item is examined. Its subcategory names are shown one
                // per line, and an item that belongs to none shows an empty message box.
                var first = ItemSelecttion[0];
                if (first is ISDrawing)
                {
                    var list = (first as ISDrawing)
                   .Model.BelongSubCategorys.Select(x => x.Name).ToList();
                    MessageBox.Show(string.Join("\r\n", list));
                }
            }
            else if (menuItem.Header.ToString().StartsWith(CoreHelper.Map("向量移动")))
            {
                if (ItemSelecttion.Count > 0)
                {
                    // A new MoveTool is made on every click, and its View is cast to MoveToolView.
                    // P1 and P2 on that view are the two ends of the move vector.
                    MoveTool tool = new MoveTool();
                    var moveToolView = tool.View as MoveToolView;
                    // A single drawing is bound to the tool and starts from its key point. Several
                    // items start from the selection border centre. Both ends start equal, so the
                    // move vector begins at zero length.
                    if (ItemSelecttion.Count == 1)
                    {
                        var item = ItemSelecttion[0];
                        if (item is ISDrawing)
                        {
                            moveToolView.P1 = (item as ISDrawing).KeyPoint;
                            moveToolView.P2 = (item as ISDrawing).KeyPoint;
                            // BindingDrawing is filled only for a single selection, through an as
                            // cast to SDrawing. An ISDrawing that is not an SDrawing leaves it
                            // null, while P1 and P2 are still set from its key point.
                            moveToolView.BindingDrawing = item as SDrawing;
                        }
                    }
                    else
                    {
                        moveToolView.P1 = SelectionBorder.Center;
                        moveToolView.P2 = SelectionBorder.Center;
                    }
                    Type type = typeof(MoveToolView);
                    // The Info property is found by reflection with public, non-public, instance
                    // and static flags together, so it is located whatever its access level. If it
                    // cannot be found, the tool is never armed.
                    PropertyInfo property = type.GetProperty("Info",
                        BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
                    if (property != null)
                    {
                        // The view's drawing flag and step, and the canvas's IsDrawing and
                        // DrawingItem, are all set before the drawing info is applied. The step
                        // starts at 1 because both ends of the vector already hold a point.
                        moveToolView.IsDrawing = true;
                        moveToolView.DrawingStep = 1;
                        IsDrawing = true;
                        DrawingItem = tool;
                        // Info is read with a null target, so it is used as a static property. The
                        // tool is only armed when the property exists.
                        SDrawingInfo sDrawingInfo = property.GetValue(null, null) as SDrawingInfo;
                        // The reflected info is applied to the canvas with the two remaining
                        // arguments left null.
                        SetCanvasDrawingItemInfo(sDrawingInfo, null, null);
                        // CalcBound runs after P1, P2 and the drawing state are set, so the bound
                        // reflects the zero-length starting vector.
                        moveToolView.CalcBound();

                        // The editor object network, when set, takes precedence over the current
                        // network.
                        var network = Global.Instance.AgvMapEditorObjectNetWork == null ?
                        Global.Instance.CurrentNetwork : Global.Instance.AgvMapEditorObjectNetWork;
                        // The tool is added to the current layer of the chosen network in the same
                        // way as an ordinary drawing.
                        Global.Instance.AddItems(tool, Global.Instance.CurrentLayer, network);
                    }
                }
            }
            else if (menuItem.Header.ToString() == CoreHelper.Map("打开API调用查看器"))
            {
                // Each of the three viewer branches needs exactly one selected AgvView. Each opens
                // a non-modal window built for that vehicle's Agv model, and repeated clicks open
                // further windows rather than reusing one.
                if (ItemSelecttion.Count == 1)
                {
                    var first = ItemSelecttion.Selections.FirstOrDefault();
                    if (first is AgvView)
                    {
                        // The API call viewer receives the Agv model itself, not its name.
                        var win = new APICallViewerWin((first as AgvView).Model as Agv);
                        win.Show();
                    }
                }
            }
            else if (menuItem.Header.ToString() == CoreHelper.Map("打开通讯对接查看器"))
            {
                if (ItemSelecttion.Count == 1)
                {
                    var first = ItemSelecttion.Selections.FirstOrDefault();
                    if (first is AgvView)
                    {
                        // The docking viewer follows the same single-AGV rule and also receives
                        // the Agv model.
                        var win = new DockingViewerWin((first as AgvView).Model as Agv);
                        win.Show();
                    }
                }
            }
            else if (menuItem.Header.ToString() == CoreHelper.Map("打开数据解析查看器"))
            {
                if (ItemSelecttion.Count == 1)
                {
                    var first = ItemSelecttion.Selections.FirstOrDefault();
                    if (first is AgvView)
                    {
                        // The data parser viewer follows the same single-AGV rule and also
                        // receives the Agv model.
                        var win = new DataParserViewerWin((first as AgvView).Model as Agv);
                        win.Show();
                    }
                }
            }
            else if (menuItem.Header.ToString() == CoreHelper.Map("获取名称"))
            {
                if (ItemSelecttion.Count > 0)
                {
                    // Names are gathered in the order Foreach visits the selection and are only
                    // sorted after every item has been seen.
                    List<string> names = new List<string>();
                    ItemSelecttion.Foreach((selection) =>
                    {
                        // Types are tried in a fixed order: AgvView, StationView, PictureView,
                        // TextView, then IPath. The first match decides which property supplies
                        // the name, and each name is wrapped in double quotes.
                        var agv = selection as AgvView;
                        if (agv != null)
                        {
                            names.Add(string.Format("\"{0}\"",
                                (agv.Model as IAgv).Name));
                        }
                        else
                        {
                            var station = selection as StationView;
                            if (station != null)
                            {
                                // Stations are named by MarkPointValueMirror, and paths without a
                                // Name use DefaultName. Other types are left out.
                                names.Add(string.Format("\"{0}\"",
                                    (station.Model as IStation).MarkPointValueMirror));
                            }
                            else
                            {
                                var pic = selection as PictureView;
                                if (pic != null)
                                {
                                    // Pictures are named by their IPic model's Name, read through
                                    // an as cast on the model.
                                    names.Add(string.Format("\"{0}\"",
                                        (pic.Model as IPic).Name));
                                }
                                else
                                {
                                    var tx = selection as TextView;
                                    if (tx != null)
                                    {
                                        // Text items are named by their IText model's Name, read
                                        // the same way as pictures.
                                        names.Add(string.Format("\"{0}\"",
                                            (tx.Model as IText).Name));
                                    }
                                    else
                                    {
                                        // IPath is tested on the selection itself, not on its
                                        // model, unlike the four view types above.
                                        var path = selection as IPath;
                                        if (path != null)
                                        {
                                            if (string.IsNullOrEmpty(path.Name))
                                                names.Add(string.Format("\"{0}\"",
                                                path.DefaultName));
                                            else
                                                names.Add(string.Format("\"{0}\"",
                                                path.Name));
                                        }
                                    }
                                }
                            }
                        }
                        return false;
                    });

                    // With no nameable item, the clipboard is cleared instead of keeping old text.
                    if (names.Count == 0)
                        Clipboard.Clear();
                    else
                    if (names.Count > 0)
                    {
                        // Names are sorted by length, then by text, so names with the same prefix
                        // come out in numeric order: "S2" before "S10". Each name is quoted and
                        // joined with a comma and a line break.
                        names = names.OrderBy(x => x?.Length).ThenBy(x => x).ToList();
                        // Joining with a comma and a line break puts each quoted name on its own
                        // line. Example: "S2" and "S10" become "S2", then a line break, then
                        // "S10".
                        string all = string.Join(",\r\n", names);
                        if (all == "")
                        {
                            MessageBox.Show("未设置当前对象名称请设置");
                        }
                        else
                        {
                            // Clipboard here is the Windows Forms clipboard, aliased at the top of
                            // the file, and SetText replaces whatever it held before.
                            Clipboard.SetText(all);
                        }
                    }

                }
            }
            else if (menuItem.Header.ToString().StartsWith(CoreHelper.Map("站点识别点")))
            {
                // Only the first selected item is examined. A StationView opens the match-point
                // dialog, and other types do nothing.
                var first = ItemSelecttion[0];
                if (first is StationView)
                {
                    var win = new StationMatchPointWin();
                    // The station model is assigned before ShowDialog, because the modal call
                    // blocks until the dialog closes.
                    win.SelecttedStation = (first as StationView).Model as IStation;
                    win.ShowDialog();
                }
            }

            else if (menuItem.Header.ToString().StartsWith(CoreHelper.Map("立库楼层自动生成")))
            {
                // The floor creator is modal. An empty or null SelectedFloorNumber cancels the
                // whole branch before any analysis flag is touched.
                FloorCreator floorCreator = new FloorCreator();
                floorCreator.ShowDialog();
                var selectedFloor = floorCreator.SelectedFloorNumber;
                if (!string.IsNullOrEmpty(selectedFloor))
                {
                    bool exist = false;
                    // A floor number already in use reuses its network; otherwise a new one is
                    // made.
                    INetwork network = Global.Instance.WareHouseNetworks.
                        Where(x => x.WareHouseFloorNumber == selectedFloor).FirstOrDefault();
                    if (network == null)
                    {
                        // A new Network gets only its floor number here. It joins
                        // WareHouseNetworks after the drawings have been cloned into it.
                        network = new Network();
                        network.WareHouseFloorNumber = selectedFloor;
                    }
                    else exist = true;
                    /*网络设置*/
                    Global.Instance.StopMapAnalysis = true;
                    // Analysis is switched off while drawings change network. It is turned back on
                    // once at the end, followed by one full GlobalAnalysis(true), so the map is
                    // not analysed per item.
                    Global.Instance.IgnoreAnalysis = true;
                    foreach (var item in ItemSelecttion.Selections)
                    {
                        var oldDrawing = item as ISDrawing;
                        // This branch clones. The originals stay in place, and the copies go to
                        // the floor network, marked as in the warehouse with the floor number.
                        var newDrawing = oldDrawing.Clone(network);
                        // Both the clone's model network and its FloorNet point at the floor
                        // network, so view and model agree on where the copy lives.
                        newDrawing.Model.Network = network;
                        newDrawing.FloorNet = network;
                        newDrawing.IsInWarehouse = true;
                        newDrawing.WareHouseFloorNumber = selectedFloor;
                        // Each clone is invalidated as soon as its floor fields are set, while
                        // analysis is still switched off.
                        newDrawing.SafeInvalidate();
                    }

                    // The network is added only when it is new, so each floor number keeps one
                    // network.
                    if (!exist) Global.Instance.WareHouseNetworks.Add(network);
                    // CurrentAdditionNetwork is left pointing at the floor network after the
                    // clone, whether that network is new or reused.
                    Global.Instance.CurrentAdditionNetwork = network;

                    Global.Instance.StopMapAnalysis = false;
                    Global.Instance.IgnoreAnalysis = false;
                    GlobalAnalysis(true);
                }
            }


            else if (menuItem.Header.ToString().StartsWith(CoreHelper.Map("转移到立库楼层中")))
            {
                // The dialog and the floor lookup work as in the cloning branch, and an empty
                // floor number again cancels before any change.
                FloorCreator floorCreator = new FloorCreator();
                floorCreator.ShowDialog();
                var selectedFloor = floorCreator.SelectedFloorNumber;
                if (!string.IsNullOrEmpty(selectedFloor))
                {
                    bool exist = false;
                    // Finding or creating the network follows the same rule as the cloning branch.
                    INetwork network = Global.Instance.WareHouseNetworks.
                        Where(x => x.WareHouseFloorNumber == selectedFloor).FirstOrDefault();
                    if (network == null)
                    {
                        network = new Network();
                        network.WareHouseFloorNumber = selectedFloor;
                    }
                    else exist = true;
                    /*网络设置*/
                    Global.Instance.StopMapAnalysis = true;
                    Global.Instance.IgnoreAnalysis = true;
                    foreach (var item in ItemSelecttion.Selections)
                    {
                        var curDrawing = item as ISDrawing;
                        // This branch moves rather than clones. The model leaves both Items and
                        // ItemsInner of its old network and joins both lists of the target, so the
                        // two lists stay in step.
                        curDrawing.Model.Network.Items.Remove(curDrawing.Model);
                        curDrawing.Model.Network.ItemsInner.Remove(curDrawing.Model);
                        curDrawing.Model.Network = network;
                        // FloorNet is set to the same floor network as the model, as the cloning
                        // branch does for its copies.
                        curDrawing.FloorNet = network;
                        network.Items.Add(curDrawing.Model);
                        network.ItemsInner.Add(curDrawing.Model);
                        // Each moved drawing is redrawn at once. The full analysis still waits
                        // until the loop has finished.
                        curDrawing.SafeInvalidate();
                    }

                    if (!exist) Global.Instance.WareHouseNetworks.Add(network);
                    // After the move, new items added elsewhere are pointed at this floor's
                    // network, as in the cloning branch.
                    Global.Instance.CurrentAdditionNetwork = network;

                    Global.Instance.StopMapAnalysis = false;
                    Global.Instance.IgnoreAnalysis = false;
                    GlobalAnalysis(true);
                }
            }
            else if (menuItem.Header.ToString().StartsWith(CoreHelper.Map("转移到全局网表")))
            {
                Global.Instance.StopMapAnalysis = true;
                Global.Instance.IgnoreAnalysis = true;
                // The target is whatever CurrentNetwork holds at click time. The editor network
                // that the move tool prefers is not used here.
                var curNet = Global.Instance.CurrentNetwork;
                foreach (var item in ItemSelecttion.Selections)
                {
                    var curDrawing = item as ISDrawing;
                    // As in the floor move, the model leaves its old network's lists before
                    // Network is reassigned, so the removals hit the right lists.
                    curDrawing.Model.Network.Items.Remove(curDrawing.Model);
                    curDrawing.Model.Network.ItemsInner.Remove(curDrawing.Model);
                    curDrawing.Model.Network = curNet;
                    // A null FloorNet takes the drawing off every warehouse floor. Items and
                    // ItemsInner are updated together, as in the floor move.
                    curDrawing.FloorNet = null;
                    curNet.Items.Add(curDrawing.Model);
                    curNet.ItemsInner.Add(curDrawing.Model);
                    curDrawing.SafeInvalidate();
                }
                // CurrentAdditionNetwork is set back to the global network, replacing any floor
                // network chosen by the two floor branches.
                Global.Instance.CurrentAdditionNetwork = curNet;

                Global.Instance.StopMapAnalysis = false;
                Global.Instance.IgnoreAnalysis = false;
                GlobalAnalysis(true);
            }

            else if (menuItem.Header.ToString().StartsWith(CoreHelper.Map("自动生成列数据")))
            {
                // The dialog is switched to Column mode before it is shown, and its Column and
                // Invert values are read after it closes.
                AutoGeneratorRowColumn generator = new AutoGeneratorRowColumn();
                generator.WorkMode = AutoGeneratorRowColumn.WorkModeEnum.Column;
                generator.ShowDialog();
                // -1 means no column was chosen, and then nothing changes.
                if (generator.Column != -1)
                {
                    // Invert only changes the order in which groups are numbered. The rounding and
                    // grouping are the same in both arms.
                    if (!generator.Invert)
                    {
                        // Stations are grouped into columns by key-point X rounded to the nearest
                        // whole number, with .5 rounded away from zero. Groups get consecutive
                        // numbers from the chosen start, and every station in a group gets the
                        // same number. Example: X = 10.2, 10.4 and 55.0 with start 3 give columns
                        // 3, 3 and 4. Stations close together can still split: 10.4 rounds to 10
                        // and 10.6 to 11.
                        var normal = ItemSelecttion.Selections.Where(x => x is StationView).Cast<StationView>().
                            GroupBy(x => new { x = Math.Round(x.KeyPoint.X, MidpointRounding.AwayFromZero) }).OrderBy(x => x.Key.x).ToList();
                        // Numbering keeps counting up from the start value, one number per
                        // distinct rounded X. Example: five distinct X values with start 1 give
                        // columns 1 to 5.
                        int curColumn = generator.Column;
                        foreach (var item in normal)
                        {
                            foreach (var cell in item)
                            {
                                (cell.Model as IStation).WareHouseColumn =
                                    curColumn;
                            }
                            // The counter moves on only after every station of the group has been
                            // given the current value.
                            curColumn++;
                        }
                    }
                    else
                    {
                        // The grouping is the same, but the rightmost group takes the start value.
                        // In the example above, 55.0 gets 3 and both 10.x stations get 4.
                        var reverse = ItemSelecttion.Selections.Where(x => x is StationView).Cast<StationView>().
                            GroupBy(x => new { x = Math.Round(x.KeyPoint.X, MidpointRounding.AwayFromZero) }).OrderByDescending(x => x.Key.x).ToList();
                        // The inverted arm starts from the same chosen value and also counts up,
                        // only walking the groups from the largest X down.
                        int curColumn = generator.Column;
                        foreach (var item in reverse)
                        {
                            foreach (var cell in item)
                            {
                                (cell.Model as IStation).WareHouseColumn =
                                    curColumn;
                            }
                            curColumn++;
                        }
                    }
                }
            }
            else if (menuItem.Header.ToString().StartsWith(CoreHelper.Map("自动生成行数据")))
            {
                // The same dialog in Row mode. Here Row is read, and -1 again means nothing is
                // changed.
                AutoGeneratorRowColumn generator = new AutoGeneratorRowColumn();
                generator.WorkMode = AutoGeneratorRowColumn.WorkModeEnum.Row;
                generator.ShowDialog();
                if (generator.Row != -1)
                {
                    if (!generator.Invert)
                    {
                        // Rows use the same rule on key-point Y, although the group key is still
                        // named x. Example: Y = 20.5 rounds to 21 and falls in the same row as Y =
                        // 21.3.
                        var normal = ItemSelecttion.Selections.Where(x => x is StationView).Cast<StationView>().
                            GroupBy(x => new { x = Math.Round(x.KeyPoint.Y, MidpointRounding.AwayFromZero) }).OrderBy(x => x.Key.x).ToList();
                        // Rows count up from the start value, one number per distinct rounded Y,
                        // exactly as columns do for X.
                        int curRow = generator.Row;
                        foreach (var item in normal)
                        {
                            foreach (var cell in item)
                            {
                                (cell.Model as IStation).WareHouseRow =
                                    curRow;
                            }
                            // As for columns, the counter moves on once per group, not once per
                            // station.
                            curRow++;
                        }
                    }
                    else
                    {
                        // The lowest-on-screen group, with the largest Y, takes the start row when
                        // inverted.
                        var reverse = ItemSelecttion.Selections.Where(x => x is StationView).Cast<StationView>().
                            GroupBy(x => new { x = Math.Round(x.KeyPoint.Y, MidpointRounding.AwayFromZero) }).OrderByDescending(x => x.Key.x).ToList();
                        // Inverted rows start from the chosen value at the largest Y and count up
                        // toward the smallest Y.
                        int curRow = generator.Row;
                        foreach (var item in reverse)
                        {
                            foreach (var cell in item)
                            {
                                (cell.Model as IStation).WareHouseRow =
                                    curRow;
                            }
                            curRow++;
                        }
                    }
                }
            }
            else if (menuItem.Header.ToString().StartsWith(CoreHelper.Map("均分路径")))
            {
                // Items that are not IPath are filtered out first, so a mixed selection gives a
                // shorter list and fails the count test below.
                var selections = ItemSelecttion.Selections.Where(x => x is IPath).
                   Cast<IPath>().ToList();
                // Runs only when every selected item is a path.
                if (selections.Count == ItemSelecttion.Count)
                {
                    // SplitSettings receives the path list and runs modally. This branch does
                    // nothing further after the dialog closes.
                    SplitSettings settings = new SplitSettings(selections);
                    settings.ShowDialog();
                }
            }
            else if (menuItem.Header.ToString().StartsWith(CoreHelper.Map("附加配置")))
            {
                // Only a path, a station or a door qualifies as the first item. Any other first
                // item leaves the config area unchanged.
                if (ItemSelecttion[0] is IPath || ItemSelecttion[0] is StationView ||
                    ItemSelecttion[0] is DoorView)
                {
                    // Only the first selected item is configured, whether it is a path, a station
                    // or a door.
                    RestrictionType.ICanRestrictionDevive selecttor = null;
                    // first is read again from ItemSelecttion[0] in each else arm, so it always
                    // holds the same item throughout.
                    var first = ItemSelecttion[0];
                    if (first is IPath)
                        selecttor = first as IPath;
                    else
                    {
                        first = ItemSelecttion[0];
                        if (first is StationView)
                            selecttor = (first as StationView).Model as RestrictionType.ICanRestrictionDevive;
                        else
                        {
                            first = ItemSelecttion[0];
                            if (first is DoorView)
                                selecttor = (first as DoorView).Model as RestrictionType.ICanRestrictionDevive;
                        }
                    }

                    var header = menuItem.Header.ToString();
                    BradeZo.View.Configs.RestrictionEditor restrictionEditor = new BradeZo.View.Configs.RestrictionEditor();
                    // The editor is given its device before ConfigAreaShow places it in the config
                    // area, with false as the second argument, as the property monitor branch also
                    // passes.
                    restrictionEditor.RestrictionDevive = selecttor;
                    ConfigAreaShow(restrictionEditor, false);
                }
            }
            else if (menuItem.Header == CoreHelper.Map("导航"))
            {
                if (ItemSelecttion.Count == 1)
                {
                    var first = ItemSelecttion[0];
                    if (first is AgvView)
                    {
                        // UKeyNavigate stores the vehicle by name, not by reference, together with
                        // the operation type set below.
                        UKeyNavigate.Agv = ((first as AgvView).Model as Agv).Name;
                        List<string> nameFilters = new List<string>();
                        // The filter list holds the single entry "U". It is passed to
                        // LongTimeQuickoOperate with the mapped prompt, before the navigation
                        // state is finished.
                        nameFilters.Add("U");
                        LongTimeQuickoOperate(nameFilters, CoreHelper.Map("请选择需要导航的目标站点"));
                        // OperatorType is GoTo for this branch. The batch branch below sets no
                        // operator type and leaves whatever value was there before.
                        UKeyNavigate.OperatorType = UKeyNavigateType.OperatorTypeEnum.GoTo;
                        // Start is set last, after the AGV name and the operation type.
                        UKeyNavigate.Start = true;
                    }
                }
            }
            else if (menuItem.Header == CoreHelper.Map("取送货"))
            {
                if (ItemSelecttion.Count == 1)
                {
                    var first = ItemSelecttion[0];
                    if (first is AgvView)
                    {
                        // The pattern match both tests the model type and binds agv, so a model
                        // that is not an Agv ends the branch quietly.
                        if ((first as AgvView).Model is Agv agv)
                        {
                            // Pick-and-drop is offered only to an AGV with at least one cargo
                            // area. Step is reset to 0 so the operation begins at its first step.
                            if (agv.CargoAreas.Count > 0)
                            {
                                UKeyNavigate.Agv = ((first as AgvView).Model as Agv).Name;
                                // Unlike navigation, the filter list handed to
                                // LongTimeQuickoOperate is empty here.
                                List<string> nameFilters = new List<string>();
                                LongTimeQuickoOperate(nameFilters,
                                    CoreHelper.Map("请选择需要Agv取货的站点"));
                                // Here Start is set before Step and OperatorType, the reverse of
                                // the single-navigation branch, which sets the operation type
                                // first.
                                UKeyNavigate.Start = true;
                                UKeyNavigate.Step = 0;
                                UKeyNavigate.OperatorType = UKeyNavigateType.OperatorTypeEnum.PickAndDrop;
                            }
                        }
                    }
                }
            }
            else if (menuItem.Header == CoreHelper.Map("批量导航"))
            {
                // An empty selection also passes, since both counts are zero, and gives an empty
                // AgvCollection.
                if (
                    ItemSelecttion.Selections.Where(x => x is AgvView).Count() ==
                    ItemSelecttion.Selections.Count)
                {
                    // Names are collected in selection order into AgvCollection, and the single
                    // Agv field is left as it was. Step and OperatorType are not touched here.
                    UKeyNavigate.AgvCollection = ItemSelecttion.Selections.Select(x => ((x as AgvView).Model as Agv).Name).ToList();
                    List<string> nameFilters = new List<string>();
                    nameFilters.Add("U");
                    // The batch branch uses the same "U" filter and the same prompt as single
                    // navigation.
                    LongTimeQuickoOperate(nameFilters, CoreHelper.Map("请选择需要导航的目标站点"));
                    UKeyNavigate.Start = true;
                }
            }
            else if (menuItem.Header == CoreHelper.Map("删除阵列"))
            {
                // Only the first selected item is examined, and it must be an ISDrawing. Other
                // selected items stay as they are.
                var first = ItemSelecttion[0];
                ISDrawing isDrawing = first as ISDrawing;
                if (isDrawing != null)
                {
                    // Only the anchor deletes the array; selecting a child just redraws. The array
                    // leaves the global list before Delete runs.
                    if (isDrawing.BelongArrayInfo != null &&
                        isDrawing.ArrayInfoRole == ArrayBindingWin.ArrayInfoRoleEnum.Anchor)
                    {
                        Global.Instance.ArrayInfos.Remove(isDrawing.BelongArrayInfo);
                        isDrawing.BelongArrayInfo.Delete();
                    }
                    isDrawing.SafeInvalidate();
                    // The global invalidate runs in every case, so the whole map is redrawn even
                    // when the item was a child and nothing was deleted.
                    Global.Instance.Invalidate();
                }
            }
            else if (menuItem.Header == CoreHelper.Map("显示导航路径信息"))
            {
                var first = ItemSelecttion[0];
                if (first is AgvView)
                {
                    var agv = (first as AgvView).Model as IAgv;
                    // Without a cached route no window opens. When one exists, it is serialised
                    // with ToJson and shown in a new docs viewer window.
                    if (agv.CacheRoute != null)
                    {
                        APIDocsViewer docsViewer = new APIDocsViewer();
                        docsViewer.APIDocs = agv?.CacheRoute?.ToJson();
                        docsViewer.Show();
                    }
                }
            }
            else if (menuItem.Header == CoreHelper.Map("显示任务视图"))
            {
                var first = ItemSelecttion[0];
                if (first is AgvView)
                {
                    var agv = (first as AgvView).Model as IAgv;
                    // An open task viewer is retargeted to this AGV. A new one opens only when
                    // none exists.
                    var win = Global.MainWin.GetFrmFromType(typeof(BradeZo.View.Task.TaskViewer));
                    if (win != null) (win as BradeZo.View.Task.TaskViewer).ChangeTarget(agv);
                    else
                        Global.MainWin.ShowWindow<BradeZo.View.Task.TaskViewer>(new object[] { agv }, null);
                }
            }
            else if (menuItem.Header == CoreHelper.Map("显示阻塞原因"))
            {
                var first = ItemSelecttion[0];
                if (first is AgvView)
                {
                    var agv = (first as AgvView).Model as Agv;
                    if (agv.CacheRoute != null)
                    {
                        // Nothing is shown without a cached route, or when the vehicle is not
                        // blocked.
                        if (agv.CurrentBlockReason.Suppose != RouteHelper.Suppose.None)
                        {
                            // The message is the block reason's own ToString output. Suppose.None
                            // is the value that means no block.
                            MessageBox.Show(agv.CurrentBlockReason.ToString());
                        }
                    }
                }
            }
            else if (menuItem.Header == CoreHelper.Map("置于顶层"))
            {
                var first = ItemSelecttion[0];
                if (first is ISDrawing)
                {
                    ISDrawing isDrawing = first as ISDrawing;
                    // A drawing with no model, or a model with no network, keeps its current depth
                    // and is not redrawn.
                    var network = isDrawing?.Model?.Network;
                    if (network != null)
                    {
                        // Top and bottom draw from one counter that only grows. Example: with the
                        // counter at 5, top sets depth 5 and the counter becomes 6. A following
                        // bottom then sets -6 and the counter becomes 7. Each later call therefore
                        // lands beyond every earlier one in its own direction.
                        isDrawing.InnerDepth = globalInnerDepth;
                        // globalInnerDepth is shared by every top and bottom click on this canvas,
                        // and it is increased only after its value has been assigned.
                        globalInnerDepth++;
                        isDrawing.SafeInvalidate();
                    }
                }
            }
            else if (menuItem.Header == CoreHelper.Map("置于底层"))
            {
                var first = ItemSelecttion[0];
                if (first is ISDrawing)
                {
                    ISDrawing isDrawing = first as ISDrawing;
                    var network = isDrawing?.Model?.Network;
                    if (network != null)
                    {
                        // The value is negated so the item goes below everything given a positive
                        // depth. The counter still grows, so the next bottom call goes lower
                        // still.
                        isDrawing.InnerDepth = -globalInnerDepth;
                        // The increment follows the assignment here too, so the negated value uses
                        // the counter as it stood before this click.
                        globalInnerDepth++;
                        isDrawing.SafeInvalidate();
                    }
                }
            }
            else if (menuItem.Header.ToString().StartsWith(CoreHelper.Map("切换到层")))
            {
                var first = ItemSelecttion[0];
                if (first is StorageView)
                {
                    var storage = first as StorageView;
                    // A storage without layers ignores the click, so its CurrentFloor is never set
                    // from the header.
                    if (storage.LayerCount > 0)
                    {
                        var tmp = menuItem.Header.ToString();
                        // The floor is whatever follows the prefix in the header. A header of the
                        // prefix followed by "3" sets CurrentFloor to "3". This applies only to
                        // storages with layers.
                        var start = tmp.IndexOf(CoreHelper.Map("切换到层")) + CoreHelper.Map("切换到层").Length;
                        storage.CurrentFloor = tmp.Substring(start);
                        storage.SafeInvalidate();
                    }
                }
            }
            else if (menuItem.Header.ToString().StartsWith(CoreHelper.Map("手动关联站点")))
            {
                var first = ItemSelecttion[0];
                if (first is StorageView)
                {
                    var storage = first as StorageView;
                    // Without a selected unit, the click does nothing and any earlier
                    // PairStorageUnit is kept.
                    if (storage.SelecttedUnit != null)
                    {
                        // The chosen unit is stored for pairing, and the station is picked
                        // afterwards.
                        PairStorageUnit = storage.SelecttedUnit;
                        // The unit is held in PairStorageUnit between clicks. Its parent's view
                        // gets HitTestEnable set to 1.
                        PairStorageUnit.Parent.View.HitTestEnable = 1;
                    }
                }
            }
            else if (menuItem.Header.ToString().StartsWith(CoreHelper.Map("自动寻找关联站点")))
            {
                // The first StorageView is found only to prove that one exists. Every selected
                // storage is then processed in turn.
                var storageView = ItemSelecttion.Selections.Where(x => x is StorageView).FirstOrDefault();
                if (storageView != null)
                {
                    var storages = ItemSelecttion.Selections.Where(x => x is StorageView).Cast<StorageView>();
                    foreach (StorageView storage in storages)
                    {
                        Storage storageModel = storage.Model as Storage;
                        // Only units in layer ZID 0 are paired, and disabled units are skipped
                        // below.
                        var unitZZeros = storageModel.StorageInfoStatus.Units.Where(x => x.ZID == 0).ToList();
                        // unitWidth and unitHeight are the grid pitch, cell size plus spacing. r
                        // and b add only the cell size, so the spacing is left outside each cell.
                        var unitWidth = storage.UnitWidth + storage.UnitXSpace;
                        var unitHeight = storage.UnitHeight + storage.UnitYSpace;
                        foreach (var unit in unitZZeros)
                        {
                            if (!unit.Enable) continue;
                            // Unit rectangles are laid out on the storage's own grid before
                            // rotation, with left = X + XID·(UnitWidth + UnitXSpace). Example: X =
                            // 1000, UnitWidth 80, UnitXSpace 20 and XID 2 give left 1200 and right
                            // 1280.
                            float l = (float)(storage.Position.X + unit.XID * (unitWidth));
                            float t = (float)(storage.Position.Y + unit.YID * (unitHeight));
                            double r = (float)(storage.Position.X + unit.XID * (unitWidth)) + storage.UnitWidth;
                            double b = (float)(storage.Position.Y + unit.YID * (unitHeight)) + storage.UnitHeight;
                            // center is the storage's middle in unrotated coordinates and is the
                            // pivot for all three rotations below.
                            Point center = new Point(storage.Position.X + storage.Size.Width / 2,
                                storage.Position.Y + storage.Size.Height / 2);
                            // The corners and the unit centre are rotated by the storage radian
                            // around the storage centre, so the search follows a rotated storage.
                            Point tl = DrawingAsset.GetRotatePoint(center, new Point(l, t),
                                storage.Radian);
                            Point rb = DrawingAsset.GetRotatePoint(center, new Point(r, b),
                                storage.Radian);
                            // tempCenter is the unrotated cell centre. In the earlier example,
                            // left 1200 and right 1280 give x = 1240.
                            Point tempCenter = new Point((l + r) / 2, (t + b) / 2);
                            Point rotateCenter = DrawingAsset.GetRotatePoint(center, tempCenter,
                                storage.Radian);
                            // The unit rectangle is widened by 200 before areas are looked up, so
                            // stations just outside the cell can still be found.
                            Rect rect = DrawingAsset.ExpandNormalRect(new Rect(tl, rb), 200);
                            // AreaList narrows the search to the spatial areas touching the
                            // widened rect. Their children are merged, duplicates removed, limited
                            // to items GetValidNetwork2 accepts, ordered by Depth and reduced to
                            // stations.
                            var temp = AreaList.GetAreas(Global.Instance.AreaList, rect);
                            var items = temp.SelectMany(x => Global.Instance.AreaList.GetMapChildren(x)).Distinct().
                                Where(x => DrawingAsset.GetValidNetwork2(x)).OrderBy(x => x.Depth).
                                Where(x => x is StationView).Cast<StationView>();
                            // With no station in range, the unit's RelateSta is left as it was.
                            if (items.Count() > 0)
                            {
                                // The station nearest the rotated unit centre wins. OrderBy is
                                // stable, so on equal distance the lower Depth from the earlier
                                // ordering wins.
                                var min = items.OrderBy(x => GeometryHelper.Dist(x.KeyPoint, rotateCenter)).
                                    FirstOrDefault();
                                // The station's Mark is stored, not the station itself, and a
                                // later run simply overwrites it.
                                unit.RelateSta = (min.Model as Station).Mark;
                            }
                        }
                        // Each storage is redrawn once, after all of its units have been paired.
                        storage.SafeInvalidate();
                    }
                }
            }
            else if (menuItem.Header.ToString().StartsWith(CoreHelper.Map("连接关系复制到其他层")))
            {
                var first = ItemSelecttion[0];
                if (first is StorageView)
                {
                    var storage = first as StorageView;
                    if (storage.LayerCount > 0)
                    {
                        // Copying runs only for storages with layers. The storage view does the
                        // copy and is then redrawn.
                        storage.CopyConnectionInfoToOtherLayer();
                        storage.SafeInvalidate();
                    }
                }
            }
            else if (menuItem.Header == CoreHelper.Map("对齐到阵列网格"))
            {
                // A drawing qualifies only when it belongs to an array in the Child role. An
                // anchor in the selection fails the count test, so nothing is aligned.
                var selectedDrawings = ItemSelecttion.Selections.Where(
                    x => (x as ISDrawing).BelongArrayInfo != null &&
                    (x as ISDrawing).ArrayInfoRole == ArrayBindingWin.ArrayInfoRoleEnum.Child).OfType<ISDrawing>().ToList();
                // Runs only when every selected item is an array child. Offsets are zeroed so each
                // child returns to its grid slot when its array refreshes.
                if (selectedDrawings.Count == ItemSelecttion.Count)
                {
                    List<ArrayInfo> arrayInfos = new List<ArrayInfo>();
                    foreach (var isDrawing in selectedDrawings)
                    {
                        var arrayInfo = isDrawing.BelongArrayInfo;
                        if (arrayInfo != null)
                        {
                            // The child entry is matched by reference to the drawing. If none
                            // matches, no offset changes, but the array is still refreshed.
                            var child = arrayInfo.Children.Where(x => x.Object == isDrawing).FirstOrDefault();
                            if (child != null)
                            {
                                child.OffsetDist = 0;
                                child.OffsetRadian = 0;
                            }
                            // An array with several selected children is added, and refreshed,
                            // once per child.
                            arrayInfos.Add(arrayInfo);
                        }
                    }
                    foreach (var arrayInfo in arrayInfos)
                    {
                        // Refresh runs after all offsets have been cleared, so each array
                        // recomputes with every selected child already reset.
                        arrayInfo.Refresh();
                    }
                }
            }
            else if (menuItem.Header == CoreHelper.Map("阵列生成"))
            {
                // Array generation takes exactly two, three or four selected items. Any other
                // count does nothing.
                var count = ItemSelecttion.Count;
                if (count == 2)
                {
                    var first = ItemSelecttion.Selections.OfType<ISDrawing>().ToList();
                    // The window gets the count 2 and the ISDrawing items. With two items no
                    // distance or angle check is made.
                    ArrayBindingWin arrayBindingWin = new ArrayBindingWin(2, first);
                    arrayBindingWin.ShowDialog();
                }
                else
                if (count == 3)
                {
                    var first = ItemSelecttion.Selections.OfType<ISDrawing>().ToList();
                    // info holds every unordered pair once, with its key-point distance, so three
                    // items give three pairs.
                    List<(ISDrawing first, ISDrawing second, double dist)> info = new
                        List<(ISDrawing first, ISDrawing second, double dist)>();
                    for (int i = 0; i < first.Count; i++)
                        for (int j = i + 1; j < first.Count; j++)
                        {
                            var dist = GeometryHelper.Dist(first[i].KeyPoint, first[j].KeyPoint);
                            info.Add((first[i], first[j], dist));
                        }
                    // Sorted ascending, so info[0] and info[1] are the two shortest edges.
                    info = info.OrderBy(x => x.dist).ToList();
                    // Three ISDrawing items give three pairs and pass this test. Fewer pairs occur
                    // only when some selected items are not ISDrawing.
                    if (info.Count >= 2)
                    {
                        var one = info[0];
                        var two = info[1];
                        // r1 and r2 are the directions of the two shortest edges in radians. Both
                        // are converted to angles before being compared.
                        var r1 = GeometryHelper.Radian(
                            one.first.KeyPoint,
                            one.second.KeyPoint);
                        var r2 = GeometryHelper.Radian(
                            two.first.KeyPoint,
                            two.second.KeyPoint);
                        // With three items, the two shortest of the three pairwise distances must
                        // be roughly perpendicular. The angle difference reported for their
                        // directions must be within 8 degrees of 90. Example: (0,0), (100,0) and
                        // (0,50) give distances 50, 100 and about 111.8. The two shortest run
                        // vertically and horizontally, so the array is allowed.
                        if (Math.Abs(GeometryHelper.StdDiff2Angle(
                            GeometryHelper.RadianToAngle(r1),
                            GeometryHelper.RadianToAngle(r2)).Item2 - 90) < 8)
                        {
                            ArrayBindingWin arrayBindingWin = new ArrayBindingWin(3, first);
                            arrayBindingWin.ShowDialog();
                        }
                        else
                        {
                            // A failed angle test only shows the mapped message, and no array
                            // window opens.
                            MessageBox.Show(CoreHelper.Map("不满足阵列生成约束"));
                        }
                    }
                }
                else
                if (count == 4)
                {
                    var first = ItemSelecttion.Selections.OfType<ISDrawing>().ToList();
                    List<(ISDrawing first, ISDrawing second, double dist)> info = new
                        List<(ISDrawing first, ISDrawing second, double dist)>();
                    // Four items give six pairs. The list is built the same way as for three
                    // items, but no angle test follows.
                    for (int i = 0; i < first.Count; i++)
                        for (int j = i + 1; j < first.Count; j++)
                        {
                            var dist = GeometryHelper.Dist(first[i].KeyPoint, first[j].KeyPoint);
                            info.Add((first[i], first[j], dist));
                        }
                    info = info.OrderBy(x => x.dist).ToList();
                    // Four items give six pairs, so this test passes only when all four are
                    // ISDrawing. Three drawings give just three pairs.
                    if (info.Count >= 4)
                    {
                        ArrayBindingWin arrayBindingWin = new ArrayBindingWin(4, first);
                        arrayBindingWin.ShowDialog();
                    }
                }
            }
            else
            if (menuItem.Header == CoreHelper.Map("上移到顶部"))
            {
                // Each elevator branch acts only on a single selected ElevatorView. With several
                // items, first is null and the type test fails.
                var first = ItemSelecttion.Count == 1 ? ItemSelecttion[0] : null;
                if (first is ElevatorView)
                {
                    var elevator = (first as ElevatorView).Model as Elevator;
                    var elevatorConfig = elevator.ElevatorConfig;
                    // The last entry of Floors is taken as the top and the first as the bottom.
                    if (elevatorConfig != null && elevatorConfig.Floors.Count > 0)
                        elevatorConfig.GoToFloor(
                           elevatorConfig.Floors.
                           Last().FloorNumber);
                }
            }
            else
            if (menuItem.Header == CoreHelper.Map("上移一层"))
            {
                var first = ItemSelecttion.Count == 1 ? ItemSelecttion[0] : null;
                if (first is ElevatorView)
                {
                    var elevator = (first as ElevatorView).Model as Elevator;
                    var elevatorConfig = elevator.ElevatorConfig;
                    if (elevatorConfig != null && elevatorConfig.Floors.Count > 0)
                    {
                        // IndexOf locates CurrentFloor in Floors. Example: Floors A, B, C with
                        // CurrentFloor B give idx 1, so the car goes to C. If CurrentFloor is not
                        // in the list, idx is -1 and the car goes to the first entry.
                        var idx = elevatorConfig.Floors.IndexOf(elevatorConfig.CurrentFloor);
                        // At the top index nothing happens.
                        if (idx + 1 < elevatorConfig.Floors.Count)
                            elevatorConfig.GoToFloor(
                            elevatorConfig.Floors[idx + 1].FloorNumber);
                    }
                }
            }
            else
            if (menuItem.Header == CoreHelper.Map("下移一层"))
            {
                var first = ItemSelecttion.Count == 1 ? ItemSelecttion[0] : null;
                if (first is ElevatorView)
                {
                    var elevator = (first as ElevatorView).Model as Elevator;
                    var elevatorConfig = elevator.ElevatorConfig;
                    if (elevatorConfig != null && elevatorConfig.Floors.Count > 0)
                    {
                        // Going down from B in A, B, C gives index 0, so the car goes to A. If
                        // CurrentFloor is missing, idx − 1 is −2 and nothing happens.
                        var idx = elevatorConfig.Floors.IndexOf(elevatorConfig.CurrentFloor);
                        // At index 0 nothing happens.
                        if (idx - 1 >= 0)
                            elevatorConfig.GoToFloor(
                            elevatorConfig.Floors[idx - 1].FloorNumber);
                    }
                }
            }
            else
            if (menuItem.Header == CoreHelper.Map("下移到底部"))
            {
                var first = ItemSelecttion.Count == 1 ? ItemSelecttion[0] : null;
                if (first is ElevatorView)
                {
                    var elevator = (first as ElevatorView).Model as Elevator;
                    var elevatorConfig = elevator.ElevatorConfig;
                    // The bottom branch uses First(), mirroring the top branch's Last().
                    if (elevatorConfig != null && elevatorConfig.Floors.Count > 0)
                        elevatorConfig.GoToFloor(
                            elevatorConfig.Floors.
                            First().FloorNumber);
                }
            }
            else
            if (menuItem.Header == CoreHelper.Map("开门"))
            {
                var first = ItemSelecttion.Count == 1 ? ItemSelecttion[0] : null;
                if (first is ElevatorView)
                {
                    var elevator = (first as ElevatorView).Model as Elevator;
                    // The door command takes its floor number from ElevatorFloor, not from the
                    // config's CurrentFloor.
                    var elevatorFloor = elevator.ElevatorFloor;
                    var elevatorConfig = elevator.ElevatorConfig;
                    // An elevator opens the door at its ElevatorFloor's number. Otherwise the
                    // single selection must be a door.
                    if (elevatorConfig != null && elevatorFloor != null)
                        elevatorConfig.OpenDoor(elevatorFloor.FloorNumber);
                }
                else
                {
                    // first is recomputed with the same single-selection rule before the door
                    // test.
                    first = ItemSelecttion.Count == 1 ? ItemSelecttion[0] : null;
                    if (first is DoorView)
                    {
                        // A DoorView whose model is not a Door is ignored.
                        var door = (first as DoorView).Model as Door;
                        if (door != null)
                            door.OpenDoor();
                    }
                }
            }
            else
            if (menuItem.Header == CoreHelper.Map("关门"))
            {
                // Closing takes the same single-selection check as opening and then acts on an
                // ElevatorView or, failing that, a DoorView.
                var first = ItemSelecttion.Count == 1 ? ItemSelecttion[0] : null;
                if (first is ElevatorView)
                {
                    var elevator = (first as ElevatorView).Model as Elevator;
                    var elevatorFloor = elevator.ElevatorFloor;
                    var elevatorConfig = elevator.ElevatorConfig;
                    // Closing follows the same rule as opening: elevator floor first, then a
                    // single door.
                    if (elevatorConfig != null && elevatorFloor != null)
                        elevatorConfig.CloseDoor(elevatorFloor.FloorNumber);
                }
                else
                {
                    first = ItemSelecttion.Count == 1 ? ItemSelecttion[0] : null;
                    if (first is DoorView)
                    {
                        var door = (first as DoorView).Model as Door;
                        if (door != null)
                        {
                            // CloseDoor on the Door model is the door counterpart of the
                            // elevator's CloseDoor call above.
                            door.CloseDoor();
                        }
                    }
                }
            }
            else if (menuItem.Header == CoreHelper.Map("通讯监视"))
            {
                ShowCommuMonitor();
            }
            else if (menuItem.Header == CoreHelper.Map("M隐藏"))
            {
                HideSelections();
            }
            else if (menuItem.Header == CoreHelper.Map("M创建组合路径"))
            {
                if (ItemSelecttion.Count > 0)
                {
                    // The log entry is written only when something is selected, just before the
                    // factory is called.
                    SLogHelper.SLogCreate("创建组合路径", SLogTypeEnum.Info, SLogSourceEnum.UI);
                    /*创建一段组合路径 路径的顺序由起点到终点的顺序决定*/
                    PathCollectionCreateFactory(ItemSelecttion.ToDrawingList);
                }
            }
            else if (menuItem.Header == CoreHelper.Map("点云组合"))
            {
                // The first selected item must be a point cloud. It receives the merged points,
                // and the other clouds are deleted.
                PointCloudView pointCloudView = ItemSelecttion[0] as PointCloudView;
                // The list is built from ToDrawingList, while pointCloudView came from the first
                // selection by index. The two agree when the first drawing is that cloud.
                var pointCloudViews = ItemSelecttion.ToDrawingList.Where(x => x is PointCloudView).Cast<PointCloudView>().ToList();
                List<Point> points = new List<Point>();
                foreach (var item in pointCloudViews)
                {
                    points.AddRange(item.PointsCloud);
                }
                // Points from all selected clouds, the first one included, are pooled, and those
                // with the same X and Y are kept once. Example: (1,2), (3,4) and (3,4), (5,6) give
                // three points, stored with Z = 0.
                var pointList = points.DistinctBy(x => new { x.X, x.Y }).ToList();
                // OriginPoints is replaced by a new array sized to the merged count. The first
                // cloud's old array is not extended.
                pointCloudView.OriginPoints = new Point3D[pointList.Count];
                for (int i = 0; i < pointList.Count; i++)
                {
                    var point = pointList[i];
                    // Every merged point gets Z = 0, whatever its source cloud held.
                    pointCloudView.OriginPoints[i] = new Point3D(point.X, point.Y, 0);
                }
                foreach (var item in pointCloudViews)
                {
                    // The other clouds are deleted with Delete(false) only after their points have
                    // been copied. The receiving cloud is skipped by reference.
                    if (item != pointCloudView) item.Delete(false);
                }
                // SaveOriginPoints is set last, once the new array is complete.
                pointCloudView.SaveOriginPoints = true;
            }
            else if (menuItem.Header == CoreHelper.Map("自动分割相交路径"))
            {
                if (ItemSelecttion.Count > 1)
                {
                    SLogHelper.SLogCreate("自动分割相交路径", SLogTypeEnum.Info, SLogSourceEnum.UI);
                    // ToPathsList is handed to the split routine, which finds the crossings
                    // between the selected paths.
                    SplitSelecttedPaths(ItemSelecttion.ToPathsList);

                }
                // The selection is cleared even when fewer than two items were selected.
                ItemSelecttion.Clear();
            }
            else if (menuItem.Header == CoreHelper.Map("M分解组合路径"))
            {
                if (ItemSelecttion.Count > 0)
                {
                    SLogHelper.SLogCreate("分解组合路径", SLogTypeEnum.Info, SLogSourceEnum.UI);
                    // The selection is passed as a drawing list. Nothing here checks whether the
                    // items are combined paths.
                    SplitPathFactory(ItemSelecttion.ToDrawingList);
                }
            }
            else if (menuItem.Header == CoreHelper.Map("M解锁"))
            {
                if (ItemSelecttion.Count > 0)
                {
                    // This mirrors the lock branch, clearing IsLock instead of setting it. The
                    // same 32-item log limit applies below.
                    ItemSelecttion.Foreach((drawing) =>
                    {
                        ISDrawing isDrawing = drawing as ISDrawing;
                        if (isDrawing != null)
                        {
                            isDrawing.IsLock = false;
                            isDrawing.Invalidate();
                        }
                        return false;
                    });
                    if (ItemSelecttion.Selections?.Count < 32)
                        SLogHelper.SLogCreate(
                        $"解锁了一些元素: {string.Join(",", ItemSelecttion.Selections.Select(x => (x as ISDrawing).ToString()))}",
                             SLogTypeEnum.Info, SLogSourceEnum.UI);
                    else
                        SLogHelper.SLogCreate(
                       $"解锁了一些元素: ...", SLogTypeEnum.Info, SLogSourceEnum.UI);
                }
            }
            else if (menuItem.Header == CoreHelper.Map("属性"))
            {
                // A new PropertyMonitor is made on every click. It is stored in
                // Global.PropertyMonitor after being shown, replacing any earlier one.
                PropertyMonitor propertyMonitor = new PropertyMonitor();
                ConfigAreaShow(propertyMonitor, false);
                Global.PropertyMonitor = propertyMonitor;
            }
            else if (menuItem.Header == CoreHelper.Map("提取属性"))
            {
                // Extracting needs exactly one selected item. The source is kept until the next
                // extract, even after the selection changes.
                if (ItemSelecttion.Count == 1)
                {
                    // A selection that is not a drawing stores null, and the apply step then does
                    // nothing.
                    Global.ClonePropertyFrom = ItemSelecttion[0] as ISDrawing;
                }
            }
            else if (menuItem.Header == CoreHelper.Map("应用提取得属性"))
            {
                // An empty selection returns from the handler early, so nothing else runs for this
                // click.
                if (ItemSelecttion.Count < 1) return;
                try
                {
                    if (Global.ClonePropertyFrom != null)
                    {
                        // Only targets of exactly the same runtime type as the source are changed,
                        // with both model and view properties copied. An exception ends the loop
                        // silently, and targets handled before it keep their copies.
                        var targets = ItemSelecttion.Selections.Where(x => x.GetType() == Global.ClonePropertyFrom.GetType()).Cast<ISDrawing>().ToList();
                        // Property lists are fetched once from the source's model and view types
                        // and reused for every target. This fits because each target has the
                        // source's exact runtime type.
                        var modelPropertyInfos = Global.GetCopiableProperties(Global.ClonePropertyFrom.Model.GetType(), true);
                        var viewPropertyInfos = Global.GetCopiableProperties(Global.ClonePropertyFrom.GetType(), true);
                        foreach (var target in targets)
                        {
                            // Model properties are copied before view properties, with false
                            // passed to both calls, and each target is redrawn afterwards.
                            GlobalAsset.CopyProperties(modelPropertyInfos, target.Model, Global.ClonePropertyFrom.Model, false);
                            GlobalAsset.CopyProperties(viewPropertyInfos, target, Global.ClonePropertyFrom, false);
                            target.SafeInvalidate();
                        }
                    }
                }
                catch
                {
                    //ignore
                }
            }
            else if (menuItem.Header == CoreHelper.Map("M组合"))
            {
                if (ItemSelecttion.Count > 1)
                {
                    // Grouping needs at least two selected items. MergeItems works from the
                    // current selection.
                    MergeItems();
                }
            }
            else if (menuItem.Header == CoreHelper.Map("M组合作为模板"))
            {
                if (ItemSelecttion.Count == 1)
                {
                    // Only a single ISGroupView is packaged. The template viewer opens after
                    // TempleteFactory returns.
                    var selection = ItemSelecttion[0] as ISGroupView;
                    if (selection != null)
                    {
                        /*将当前选中的组内容作为一个模板打包*/
                        var templeteShowGroup = TempleteCollectionHelper.TempleteFactory(selection);
                        /*开启模板查看器*/
                        OpenTempleteViewer();
                    }
                }
            }
            else if (menuItem.Header == CoreHelper.Map("M更新模板"))
            {
                if (ItemSelecttion.Count == 1)
                {
                    var selection = ItemSelecttion[0] as ISGroupView;
                    if (selection != null)
                    {
                        // TempleteUpdate receives the selected group and runs modally.
                        TempleteUpdate templeteUpdate = new TempleteUpdate(selection);
                        templeteUpdate.ShowDialog();
                    }
                }
            }
            else if (menuItem.Header == CoreHelper.Map("M打散组合"))
            {
                if (ItemSelecttion.Count == 1)
                {
                    // Only an SGroupView can be ungrouped.
                    var selection = ItemSelecttion[0] as SGroupView;
                    if (selection != null)
                    {
                        // UnMergeItems gets the group view itself, so its members can be released
                        // back onto the canvas.
                        UnMergeItems(selection);
                    }

                }
            }
            else if (menuItem.Header == CoreHelper.Map("禁止导航"))
            {
                if (ItemSelecttion.Count >= 1)
                {
                    var first = ItemSelecttion[0];
                    // The first item decides. If it is a path, every selected path is disabled and
                    // other items are ignored.
                    if (first is IPath)
                    {
                        // Every IPath in the selection is disabled, not just the first item.
                        var paths = ItemSelecttion.Selections.Where(x => x is IPath).Cast<IPath>().ToList();
                        foreach (var path in paths)
                        {
                            path.RouteEnable = false;
                        }
                        // The log lists DefaultName for each path. The 32 limit counts the whole
                        // selection, not only the paths.
                        if (ItemSelecttion.Selections?.Count < 32)
                            SLogHelper.SLogCreate(
                           $"以下路径禁止导航: {string.Join(",", paths.Select(x => x.DefaultName))}",
                             SLogTypeEnum.Info, SLogSourceEnum.UI);
                            else
                            SLogHelper.SLogCreate(
                           $"以下路径禁止导航: ...", SLogTypeEnum.Info, SLogSourceEnum.UI);
                    }
                }
            }
            else if (menuItem.Header == CoreHelper.Map("曲线平滑"))
            {
                // Every selected item is visited. Items that are neither a Bezier nor a line are
                // left as they are.
                ItemSelecttion.Foreach((selectionDrawing) =>
                {
                    bool ret = false;
                    if (selectionDrawing is BezierView)
                    {
                        // A Bezier is first rebuilt with G2 and regenerated only if that fails.
                        // Lines are turned into curves.
                        ret = (selectionDrawing as BezierView).ReCreateWithG2();
                        if (!ret)
                            ret = IPath.BezierGenerator(selectionDrawing as BezierView);
                    }
                    // The line test is a separate if, so each item is handled by whichever of the
                    // two types it is.
                    if (selectionDrawing is LineView)
                        ret = IPath.BezierGenerator(selectionDrawing as LineView);
                    return false;
                });

            }
            else if (menuItem.Header == CoreHelper.Map("允许导航"))
            {
                if (ItemSelecttion.Count >= 1)
                {
                    var first = ItemSelecttion[0];
                    // The first item decides, as for disabling.
                    if (first is IPath)
                    {
                        // Enabling collects every selected IPath, as the disable branch does, and
                        // sets RouteEnable true on each.
                        var paths = ItemSelecttion.Selections.Where(x => x is IPath).Cast<IPath>().ToList();
                        foreach (var path in paths)
                        {
                            path.RouteEnable = true;
                        }
                        // The log follows the same rule as disabling: path DefaultName values, cut
                        // short when the selection holds 32 or more items.
                        if (ItemSelecttion.Selections?.Count < 32)
                            SLogHelper.SLogCreate(
                           $"以下路径允许导航: {string.Join(",", paths.Select(x => x.DefaultName))}",
                             SLogTypeEnum.Info, SLogSourceEnum.UI);
                        else
                            SLogHelper.SLogCreate(
                           $"以下路径允许导航: ...", SLogTypeEnum.Info, SLogSourceEnum.UI);
                    }
                }
            }
            else if (menuItem.Header == CoreHelper.Map("精确定位"))
            {
                if (ItemSelecttion.Count == 1)
                {
                    // The positioning window is opened only when the single selected item is a
                    // station type. It is shown non-modally.
                    if (ItemSelecttion.ContainsType(typeof(StationView)))
                    {
                        AccuratePositioning accuratePositioning = new AccuratePositioning();
                        // The positioning flag is raised before the window opens.
                        Global.Instance.AccuratePositioning = true;
                        accuratePositioning.Show();
                    }
                }
            }
            else if (menuItem.Header == CoreHelper.Map("柔性连接"))
            {
                /*柔性连接仅支持两条路径的*/
                if (ItemSelecttion.Count == 2)
                {
                    // Both selected items must be IPath. A line and a station, for example, leave
                    // the paths unconnected.
                    if (ItemSelecttion.Selections.Where(x => x is IPath).Count() == 2)
                    {
                        var tmp = ItemSelecttion.Selections.ToList();
                        // The two paths are passed in selection order.
                        SoftConnecttion(tmp[0] as IPath, tmp[1] as IPath);
                    }
                }
            }
            else if (menuItem.Header == CoreHelper.Map("货物区域选择"))
            {
                // Cargo areas can be chosen only while editing.
                if (Global.Instance.Editing)
                {
                    // The models of all selected items are checked for ICargoAreaOwner. The
                    // selector window is non-modal and receives every owner found.
                    var owners = ItemSelecttion.Selections.Select(x => (x as ISDrawing).Model).Where(x => x is ICargoAreaOwner).Cast<ICargoAreaOwner>().ToList();
                    if (owners.Count > 0)
                    {
                        CargoDir.CargoAreaSelecttorWin cargoAreaSelecttorWin = new CargoDir.CargoAreaSelecttorWin(owners);
                        cargoAreaSelecttorWin.Show();
                    }
                }
            }
            else if (menuItem.Header == CoreHelper.Map("货物配置"))
            {
                var first = ItemSelecttion[0];
                if (first is StorageView)
                {
                    var storageView = first as StorageView;
                    // With a selected storage unit, only that unit is configured.
                    if (storageView.SelecttedUnit != null)
                    {
                        // The selected unit is cast straight to ICargoAreaOwner, and the window
                        // opens only if it already has at least one cargo area.
                        var children = new List<ICargoAreaOwner>
                        {
                            (ICargoAreaOwner)storageView.SelecttedUnit
                        };
                        if (children.Where(x => x.CargoAreas.Count > 0).Any())
                        {
                            CargoDir.CargoSelecttorWin cargo_multiSelecttorWin = new CargoDir.CargoSelecttorWin(children);
                            cargo_multiSelecttorWin.Show();
                        }
                    }
                }
                else
                {
                    // Otherwise every selected item whose model owns cargo areas is used. The
                    // window opens only if at least one of them has an area.
                    var owners = ItemSelecttion.Selections.Where(x => (x as ISDrawing).Model is ICargoAreaOwner).ToList();
                    if (owners.Count > 0)
                    {
                        /*获取关联的对象们*/
                        var children = owners.Select(x => ((x as ISDrawing).Model) as ICargoAreaOwner).ToList();
                        if (children.Where(x => x.CargoAreas.Count > 0).Any())
                        {
                            CargoDir.CargoSelecttorWin cargo_multiSelecttorWin = new CargoDir.CargoSelecttorWin(children);
                            cargo_multiSelecttorWin.Show();
                        }
                    }
                }
            }
            else if (menuItem.Header == CoreHelper.Map("全部移动"))
            {
                // Only the first selected item's model is the source owner, and only when
                // API.GetAllChildren finds at least one child.
                var first = ItemSelecttion[0];
                if (first is ISDrawing)
                {
                    var model = (first as ISDrawing).Model;
                    if (model is ICargoAreaOwner)
                    {
                        var cargoAreaOwner = model as ICargoAreaOwner;
                        if (API.GetAllChildren(cargoAreaOwner).Count > 0)
                        {
                            /*货物移动的起点状态更新 等待第二次点击*/
                            List<string> nameFilters = new List<string>();
                            // The filter list holds one empty string, unlike the navigation
                            // branches, which use "U" or an empty list.
                            nameFilters.Add("");
                            LongTimeQuickoOperate(nameFilters, CoreHelper.Map("请选择需要移动货物的区域"));
                            // For a move by owner, StartOwner is set and StartArea cleared. The
                            // area branch below does the reverse, so only one of the two is set.
                            MoveCargo.Start = true;
                            MoveCargo.StartOwner = cargoAreaOwner;
                            MoveCargo.StartArea = null;
                        }
                    }
                }
            }
            else if (menuItem.Header == CoreHelper.Map("按照区域移动"))
            {
                var first = ItemSelecttion[0];
                if (first is ISDrawing)
                {
                    var model = (first as ISDrawing).Model;
                    if (model is ICargoAreaOwner)
                    {
                        ICargoAreaOwner owner = model as ICargoAreaOwner;
                        /* 打开选择区域的面板*/
                        CargoDir.SpecialCargoAreaSelecttorWin specialCargoAreaSelecttorWin =
                            new CargoDir.SpecialCargoAreaSelecttorWin(owner);
                        // The area selector is modal, so SelecttedArea is already final when the
                        // delayed action reads it. The lambda captures the window and the owner
                        // until it runs.
                        specialCargoAreaSelecttorWin.ShowDialog();
                        // The follow-up runs through delayTask after the dialog closes. It acts
                        // only when an area was picked and the owner has children.
                        delayTask.Action(() =>
                        {
                            /*选择了具体的货物区域*/
                            if (specialCargoAreaSelecttorWin.SelecttedArea != null)
                            {
                                if (API.GetAllChildren(owner).Count > 0)
                                {
                                    /*货物移动的起点状态更新 等待第二次点击*/
                                    List<string> nameFilters = new List<string>() { "" };
                                    LongTimeQuickoOperate(nameFilters, CoreHelper.Map("请选择需要移动货物的区域"));
                                    MoveCargo.Start = true;
                                    MoveCargo.StartOwner = null;
                                    MoveCargo.StartArea = specialCargoAreaSelecttorWin.SelecttedArea;
                                }
                            }
                        }
                        );
                    }
                }
            }
            else if (menuItem.Header == CoreHelper.Map("左对齐"))
            {
                if (ItemSelecttion.Count > 1)
                {
                    // The first pass finds the leftmost edge over SDrawing items only. The second
                    // pass then moves each of them.
                    double minLeft = double.MaxValue;
                    ItemSelecttion.Foreach((selection) =>
                    {
                        SDrawing drawing = selection as SDrawing;
                        if (drawing != null)
                        {
                            if (drawing.Bound.Left < minLeft)
                                minLeft = drawing.Bound.Left;
                        }
                        return false;
                    });
                    ItemSelecttion.Foreach((selection) =>
                    {
                        SDrawing sDrawing = selection as SDrawing;
                        if (sDrawing != null)
                        {
                            // Each item moves by the gap between its left edge and the leftmost
                            // edge. Example: left edges 10 and 40 move the second item by −30.
                            var disX = sDrawing.Bound.Left - minLeft;
                            // Move receives the shifted key point, true and -1, the same arguments
                            // every alignment branch below passes.
                            sDrawing.Move(sDrawing.KeyPoint + new Vector(-1 * disX, 0), true, -1);
                        }
                        return false;
                    });
                    // The selection rectangle is redrawn once, after every item has moved.
                    DrawSelecttionRectangle();
                }
            }
            else if (menuItem.Header == CoreHelper.Map("右对齐"))
            {
                if (ItemSelecttion.Count > 1)
                {
                    // Example: right edges 50 and 80 move the first item by +30 and leave the
                    // second where it is.
                    double maxRight = double.MinValue;
                    ItemSelecttion.Foreach((selection) =>
                    {
                        SDrawing drawing = selection as SDrawing;
                        if (drawing != null)
                        {
                            if (drawing.Bound.Right > maxRight)
                                maxRight = drawing.Bound.Right;
                        }
                        return false;
                    });
                    ItemSelecttion.Foreach((selection) =>
                    {
                        SDrawing sDrawing = selection as SDrawing;
                        if (sDrawing != null)
                        {
                            // Each item moves right by the gap to the rightmost edge.
                            var disX = maxRight - sDrawing.Bound.Right;
                            sDrawing.Move(sDrawing.KeyPoint + new Vector(disX, 0), true, -1);
                        }
                        return false;
                    });
                    // The rectangle is redrawn after the moves, as in left alignment.
                    DrawSelecttionRectangle();
                }
            }
            else if (menuItem.Header == CoreHelper.Map("所有AGV"))
            {
                // Each of these filter branches calls SelecttedFilter with a view or path type.
                // The path branches can add a direction filter.
                SelecttedFilter<AgvView>();
            }
            else if (menuItem.Header == CoreHelper.Map("所有路径"))
            {
                SelecttedFilter<IPath>();
            }
            else if (menuItem.Header == CoreHelper.Map("所有竖直路径"))
            {
                // PathFilterEnum.Ver is the only difference from the all-paths branch.
                SelecttedFilter<IPath>(PathFilterEnum.Ver);
            }
            else if (menuItem.Header == CoreHelper.Map("所有水平路径"))
            {
                // PathFilterEnum.Hor narrows the path selection in the same way.
                SelecttedFilter<IPath>(PathFilterEnum.Hor);
            }
            else if (menuItem.Header == CoreHelper.Map("所有曲线"))
            {
                SelecttedFilter<BezierView>();
            }
            else if (menuItem.Header == CoreHelper.Map("所有图元"))
            {
                SelecttedFilter<PictureView>();
            }
            else if (menuItem.Header == CoreHelper.Map("所有文本"))
            {
                SelecttedFilter<TextView>();
            }
            else if (menuItem.Header == CoreHelper.Map("所有站点"))
            {
                SelecttedFilter<StationView>();
            }
            else if (menuItem.Header == CoreHelper.Map("上对齐"))
            {
                if (ItemSelecttion.Count > 1)
                {
                    // Top alignment uses the smallest Bound.Top. Example: tops 10 and 25 move the
                    // second item up by 15.
                    double minTop = double.MaxValue;
                    ItemSelecttion.Foreach((selection) =>
                    {
                        SDrawing drawing = selection as SDrawing;
                        if (drawing != null)
                        {
                            if (drawing.Bound.Top < minTop)
                                minTop = drawing.Bound.Top;
                        }
                        return false;
                    });
                    ItemSelecttion.Foreach((selection) =>
                    {
                        SDrawing sDrawing = selection as SDrawing;
                        if (sDrawing != null)
                        {
                            var disY = sDrawing.Bound.Top - minTop;
                            // The Y shift is negated so items below the top edge move upward onto
                            // it.
                            sDrawing.Move(sDrawing.KeyPoint + new Vector(0, -1 * disY), true, -1);
                        }
                        return false;
                    });
                    DrawSelecttionRectangle();
                }
            }
            else if (menuItem.Header == CoreHelper.Map("下对齐"))
            {
                if (ItemSelecttion.Count > 1)
                {
                    // Bottom alignment uses the largest Bound.Bottom. Example: bottoms 40 and 70
                    // move the first item down by 30.
                    double maxBottom = double.MinValue;
                    ItemSelecttion.Foreach((selection) =>
                    {
                        SDrawing drawing = selection as SDrawing;
                        if (drawing != null)
                        {
                            if (drawing.Bound.Bottom > maxBottom)
                                maxBottom = drawing.Bound.Bottom;
                        }
                        return false;
                    });
                    ItemSelecttion.Foreach((selection) =>
                    {
                        SDrawing sDrawing = selection as SDrawing;
                        if (sDrawing != null)
                        {
                            var disY = maxBottom - sDrawing.Bound.Bottom;
                            sDrawing.Move(sDrawing.KeyPoint + new Vector(0, disY), true, -1);
                        }
                        return false;
                    });
                    DrawSelecttionRectangle();
                }
            }
            else if (menuItem.Header == CoreHelper.Map("水平居中"))
            {
                if (ItemSelecttion.Count > 1)
                {
                    double minLeft = double.MaxValue;
                    double maxRight = double.MinValue;
                    ItemSelecttion.Foreach((selection) =>
                    {
                        SDrawing drawing = selection as SDrawing;
                        if (drawing != null)
                        {
                            if (drawing.Bound.Left < minLeft)
                                minLeft = drawing.Bound.Left;
                            if (drawing.Bound.Right > maxRight)
                                maxRight = drawing.Bound.Right;
                        }
                        return false;
                    });
                    // The middle is the centre of the overall bounds, and each item's bound centre
                    // is moved onto it. Example: bounds 0–20 and 100–140 give a middle of 70, so
                    // the first item moves +60 and the second −50.
                    double middle = minLeft + (maxRight - minLeft) / 2;
                    ItemSelecttion.Foreach((selection) =>
                    {
                        SDrawing sDrawing = selection as SDrawing;
                        if (sDrawing != null)
                        {
                            double disX = middle - GeometryHelper.GetCenter(sDrawing.Bound).X;
                            sDrawing.Move(sDrawing.KeyPoint + new Vector(disX, 0), true, -1);
                        }
                        return false;
                    });
                    DrawSelecttionRectangle();
                }
            }
            else if (menuItem.Header == CoreHelper.Map("垂直居中"))
            {
                if (ItemSelecttion.Count > 1)
                {
                    double minTop = double.MaxValue;
                    double maxBottom = double.MinValue;
                    ItemSelecttion.Foreach((selection) =>
                    {
                        SDrawing drawing = selection as SDrawing;
                        if (drawing != null)
                        {
                            if (drawing.Bound.Top < minTop)
                                minTop = drawing.Bound.Top;
                            if (drawing.Bound.Bottom > maxBottom)
                                maxBottom = drawing.Bound.Bottom;
                        }
                        return false;
                    });
                    // Same as horizontal centring, on Y.
                    double middle = minTop + (maxBottom - minTop) / 2;
                    ItemSelecttion.Foreach((selection) =>
                    {
                        SDrawing sDrawing = selection as SDrawing;
                        if (sDrawing != null)
                        {
                            double disY = middle - GeometryHelper.GetCenter(sDrawing.Bound).Y;
                            sDrawing.Move(sDrawing.KeyPoint + new Vector(0, disY), true, -1);
                        }
                        return false;
                    });
                    DrawSelecttionRectangle();
                }
            }
            else if (menuItem.Header == CoreHelper.Map("水平均分"))
            {
                if (ItemSelecttion.Count > 1)
                {
                    List<SDrawing> sorted = new List<SDrawing>();
                    double minLeft = double.MaxValue;
                    double maxRight = double.MinValue;
                    // sorted holds the SDrawing items ordered by bound-centre X, which sets the
                    // order they are spaced in.
                    sorted = ItemSelecttion.Selections.Where(x => x is SDrawing).Cast<SDrawing>().ToList();
                    sorted = sorted.OrderBy(x => GeometryHelper.GetCenter(x.Bound).X).ToList();
                    ItemSelecttion.Foreach((selection) =>
                    {
                        SDrawing sDrawing = selection as SDrawing;
                        if (sDrawing != null)
                        {
                            if (GeometryHelper.GetCenter(sDrawing.Bound).X < minLeft)
                                minLeft = GeometryHelper.GetCenter(sDrawing.Bound).X;
                            if (GeometryHelper.GetCenter(sDrawing.Bound).X > maxRight)
                                maxRight = GeometryHelper.GetCenter(sDrawing.Bound).X;
                        }
                        return false;
                    });
                    var wid = maxRight - minLeft;
                    // The span runs between the outermost centres, not the outer edges. Count is
                    // above 1 here, so the divisor is at least 1.
                    var avg = wid / (ItemSelecttion.Count - 1);
                    int idx = 0;
                    double firstX = 0;
                    foreach (var item in sorted)
                    {
                        if (idx == 0)/*第一个元素记录其相对X*/
                            firstX = item.KeyPoint.X - minLeft;
                        // Items are spaced by key point, not by centre. Each key point lands at
                        // minLeft + avg·idx + firstX, so the first item stays where it is and the
                        // others keep the first item's offset between key point and centre.
                        // Example: centres 0, 30 and 100, with key points on the centres, give avg
                        // 50 and targets 0, 50 and 100.
                        double expext = minLeft + avg * idx + firstX;
                        double result = expext - item.KeyPoint.X;
                        item.Move(item.KeyPoint + new Vector(result, 0), true, -1);
                        idx++;
                    }
                    DrawSelecttionRectangle();
                }
            }
            else if (menuItem.Header == CoreHelper.Map("垂直均分"))
            {
                if (ItemSelecttion.Count > 1)
                {
                    List<SDrawing> sorted = new List<SDrawing>();
                    double minTop = double.MaxValue;
                    double maxBottom = double.MinValue;
                    sorted = ItemSelecttion.Selections.Where(x => x is SDrawing).Cast<SDrawing>().ToList();
                    sorted = sorted.OrderBy(x => GeometryHelper.GetCenter(x.Bound).Y).ToList();
                    ItemSelecttion.Foreach((selection) =>
                    {
                        SDrawing sDrawing = selection as SDrawing;
                        if (sDrawing != null)
                        {
                            if (GeometryHelper.GetCenter(sDrawing.Bound).Y < minTop)
                                minTop = GeometryHelper.GetCenter(sDrawing.Bound).Y;
                            if (GeometryHelper.GetCenter(sDrawing.Bound).Y > maxBottom)
                                maxBottom = GeometryHelper.GetCenter(sDrawing.Bound).Y;
                        }
                        return false;
                    });
                    // Example: centres 0, 10 and 60 with key points on the centres give avg 30 and
                    // targets 0, 30 and 60.
                    var wid = maxBottom - minTop;
                    var avg = wid / (ItemSelecttion.Count - 1);
                    int idx = 0;
                    double firstY = 0;
                    foreach (var item in sorted)
                    {
                        if (idx == 0)/*第一个元素记录其相对Y*/
                            firstY = item.KeyPoint.Y - minTop;
                        // Same rule on Y. Each key point lands at minTop + avg·idx + firstY, so
                        // the first item stays put and the rest are evenly spaced down to the
                        // lowest centre.
                        double expext = minTop + avg * idx + firstY;
                        double result = expext - item.KeyPoint.Y;
                        // Only Y changes, so each item keeps its horizontal position while being
                        // spaced.
                        item.Move(item.KeyPoint + new Vector(0, result), true, -1);
                        idx++;
                    }
                    DrawSelecttionRectangle();
                }
            }
            else if (menuItem.Header.ToString() == CoreHelper.Map("水平镜像"))
            {
                if (ItemSelecttion.Count > 0)
                {
                        // A single item is mirrored about its own right edge and a group about the
                        // right edge of the selection border. The mirrored result therefore lies
                        // to the right of the original.
                        var right = ItemSelecttion.Count == 1 ?
                            (ItemSelecttion[0] as ISDrawing).Bound.Right :
                            SelectionBorder.Bound.Right;
                    ItemSelecttion.Foreach((sdrawing) =>
                    {
                        
                        ISDrawing isDrawing = sdrawing as ISDrawing;
                        if (isDrawing != null)
                        {
                            IPath iPath = isDrawing as IPath;
                            if (iPath != null)
                            {
                                LineView line = iPath as LineView;
                                if (line != null)
                                {
                                    // Points are reflected about the vertical line x = right, and
                                    // Y is kept. For a point at or left of right, right + |x −
                                    // right| equals 2·right − x. Example: with right = 100, a
                                    // point at x = 70 goes to 130.
                                    var disx = Math.Abs(line.P1.X - right);
                                    line.P1 = new Point(right + disx, line.P1.Y);
                                    disx = Math.Abs(line.P2.X - right);
                                    line.P2 = new Point(right + disx, line.P2.Y);
                                }
                                else
                                {
                                    BezierView bezier = iPath as BezierView;
                                    if (bezier != null)
                                    {
                                        // Both control points are reflected as well as the ends,
                                        // so the curve's shape is mirrored and not only its
                                        // endpoints.
                                        var disx = Math.Abs(bezier.P1.X - right);
                                        bezier.P1 = new Point(right + disx, bezier.P1.Y);
                                        disx = Math.Abs(bezier.P2.X - right);
                                        bezier.P2 = new Point(right + disx, bezier.P2.Y);
                                        disx = Math.Abs(bezier.C1.X - right);
                                        bezier.C1 = new Point(right + disx, bezier.C1.Y);
                                        disx = Math.Abs(bezier.C2.X - right);
                                        bezier.C2 = new Point(right + disx, bezier.C2.Y);
                                    }
                                    else
                                    {
                                        ArcView arc = iPath as ArcView;
                                        if (arc != null)
                                        {
                                            // The arc's centre is reflected along with both ends,
                                            // so radius and sweep are taken from the new
                                            // positions.
                                            var disx = Math.Abs(arc.P1.X - right);
                                            arc.P1 = new Point(right + disx, arc.P1.Y);
                                            disx = Math.Abs(arc.P2.X - right);
                                            arc.P2 = new Point(right + disx, arc.P2.Y);
                                            disx = Math.Abs(arc.Center.X - right);
                                            arc.Center = new Point(right + disx, arc.Center.Y);
                                        }
                                        else
                                        {
                                            PolygonView polygonView = iPath as PolygonView;
                                            if (polygonView != null)
                                            {
                                                // Each polygon segment is tested against all three
                                                // clip types in turn. A segment whose Path is none
                                                // of them keeps its points.
                                                polygonView.Polygons.Foreach((segment) =>
                                                {
                                                    PolygonView.LineClip lineClip =
                                                    segment.Path as PolygonView.LineClip;
                                                    if (lineClip != null)
                                                    {
                                                        var disx = Math.Abs(lineClip.P1.Point.X - right);
                                                        lineClip.P1.Point = new Point(right + disx, lineClip.P1.Point.Y);
                                                        disx = Math.Abs(lineClip.P2.Point.X - right);
                                                        lineClip.P2.Point = new Point(right + disx, lineClip.P2.Point.Y);
                                                    }
                                                    PolygonView.CubicClip cubicClip =
                                                    segment.Path as PolygonView.CubicClip;
                                                    if (cubicClip != null)
                                                    {
                                                        var disx = Math.Abs(cubicClip.P1.Point.X - right);
                                                        cubicClip.P1.Point = new Point(right + disx, cubicClip.P1.Point.Y);
                                                        disx = Math.Abs(cubicClip.P2.Point.X - right);
                                                        cubicClip.P2.Point = new Point(right + disx, cubicClip.P2.Point.Y);
                                                        disx = Math.Abs(cubicClip.C1.Point.X - right);
                                                        cubicClip.C1.Point = new Point(right + disx, cubicClip.C1.Point.Y);
                                                        disx = Math.Abs(cubicClip.C2.Point.X - right);
                                                        cubicClip.C2.Point = new Point(right + disx, cubicClip.C2.Point.Y);
                                                    }
                                                    PolygonView.ArcClip arcClip =
                                                    segment.Path as PolygonView.ArcClip;
                                                    if (arcClip != null)
                                                    {
                                                        var disx = Math.Abs(arcClip.P1.Point.X - right);
                                                        arcClip.P1.Point = new Point(right + disx, arcClip.P1.Point.Y);
                                                        disx = Math.Abs(arcClip.P2.Point.X - right);
                                                        arcClip.P2.Point = new Point(right + disx, arcClip.P2.Point.Y);
                                                        disx = Math.Abs(arcClip.RadiusP.Point.X - right);
                                                        // RadiusP is reflected like the endpoints, so the
                                                        // arc clip keeps its radius point on the mirrored
                                                        // side.
                                                        arcClip.RadiusP.Point = new Point(right + disx, arcClip.RadiusP.Point.Y);
                                                    }
                                                });
                                            }
                                        }
                                    }

                                }
                                // Bounds are recalculated once all points of the path have
                                // changed, because the points were set one at a time. A polygon
                                // then gets a zero-length move to its own key point.
                                isDrawing.CalcBound();
                                PolygonView polygonView1 = iPath as PolygonView;
                                if (polygonView1 != null) polygonView1.Move(
                                    polygonView1.KeyPoint, false, -1);
                                isDrawing.SafeInvalidate();
                            }
                            else
                            {
                                // For items that are not paths, only the key point is mirrored.
                                // The item is moved, not flipped.
                                Point keyPoint = isDrawing.KeyPoint;
                                var disx = Math.Abs(keyPoint.X - right);
                                // Non-path items are moved with true as the second argument, while
                                // the polygon's realignment above passes false.
                                isDrawing.Move(new Point(right + disx, keyPoint.Y), true, -1);
                                isDrawing.CalcBound();
                                isDrawing.SafeInvalidate();
                            }
                        }
                        return false;
                    });
                    // The selection rectangle and border are redrawn because every item may have
                    // moved.
                    DrawSelecttionRectangle();
                    SelectionBorder.Invalidate();
                }
            }
            else if (menuItem.Header.ToString() == CoreHelper.Map("垂直镜像"))
            {
            }
        }
    }
}
