/*
 * A drawing that groups other drawings and acts on them as one unit. Move, resize and rotate calls
 * are passed to each child as MultiMove, MultiResize or MultiRotate about the group's Center.
 * CalcBound then rebuilds the group's Bound, Center, Position, Size and handler positions from the
 * children's bounds. Membership lives in Drawings, guarded by lockDrawings, and adding, removing
 * or clearing children also sets each child's IsInGroup and GroupParent. ItemsAlias pairs each
 * child's ID string (Name) with a custom alias (Value) for GetElement, the property editor and
 * Break. Saved child IDs arrive through DrawingsID and are matched to the current network's views
 * later by GetDrawings.
 */
namespace BradeZo.Viewer.View
{
    using BradeZo.Dispatch.PPT;
    using BradeZo.Items;
    using BradeZo.Model;
    using static BradeZo.Model.Global;
    using BradeZo.Model.Interface;
    using BradeZo.Modules.Algorithm;
    using BradeZo.Modules.Property;
    using SkiaSharp;
    using SkiaSharp.Views.WPF;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    using Tup = System.ValueTuple<int, int>;
    using PropertyDetail = BradeZo.Dispatch.PPT.PropertyDetail;

    /// <summary>
    /// 可以组合多个图元的图元
    /// </summary>
    public class SGroupView : SDrawing, ISGroupView, ReparseObject, IGPropertyShowInMapOwner
    {
        #region 属性
        public GPropertyCollection GProperties { get; set; }

