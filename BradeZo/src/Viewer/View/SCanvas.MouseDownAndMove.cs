/*
 * Handles the canvas's mouse presses and moves: it starts, advances and finishes item drawing,
 * selects items by click, Ctrl-click or a Shift rubber band, and opens the context menu or ends
 * drawing on a right press. It also pans the view on a right-button drag, drags item handlers with
 * point snapping and edge scrolling, and places the view offset. OnMouseDown records the press
 * state (mouseDown, mouseRightDown, hitInfo, hitItemFlag, multiSelect, DrawingItem and the press
 * positions), and OnMouseMove reads that state to choose one path per move. A press must come
 * before the moves it governs.
 */
using BradeZo.Items;
using BradeZo.Model;
using BradeZo.Viewer.View.Controls;
using SkiaSharp.Views.WPF;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

namespace BradeZo.Viewer.View
{
    public partial class SCanvas : UserControl, INotifyPropertyChanged, ISCanvas, IComponentConnector
    {
        #region 绘制
        /// <summary>
        /// 删除正在绘制对象
        /// </summary>
        public void DeleteDrawingItem(SDrawing drawing)
        {
            // Drawing mode is always cleared here, even for a null argument; only the removal of
            // the item itself depends on drawing being non-null.
            mainBorder.Focus();
            DrawingItemInfo = null;
            CanvasDrawInfoText = "";
            DrawingItem = null;
            Cursor = Cursors.Arrow;
            if (drawing == null)
                return;

            drawing.Delete(false);
        }
        #endregion
        /// <summary>
        /// 鼠标著上放下
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            Point position;
            if (MouseDownRightGesture.Matches(this, e))
            {
                mouseRightDown = true;
                // One assignment sets the press origin, the pan reference and MouseDownPoint
                // together, so a pan that follows measures its deltas from this press.
                position = _originScreenCoordPosition = _previousMouseScreenPos = e.GetPosition(this);
                MouseDownPoint = position;
                // The selected border is tested in view coordinates and the item hit test in
                // screen coordinates. A press inside the border counts as a hit with no item or
                // handler.
                hitInfo_RightClick = HitTestSelecttedBorder(TransPointToView(position)) 
                    ? new Tuple<bool, IRenderThing, Handler>(true, null, null) 
                    : HitTest(position, HitTestMouseMode.MouseRightDown, e.ClickCount == 1 ? HitTestMouseClickCount.One : HitTestMouseClickCount.Double, e);
                // flag is false, which opens the menu, only when the press hit something while not
                // drawing, and either the single selected item is the one that was hit or more
                // than one item is selected. Any other right press ends the current drawing step
                // or cancels a pending global view instead.
                var flag = !(hitInfo_RightClick.Item1 && !IsDrawing) || !((object)ItemSelecttion?.Selections?.FirstOrDefault() == hitInfo_RightClick.Item2 && ItemSelecttion?.Selections?.Count == 1 || ItemSelecttion?.Selections?.Count > 1);
                if (!flag)
                    CreateMenu();
                else
                {
                    if (DrawingItemInfo != null)
                    {
                        if (DrawingItem != null)
                        {
                            // An unfinished polygon is closed and kept by Finished. Any other
                            // unfinished item has its view deleted.
                            if (DrawingItem.View is PolygonView polygonView)
                            {
                                polygonView.Finished();
                            }
                            else
                                DrawingItem.View.Delete();
                            DrawingItem = null;
                            if (Global.Canvas.DrawingItemInfo != null)
                            {
                                var paraCreations = Global.Canvas.DrawingItemInfo.ParaCreations;
                                Global.Canvas.CanvasDrawInfoText = paraCreations.FirstOrDefault?.Description;
                            }

                            // When the item type is not set to AllowShow, drawing mode ends after
                            // one item. Otherwise the canvas stays ready to draw the next item of
                            // the same type.
                            if (!Global.Canvas.DrawingItemInfo.AllowShow)
                            {
                                mainBorder.Focus();
                                DrawingItemInfo = null;
                                CanvasDrawInfoText = "";
                                Cursor = Cursors.Arrow;
                            }
                        }
                        else
                        {
                            mainBorder.Focus();
                            DrawingItemInfo = null;
                            CanvasDrawInfoText = "";
                            Cursor = Cursors.Arrow;
                        }
                    }
                    // A global view still being placed is discarded on any right press that does
                    // not open the menu. This runs whether or not drawing mode was active.
                    if (CurrentCreateGlobalView != null)
                    {
                        CurrentCreateGlobalView.Delete();
                        CurrentCreateGlobalView = null;
                        mainBorder.Focus();
                        Cursor = Cursors.Arrow;
                    }
                }
            }

