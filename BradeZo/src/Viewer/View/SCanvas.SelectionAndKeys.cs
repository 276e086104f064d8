/*
 * Handles the canvas's keyboard shortcuts and its transforms of a multi-selection, and turns
 * drawings into simpler or combined path shapes. Border_KeyDown records the pressed key in Global,
 * forwards the event to every selected drawing and every global view, then runs one shortcut
 * branch. The multi-selection methods set Global's MultiMove and IgnoreAnalysis flags, skip locked
 * drawings and move, rotate or scale each drawing about the centre of SelecttedRectangle.
 * MultiSelectionsRotate stores each drawing's starting state in TranslateInfo, and Border_KeyUp
 * compares that with the current state, pushes one MultiTransform undo record and clears
 * TranslateInfo. SplitPolygon breaks a polygon into separate line, arc and Bezier items, while
 * PathCollectionCreateFactory joins paths whose ends meet into polygon views.
 */
using Microsoft.CodeAnalysis.FlowAnalysis;
using Modbus;
using Newtonsoft.Json;
using BradeZo.Model;
using BradeZo.Model.Interface;
using BradeZo.Modules.Algorithm;
using BradeZo.Modules.Authority;
using BradeZo.Modules.UndoRedo;
using BradeZo.Items;
using static BradeZo.Items.Cargo;
using static BradeZo.Items.Storage;
using BradeZo.UControl;
using BradeZo.Viewer.View;
using BradeZo.Viewer.View.Controls;
using BradeZo.Viewer.View.Controls.Info;
using QRCoder;
using SkiaSharp.Views.WPF;
using Swashbuckle.AspNetCore.SwaggerGen;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;

using System.IO;
using System.Linq;
using System.Reflection.Metadata;
using System.Runtime.Intrinsics.Arm;
using System.Security;
using System.Security.Cryptography;
using System.Security.Policy;
using System.Security.RightsManagement;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Timers;
using System.Transactions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;