        #region 组合详情
        /// <summary>
        /// Registers the group's editor properties on top of the ones SDrawing registers, then
        /// returns the collection's Map. It runs once, from the static initializer of
        /// propertyDetail.
        /// </summary>
        public static new Dictionary<string, PropertyDetail> addPropertyDetail(PropertyDetailCollection collection)
        {
            SDrawing.addPropertyDetail(collection);

            PropertyDetail detail;
            detail = collection.PropertyAdd<SGroupView, string>(c => c.Name, CoreHelper.Map("名称"),
                BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            detail.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);

            detail = collection.PropertyAdd<SGroupView, string>(c => c.FromTempleteName, CoreHelper.Map("从模板生成"),
                BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            detail.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            // When a template name is entered, FromTemplete becomes the first template with
            // exactly that name, or null if none matches, and the setter writes the name back. An
            // empty name leaves FromTemplete untouched.
            detail.ValueChanged = (d, obj, oldval, val) =>
            {
                var item = obj as SGroupView;

                var name = val as string;
                if (!string.IsNullOrEmpty(name))
                    item.FromTemplete = TempleteCollection.Instance.Tempeletes.Where(x => x.Name == name).FirstOrDefault();
            };

            detail = collection.PropertyAdd<SGroupView, EditableInfoType>(c => c.ItemsAlias, CoreHelper.Map("元素别名"),
                BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            detail.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.EditorListRecord);
            // Selecting an alias row selects the child whose ID string equals the row's Name,
            // deselects every other child and invalidates each one. If no child matches, selection
            // is left as it was.
            detail.ListSelectionChanged = (obj, item) =>
            {
                var list = obj as SGroupView;
                var name = item.Name;

                var drawing = list.Drawings.Where(x => x.ID.ToString() == name).FirstOrDefault();
                if (drawing != null)
                {
                    drawing.IsSelectted = true;
                    drawing.SafeInvalidate();
                    var unselectted = list.Drawings.Except(new List<ISDrawing>() { drawing });
                    foreach (var itemUnselectted in unselectted)
                    {
                        itemUnselectted.IsSelectted = false;
                        itemUnselectted.SafeInvalidate();
                    }
                }
            };

            return collection.Map;
        }
        #endregion

        #region 组合保存详情
        /// <summary>
        /// Lists what is written to file: the child IDs through DrawingsID, plus Name, ItemsAlias
        /// and FromTempleteName, after the keys SDrawing registers.
        /// </summary>
        public static new Dictionary<string, SavePropertyDetail> addSavePropertyDetail(SavePropertyDetailCollection collection)
        {
            SDrawing.addSavePropertyDetail(collection);

            SavePropertyDetail detail;
            detail = collection.PropertyAdd<SGroupView, List<Guid>>(c => c.DrawingsID, "子元素",
                SavePropertyDetail.SerializeModeEnum.FileSystem);

            detail = collection.PropertyAdd<SGroupView, string>(c => c.Name, "Name",
                SavePropertyDetail.SerializeModeEnum.FileSystem);

            detail = collection.PropertyAdd<SGroupView, EditableInfoType>(c => c.ItemsAlias, "ItemsAlias",
               SavePropertyDetail.SerializeModeEnum.FileSystem);

            detail = collection.PropertyAdd<SGroupView, string>(c => c.FromTempleteName, "FromTempleteName",
               SavePropertyDetail.SerializeModeEnum.FileSystem);

            return collection.Map;
        }
        #endregion

        public string Name { get; set; }

        /// <summary>
        /// Adds the size, rotate and center handlers and the center attach point, which CalcBound
        /// later positions by their enum keys. It also hooks the Angle listener and builds a fresh
        /// alias list.
        /// </summary>
        public override void baseInit()
        {
            IgnoreSelectBorder = true;
            Handlers.Add(new Handler()
            {
                Type = HandlerTypeEnum.Size
            });
            Handlers.Add(new Handler()
            {
                Type = HandlerTypeEnum.Rotate
            });
            Handlers.Add(new Handler()
            {
                Type = HandlerTypeEnum.Center
            });

            AttachPoints.Add(new AttachPoint()
            {
                Type = AttachPointTypeEnum.Center
            });

            PropertyChanged += SGroupView_PropertyChanged;

            ItemsAlias = new EditableInfoType();

            // ItemsAlias was just replaced, so this gives every current child one entry named by
            // its ID, with Value left unset. The constructor adds children before calling
            // baseInit, so they are included here.
            if (ItemsAlias.Items.Count == 0 && Drawings != null) //没定义集合中项目的名字
            {
                foreach (var item in Drawings)
                {
                    ItemsAlias.Items.Add(new EditableItemType
                    {
                        Name = item.ID.ToString(),
                    });
                }
            }

            base.baseInit();
        }

        /// <summary>
        /// 通过形状自定义名称来获取某个形状
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public ISDrawing GetElement(string name)
        {
            // Aliases map Value (the custom name) to Name (a child ID string), and the first alias
            // with that Value wins. The result is null when there is no such alias or no child
            // with that ID.
            var alias = ItemsAlias.Items.Where(x => x.Value == name).FirstOrDefault();
            if (alias != null)
            {
                var drawing = Drawings.Where(x => x.ID.ToString() == alias.Name).FirstOrDefault();
                return drawing;
            }
            return null;
        }

        /// <summary>
        /// Holds the value from before the last assignment, so the setter can tell a real change
        /// from a repeated one.
        /// </summary>
        bool PrevIsSelectted { get; set; } = false;
        private bool isSelectted = false;
        public override bool IsSelectted
        {
            get => isSelectted;
            set
            {
                PrevIsSelectted = isSelectted;
                isSelectted = value;

                // Deselecting the group also deselects and invalidates every child; selecting it
                // leaves the children's own flags alone.
                if (!isSelectted)
                {
                    foreach (var drawing in Drawings)
                    {
                        drawing.IsSelectted = false;
                        drawing.SafeInvalidate();
                    }
                }

                // Selection events, handler bounds and repaints run only when the value actually
                // changed.
                if (PrevIsSelectted != isSelectted)
                {
                    SelecttedChanged();
                    CalcHandlersBound();

                    Global.Instance.Invalidate();
                    SafeInvalidate();
                }
            }
        }

        /// <summary>
        /// 当组合被旋转时处理单项随着旋转而旋转的逻辑
        /// </summary>
        private void SGroupView_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Angle")//为了绘制与复制方便旋转单位使用的是角度
            {
                // Children are turned by the change, not by the new absolute angle: Radian going
                // from 0.5 to 0.8 turns each child 0.3 rad about Center.
                double delta = this.Radian - PrevRadian;
                lock (lockDrawings)
                {
                    foreach (ISDrawing drawing in Drawings)
                    {
                        drawing.MultiRotate(Center, delta);
                    }
                }

                CalcBound();
            }
        }

        [Copiable(true)]
        public EditableInfoType ItemsAlias { get; set; } = new EditableInfoType();