            // Because && binds before ||, this block runs when neither the drag nor the double-click
            // gesture matches (Shift and Ctrl presses included), or whenever the Alt gesture matches.
            if (!StartDragGesture.Matches(this, e) &&
                !MouseDoubleDownGesture.Matches(this, e) || MouseDownWithAltGesture.Matches(this, e))
            {
                // A single selected item that belongs to neither the current nor the addition
                // network is dropped, and the earlier hit state is reset, before the new hit test
                // runs.
                if (ItemSelecttion?.Count == 1)
                {
                    var selected = ItemSelecttion.Selections.FirstOrDefault() as ISDrawing;
                    if ((object)selected.Model.Network != Global.Instance.CurrentNetwork &&
                        (object)selected.Model.Network != Global.Instance.CurrentAdditionNetwork)
                    {
                        hitInfo = null;
                        hitItemFlag = false;
                        ItemSelecttion.Clear();
                    }
                }

                // mouseDown and the press positions are read by OnMouseMove to decide between
                // starting a drag, moving handlers and panning.
                mouseDown = true;
                position = _originScreenCoordPosition = _previousMouseScreenPos = e.GetPosition(this);
                MouseDownPoint = position;

                //resolve the hit test here
                //this is the best place to handle point selection
                hitInfo = HitTest(_originScreenCoordPosition, HitTestMouseMode.MouseDown, e.ClickCount == 1 ? HitTestMouseClickCount.One : HitTestMouseClickCount.Double, e);

                //while drawing, can not select other items
                if (IsDrawing)
                {
                    Point drawPoint;
                    drawPoint = default;
                    Point mouseDownPoint = TransPointToView(MouseDownPoint);
                    drawPoint = mouseDownPoint;
                    // The earlier values of drawPoint are overwritten here. AttachPointCalc takes
                    // the screen point and returns a point that may be snapped, which is then
                    // converted to view coordinates.
                    drawPoint = Global.AttachPointCalc(null, MouseDownPoint, out var isAttach, out var attachPoint);
                    if (isAttach)
                        AttachPointPosition = attachPoint;
                    else
                        AttachPointPosition = new Point(double.MinValue, double.MinValue);
                    drawPoint = TransPointToView(drawPoint);
                    bool walkable = true;
                    if (DrawingItem == null)
                    {
                        // The first press of a drawing creates the item from
                        // DrawingItemInfo.ItemType by its parameterless constructor, places its
                        // first point and selects it.
                        DrawingItem = Activator.CreateInstance(DrawingItemInfo.ItemType) as Item;
                        DrawingItem.View.Create(drawPoint, walkable);
                        ItemSelecttion.Set(DrawingItem.View);
                    }
                    else if (DrawingItem.View.NextStep(drawPoint))
                    {
                        // NextStep returning true means this press completed the item. It is then
                        // recorded as an Add for undo, and DrawingItem is cleared so the next
                        // press starts a new item with the first creation hint.
                        Modules.UndoRedo.UnRedo.UnRedoInfo unRedoInfo = new Modules.UndoRedo.UnRedo.UnRedoInfo()
                        {
                            Action = Modules.UndoRedo.UnRedo.ActionType.Add,
                            Object = DrawingItem.View
                        };

                        // Building or writing the log entry may fail, for example when no mapping
                        // matches the action. Any failure is swallowed so the undo record below is
                        // still added.
                        try
                        {
                            var action = Modules.UndoRedo.UnRedo.IntervalInfo.ActionTypeMapping.Where(x => x.Item1 == unRedoInfo.Action)
                                            .Select(x => new { name = x.Item2, name_en = x.Item3 }).FirstOrDefault();
                            var str = string.Format("操作记录 : {0} {1}", action.name, DrawingItem.View.ToString());
                            SLogHelper.SLogCreate(str, SLogTypeEnum.Info, SLogSourceEnum.UI);
                        }
                        catch
                        {
                        }

                        Modules.UndoRedo.UnRedo.Instance.IntervalInfosAdd(unRedoInfo);
                        DrawingItem = null;
                        if (Global.Canvas.DrawingItemInfo != null)
                        {
                            var paraCreations = Global.Canvas.DrawingItemInfo.ParaCreations;
                            Global.Canvas.CanvasDrawInfoText = paraCreations.FirstOrDefault?.Description;
                        }
                    }
                    else
                    {
                        if (Global.Canvas.DrawingItemInfo != null)
                        {
                            var paraCreations = Global.Canvas.DrawingItemInfo.ParaCreations;
                            // The hint shown for an unfinished item is picked by its DrawingStep
                            // and ParaStep, so each point of a multi-step item gets its own
                            // description.
                            Global.Canvas.CanvasDrawInfoText = paraCreations[DrawingItem.View.DrawingStep, DrawingItem.View.ParaStep]?.Description;
                        }

                    }
                }
                else
                {
                    this.mainBorder.Focus();
                    if (hitInfo.Item1)
                    {
                        // hitItemFlag stops OnMouseMove from raising DragStart or panning while a
                        // hit item is being handled.
                        hitItemFlag = true;
                        if (hitInfo.Item2 is ISDrawing sDrawing)
                        {
                            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                            {
                                // Ctrl adds the item when it is ungrouped and unlocked, or when
                                // more than one item is already selected and none of them is
                                // locked. Otherwise the Ctrl-press leaves the selection as it is.
                                if ((!sDrawing.IsInGroup && !sDrawing.GetIsLock()) || (ItemSelecttion.Count > 1 && ItemSelecttion.ToDrawingList.Where(x => x.GetIsLock()).Count() == 0))
                                {
                                    ItemSelecttion.Add(sDrawing);
                                    DrawSelecttionRectangle();
                                }
                            }
                            else
                            {
                                // Without Ctrl, the hit item replaces the whole selection.
                                ItemSelecttion.Set(sDrawing);
                            }
                        }
                    }
                    else if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
                    {
                        // Shift on an empty spot starts a rubber-band selection anchored at the
                        // press point. OnMouseMove then stretches the band.
                        multiSelect = true;
                        multiSelectStartPoint = MouseDownPoint.ToSKPoint();
                    }
                }

                //set focus to the map border: its KeyDown/KeyUp handlers serve keyboard events
                mainBorder.Focus();
                // Capturing the mouse keeps move events coming while the button is held, even
                // outside the control.
                this.CaptureMouse();
                // A pending storage pairing is completed by the next press. If the first selected
                // item is a station, its Mark becomes RelateSta. The parent view is repainted,
                // HitTestEnable is set to 0 and the pending unit is cleared, so the pairing is
                // used once.
                if (PairStorageUnit != null)
                {
                    if (ItemSelecttion[0] is StationView sd)
                    {
                        PairStorageUnit.RelateSta = (sd.Model as Station).Mark;
                    }
                    PairStorageUnit.Parent.View.SafeInvalidate();
                    PairStorageUnit.Parent.View.HitTestEnable = 0;
                    PairStorageUnit = null;
                }

            }
        }