namespace BradeZo.Viewer.View
{
    /// <summary>
    /// SCanvas.xaml 的交互逻辑
    /// </summary>
    public partial class SCanvas : UserControl, INotifyPropertyChanged, ISCanvas
    {
        /// <summary>
        /// 寻找通道线
        /// </summary>
        /// <param name="path"></param>
        /// <param name="enterStation"></param>
        /// <param name="mayBePaths"></param>
        public void SearchPassageway(IPath path, Model.Interface.IStation enterStation, List<IPath> mayBePaths)
        {
            //大于2条进入，退出
            if (enterStation.PathInfos.Count > 2) return;
            //单线路
            if (path.StationInfos.Count == 2)
            {
                // Walks along a chain of simple paths: it goes on only while the station has at
                // most two paths and the current path has exactly two stations, and it takes the
                // single other path at the station. For example, entering station B from path A–B,
                // where B also has path B–C, adds B–C and continues from station C.
                var paths = enterStation.PathInfos.Where(x => x.Path != path).ToList();
                //一条路径
                if (paths.Count == 1)
                {
                    IPath next = paths.FirstOrDefault().Path;
                    // The next station is the end of the next path that is not the station just
                    // entered, so the walk always moves away from where it came from.
                    IWithStationInfo nextStation = next.StationInfos.Where(x => x.StationModel != enterStation).FirstOrDefault();
                    // Elevator paths end the walk, and they are not added to the list.
                    if (!(next is ElevatorPathView))
                    {
                        mayBePaths.Add(next);
                        // Recursion stops when the next path has no station other than the entered
                        // one.
                        if (nextStation != null)
                            SearchPassageway(next, nextStation.StationModel, mayBePaths);
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same walk as SearchPassageway: it stops at stations with more than two
        /// paths, at paths without exactly two stations and at elevator paths, and it appends each
        /// simple path it passes to mayBePaths.
        /// </summary>
        public void SearchPocketLines(IPath path, Model.Interface.IStation enterStation, List<IPath> mayBePaths)
        {
            //大于2条进入，退出
            if (enterStation.PathInfos.Count > 2) return;
            //单线路
            if (path.StationInfos.Count == 2)
            {
                var paths = enterStation.PathInfos.Where(x => x.Path != path).ToList();
                //一条路径
                if (paths.Count == 1)
                {
                    IPath next = paths.FirstOrDefault().Path;
                    // The far end of the next path becomes the station the recursion enters.
                    IWithStationInfo nextStation = next.StationInfos.Where(x => x.StationModel != enterStation).FirstOrDefault();
                    if (!(next is ElevatorPathView))
                    {
                        mayBePaths.Add(next);
                        if (nextStation != null)
                            SearchPocketLines(next, nextStation.StationModel, mayBePaths);
                    }
                }
            }
        }


        /// <summary>
        /// 多选鼠标抬起
        /// </summary>
        public void MultiSelecttedMouseUp()
        {
            // The flags are set before any drawing is touched, so code that reads them sees a
            // multi-selection change in progress for the whole loop.
            Global.Instance.MultiMove = true;
            Global.Instance.IgnoreAnalysis = true;
            // Returning false from the callback lets Foreach go on to the next drawing, and locked
            // drawings are passed over without being notified.
            ItemSelecttion.Foreach(drawing =>
            {
                var item = (SDrawing)drawing;
                if (item.GetIsLock()) return false;
                item.MultiMouseUp();
                return false;
            });
            // Once each drawing has finished its mouse-up handling, the selection rectangle is
            // rebuilt from their new bounds.
            DrawSelecttionRectangle();
        }
        /// <summary>
        /// 多选时移动图形
        /// </summary>
        /// <param name="vector"></param>
        public void MoveMultiSelectted(Vector vector)
        {
            Global.Instance.MultiMove = true;
            Global.Instance.IgnoreAnalysis = true;

            ItemSelecttion.Foreach(drawing =>
            {
                var item = (SDrawing)drawing;
                if (item.GetIsLock()) return false;
                // Every drawing is moved with the same reference point, the centre of the current
                // selection rectangle, so the selected items keep their positions relative to each
                // other.
                item.MultiMove(DrawingAsset.GetCenter(SelecttedRectangle).ToPoint(), vector);
                return false;
            });
            // The selection border and the global view are redrawn after the loop, so each frame
            // shows the whole group already moved.
            SelectionBorder.Invalidate();
            Global.Instance.Invalidate();
        }
        /// <summary>
        /// 多选旋转变换
        /// </summary>
        /// <param name="radian"></param>
        public void RotateMultiSelectted(double radian)
        {
            Global.Instance.MultiMove = true;
            Global.Instance.IgnoreAnalysis = true;

            ItemSelecttion.Foreach(drawing =>
            {
                var item = (SDrawing)drawing;
                if (item.GetIsLock()) return false;
                // Rotating about the centre of the shared rectangle, and not about each item's own
                // centre, turns the group as one rigid shape.
                item.MultiRotate(DrawingAsset.GetCenter(SelecttedRectangle).ToPoint(), radian);
                return false;
            });
        }
        /// <summary>
        /// 多选缩放变换
        /// </summary>
        /// <param name="size"></param>
        public void ResizeMultiSelectted(Size size)
        {
            Global.Instance.MultiMove = true;
            Global.Instance.IgnoreAnalysis = true;

            // The scale factors compare the new size with the rectangle from before the resize.
            // For example, a width going from 100 to 200 gives xscale 2. A previous width of zero
            // makes the double division give an infinite or NaN factor.
            var xscale = size.Width / Prev_SelecttedRectangle.Width;
            var yscale = size.Height / Prev_SelecttedRectangle.Height;
            ItemSelecttion.Foreach(drawing =>
            {
                var item = (SDrawing)drawing;
                if (item.GetIsLock()) return false;
                // Each drawing is scaled about the selection centre, so a factor of 2 also doubles
                // its distance from that centre.
                item.MultiResize(DrawingAsset.GetCenter(SelecttedRectangle).ToPoint(), xscale, yscale);
                return false;
            });
            SelectionBorder.Invalidate();
        }
        /// <summary>
        /// 多选旋转
        /// </summary>
        /// <param name="radian"></param>
        public void MultiSelectionsRotate(double radian)
        {
            Global.Instance.MultiMove = true;
            Global.Instance.IgnoreAnalysis = true;
            if (ItemSelecttion.Count > 0)
            {
                // TranslateInfo is created only when it is null, so repeated rotations before the
                // key is released keep the states recorded at the first step, and one undo record
                // then covers the whole gesture. Locked drawings are not recorded.
                if (TranslateInfo == null)
                {
                    TranslateInfo = new MultiTranslateInfo();
                    ItemSelecttion.Foreach(drawing =>
                    {
                        var item = (SDrawing)drawing;
                        if (item.GetIsLock()) return false;
                        TranslateInfo.AddOrigin(item, item.KeyPoint, item.Radian, item.Size, item.KeyInfo);
                        return false;
                    });
                }
            }
            // A single selected drawing gets no group rotation here, though its origin may already
            // have been recorded above.
            if (ItemSelecttion.Count > 1)
            {
                RecordSelecttedRectangleCenter = DrawingAsset.GetCenter(SelecttedRectangle).ToPoint();
                var rotate = radian;
                // Only the change from the previous angle is applied, because the drawings already
                // carry the earlier rotations.
                var radianExclude = rotate - GeometryHelper.RadianStd(RotateSelecttion);
                // Adding π, wrapping by 2π and subtracting π brings the change into the range −π
                // to π. With Mod wrapping into 0..2π, a change of 3π/2 becomes −π/2, so the turn
                // takes the shorter direction.
                radianExclude = CoreHelper.Mod(radianExclude + Math.PI, (2 * Math.PI)) - Math.PI;
                RotateSelecttion = rotate;
                // Map analysis is switched off for the rotate-and-recentre steps and switched back
                // on after the drawings have been moved back.
                Global.Instance.StopMapAnalysis = true;
                RotateMultiSelectted(radianExclude);
                // After rotation the rectangle is rebuilt from the new bounds, and its centre can
                // drift away from the centre recorded before the rotation.
                DrawSelecttionRectangle();
                var center = DrawingAsset.GetCenter(SelecttedRectangle).ToPoint();
                // The vector points from the new centre back to the recorded one. The rectangle,
                // the border and every unlocked drawing are shifted by it, so the group turns in
                // place.
                var vector = RecordSelecttedRectangleCenter - center;
                SelecttedRectangle = DrawingAsset.RectMove(SelecttedRectangle, vector);
                SelectionBorder.Center = DrawingAsset.GetCenter(SelecttedRectangle).ToPoint();
                SelectionBorder.Size = SelecttedRectangle.Size.ToSize();
                ItemSelecttion.Foreach(drawing =>
                {
                    var item = (SDrawing)drawing;
                    if (item.GetIsLock()) return false;
                    item.MultiMove(RecordSelecttedRectangleCenter, vector);
                    return false;
                });
                Global.Instance.StopMapAnalysis = false;
                SelectionBorder.Invalidate();
            }
        }
        /// <summary>
        /// Set from outside this code. Nothing shown here reads it.
        /// </summary>
        public MoveCargoType MoveCargo { get; set; }

        /// <summary>
        /// Holds the state of the U-key navigation: key down starts it in GoTo mode, and releasing
        /// U hides the quick-operate prompt and clears it.
        /// </summary>
        public UKeyNavigateType UKeyNavigate { get; set; }

        private void Border_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.U)
            {
                HideQuickOperate();
                UKeyNavigate.Clear();
            }
            // Resetting the key in Global lets other code see that no key is held any more.
            Global.Instance.KeyPressed = Key.None;
            if (TranslateInfo != null)
            {
                // A drawing counts as changed if its key point moved beyond a tolerance of 1, or
                // if its radian, its size or its key info differs from the recorded origin. Only
                // changed drawings get a current state in the undo record.
                foreach (var origin in TranslateInfo.Origins)
                {
                    var drawing = origin.Item1;
                    if (!(drawing.KeyPoint.PointEquals(origin.Item2, 1) && drawing.Radian == origin.Item3 && drawing.Size == origin.Item4) || drawing.KeyInfoChanged(origin.Item2))
                    {
                        TranslateInfo.AddCurrent(drawing, drawing.KeyPoint, drawing.Radian, drawing.Size, drawing.KeyInfo);
                    }
                }
                // The undo record is added even when no drawing changed, because it holds
                // TranslateInfo whatever its current list contains.
                var info = new UnRedo.UnRedoInfo
                {
                    Action = UnRedo.ActionType.MultiTransform,
                    Object = TranslateInfo,
                };
                try
                {
                    // If no mapping exists for the action, FirstOrDefault yields null and reading
                    // name.name throws. The empty catch then stops only the log line, and the undo
                    // record is still added.
                    var name = UnRedo.IntervalInfo.ActionTypeMapping.Where(x => x.Item1 == info.Action).Select(x => new { name = x.Item2, x.Item3 }).FirstOrDefault();
                    var list = string.Format("操作记录 : {0} {1}", name.name, string.Join(",", TranslateInfo.Currents.Select(x => x.Item1?.ToString())));
                    SLogHelper.SLogCreate(list, SLogTypeEnum.Info, SLogSourceEnum.UI);
                }
                catch { }
                UnRedo.Instance.IntervalInfosAdd(
                    info);
                // Clearing TranslateInfo lets the next rotation gesture record fresh origins.
                TranslateInfo = null;
            }
        }

        private void Border_KeyDown(object sender, KeyEventArgs e)
        {
            // The key is stored in Global first, and selected drawings and global views then get
            // the event, so they can set Handled before the shortcuts below run.
            Global.Instance.KeyPressed = e.Key;
            ItemSelecttion.Foreach(drawing =>
            {
                var item = drawing as ISDrawing;
                if (item != null)
                {
                    item.OnKeyDown(e);
                }
                return false;
            });
            Global.Instance.GlobalViewsForeach(view =>
            {
                view.OnKeyDown(e);
                return false;
            });

            // When a drawing or view handled the key, the selection rectangle is rebuilt to match
            // any change they made.
            if (e.Handled)
                DrawSelecttionRectangle();
            if (e.Key == Key.Delete)
            {
                // With the authority check passed, every selected drawing is deleted and the
                // selection is emptied, so no deleted drawing stays selected.
                if (Global.Instance.AuthorityAccess(MainOperateEnum.MapOperate, AuthorityOperateEnum.Delete,true))
                {

                    ItemSelecttion.Foreach(drawing =>
                    {
                        if (drawing is SDrawing item) item.Delete();
                        return false;
                    });
                    ItemSelecttion.Clear();

                }
            }
            else if (e.Key == Key.U)
            {
                if (Global.Instance.AuthorityAccess(MainOperateEnum.Task, AuthorityOperateEnum.Create,true))
                {
                    // The prompt asks for an AGV while none is chosen yet, and for the target
                    // station once one is set. Both cases start navigation in GoTo mode.
                    if (string.IsNullOrEmpty(UKeyNavigate.Agv))
                        LongTimeQuickoOperate(new List<string> { "U" }, CoreHelper.Map("请选择需要导航的Agv"));
                    else
                        LongTimeQuickoOperate(new List<string> { "U" }, CoreHelper.Map("请选择需要导航的目标站点"));
                    UKeyNavigate.OperatorType = UKeyNavigateType.OperatorTypeEnum.GoTo;
                    UKeyNavigate.Start = true;
                }
            }
            else if (e.Key == Key.Enter)
            {
                // Enter passes the input box text to the drawing being created, and does nothing
                // when no drawing is in progress.
                if (DrawingItem != null)
                {
                    InputDrawInfo(this.CanvasDrawInfoInput.Text);
                }
            }
            else if (e.Key == Key.Space)
            {
                if (Global.Instance.AuthorityAccess(MainOperateEnum.MapOperate, AuthorityOperateEnum.Modify,true))
                {
                    // Each press adds a quarter turn to the running angle. MultiSelectionsRotate
                    // applies only the change from the last angle, so each press turns the
                    // selection by a further 90 degrees.
                    multiRadian += Math.PI / 2;
                    MultiSelectionsRotate(multiRadian);
                }
            }
            else if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.A)
            {
                // Without an editor-object network, select-all takes every item on the current
                // layer from the current network and from the additional network if there is one.
                // Otherwise it takes only the layer's children that belong to the editor-object
                // network.
                if (Global.Instance.AgvMapEditorObjectNetWork == null)
                {
                    var networks = new List<INetwork>();
                    networks.Add(Global.Instance.CurrentNetwork);
                    if (Global.Instance.CurrentAdditionNetwork != null)
                        networks.Add(Global.Instance.CurrentAdditionNetwork);
                    var drawings = new List<ISDrawing>();
                    foreach (var nw in networks)
                    {
                        nw.Items.Foreach(item =>
                        {
                            if (item.View.Layer == Global.Instance.CurrentLayer)
                                drawings.Add(item.View);
                        });
                    }
                    this.ItemSelecttion.AddRange(drawings);
                    DrawSelecttionRectangle();
                }
                else
                {
                    foreach (var item in Global.Instance.CurrentLayer.Children)
                    {
                        if (item.Model.Network != Global.Instance.AgvMapEditorObjectNetWork) continue;
                        this.ItemSelecttion.Add(item);
                    }
                    DrawSelecttionRectangle();
                }
            }
            else if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.Z)
            {
                if (Global.Instance.AuthorityAccess(MainOperateEnum.MapOperate, AuthorityOperateEnum.Modify,true))
                {
                    UnRedo.Instance.Undo();
                }
            }
            else if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.Y)
            {
                if (Global.Instance.AuthorityAccess(MainOperateEnum.MapOperate, AuthorityOperateEnum.Modify,true))
                {
                    UnRedo.Instance.Redo();
                }
            }
            else if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.C)
            {
                if (Global.Instance.AuthorityAccess(MainOperateEnum.MapOperate, AuthorityOperateEnum.Modify,true))
                {
                    // The copy list is cleared and refilled under a lock. Locked drawings are left
                    // out, and copying with nothing selected leaves the list empty.
                    lock (lockCopiesDrawings)
                    {
                        CopiesDrawings.Clear();
                        if (ItemSelecttion.Count > 0)
                        {
                            ItemSelecttion.Foreach(selection =>
                            {
                                if (selection is ISDrawing drawing)
                                {
                                    if (!drawing.GetIsLock())
                                        CopiesDrawings.Add(drawing);
                                }
                                return false;
                            });
                        }
                    }
                }
            }
            else if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.V)
            {
                if (Global.Instance.AuthorityAccess(MainOperateEnum.MapOperate, AuthorityOperateEnum.Modify,true))
                {
                    lock (lockCopiesDrawings)
                    {
                        if (CopiesDrawings.Count > 0)
                        {
                            // Global drawing is paused while each copied drawing that is neither
                            // deleted nor locked is cloned, then it is resumed.
                            Global.Instance.StopDrawing = true;
                            foreach (var item in CopiesDrawings)
                            {
                                if (item.DeleteFlag || item.GetIsLock()) continue;
                                var newDrawing = item.Clone();
                            }
                            Global.Instance.StopDrawing = false;
                        }
                    }
                }
            }
            else if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift && e.Key == Key.G)
            {
                if (Global.Instance.AuthorityAccess(MainOperateEnum.MapOperate, AuthorityOperateEnum.Modify,true))
                {
                    if (this.ItemSelecttion.Count == 1 && this.ItemSelecttion[0] is SGroupView sg)
                    {
                        UnMergeItems(sg);
                    }
                }
            }
            else if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.G)
            {
                if (Global.Instance.AuthorityAccess(MainOperateEnum.MapOperate, AuthorityOperateEnum.Modify,true))
                {
                    // Grouping needs at least two selected drawings.
                    if (this.ItemSelecttion.Count > 1)
                    {
                        MergeItems();
                    }
                }
            }
            // With Alt held the event is marked handled, so it is not routed further.
            if ((Keyboard.Modifiers & ModifierKeys.Alt) == ModifierKeys.Alt) e.Handled = true;
        }

        #region 绘画项

        public void SetCanvasDrawingItemInfo(SDrawingInfo info, object? sender = null, RoutedEventArgs? e = null)
        {
            // Any global view still being created is deleted first. The click event is then
            // invoked, so the caller has to make sure ClickEvent is not null, as Btn_Click does.
            if (CurrentCreateGlobalView != null) CurrentCreateGlobalView.Delete();
            info.ClickEvent.Invoke(sender, e);
            DrawingItemInfo = info;
            if (Global.Canvas.DrawingItemInfo != null)
            {
                var paras = Global.Canvas.DrawingItemInfo.ParaCreations;
                // The first parameter's description becomes the prompt text, and the input box
                // gets focus, so the user can type values that Enter or the button then send to
                // the drawing.
                Global.Canvas.CanvasDrawInfoText = paras.FirstOrDefault?.Description;
            }
            this.CanvasDrawInfoInput.Focus();
            this.Cursor = System.Windows.Input.Cursors.Cross;
        }

        private void Btn_Click(object sender, RoutedEventArgs e)
        {
            var btn = (FButton)sender;
            // Only buttons whose Tag holds drawing info continue, and they still need create
            // authority and a click event.
            var info = btn.Tag as SDrawingInfo;
            if (info == null) return;
            if (!Global.Instance.AuthorityAccess(MainOperateEnum.MapOperate, AuthorityOperateEnum.Create,true)) return;
            if (info.ClickEvent != null)
            {
                SetCanvasDrawingItemInfo(info);
            }
        }

        private void CanvasDrawInfoInput_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        public void InputDrawInfo(string input)
        {
            // Input is passed to the current drawing's parameter handler. With no drawing or view
            // it does nothing, and focus returns to the input box so typing can go on.
            DrawingItem?.View?.ParaAction(input);
            this.CanvasDrawInfoInput.Focus();
        }

        private void CanvasDrawInfo_Click(object sender, RoutedEventArgs e)
        {
            InputDrawInfo(this.CanvasDrawInfoInput.Text);
        }

        public void ShowSelections()
        {
            // The editor-object network, when set, takes the place of the current and additional
            // networks, so only its items are made visible again.
            var networks = new List<INetwork>();
            if (Global.Instance.AgvMapEditorObjectNetWork != null)
                networks.Add(Global.Instance.AgvMapEditorObjectNetWork);
            else
            {
                networks.Add(Global.Instance.CurrentNetwork);
                if (Global.Instance.CurrentAdditionNetwork != null)
                    networks.Add(Global.Instance.CurrentAdditionNetwork);
            }
            foreach (var nw in networks)
            {
                nw.Items.Foreach(item =>
                {
                    ISDrawing drawing = item.View;
                    drawing.Visible = true;
                    return false;
                });
            }
            SLogHelper.SLogCreate("显示隐藏的元素", SLogTypeEnum.Info, SLogSourceEnum.UI);
        }

        public void HideSelections()
        {
            if (this.ItemSelecttion.Count > 0)
            {
                // The selection is copied to a list before the loop, so changing visibility cannot
                // disturb the collection being walked.
                var items = this.ItemSelecttion.Selections.ToList();
                foreach (var selection in items)
                {
                    if (selection is ISDrawing drawing)
                    {
                        // Drawings inside a group are left visible, so a group cannot be partly
                        // hidden.
                        if (drawing.IsInGroup)
                        {
                            continue;
                        }
                        drawing.Visible = false;
                        drawing.Invalidate();
                    }
                }
                // Names are logged only for fewer than 32 selected items, which keeps the log line
                // short for large selections.
                if (this.ItemSelecttion.Selections?.Count < 32)
                    SLogHelper.SLogCreate($"隐藏了一些元素: {string.Join(",", this.ItemSelecttion.Selections.Select(x => (x as ISDrawing).ToString()))}", SLogTypeEnum.Info, SLogSourceEnum.UI);
                else
                    SLogHelper.SLogCreate($"隐藏了一些元素: ...", SLogTypeEnum.Info, SLogSourceEnum.UI);
            }
            DrawSelecttionRectangle();
        }

        public bool SelectionsIs<T>()
        {
            // An empty selection gives false. Otherwise the callback returns true at the first
            // drawing that is not a T, and diff carries the result. For example, two lines and one
            // arc checked for a line type give false.
            if (this.ItemSelecttion.Count == 0) return false;
            var diff = false;
            this.ItemSelecttion.Foreach(drawing =>
            {
                if (!(drawing is T))
                {
                    diff = true;
                    return true;
                }
                return false;
            });
            return !diff;
        }
        public void ShowCommuMonitor()
        {
            // The monitor opens only for exactly one selected drawing whose model, cast to Item,
            // has at least one communication entry.
            if (this.ItemSelecttion.Count == 1 && this.ItemSelecttion[0] is SDrawing sd)
            {
                var vehicle = sd.Model as Item;
                if (vehicle.Commus.Count > 0)
                {
                    CommuMonitorViewer commuMonitorViewer = new CommuMonitorViewer(vehicle);
                    commuMonitorViewer.Show();
                }
            }
        }

        public static IList<SDrawing> SplitPolygon(PolygonView polygon)

        {
            if (polygon.Polygons.Polygons.Count == 0) return null;
            // New pieces go into the editor-object network when it is set, and into the polygon's
            // own network otherwise. They are always added to the current layer.
            var network = Global.Instance.AgvMapEditorObjectNetWork == null ? polygon.Model.Network : Global.Instance.AgvMapEditorObjectNetWork;
            polygon.Polygons.Foreach(a =>
            {
                var clip = a.Path;
                // Each clip becomes a standalone item of the matching kind: a line keeps its two
                // endpoints, an arc also keeps its radius and centre, and a cubic clip becomes a
                // Bezier with both control points. Bounds are recalculated before the item is
                // added.
                if (clip is PolygonView.LineClip lineClip)
                {
                    var item = new BradeZo.Items.Line();
                    var lineView = item.View as LineView;
                    lineView.P1 = lineClip.P1.Point;
                    lineView.P2 = lineClip.P2.Point;
                    lineView.CalcBound();
                    Global.Instance.AddItems(item, Global.Instance.CurrentLayer, network);
                }
                else if (clip is PolygonView.ArcClip arcLip)
                {
                    var item = new BradeZo.Items.Arc();
                    var arcView = item.View as ArcView;
                    arcView.P1 = arcLip.P1.Point;
                    arcView.P2 = arcLip.P2.Point;
                    arcView.Radius = arcLip.Radius;
                    arcView.Center = arcLip.Center;
                    arcView.CalcBound();
                    Global.Instance.AddItems(item, Global.Instance.CurrentLayer, network);
                }
                else if (clip is PolygonView.CubicClip cubicClip)
                {
                    var item = new BradeZo.Items.Bezier();
                    var bezierView = item.View as BezierView;
                    bezierView.P1 = cubicClip.P1.Point;
                    bezierView.P2 = cubicClip.P2.Point;
                    bezierView.C1 = cubicClip.C1.Point;
                    bezierView.C2 = cubicClip.C2.Point;
                    bezierView.CalcBound();
                    Global.Instance.AddItems(item, Global.Instance.CurrentLayer, network);
                }
            });
            return null;
        }
        /// <summary>
        /// 把多段线转换为线段、圆弧和曲线的组合
        /// </summary>
        /// <param name="drawings"></param>
        public static void SplitPathFactory(IList<ISDrawing> drawings)
        {
            foreach (var drawing in drawings)
            {
                if (drawing is PolygonView polygon)
                {
                    // The polygon is deleted only after its pieces have been added, so its shape
                    // stays on the map as separate items.
                    IList<SDrawing> s = SplitPolygon(polygon);
                    polygon.Delete(false);
                }
            }
        }

        #endregion

        /// <summary>
        /// Set from outside this code. Nothing shown here reads it.
        /// </summary>
        public StorageUnit PairStorageUnit
        {
            get;
            set;
        }

        public static List<PolygonView> PathCollectionCreateFactory(IList<ISDrawing> drawings)
        {
            var ret = new List<PolygonView>();
            // A null or empty input gives an empty list, never null. Drawings that are not paths
            // are ignored.
            if (drawings == null || drawings.Count == 0) return ret;

            var paths = drawings.OfType<IPath>().ToList();
            PathRelation pr = new PathRelation();
            // Every ordered pair is checked, so a meeting point is recorded from both sides. For
            // example, when A's end meets B's start, the pair (A, B) gets ES and the pair (B, A)
            // gets SE.
            for (int i = 0; i < paths.Count; i++)
            {
                for (int j = 0; j < paths.Count; j++)
                {
                    var path1 = paths[i];
                    var path2 = paths[j];
                    if (path2 == path1 || path2 == null) continue;
                    if (path2 == null) continue;
                    // The cheap bounds test runs first, so endpoint comparisons happen only for
                    // paths whose bounding boxes overlap.
                    if (!path1.Bound.IntersectsWith(path2.Bound)) continue;

                    // Endpoints are compared with a tolerance of 3. The continue after each match
                    // means a pair records only the first case that fits, checked in the order SS,
                    // SE, ES, EE.
                    if (path1.GetStartPoint().PointEquals(path2.GetStartPoint(), 3))
                    {
                        pr.Add(path1, PathRelation.ConnType.SS, path2);
                        continue;
                    }
                    if (path1.GetStartPoint().PointEquals(path2.GetEndPoint(), 3))
                    {
                        pr.Add(path1, PathRelation.ConnType.SE, path2);
                        continue;
                    }
                    if (path1.GetEndPoint().PointEquals(path2.GetStartPoint(), 3))
                    {
                        pr.Add(path1, PathRelation.ConnType.ES, path2);
                        continue;
                    }
                    if (path1.GetEndPoint().PointEquals(path2.GetEndPoint(), 3))
                    {
                        pr.Add(path1, PathRelation.ConnType.EE, path2);
                        continue;
                    }
                }
            }
            // The recorded connections are put together into chains, and each chain is turned into
            // a polygon view. Chains that produce no polygon are dropped, and a null chain list
            // gives an empty result.
            var chains = pr.GetChain();
            if (chains != null)
            {
                foreach (var chain in chains)
                {
                    var polygon = chain.GeneratePolygonView();
                    if (polygon != null)
                        ret.Add(polygon);
                }
                return ret;
            }
            else
            {
                return ret;
            }
        }
    }
}