        /// <summary>
        /// 设置图块之间允许的间距
        /// </summary>
        public override double DirtyAreaSpace { get; set; } = 50;
        #endregion

        /// <summary>
        /// Takes over the given drawings as children, then builds handlers and aliases, then
        /// computes the bounds. An empty list leaves Bound at its default because CalcBound returns
        /// early.
        /// </summary>
        public SGroupView(List<ISDrawing> drawings)
        {
            DrawingsAdd(drawings);
            baseInit();
            CalcBound();
        }

        #region 坐标系
        [Copiable(true)]
        public override Point Center { get; set; }
        #endregion

        #region 操作会话
        public override void Move(Point pos, bool manualMove = false, double ignoreValue = -1)
        {
            // The group has no geometry of its own. The offset from the current Position, e.g.
            // (10,10) to (15,30) giving (5,20), is applied to each child, and CalcBound then
            // derives the new Position from them.
            Vector vector = pos - Position;
            lock (lockDrawings)
            {
                foreach (ISDrawing drawing in Drawings)
                {
                    drawing.MultiMove(Center, vector);
                }
            }

            this.ManualMove = manualMove;
            CalcBound();
        }

        /// <summary>
        /// Shifts every child by the vector and recomputes bounds; DragHandler uses this after
        /// rotating to put Center back in place.
        /// </summary>
        public void Move(Vector vector)
        {
            lock (lockDrawings)
            {
                foreach (ISDrawing drawing in Drawings)
                {
                    drawing.MultiMove(Center, vector);
                }
            }
            CalcBound();
        }

        /// <summary>
        /// multiRotate and the captured radians let MultiRotate remember a starting angle across a
        /// sequence of calls; CalcBound clears the flag.
        /// </summary>
        bool multiRotate = false;
        double radianOrigin = 0;
        double radianOrigin2 = 0;
        public override void Resize(Size size, bool manualMove = false)
        {
            double xScale, yScale;
            // Scale factors are the target size over the current size: resizing 100x40 to 150x40
            // gives xScale 1.5 and yScale 1, applied to each child relative to Center.
            xScale = size.Width / Size.Width;
            yScale = size.Height / Size.Height;

            lock (lockDrawings)
            {
                foreach (ISDrawing drawing in Drawings)
                {
                    drawing.OriginWidth = null; //防止缩放抖动
                    drawing.OriginHeight = null;
                    drawing.MultiResize(Center, xScale, yScale);
                }
            }
            if (manualMove)
            {
                OriginWidth = null;
                OriginHeight = null;
            }
            CalcBound();
        }

        /// <summary>
        /// The radian is a delta, applied to each child about Center. Radian itself is not changed
        /// here; callers such as DragHandler set it.
        /// </summary>
        public override void Rotate(double radian, bool manualMove = false)
        {
            lock (lockDrawings)
            {
                foreach (ISDrawing drawing in Drawings)
                {
                    drawing.MultiRotate(Center, radian);
                }
            }
            CalcBound();
        }

        public override void OnMouseUp(Point p, System.Windows.Input.MouseEventArgs e)
        {
            // Bounds are refreshed before any pending RecordCenter is used; an X of
            // double.MaxValue marks that none is pending.
            CalcBound();

            if (RecordCenter.X != double.MaxValue)
            {
                // Move treats its argument as the new Position, so the group's top-left goes to
                // the recorded point before the marker is reset.
                Move(RecordCenter);
                RecordCenter = new Point(double.MaxValue, double.MaxValue);
            }

            // Mouse events go to every child first and to the group's base handling last; down,
            // over and leave follow the same order.
            Drawings?.Foreach(drawing =>
            {
                drawing.OnMouseUp(p, e);
            });

            base.OnMouseUp(p, e);
        }

        public override void OnMouseDown(Point p, SCanvas.HitTestMouseClickCount cnt, System.Windows.Input.MouseEventArgs e)
        {
            Drawings?.Foreach(drawing =>
            {
                drawing.OnMouseDown(p, cnt, e);
            });

            base.OnMouseDown(p, cnt, e);
        }

        public override void OnMouseOver(Point p, System.Windows.Input.MouseEventArgs e)
        {
            Drawings?.Foreach(drawing =>
            {
                drawing.OnMouseOver(p, e);
            });

            base.OnMouseOver(p, e);
        }