        public void SetDrawOffset(Point point)
        {
            Point destina = point;
            Point delta = DrawingAsset.ConvertPointReturnPoint(destina);
            // The offset puts the given point at the control's centre. For example, a converted
            // point of (300, 200) on an 800×600 control gives an offset of (-300+400, -200+300) =
            // (100, 100).
            delta = new Point(-delta.X + ActualWidth / 2, -delta.Y + ActualHeight / 2);

            _previousDragOffset = delta;
            RefreshDrawOffset(_previousDragOffset);
        }


        public void RefreshDrawOffset(Point _previousDragOffset)
        {
            // The parameter has the same name as the field, so this method does not update the
            // field _previousDragOffset. SetDrawOffset sets that field before calling it.
            DragOffset_Fast = _previousDragOffset;
            DragOffset = DragOffset_Fast;
            // prevPoint is the top-left corner of the visible area in unscaled units. For example,
            // offset (100, 100) at zoom 2 gives (-50, -50), and ViewArea spans prevSize from
            // there.
            prevPoint = new Point(-_previousDragOffset.X / ZoomFactor_Fast, -_previousDragOffset.Y / ZoomFactor_Fast);
            ViewArea = new Rect(prevPoint, prevSize);
            Global.Instance.AllDirty = true;

        }

        /// <summary>
        /// Both attach infos are reset at the end of OnMouseMove whenever nothing is being drawn
        /// and nothing is selected.
        /// </summary>
        public AttachViewInfo HorAttachViewInfo { get; set; }
        public AttachViewInfo VerAttachViewInfo { get; set; }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // The first move after a press on empty canvas, with no rubber band and no drawing,
            // raises DragStart. The event is not raised again while _dragActive stays set.
            if (mouseDown && !_dragActive && !hitItemFlag && !multiSelect && !IsDrawing)
            {
                _dragActive = true;

                DragStart?.Invoke(this, e);
            }
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (ItemSelecttion.Count > 0)
                {
                    // While the left button is held, the starting key point, angle, size and key
                    // info of every unlocked selected item are captured once, on the first such
                    // move. Locked items are left out, so only the unlocked ones get an origin to
                    // move from.
                    if (TranslateInfo == null)
                    {
                        TranslateInfo = new MultiTranslateInfo();
                        ItemSelecttion.Foreach(drawing =>
                        {
                            SDrawing sDrawing = (SDrawing)drawing;
                            if (!sDrawing.GetIsLock())
                                TranslateInfo.AddOrigin(sDrawing, sDrawing.KeyPoint, sDrawing.Radian, sDrawing.Size, sDrawing.KeyInfo);
                            return false;
                        });
                    }
                }
            }

            Point position = e.GetPosition(this);

            if (Global.Instance.MouseSimPositionAgv != null)
            {
                // The mouse position is converted to world coordinates and passed to
                // MouseSimPositionAgv on every move while one is set.
                var realVisibleCoordPos = API.ToWorldCoordinate(Global.Instance.MouseSimPositionAgv, TransPointToView(position));
                Global.Instance.MouseSimPositionAgv.LocationRecv(realVisibleCoordPos);
            }

            // A right-button drag on empty canvas pans the view. A move to the same position falls
            // through to the hover handling below.
            if (IsDraggingEnabled && mouseRightDown && !hitItemFlag && !multiSelect && !IsDrawing)
            {
                Point currentMouseScreenPos = position;

                if (!currentMouseScreenPos.Equals(_previousMouseScreenPos))
                {
                    Draging = true;

                    double deltaX = currentMouseScreenPos.X - _previousMouseScreenPos.X;
                    double deltaY = currentMouseScreenPos.Y - _previousMouseScreenPos.Y;

                    DragMoveEventArgs dragArgs = new DragMoveEventArgs(e, deltaX, deltaY);
                    DragMove?.Invoke(this, dragArgs);

                    // The view area moves against the mouse, scaled by zoom. For example, at zoom
                    // 2 a 10 px move to the right shifts prevPoint 5 units to the left.
                    prevPoint -= new Vector(deltaX / ZoomFactor, deltaY / ZoomFactor);
                    ViewArea = new Rect(prevPoint, prevSize);
                    // The new offset is the stored _previousDragOffset plus this move's delta
                    // only, because _previousMouseScreenPos advances on every move.
                    DragOffset_Fast = new Point(_previousDragOffset.X + deltaX, _previousDragOffset.Y + deltaY);
                    DragOffset = DragOffset_Fast;
                    _previousMouseScreenPos = currentMouseScreenPos;

                    // Returning here skips hover testing and handler dragging for pan moves.
                    return;
                }
            }


            DotInfoHelper.ConvertPixelPointToDotPoint(DotInfoCollection.Instance.CurrentDot, TransPointToView(position));

            // Storage views get a hover hit test on every move while one is selected.
            if (ItemSelecttion.Count > 0)
                if (ItemSelecttion.ContainsType<Controls.StorageView>())
                    HitTest(e.GetPosition(this), HitTestMouseMode.MouseMove, HitTestMouseClickCount.One, e);

            if (Global.Instance.CargoFocusMode)
            {
                var mouseTmp = TransPointToView(e.GetPosition(this));
                var networks = new List<INetwork>();
                networks.Add(Global.Instance.CurrentNetwork);
                if (Global.Instance.CurrentAdditionNetwork != null)
                    networks.Add(Global.Instance.CurrentAdditionNetwork);
                foreach (var network in networks)
                {
                    network.Items.Foreach(item =>
                    {
                        if (item is ICargoAreaOwner)
                        {
                            ISDrawing view = item.View;
                            // Each cargo-area owner gets both a move test and a leave test, so the
                            // same call pattern serves a view that is entered and one that is
                            // left.
                            view.HitTest(mouseTmp, HitTestMouseMode.MouseMove, HitTestMouseClickCount.One, e);
                            view.HitTest(mouseTmp, HitTestMouseMode.MouseLeave, HitTestMouseClickCount.One, e);
                        }
                        return false;
                    });
                }
            }
            // Pictures used as buttons get the same move and leave tests for hover feedback.
            Global.Instance.Pictures.Foreach(pic =>
            {
                var mouse = TransPointToView(e.GetPosition(this));
                if (pic.AsButton)
                {
                    var view = pic.View;
                    view.HitTest(mouse, HitTestMouseMode.MouseMove, HitTestMouseClickCount.One, e);
                    view.HitTest(mouse, HitTestMouseMode.MouseLeave, HitTestMouseClickCount.One, e);
                }
            });
            new Action(() =>
            {
                var mouse = TransPointToView(e.GetPosition(this));
                if (CurrentCreateGlobalView != null)
                    CurrentCreateGlobalView.HitTest(mouse, HitTestMouseMode.MouseMove, HitTestMouseClickCount.One, e);
            }
            ).Invoke();
            // A handler was hit on press, so this move drags that handler. Item3 is the handler
            // and Item3.Parent is the view that owns it.
            if (hitInfo != null && hitInfo.Item1 && hitInfo.Item3 != null)
            {
                Global.Instance.MoveHandler = true;

                if (ItemSelecttion.Count == 1)
                {
                    Global.Instance.IgnoreAnalysis = false;
                    Global.Instance.MultiMove = false;
                }

                var flag = false;
                #region 直接吸附
                // Direct attach applies only to one selected path user dragged by its centre
                // handle, with Alt held or auto attach on. The handle snaps to a path within 50
                // and takes that path's angle.
                if (ItemSelecttion.Count == 1 && ItemSelecttion[0] is IPathUser && hitInfo.Item3.Type == HandlerTypeEnum.Center &&
                    ((Keyboard.Modifiers & ModifierKeys.Alt) == ModifierKeys.Alt || Global.Instance.EnableAutoAttach))
                {
                    var re = PathHitTest(position, 50);
                    if (re.Item1)
                    {
                        flag = true;
                        // re.Item3 is a screen point on the nearest path, converted to world
                        // coordinates for the handler, and re.Item4 is the angle passed to Rotate.
                        hitInfo.Item3.Parent.DragHandler(hitInfo.Item3, TransPointToWolrd(re.Item3));
                        if (hitInfo.Item2 is ISDrawing)
                            (hitInfo.Item2 as ISDrawing).Rotate(re.Item4, false);
                    }
                }
                #endregion

                if (!flag)
                {
                    Handler horhandler = hitInfo.Item3;
                    // Snapping comes from AttachPointCalc first. If it finds nothing, the first
                    // selected item is tested against nearby views with GetViewAttach, and a match
                    // replaces the drag target.
                    Point last = Global.AttachPointCalc(horhandler, position, out bool IsUseAttach, out Point attachPoint);
                    {
                        if (IsUseAttach)
                            AttachPointPosition = attachPoint;
                        else
                        {
                            var attach = GetViewAttach(position, ItemSelecttion[0] as ISDrawing);
                            if (!attach.HasValue)
                                AttachPointPosition = new Point(double.MinValue, double.MinValue);
                            else
                            {
                                AttachPointPosition = attach.Value;
                                last = TransPointToWolrd(attach.Value);
                            }
                        }

                        // A locked owner is not dragged at all. An owner that is not an ISDrawing
                        // is dragged without the lock and connection checks.
                        if (hitInfo.Item3.Parent != null && hitInfo.Item3.Parent is ISDrawing)
                        {
                            if (!(hitInfo.Item3.Parent as ISDrawing).GetIsLock())
                            {
                                bool canDrag = true;
                                if (hitInfo.Item3.Parent is StationView)
                                {
                                    var sta = (hitInfo.Item3.Parent as StationView).Model as Station;
                                    if (sta != null)
                                    {
                                        // A station on more than one path, or a path with more
                                        // than one station, is dragged only while M is held.
                                        // Otherwise a hint naming the M key is shown, with a
                                        // timeout argument of 5000.
                                        if (sta.PathInfos != null && sta.PathInfos.Count > 1)
                                            canDrag = false;
                                    }
                                }
                                else if (hitInfo.Item3.Parent is IPath)
                                {
                                    var mipath = hitInfo.Item3.Parent as IPath;
                                    if (mipath != null
                                        && mipath.StationInfos != null
                                        && mipath.StationInfos.Count > 1)
                                        canDrag = false;
                                }

                                if (canDrag || Global.Instance.KeyPressed == Key.M)
                                    hitInfo.Item3.Parent.DragHandler(hitInfo.Item3, last);
                                else Global.Canvas.SetQuickOperate(new List<string> { "M" }
                                , CoreHelper.Map("M该元素存在多重连接关系"), 5000);
                            }
                        }
                        else
                            hitInfo.Item3.Parent.DragHandler(hitInfo.Item3, last);
                    }

                    // Near an edge, MoveAreaX or MoveAreaY gets a step of 5 toward that edge's
                    // scroll direction. Only one axis is set, and left and right are checked
                    // first, so a press at (30, 20) gives X = 5 and Y = 0. The top margin is 80
                    // and the other margins are 50.
                    if (position.X < 50)
                    {
                        MoveAreaX = 5;
                        MoveAreaY = 0;
                        _previousMouseScreenPos = position;
                    }
                    else if (position.X > Global.Canvas.ActualWidth - 50)
                    {
                        MoveAreaX = -5;
                        MoveAreaY = 0;
                        _previousMouseScreenPos = position;
                    }
                    else if (position.Y < 80)
                    {
                        MoveAreaX = 0;
                        MoveAreaY = 5;
                        _previousMouseScreenPos = position;
                    }
                    else if (position.Y > Global.Canvas.ActualHeight - 50)
                    {
                        MoveAreaX = 0;
                        MoveAreaY = -5;
                        _previousMouseScreenPos = position;
                    }
                    else
                    {
                        MoveAreaX = 0;
                        MoveAreaY = 0;
                    }
                }
            }
            else if (multiSelect)
            {
                multiSelectMovingPoint = position.ToSKPoint();
                // The band runs from the press point to the current point, scaled by the DPI
                // factors. It is converted to view coordinates to set the centre and size of
                // SelectBorder.
                SelecttedBorder = new SkiaSharp.SKRect((float)(multiSelectStartPoint.X * dpiScaleX)
                                                        , (float)(multiSelectStartPoint.Y * dpiScaleX)
                                                        , (float)(multiSelectMovingPoint.X * dpiScaleY)
                                                        , (float)(multiSelectMovingPoint.Y * dpiScaleY));
                var tmp = DrawingAsset.ConvertRectToView(SelecttedBorder);
                SelectBorder.Visible = true;
                SelectBorder.Center = DrawingAsset.GetCenter(tmp).ToPoint();
                SelectBorder.Size = tmp.Size.ToSize();
                SelectBorder.Invalidate();
            }
            else
            {
                if (IsDrawing)
                {
                    Point drawPoint;
                    drawPoint = default;
                    Point mouse = TransPointToView(position);
                    drawPoint = mouse;
                    bool IsUseAttach;
                    // The drawing preview snaps the same way as the handler drag: AttachPointCalc
                    // first, then GetViewAttach against the item being drawn. The result is
                    // converted to view coordinates.
                    drawPoint = Global.AttachPointCalc(null, position, out IsUseAttach, out Point p);
                    if (IsUseAttach)
                        AttachPointPosition = p;
                    else
                    {
                        var attach = GetViewAttach(position, DrawingItem?.View);
                        if (!attach.HasValue)
                            AttachPointPosition = new Point(double.MinValue, double.MinValue);
                        else
                        {
                            AttachPointPosition = attach.Value;
                            drawPoint = TransPointToWolrd(attach.Value);
                        }
                    }
                    drawPoint = TransPointToView(drawPoint);
                    // Drawing updates the unfinished item's preview to follow the mouse. Nothing
                    // happens before the first press has created the item.
                    ISDrawing isd = DrawingItem?.View.Drawing(drawPoint);
                }
            }
            // Attach guide infos are cleared once nothing is being drawn or selected, so no guides
            // stay from an earlier drag.
            if (DrawingItem == null && ItemSelecttion.Count == 0)
            {
                HorAttachViewInfo = null;
                VerAttachViewInfo = null;
            }
            base.OnMouseMove(e);
        }
    }
}