        public override void OnMouseLeave(Point p, System.Windows.Input.MouseEventArgs e)
        {
            Drawings?.Foreach(drawing =>
            {
                drawing.OnMouseLeave(p, e);
            });

            base.OnMouseLeave(p, e);
        }

        /// <summary>
        /// Children are cloned first, with no network, and then attached to the base clone, so the
        /// copy owns separate children and takes its bounds from them.
        /// </summary>
        public override ISDrawing Clone(INetwork network = null)
        {
            List<ISDrawing> drawings = new List<ISDrawing>();
            lock (lockDrawings)
            {
                foreach (ISDrawing drawing in Drawings)
                {
                    drawings.Add(drawing.Clone(null));
                }
            }
            var clone = base.Clone();
            var clone1 = clone as SGroupView;
            clone1.DrawingsAdd(drawings);
            clone1.CalcBound();
            return clone;
        }

        /// <summary>
        /// Removes only the group itself, forcing the base delete and leaving its children in
        /// place, unlike Delete.
        /// </summary>
        public void DeleteSelf()
        {
            base.Delete(true);
        }

        /// <summary>
        /// 删除组合时一起删除子项
        /// </summary>
        /// <param name="force"></param>
        public override void Delete(bool force = false)
        {
            // Each child is deleted without force before the group itself is deleted with the
            // caller's force flag.
            lock (lockDrawings)
            {
                foreach (var drawing in Drawings)
                {
                    drawing.Delete(false);
                }
            }

            base.Delete(force);
        }

        /// <summary>
        /// 重绘
        /// </summary>
        /// <param name="canvas"></param>
        /// <param name="from"></param>
        public override void Draw(SKCanvas canvas, DrawingFromEnum from)
        {
            if (!GetVisible())
                return;

            // Only children that pass ShowDetect against the canvas view area are drawn. Screen
            // position, size and bound are refreshed from Position and Size on every draw.
            lock (lockDrawings)
            {
                foreach (ISDrawing drawing in Drawings)
                {
                    if (drawing.ShowDetect(Global.Canvas.ViewAreaConvert))
                        drawing.Draw(canvas, from);
                }

                SPos = DrawingAsset.ConvertPoint(Position);
                SSize = DrawingAsset.ConvertSize(Size);
                SBound = DrawingAsset.ConvertRect(SPos, SSize);

                // A selected group gets paint2's fill over its screen rectangle, drawn after the
                // children and before base.Draw.
                if (IsSelectted)
                {
                    canvas.DrawRect(new SKRect((float)SPos.X, (float)SPos.Y, (float)(SPos.X + SSize.Width), (float)(SPos.Y + SSize.Height)), paint2);
                }
            }

            base.Draw(canvas, from);
        }

        private static SKPaint paint2 = new SKPaint
        {
            Color = CoreHelper.ToColor("#10FFFFFF").ToSKColor(),
            IsAntialias = Global.Instance.MapIsAntialias,
            Style = SKPaintStyle.Fill
        };

        private static Pen WidenedPen { get; set; } = new Pen(CoreHelper.ToBrush("#ff000000"), 20);
        /// <summary>
        /// Returns without change for an empty group. Otherwise it refreshes each child's bound
        /// with DontAnalysis set during the call, then takes the union of all child bounds. For
        /// example, (0,0,10,10) and (20,5,10,10) give Bound (0,0,30,15) and Center (15,7.5).
        /// </summary>
        public override void CalcBound()
        {
            if (Drawings.Count == 0)
                return;

            // Clearing multiRotate here makes the next MultiRotate capture a new starting angle.
            multiRotate = false;
            double minX = double.MaxValue;
            double minY = double.MaxValue;
            double maxX = double.MinValue;
            double maxY = double.MinValue;

            lock (lockDrawings)
            {
                foreach (var item in Drawings)
                {
                    item.DontAnalysis = true;
                    item.CalcBound();
                    item.DontAnalysis = false;
                }
            }

            lock (lockDrawings)
            {
                foreach (ISDrawing drawing in Drawings)
                {
                    Rect bound = drawing.Bound;

                    minX = bound.X < minX ? bound.X : minX;
                    minY = bound.Y < minY ? bound.Y : minY;
                    maxX = bound.X + bound.Width > maxX ? bound.X + bound.Width : maxX;
                    maxY = bound.Y + bound.Height > maxY ? bound.Y + bound.Height : maxY;
                }
            }

            // Coordinates pass through float, so very large values lose precision.
            var x = (float)minX;
            var y = (float)minY;
            var w = (float)(maxX - minX);
            var h = (float)(maxY - minY);
            Bound = new Rect(x, y, w, h);
            this.Center = new Point(Bound.X + Bound.Width / 2, Bound.Y + Bound.Height / 2);
            this.Position = Bound.Location;
            this.Size = Bound.Size;

            // Handlers are looked up by type, so this runs only once baseInit has added them.
            // Center sits at the middle, Size at the bottom-right corner and Rotate at the top
            // middle.
            if (Handlers.Count > 0)//修复复制组合图形默认大小为0的问题
            {
                Handlers[HandlerTypeEnum.Center].Position = Center;
                Handlers[HandlerTypeEnum.Size].Position = new Point(Bound.Right, Bound.Bottom);
                Handlers[HandlerTypeEnum.Rotate].Position = new Point(Bound.X + Bound.Width / 2, Bound.Top);
                AttachPoints[AttachPointTypeEnum.Center].Position = Center;
            }
            base.CalcBound();
        }

        public override void DragHandler(Handler handler, Point p)
        {
            // The pointer is converted to view coordinates first; the Center handler places the
            // group so that its middle lands on that point.
            var p2 = Global.Canvas.TransPointToView(p);
            if (handler.Type == HandlerTypeEnum.Center)
            {
                Move(new Point(p2.X - Size.Width / 2, p2.Y - Size.Height / 2));
            }
            else if (handler.Type == HandlerTypeEnum.Rotate)
            {
                // RecordCenter keeps the center from the start of the drag, so the group turns
                // about a fixed point.
                if (RecordCenter.X == double.MaxValue)
                    RecordCenter = Center;

                //将角度矫正到[0,2Pi]之内
                double radian = GeometryHelper.RadianStd(GeometryHelper.Radian(RecordCenter, p2) + Math.PI / 2);

                // Shift passes π/4 for both AttachRadian arguments, a plain drag passes π/2 and 10
                // degrees, and Alt without Shift skips snapping.
                if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
                    radian = GeometryHelper.AttachRadian(radian, Math.PI / 4, Math.PI / 4);
                else if ((Keyboard.Modifiers & ModifierKeys.Alt) != ModifierKeys.Alt)
                    radian = GeometryHelper.AttachRadian(radian, Math.PI / 2, 10 / 180.0 * Math.PI);

                // mod returns a value in [0,n) even for negative a, so delta is folded into
                // [-π,π). A target of 0.1 against a current 6.2 gives -6.1, which folds to 0.183,
                // the short way round.
                Func<double, double, double> mod = (a, n) => (a) - Math.Floor((a) / n) * n;
                var delta = radian - GeometryHelper.RadianStd(Radian);
                delta = mod(delta + Math.PI, 2 * Math.PI) - Math.PI;

                // Radian is set absolutely while the children are turned by the delta. The bounds
                // then shift, so the vector back to RecordCenter is applied and the marker reset.
                Radian = radian;
                Rotate(delta);

                if (RecordCenter.X != double.MaxValue)
                {
                    Vector vector = RecordCenter - Center;
                    Move(vector);
                    RecordCenter = new Point(double.MaxValue, double.MaxValue);
                }
            }
            else if (handler.Type == HandlerTypeEnum.Size)
            {
                // A zero RecordSize width marks that the drag has not yet stored the starting size
                // used for the aspect ratio.
                if (RecordSize.Width == 0)
                    RecordSize = Size;

                double width = p2.X - Position.X;
                double height = p2.Y - Position.Y;
                // A pointer left of or above Position gives a 10-unit side instead of a negative
                // one.
                if (width < 0)
                    width = 10;
                if (height < 0)
                    height = 10;

                // With Shift, the starting aspect ratio is kept by deriving width from height: a
                // 200x100 start and a height of 60 give a width of 120.
                if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
                {
                    double scale = RecordSize.Width / RecordSize.Height;
                    width = scale * height;
                }

                Resize(new Size(width, height));
            }
            base.DragHandler(handler, p);
        }

        /// <summary>
        /// When this group is itself a child, it moves by the vector unless locked; center plays no
        /// part in the move.
        /// </summary>
        public override void MultiMove(Point center, Vector vector)
        {
            if (GetIsLock())
                return;

            Move(Position + vector);
            base.MultiMove(center, vector);
        }

        public override void MultiResize(Point center, double xscale, double yscale)
        {
            if (GetIsLock())
                return;

            // The offset of this group's Center from the outer center is scaled, and the
            // difference becomes a shift. Center x 30, outer x 10 and xscale 2 give offset 20,
            // scaled to 40, so the group moves 20 right before its size is scaled by the same
            // factors.
            double x = (Center.X - center.X);
            double y = (Center.Y - center.Y);

            double x2 = x * xscale;
            double y2 = y * yscale;

            double xscale2 = x2 - x;
            double yscale2 = y2 - y;

            Vector vector = new Vector(xscale2, yscale2);
            Size size = new Size(Size.Width * xscale, Size.Height * yscale);
            Move(Position + vector);
            Resize(size);
            base.MultiResize(center, xscale, yscale);
        }

        public override void MultiRotate(Point center, double radian)
        {
            if (GetIsLock())
                return;

            // The first call of a sequence captures the group's current Radian, and Radian becomes
            // that value plus the given radian until CalcBound clears multiRotate. Children are
            // still turned by the given radian about the outer center on each call.
            var radian1 = GeometryHelper.Radian(center, Center);
            if (!multiRotate)
            {
                multiRotate = true;
                radianOrigin = radian1;
                radianOrigin2 = this.Radian;
            }

            Radian = radianOrigin2 + radian;
            lock (lockDrawings)
            {
                foreach (ISDrawing drawing in Drawings)
                {
                    drawing.MultiRotate(center, radian);
                }
            }
            base.MultiRotate(center, radian);
        }
        #endregion

        #region 从模板生成属性相关
        public string FromTempleteName { get; set; }

        Templete fromTemplete = null;
        /// <summary>
        /// Setting the template also sets FromTempleteName, to the template's name, or to an empty
        /// string for null.
        /// </summary>
        public Templete FromTemplete
        {
            get => fromTemplete;
            set
            {
                fromTemplete = value;
                if (value != null)
                    FromTempleteName = value.Name;
                else
                    FromTempleteName = "";
            }
        }
        #endregion

        #region 保存相关
        /// <summary>
        /// Holds the child IDs read from file until GetDrawings resolves them.
        /// </summary>
        List<Guid> tmp = new List<Guid>();

        /// <summary>
        /// Reading yields the current children's IDs for saving. Writing only stores the IDs and
        /// hands GetDrawings to delayTask instead of running it inline.
        /// </summary>
        public List<Guid> DrawingsID
        {
            get => Drawings.Select(x => x.ID).ToList();
            set
            {
                tmp = value;
                delayTask.Action(() =>
                {
                    GetDrawings();
                });
            }
        }

        DelayTask delayTask = new DelayTask(1000);

        /// <summary>
        /// Scans the current network's items and adopts every view whose ID is in tmp, marking it
        /// as grouped under this group. Items without a view, and IDs with no matching view, are
        /// skipped. Drawings is not checked for existing entries.
        /// </summary>
        public void GetDrawings()
        {
            Global.Instance.CurrentNetwork.Items.Foreach(item =>
            {
                var drawing = item.View;
                if (drawing != null)
                {
                    if (tmp.IndexOf(drawing.ID) != -1)
                    {
                        drawing.GroupParent = this;
                        drawing.IsInGroup = true;
                        Drawings.Add(drawing);
                    }
                }
            });

            CalcBound();

            SafeInvalidate();
        }
        #endregion

        /// <summary>
        /// Child drawings; the membership helpers below keep each child's IsInGroup and GroupParent
        /// in step with this list.
        /// </summary>
        public SafeList<ISDrawing> Drawings { get; set; } = new SafeList<ISDrawing>();

        /// <summary>
        /// Guards iteration over and changes to Drawings in the move, resize, rotate, draw, bound
        /// and membership methods.
        /// </summary>
        readonly object lockDrawings = new object();
        /// <summary>
        /// Marks each new child as grouped under this group, then adds them all; duplicates are not
        /// filtered.
        /// </summary>
        public void DrawingsAdd(List<ISDrawing> drawings)
        {
            lock (lockDrawings)
            {
                foreach (ISDrawing drawing in drawings)
                {
                    drawing.IsInGroup = true;
                    drawing.GroupParent = this;
                }
                Drawings.AddRange(drawings);
            }
        }

        public void DrawingsRemove(ISDrawing drawing)
        {
            lock (lockDrawings)
            {
                // A drawing that is not a child is left untouched.
                if (Drawings.Contains(drawing))
                {
                    drawing.IsInGroup = false;
                    drawing.GroupParent = null;
                    Drawings.Remove(drawing);
                }
            }
        }

        /// <summary>
        /// Detaches every child's group links before emptying the list.
        /// </summary>
        public void DrawingsClear()
        {
            lock (lockDrawings)
            {
                foreach (ISDrawing d in Drawings)
                {
                    d.IsInGroup = false;
                    d.GroupParent = null;
                }
                Drawings.Clear();
            }
        }

        /// <summary>
        /// 打散组合
        /// 这里需要至关注意 全局单例的对象都不能随整个组合一起拆除
        /// 这些对象需要从集合中删除掉(设备图元等)
        /// </summary>
        public SafeList<ISDrawing> Break()
        {
            // Each child gets its alias Value as TempleteName, or null when it has none, and loses
            // its group links, area set and lock. It is then taken out of the global area list and
            // put back under a freshly computed bound. The list returned is Drawings itself, still
            // holding the children.
            lock (lockDrawings)
            {
                foreach (var drawing in Drawings)
                {
                    drawing.TempleteName = ItemsAlias.Items.Where(x => x.Name == drawing.ID.ToString()).Select(x => x.Value).FirstOrDefault();
                    drawing.IsInGroup = false;
                    drawing.GroupParent = null;
                    drawing.InArea = new HashSet<Tup>();
                    drawing.IsLock = false;
                    Global.Instance.AreaList.GoOut(drawing);
                    drawing.CalcBound();
                    Global.Instance.AreaList.GoIn(drawing, drawing.Bound);
                    drawing.SafeInvalidate();
                }
            }
            return Drawings;
        }

        #region 自定义属性
        /// <summary>
        /// C# runs these static initializers in textual order, so PropertyShow and PropertySave
        /// exist before addPropertyDetail and addSavePropertyDetail fill them. GetCurrentMethod
        /// inside a static initializer reports SGroupView as the declaring type.
        /// </summary>
        private static PropertyDetailCollection propertyShow { get; set; } = new PropertyDetailCollection(MethodInfo.GetCurrentMethod().DeclaringType.Name);
        /// <summary>
        /// new hides the SDrawing static tables, so SGroupView keeps its own.
        /// </summary>
        public new static PropertyDetailCollection PropertyShow { get => propertyShow; set => propertyShow = value; }

        private static Dictionary<string, PropertyDetail> propertyDetail { get; set; } = addPropertyDetail(PropertyShow);
        public new static Dictionary<string, PropertyDetail> PropertyDetail { get => propertyDetail; set => propertyDetail = value; }

        private static List<PropertyInfo> propertiesInfo { get; set; } = Global.GetCopiableProperties(MethodInfo.GetCurrentMethod().DeclaringType);
        public new static List<PropertyInfo> PropertiesInfo { get => propertiesInfo; set => propertiesInfo = value; }

        #region 保存
        private static SavePropertyDetailCollection propertySave { get; set; } = new SavePropertyDetailCollection(MethodInfo.GetCurrentMethod().DeclaringType.Name);
        public new static SavePropertyDetailCollection PropertySave { get => propertySave; set => propertySave = value; }

        private static Dictionary<string, SavePropertyDetail> propertySaveDetail { get; set; } = addSavePropertyDetail(PropertySave);
        public new static Dictionary<string, SavePropertyDetail> PropertySaveDetail { get => propertySaveDetail; set => propertySaveDetail = value; }
        #endregion
        #endregion
    }
}
