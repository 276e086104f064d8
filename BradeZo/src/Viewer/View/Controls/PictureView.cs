/*
 * Puts a picture element on a SkiaSharp canvas, with move, resize and rotate handles, frame
 * animation, an optional 3D-module preview and a text caption. Each constructor calls baseInit,
 * which adds the handles and starts two background loops: one steps Frames.CurrentIndex at
 * AnimationInterval, and one moves loaded mesh matrices toward the targets in Transforms every 16
 * ms. Move, drag and group operations all update Position, Size or Radian and then call CalcBound,
 * which rebuilds Bound, the handle positions and the dirty rect. Draw renders either the 3D
 * preview or the current frame, then the caption. Delete sets the shared break flag that ends both
 * loops.
 */
using BradeZo.Dispatch.PPT;
using BradeZo.Model;
using BradeZo.Model.Interface;
using BradeZo.Model.Navigation;
using static BradeZo.Model.Navigation.RouteHelper;
using BradeZo.Modules.Algorithm;
using BradeZo.Modules.QACenter;
using SkiaSharp.Views.WPF;
using Svg2Xaml;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using TextView = BradeZo.Viewer.View.Controls.TextView;
using Picture = BradeZo.Items.Picture;

namespace BradeZo.Viewer.View.Controls
{
    public class PictureView : SDrawing, IPathUser, I3DModuleOwnerInterface
    {
        /// <summary>
        /// Time of the last frame step. The frame loop compares it with AnimationInterval and
        /// resets it after each step, or while animation is paused.
        /// </summary>
        private DateTime AnimationRecordTime = DateTime.Now;
        /// <summary>
        /// Shared stop signal for both background loops. Only Delete sets it. Each loop checks it
        /// after its delay, so a loop ends within one tick of 50 ms or 16 ms.
        /// </summary>
        private bool animationTaskBreakFlag = false;
        /// <summary>
        /// Handle of the frame loop. baseInit checks it only to decide whether an earlier token
        /// source must be cancelled.
        /// </summary>
        private Task animationTask = null;
        /// <summary>
        /// The token is passed only to Task.Run for the frame loop. The loop bodies themselves stop
        /// through animationTaskBreakFlag.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource = null;
        /// <summary>
        /// Image for the current frame, fetched again on each Draw that goes through the image
        /// branch.
        /// </summary>
        private SkiaSharp.SKImage img = null;
        /// <summary>
        /// Caption text runs, reused by every Draw and cleared before they are rebuilt.
        /// </summary>
        private List<SkiaSharp.SKTextBlob> textBlobList = new();

        /// <summary>
        ///     初始化所有的块
        /// </summary>
        public override void baseInit()
        {
            // CalcBound places these three handles, and DragHandler picks its action by their
            // Type.
            Handlers.Add(new Handler() { Type = HandlerTypeEnum.Center });
            Handlers.Add(new Handler() { Type = HandlerTypeEnum.Size });
            Handlers.Add(new Handler() { Type = HandlerTypeEnum.Rotate });

            // The one attach point sits on Center and is moved in CalcBound.
            AttachPoints.Add(new AttachPoint() { Type = AttachPointTypeEnum.Center });

            // On a repeat call, the earlier frame loop's token is cancelled before a new source
            // replaces it.
            if (animationTask != null)
                cancellationTokenSource.Cancel();

            cancellationTokenSource = new CancellationTokenSource();
            // Frame loop. It polls every 50 ms, so frame changes land on the first poll at or
            // after the interval mark.
            animationTask = Task.Run(async () =>
            {
                while (true)
                {
                    // With IsAnimation off, this loop leaves the index alone and only sleeps.
                    if (IsAnimation)
                    {
                        if (AnimationEnable)
                        {
                            DateTime curTime = DateTime.Now;
                            // Duration turns the gap into a positive value, so a clock that moves
                            // backwards still counts as time passed.
                            var diff = curTime.Subtract(AnimationRecordTime);
                            //绝对差
                            diff = diff.Duration();
                            // Compared in milliseconds against the interval in seconds. For
                            // example, AnimationInterval 0.5 gives 500 ms, which in practice is
                            // met on the tenth 50 ms poll.
                            double diffTime = diff.TotalMilliseconds;
                            //下一帧
                            if (diffTime >= AnimationInterval * 1000)
                            {
                                AnimationRecordTime = DateTime.Now;

                                // Steps forward and wraps. With Count 3 the index goes 0→1→2→0.
                                // With Count 0 the test fails and the index is set to 0.
                                if (Frames.CurrentIndex < Frames.Count - 1)
                                    Frames.CurrentIndex++;
                                else
                                    Frames.CurrentIndex = 0;
                                // Redraw request after the index changes.
                                SafeInvalidate();
                            }
                        }
                        else
                        {
                            // While IsAnimation is set but AnimationEnable is not, the picture
                            // stays on frame 0 and the timer keeps resetting. Turning
                            // AnimationEnable on therefore starts at frame 0 and waits one full
                            // interval before the first step.
                            Frames.CurrentIndex = 0;
                            AnimationRecordTime = DateTime.Now;
                        }
                    }

                    // The delay comes before the stop check, so a stop is noticed only after the
                    // current sleep ends.
                    await Task.Delay(50);
                    //判断循环状态
                    if (animationTaskBreakFlag)
                    {
                        break;
                    }
                }
            }, cancellationTokenSource.Token);

            //三维动效
            Task.Run(async () =>
            {
                while (true)
                {
                    // Until at least one mesh matrix is loaded, pending transforms are left
                    // untouched and wait.
                    if (MeshMatrix.Count > 0)
                    {
                        var needChecks = new List<_3DTransform>();
                        Transforms.Foreach(transform =>
                        {
                            // Binds a transform to the first mesh matrix with the same MeshName.
                            // The match stays on the transform, so the lookup runs only until it
                            // succeeds.
                            if (transform.MeshMatrix == null)
                            {
                                transform.MeshMatrix = MeshMatrix.Where(x => x.MeshName == transform.MeshName).FirstOrDefault();
                            }

                            // A transform whose mesh is not loaded has nothing to move and counts as done.
                            if (transform.MeshMatrix == null)
                            {
                                transform.NeedTrans = false;
                                needChecks.Add(transform);
                                return;
                            }

                            // Set whenever any channel was stepped in this tick, meaning the
                            // transform is still moving.
                            var flag = false;
                            // Rule for each channel: while the distance is more than two steps,
                            // move one step toward the target; otherwise snap onto it. Example: X
                            // 0 to target 10 with StepX 3 goes 0→3 (10 > 6), 3→6 (7 > 6), then
                            // snaps to 10 because 4 ≤ 6, so it settles on the third tick.
                            if (Math.Abs(transform.MeshMatrix.X - transform.X) > transform.StepX * 2)
                            {
                                flag = true;
                                transform.MeshMatrix.X += transform.MeshMatrix.X > transform.X ? -transform.StepX : transform.StepX;
                            }
                            else
                                transform.MeshMatrix.X = transform.X;

                            // Y uses the same step-or-snap rule as X.
                            if (Math.Abs(transform.MeshMatrix.Y - transform.Y) > transform.StepY * 2)
                            {
                                flag = true;
                                transform.MeshMatrix.Y += transform.MeshMatrix.Y > transform.Y ? -transform.StepY : transform.StepY;
                            }
                            else
                                transform.MeshMatrix.Y = transform.Y;

                            // Z uses the same rule.
                            if (Math.Abs(transform.MeshMatrix.Z - transform.Z) > transform.StepZ * 2)
                            {
                                flag = true;
                                transform.MeshMatrix.Z += transform.MeshMatrix.Z > transform.Z ? -transform.StepZ : transform.StepZ;
                            }
                            else
                                transform.MeshMatrix.Z = transform.Z;

                            // The three scale channels SX, SY and SZ use the same rule with their
                            // own steps.
                            if (Math.Abs(transform.MeshMatrix.SX - transform.SX) > transform.StepSX * 2)
                            {
                                flag = true;
                                transform.MeshMatrix.SX += transform.MeshMatrix.SX > transform.SX ? -transform.StepSX : transform.StepSX;
                            }
                            else
                                transform.MeshMatrix.SX = transform.SX;

                            if (Math.Abs(transform.MeshMatrix.SY - transform.SY) > transform.StepSY * 2)
                            {
                                flag = true;
                                transform.MeshMatrix.SY += transform.MeshMatrix.SY > transform.SY ? -transform.StepSY : transform.StepSY;
                            }
                            else
                                transform.MeshMatrix.SY = transform.SY;

                            if (Math.Abs(transform.MeshMatrix.SZ - transform.SZ) > transform.StepSZ * 2)
                            {
                                flag = true;
                                transform.MeshMatrix.SZ += transform.MeshMatrix.SZ > transform.SZ ? -transform.StepSZ : transform.StepSZ;
                            }
                            else
                                transform.MeshMatrix.SZ = transform.SZ;

                            // The three rotation channels RX, RY and RZ use the same rule with
                            // their own steps.
                            if (Math.Abs(transform.MeshMatrix.RX - transform.RX) > transform.StepRX * 2)
                            {
                                flag = true;
                                transform.MeshMatrix.RX += transform.MeshMatrix.RX > transform.RX ? -transform.StepRX : transform.StepRX;
                            }
                            else
                                transform.MeshMatrix.RX = transform.RX;

                            if (Math.Abs(transform.MeshMatrix.RY - transform.RY) > transform.StepRY * 2)
                            {
                                flag = true;
                                transform.MeshMatrix.RY += transform.MeshMatrix.RY > transform.RY ? -transform.StepRY : transform.StepRY;
                            }
                            else
                                transform.MeshMatrix.RY = transform.RY;

                            if (Math.Abs(transform.MeshMatrix.RZ - transform.RZ) > transform.StepRZ * 2)
                            {
                                flag = true;
                                transform.MeshMatrix.RZ += transform.MeshMatrix.RZ > transform.RZ ? -transform.StepRZ : transform.StepRZ;
                            }
                            else
                                transform.MeshMatrix.RZ = transform.RZ;

                            // NeedTrans stays true while any channel moved this tick. The
                            // completion check below reads it.
                            transform.NeedTrans = flag;

                            // Only transforms that settled in this tick, or that have no mesh,
                            // become candidates for completion.
                            if (!flag)
                                needChecks.Add(transform);
                        });

                        // Completion phase. It runs after the Foreach so that Transforms is not
                        // changed while it is being walked.
                        var needRemoveIds = new List<Guid>();
                        // Several transforms can share an ID. Keeping one per ID makes each
                        // callback fire once per ID.
                        needChecks = needChecks.DistinctBy(x => x.ID).ToList();
                        foreach (var needCheck in needChecks)
                        {
                            var id = needCheck.ID;
                            // An ID completes only when no transform with that ID still has
                            // NeedTrans set. A group sharing an ID therefore finishes together,
                            // when its slowest member settles. The callback runs on this
                            // background task.
                            if (!Transforms.Where(x => x.ID == id && x.NeedTrans).Any())
                            {
                                needCheck.FinishedCallback?.Invoke();
                                needRemoveIds.Add(id);
                            }
                        }

                        // Every transform carrying a completed ID is removed, including those
                        // already settled earlier.
                        foreach (var needRemoveId in needRemoveIds)
                        {
                            var removes = Transforms.Where(x => x.ID == needRemoveId).ToList();
                            foreach (var remove in removes)
                            {
                                Transforms.Remove(remove);
                            }
                        }
                    }
                    // A 16 ms tick gives roughly 60 motion steps per second.
                    await Task.Delay(16);
                    //判断循环状态
                    if (animationTaskBreakFlag)
                    {
                        break;
                    }
                }
            });

            // The handles and attach point are added before the base initialisation runs.
            base.baseInit();
        }

        /// <summary>
        /// A quarter turn that the rotate branch of DragHandler adds to the pointer's angle around
        /// Center.
        /// </summary>
        public override double RadianOffset
        {
            get; set;
        } = Math.PI / 2;

        /// <summary>
        ///     删除对象
        /// </summary>
        /// <param name="force"></param>
        public override void Delete(bool force = false)
        {
            // The flag is raised first, so both loops exit at their next check.
            animationTaskBreakFlag = true;
            cancellationTokenSource?.Cancel();
            base.Delete(force);
        }

        /// <summary>
        /// Angle of this element's center around the group center, saved by MultiRotate.
        /// </summary>
        private double radianOrigin = 0;

        /// <summary>
        ///     创建新对象
        /// </summary>
        /// <param name="p"></param>
        /// <param name="isDrawing"></param>
        /// <returns></returns>
        public override ISDrawing Create(Point p, bool isDrawing = true)
        {
            // The base is always called with isDrawing set to true, whatever the caller passed.
            // Move then centres the picture on p.
            base.Create(p, true);

            Move(p);
            return this;
        }

        /// <summary>
        ///     辅助绘制中
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public override ISDrawing Drawing(Point p)
        {
            // Only during drawing step 1 does the pointer drag the picture, which is placed by its
            // center.
            if (IsDrawing)
            {
                if (DrawingStep == 1)
                {
                    Move(p);
                }
            }

            return this;
        }

        /// <summary>
        ///     下一步
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public override bool NextStep(Point p)
        {
            // Returns true once DrawingStep reaches 2, which ends interactive placement and clears
            // IsDrawing.
            base.NextStep(p);
            if (DrawingStep == 2)
            {
                IsDrawing = false;
                return true;
            }
            else
                return false;
        }

        /// <summary>
        ///     移动构建包围盒
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="manualMove">鼠标拖拽</param>
        public override void Move(Point pos, bool manualMove = false, double ignoreValue = -1)
        {
            // pos is the center and Position is the top-left corner. Example: pos (200,150) with
            // Size 100×50 gives Position (150,125).
            Position = new Point(pos.X - Size.Width / 2, pos.Y - Size.Height / 2);
            ManualMove = manualMove;
            CalcBound();
        }

        /// <summary>
        ///     构建基本形状
        /// </summary>
        public override void CalcBound()
        {
            //图片都是按照四个顶点生成的
            Rect rect = new Rect(Position, Size);
            //先选准中心再根据中心旋转
            Bound = DrawingAsset.GetRectRotateBound(rect, Radian);

            // Handles exist only after baseInit. The size and rotate handles sit SelecttedSpace
            // outside the rotated bound's bottom-right and top-right corners, while the center
            // handle uses the unrotated rect.
            if (Handlers.Count > 0)
            {
                Handlers[HandlerTypeEnum.Center].Position = Position + new Vector(Size.Width / 2, Size.Height / 2);
                Handlers[HandlerTypeEnum.Size].Position = Bound.BottomRight + new Vector(BradeZo.Model.Global.SelecttedSpace, BradeZo.Model.Global.SelecttedSpace);
                Handlers[HandlerTypeEnum.Rotate].Position = Bound.TopRight + new Vector(BradeZo.Model.Global.SelecttedSpace, -BradeZo.Model.Global.SelecttedSpace);

                AttachPoints[AttachPointTypeEnum.Center].Position = Center;
            }

            // -1 means no 3D module. Otherwise the module's width:length ratio is fitted into
            // Size. Example: module 200×100 in a 100×200 box takes the first branch; Width ≤
            // Height, so scale = 100/200 = 0.5, giving 100×50. Module 100×200 in a 200×100 box
            // gives scale = 100/200, which is 50×100.
            if (_3DModuleWidth != -1)
            {
                double _3dw = 0, _3dh = 0;
                if (_3DModuleWidth >= _3DModuleLength)
                {
                    var scale = Size.Width <= Size.Height ? Size.Width / _3DModuleWidth : Size.Height / _3DModuleLength;
                    _3dw = _3DModuleWidth * scale;
                    _3dh = _3DModuleLength * scale;
                }
                else if (_3DModuleWidth < _3DModuleLength)
                {
                    var scale = Size.Width >= Size.Height ? Size.Height / _3DModuleLength : Size.Width / _3DModuleWidth;
                    _3dw = _3DModuleWidth * scale;
                    _3dh = _3DModuleLength * scale;
                }

                // The fitted rect is centred in the unrotated box and added as a dirty rect, so
                // that area gets repainted.
                var p3d = new Point((float)(Position.X + Size.Width / 2 - _3dw / 2), (float)(Position.Y + Size.Height / 2 - _3dh / 2));
                var size3d = new Size((float)_3dw, (float)_3dh);
                DirtyRectsAdd(new Rect(p3d, size3d));
            }

            // The base runs after this override's own bound and handle updates.
            base.CalcBound();
        }

        /// <summary>
        ///     拖动手柄
        /// </summary>
        /// <param name="handler"></param>
        /// <param name="p"></param>
        public override void DragHandler(Handler handler, Point p)
        {
            // The pointer is converted to view coordinates before any branch uses it.
            Point wp = Global.Canvas.TransPointToView(p);

            //移动图形
            if (handler.Type == HandlerTypeEnum.Center)
            {
                // The center handle drags the whole picture. Move treats the point as the new
                // center.
                Move(wp);
            }
            else if (handler.Type == HandlerTypeEnum.Size)
            {
                //拖动大小
                if (RecordSize.Width == 0)
                    RecordSize = Size;

                // The new size runs from the fixed top-left Position to the pointer. A pointer
                // left of or above Position sets that side to 10.
                var w = wp.X - Position.X;
                var h = wp.Y - Position.Y;
                if (w < 0) w = 10;
                if (h < 0) h = 10;

                // With Shift held, the width follows the height at the recorded ratio. Example:
                // RecordSize 200×100 gives ratio 2, so a height of 60 yields a width of 120.
                if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
                {
                    var scale = RecordSize.Width / RecordSize.Height;
                    w = scale * h;
                }

                Resize(new Size(w, h), false);
            }
            else if (handler.Type == HandlerTypeEnum.Rotate)
            {
                //转动图形
                //图片是从左上角开始转圈的，而避免角度不从Ｘ轴开始，需要加上Ｈａｌｆ180
                double r = GeometryHelper.RadianStd(GeometryHelper.Radian(Center, wp) + RadianOffset);

                //吸附到角落
                if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
                    r = GeometryHelper.AttachRadian(r, Math.PI / 4, Math.PI / 4);
                else
                    r = GeometryHelper.AttachRadian(r, Math.PI / 2, (Math.PI * 10) / 180);

                Rotate(r, false);
            }

            // The base drag handling runs after the shape has been changed.
            base.DragHandler(handler, p);
        }

        /// <summary>
        ///     多选移动图形
        /// </summary>
        /// <param name="vector"></param>
        public override void MultiMove(Point center, Vector vector)
        {
            // Locked elements ignore every group move, resize and rotate.
            if (GetIsLock()) return;
            Position += vector;
            base.MultiMove(center, vector);
        }

        public override void MultiResize(Point center, double xscale, double yscale)
        {
            if (GetIsLock()) return;

            // Scales the top-left corner's offset from the group center and the size by the same
            // factors. Example: center (0,0), Position (10,20), scales 2 and 1 give the offset
            // (20,20), so Position moves by (10,0) and the width doubles.
            double dx = Position.X - center.X;
            double dy = Position.Y - center.Y;

            double ox = dx * xscale;
            double oy = dy * yscale;

            double dx1 = ox - dx;
            double dy1 = oy - dy;

            Vector v = new Vector(dx1, dy1);
            Size = new Size(Size.Width * xscale, Size.Height * yscale);
            Position += v;

            base.MultiResize(center, xscale, yscale);
            base.MultiResize(center, xscale, yscale);
        }

        public override void MultiRotate(Point center, double radian)
        {
            if (GetIsLock()) return;

            // Finds this element's center angle and distance around the group center, then puts
            // the center at angle plus radian on the same circle. Radian grows by the same amount,
            // so the picture keeps facing the same way relative to the group.
            double oldRadian = GeometryHelper.Radian(center, Center);
            radianOrigin = oldRadian;

            double rdis = GeometryHelper.Dist(Center, center);


            Radian += radian;

            var np = GeometryHelper.GetPointOnCircle(center, rdis, radianOrigin + radian);

            // Position is rebuilt from the new center by taking off half of Size.
            Position = new Point(np.X - Size.Width / 2, np.Y - Size.Height / 2);

            base.MultiRotate(center, radian);
        }

        #region 长宽比例

        private string imagePath = "";

        /// <summary>
        ///     内部文件路径或者网络链接或者base64数据
        /// </summary>
        [Copiable(true, false)]
        public string ImagePath
        {
            get => imagePath;
            // The setter raises change notification under the property's name.
            set { imagePath = value; OnPropertyChanged("ImagePath"); }
        }

        #endregion

        #region FrameCollection

        /// <summary>
        /// Holds the frames. CurrentIndex is shared by the animation loop, the button states and
        /// CurrentFrameIndex. CurrentFrame supplies the Angle, Alpha, Width and Height used in
        /// Draw.
        /// </summary>
        private FrameCollection frames = new FrameCollection();

        [Copiable(true, false)]
        public FrameCollection Frames
        {
            get => frames;
            set { frames = value; OnPropertyChanged("Frames"); }
        }

        #region 动画管理

        private bool isAnimation = false;

        /// <summary>
        ///     动画播放间隔，秒
        /// </summary>
        public double AnimationInterval
        {
            // Seconds between frames. The property panel enforces a minimum of 0.1.
            get; set;
        } = 1;

        /// <summary>
        ///     启用动画
        /// </summary>
        [Copiable(true, false)]
        public bool IsAnimation
        {
            get => isAnimation;
            set { isAnimation = value; OnPropertyChanged("IsAnimation"); }
        }
        /// <summary>
        /// Run switch for animation, read by the frame loop. It has no change notification and no
        /// Copiable attribute.
        /// </summary>
        public bool AnimationEnable
        {
            get; set;
        }

        #endregion

        #region 绘制参数

        private bool isAntialias = true;

        /// <summary>
        ///     消除锯齿
        /// </summary>
        [Copiable(true, false)]
        public bool IsAntialias
        {
            get => isAntialias;
            set { isAntialias = value; OnPropertyChanged("IsAntialias"); }
        }

        /// <summary>
        /// Passed through to DrawingAsset.DrawImage for both the frame image and the 3D preview.
        /// </summary>
        private SkiaSharp.SKFilterQuality quality = SkiaSharp.SKFilterQuality.Medium;

        /// <summary>
        ///     图像质量
        /// </summary>
        [Copiable(true, false)]
        public SkiaSharp.SKFilterQuality Quality
        {
            get => quality;
            set { quality = value; OnPropertyChanged("Quality"); }
        }

        #endregion

        #endregion

        #region 图片获取处理

        /// <summary>
        ///     绘制图片
        /// </summary>
        /// <param name="canvas"></param>
        /// <param name="from"></param>

        public override void Draw(SkiaSharp.SKCanvas canvas, DrawingFromEnum from)
        {
            // With no model, or when hidden, nothing is drawn, and base.Draw is skipped as well.
            if (Model == null) return;
            if (!GetVisible()) return;
            // Screen position, size and bound are recomputed from model values on every draw.
            SPos = DrawingAsset.ConvertPoint(Position);
            SSize = DrawingAsset.ConvertSize(Size);
            SBound = DrawingAsset.ConvertRectToWorld(Bound);

            // When both screen sides are under 10 px, a filled rect in simpleColor stands in for
            // the image. The caption and base.Draw are skipped in that case. The paint is static,
            // built once and shared, and its alpha is adjusted on every draw.
            if (SSize.Width < 10 && SSize.Height < 10)
            {
                paint2 ??= new SkiaSharp.SKPaint()
                {
                    Color = simpleColor,
                    IsAntialias = Global.Instance.MapIsAntialias,
                    Style = SkiaSharp.SKPaintStyle.Fill,
                    TextAlign = SkiaSharp.SKTextAlign.Center,
                    TextSize = 24
                };
                ChangeAlpha(paint2);
                canvas.DrawRect(new SkiaSharp.SKRect(SPos.X, SPos.Y, SPos.X + SSize.Width, SPos.Y + SSize.Height), paint2);
            }
            else
            {
                // 3D preview branch, used instead of the frame image.
                if (_3DModuleWidth != -1)
                {
                    // Image data without a decoded image forces a decode below.
                    if (!string.IsNullOrEmpty(_3DModuleImage) && _3dImageSource == null)
                        _3DModuleRefreshFlag = true;

                    // Uses the same ratio fit as CalcBound, in model units.
                    double _3dw = 0, _3dh = 0;
                    if (_3DModuleWidth >= _3DModuleLength)
                    {
                        var scale = Size.Width <= Size.Height ? Size.Width / _3DModuleWidth : Size.Height / _3DModuleLength;
                        _3dw = _3DModuleWidth * scale;
                        _3dh = _3DModuleLength * scale;
                    }
                    else if (_3DModuleWidth < _3DModuleLength)
                    {
                        var scale = Size.Width >= Size.Height ? Size.Height / _3DModuleLength : Size.Width / _3DModuleWidth;
                        _3dw = _3DModuleWidth * scale;
                        _3dh = _3DModuleLength * scale;
                    }

                    // Decodes once per refresh. It strips the PNG data-URI prefix, converts the
                    // data, scales the bitmap to the fitted size and turns it into an SKImage. An
                    // exception or a null result empties _3DModuleImage, so the check above stops
                    // asking for a retry.
                    if (_3DModuleRefreshFlag)
                    {
                        _3DModuleRefreshFlag = false;
                        try
                        {
                            if (!string.IsNullOrEmpty(_3DModuleImage))
                            {
                                var bitmap = QA_SessionBase.ConvertImage(_3DModuleImage.Replace("data:image/png;base64,", "")) as BitmapImage;
                                var ws = _3dw / bitmap.PixelWidth;
                                var hs = _3dh / bitmap.PixelHeight;
                                var transBitmap = new TransformedBitmap(bitmap, new ScaleTransform(ws, hs));
                                _3dImageSource = transBitmap.ToSKImage();

                                if (_3dImageSource == null)
                                    _3DModuleImage = "";
                            }
                        }
                        catch
                        {
                            _3DModuleImage = "";
                        }
                    }
                    //先转动角度
                    canvas.Save();
                    var r = (float)Radian;
                    canvas.RotateRadians(r, SPos.X + SSize.Width / 2, SPos.Y + SSize.Height / 2);

                    //绘制选中
                    if (IsSelectted)
                    {
                        var p = SPos.ToPoint();
                        ChangeAlpha(selecttedColorPaint);
                        canvas.DrawRect((float)p.X, (float)p.Y, SSize.Width, SSize.Height, selecttedColorPaint);
                    }

                    // The preview is centred in the box at the screen-scaled fitted size.
                    if (_3dImageSource != null)
                    {
                        var p = new SkiaSharp.SKPoint((float)(SPos.X + SSize.Width / 2 - DrawingAsset.ConvertWithScale(_3dw / 2)), (float)(SPos.Y + SSize.Height / 2 - DrawingAsset.ConvertWithScale(_3dh / 2)));
                        var s = new SkiaSharp.SKSize((float)DrawingAsset.ConvertWithScale(_3dw), (float)DrawingAsset.ConvertWithScale(_3dh));
                        DrawingAsset.DrawImage(canvas, _3dImageSource, p, s, 1, IsAntialias, Quality);
                    }

                    // The orange outline of the fitted footprint is drawn even when no preview
                    // image exists.
                    canvas.DrawRect(new SkiaSharp.SKRect(SPos.X + SSize.Width / 2 - DrawingAsset.ConvertWithScale(_3dw / 2), SPos.Y + SSize.Height / 2 - DrawingAsset.ConvertWithScale(_3dh / 2), SPos.X + SSize.Width / 2 + DrawingAsset.ConvertWithScale(_3dw / 2), SPos.Y + SSize.Height / 2 + DrawingAsset.ConvertWithScale(_3dh / 2)), paint3DRect);
                    canvas.Restore();
                }
                else
                {
                    // Falls back to the shared default image when the frame has none.
                    img = DrawingAsset.GetImage(Frames);

                    if (img == null) img = defaultImg;

                    //先转动角度
                    canvas.Save();

                    var rad = Radian;
                    var alpha = Alpha;
                    double sw = 1, sh = 1;
                    var c = SSize;
                    var p = SPos;

                    //转到当前帧状态
                    if (Frames != null && Frames.CurrentFrame != null)
                    {

                        //偏移角
                        var fAngle = GeometryHelper.AngleToRadian(Frames.CurrentFrame.Angle);
                        rad += fAngle;

                        // In focus view mode, elements not in focus use the global focus alpha
                        // (out of 255) in place of the frame's alpha (out of 100). With no current
                        // frame, Alpha is used unchanged.
                        if (Global.Instance.FocusViewMode && !FocusView)
                            alpha = Global.FocusViewAlpha / 255d;
                        else
                            alpha = Frames.CurrentFrame.Alpha / 100d;
                        //偏移值
                        sw = Frames.CurrentFrame.Width / 100d;
                        sh = Frames.CurrentFrame.Height / 100d;
                        p = new SkiaSharp.SKPoint((float)(SPos.X + (1 - sw) * SSize.Width / 2), (float)(SPos.Y + (1 - sh) * SSize.Height / 2));
                        c = new SkiaSharp.SKSize((float)(SSize.Width * sw), (float)(SSize.Height * sh));
                    }

                    var r = (float)rad;
                    // The pivot is the unscaled box center, which is also the center of the
                    // frame-scaled image.
                    canvas.RotateRadians(r, SPos.X + SSize.Width / 2, SPos.Y + SSize.Height / 2);

                    //绘制选中
                    if (IsSelectted)
                    {
                        var pt = SPos.ToPoint();
                        ChangeAlpha(selecttedColorPaint);

                        // The selection rect covers the full box, not the frame-scaled size.
                        canvas.DrawRect((float)pt.X, (float)pt.Y, SSize.Width, SSize.Height, selecttedColorPaint);
                    }

                    //在这里渲染图片
                    DrawingAsset.DrawImage(canvas, img, p, c, alpha, IsAntialias, Quality);

                    canvas.Restore();
                }

                //呈现文字
                var picture = Model as Items.Picture;
                if (!String.IsNullOrEmpty(picture.Text))
                {
                    // Font setup runs while this instance's CurrentFont is null. paintText is
                    // static, so the typeface, color and alignment written here apply to every
                    // PictureView.
                    if (CurrentFont == null)
                    {
                        CurrentFont = TextView.GetFontInfo("Microsoft YaHei UI");
                        paintText.Typeface = CurrentFont.GetTypeface(TextView.ConvertToSKFontStyle(IText.FontStyleEnum.Medium));
                        paintText.Color = GetFillColor();
                        paintText.TextAlign = SkiaSharp.SKTextAlign.Center;
                    }

                    // Font size is a third of the height, capped at 30 model units. Example:
                    // height 60 gives 20, and height 120 gives 30.
                    var fontSize = Size.Height / 3 > 30 ? 30 : Size.Height / 3;
                    paintText.TextSize = DrawingAsset.ConvertWithScale(fontSize);

                    textBlobList.Clear();
                    SkiaSharp.SKFont font = new(paintText.Typeface, (float)DrawingAsset.ConvertWithScale(fontSize));
                    // Measured at the screen-scaled size to decide between one line and several.
                    float textWidth = paintText.MeasureText(picture.Text);

                    //优先检测单行显示
                    if (textWidth < DrawingAsset.ConvertWithScale(Size.Width))
                    {
                        using (SkiaSharp.SKPath path = new SkiaSharp.SKPath())
                        {
                            path.MoveTo(SPos.X, SPos.Y + SSize.Height / 2 + (float)DrawingAsset.ConvertWithScale(fontSize) / 2 - DrawingAsset.ConvertWithScale((float)CurrentFont.BaseLine * 2));
                            path.LineTo(SPos.X + SSize.Width, SPos.Y + SSize.Height / 2 + (float)DrawingAsset.ConvertWithScale(fontSize) / 2 - DrawingAsset.ConvertWithScale((float)CurrentFont.BaseLine * 2));
                            textBlobList.Add(SkiaSharp.SKTextBlob.CreatePathPositioned(picture.Text, font, path, paintText.TextAlign));
                        }
                    }
                    else//多行显示
                    {
                        // Several lines: the text is split to the box width. Lines are fontSize +
                        // 5 apart, and the block is centred using lineCount × fontSize. Lines that
                        // would pass the box height are dropped. Example at scale 1 with fontSize
                        // 20 and height 50: offsets 0 and 25 fit (20 and 45 ≤ 50); offset 50 gives
                        // 70 and is skipped.
                        var splitTexts = TextView.GetTextFromWidth(picture.Text, DrawingAsset.ConvertWithScale(Size.Width));
                        using (SkiaSharp.SKPath path = new SkiaSharp.SKPath())
                        {
                            var TextsHeight = splitTexts.Count * (float)DrawingAsset.ConvertWithScale(fontSize);
                            for (int i = 0; i < splitTexts.Count; i++)
                            {
                                // One path is reused, reset for each line.
                                path.Reset();

                                float offset = (float)(i * (DrawingAsset.ConvertWithScale(fontSize + 5)));
                                if ((float)DrawingAsset.ConvertWithScale(fontSize) + offset > SSize.Height)
                                    continue;

                                path.MoveTo(SPos.X, SPos.Y + SSize.Height / 2 - (TextsHeight / 2) + (float)DrawingAsset.ConvertWithScale(fontSize) / 2 + offset);
                                path.LineTo(SPos.X + SSize.Width, SPos.Y + SSize.Height / 2 - (TextsHeight / 2) + (float)DrawingAsset.ConvertWithScale(fontSize) / 2 + offset);
                                textBlobList.Add(SkiaSharp.SKTextBlob.CreatePathPositioned(splitTexts[i], font, path, paintText.TextAlign));
                            }
                        }
                    }

                    if (textBlobList?.Count > 0)
                    {
                        foreach (SkiaSharp.SKTextBlob textBlob in textBlobList)
                        {
                            // Null blobs are skipped.
                            if (textBlob == null)
                                continue;

                            paintText.TextSize = (float)DrawingAsset.ConvertWithScale(fontSize);
                            // Blobs carry absolute positions from their paths, so they are drawn
                            // at the origin.
                            canvas.DrawText(textBlob, 0, 0, paintText);
                        }
                    }
                }

                // The base draw runs only in the full-size branch, after the image and caption.
                base.Draw(canvas, from);
            }
        }
        #endregion

        #region AsButton

        /// <summary>
        /// Makes the hover trigger and over-frame fire once per entry rather than on every move.
        /// </summary>
        private bool mouseEnter = false;

        public override void OnMouseOver(Point p, System.Windows.Input.MouseEventArgs e)
        {
            Picture picture = Model as Picture;

            // A picture acting as a button shows a configured frame for each state: over, leave,
            // down and up.
            if (picture.AsButton)
            {
                if (!mouseEnter)
                {
                    mouseEnter = true;
                    // The `as` cast yields null when e is not the button's own event-args type.
                    picture.AsButton_MouseOverEventTrigger(e as AsButton_MouseOverEventArgs);
                    Frames.CurrentIndex = picture.ButtonOverFrameIndex;
                    SafeInvalidate();
                }
            }
            base.OnMouseOver(p, e);
        }

        public override void OnMouseLeave(Point p, System.Windows.Input.MouseEventArgs e)
        {
            Picture picture = Model as Picture;

            if (picture.AsButton && mouseEnter)
            {
                // Leaving also raises the MouseOver trigger, then shows the leave frame and resets
                // mouseEnter.
                picture.AsButton_MouseOverEventTrigger(e as AsButton_MouseOverEventArgs);
                Frames.CurrentIndex = picture.ButtonLeaveFrameIndex;
                SafeInvalidate();
                mouseEnter = false;
            }
            base.OnMouseLeave(p, e);
        }

        public override void OnMouseDown(Point p,SCanvas.HitTestMouseClickCount cnt, System.Windows.Input.MouseEventArgs e)
        {
            Picture picture = Model as Picture;

            if (picture.AsButton)
            {
                picture.AsButton_MouseDownEventTrigger(e as AsButton_MouseDownEventArgs);
                Frames.CurrentIndex = picture.ButtonDownFrameIndex;
                SafeInvalidate();
            }
            base.OnMouseDown(p,cnt,e);
            // The event is marked handled for every PictureView, not only for buttons.
            e.Handled = true;
        }

        public override void OnMouseUp(Point p, System.Windows.Input.MouseEventArgs e)
        {
            Picture picture = Model as Picture;

            if (picture.AsButton)
            {
                picture.AsButton_MouseUpEventTrigger(e as AsButton_MouseUpEventArgs);
                Frames.CurrentIndex = picture.ButtonUpFrameIndex;
                SafeInvalidate();
            }
            base.OnMouseUp(p, e);
            // The same applies on mouse up.
            e.Handled = true;
        }

        #endregion

        #region 图片工具

        /// <summary>
        /// Returns null when the file is missing or any exception occurs. SVG effects are ignored.
        /// </summary>
        public static System.Windows.Media.DrawingImage ConvertSvg2Img(string filename)
        {
            if (!File.Exists(filename))
                return null;

            try
            {
                System.Windows.Media.DrawingImage drawingImage = null;

                using (FileStream fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read))
                {
                    drawingImage = SvgReader.Load(fileStream, new SvgReaderOptions
                    {
                        IgnoreEffects = true,
                    });
                }
                if (drawingImage != null)
                {
                    // The drawing and the image are frozen, which WPF requires before a Freezable
                    // is used from other threads.
                    drawingImage.Drawing.Freeze();
                    drawingImage.Freeze();
                }
                return drawingImage;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns null for a missing file or a failed load. The ".svg" test is case-sensitive, so
        /// ".SVG" files go through BitmapImage.
        /// </summary>
        public static ImageSource PathToImageSrc(string path)
        {
            if (File.Exists(path))
            {
                if (path.EndsWith(".svg"))
                {
                    var drawingImage = ConvertSvg2Img(path);

                    return drawingImage;
                }
                else
                {
                    try
                    {
                        return new BitmapImage(new Uri(path));
                    }
                    catch { return null; }

                }
            }
            else
                return null;
        }

        #endregion

        #region API

        [Copiable(true, false)]
        /// <summary>
        ///     当前帧编号
        /// </summary>
        public int CurrentFrameIndex
        {
            // Returns 0 when Frames is null.
            get
            {
                if (Frames == null) return 0;
                return Frames.CurrentIndex;
            }
            set
            {
                if (Frames != null)
                {
                    Frames.CurrentIndex = value;
                }
                // Invalidates even when Frames is null.
                Invalidate();
            }
        }

        #endregion

        #region 三维图形

        /// <summary>
        /// Decoded 3D preview, rebuilt in Draw whenever _3DModuleRefreshFlag is set.
        /// </summary>
        private SkiaSharp.SKImage _3dImageSource = null;

        /// <summary>
        ///     三维模型
        /// </summary>
        [Copiable(true, false)]
        public _3DModuleInfo _3DModule { get; set; }

        /// <summary>
        ///     三维转换
        /// </summary>
        public SmartArray<_3DTransform> Transforms { get; set; } = new SmartArray<_3DTransform>();
        /// <summary>
        /// Mesh matrices matched to Transforms by MeshName. The 3D loop does nothing while this is
        /// empty.
        /// </summary>
        public SmartArray<_3DMatrix> MeshMatrix { get; set; } = new SmartArray<_3DMatrix>();

        /// <summary>
        ///     模型尺寸设置
        /// </summary>
        [Copiable(true, false)]
        public double _3DModuleWidth { get; set; } = -1;
        [Copiable(true, false)]
        public double _3DModuleLength { get; set; } = -1;
        [Copiable(true, false)]
        public double _3DModuleHeight { get; set; } = -1;
        [Copiable(true, false)]
        public string _3DModuleImage { get; set; } = null;

        /// <summary>
        ///     网格名称
        /// </summary>
        private string _3dModuleMeshNames = "";
        public string _3DModuleMeshNames
        {
            get => _3dModuleMeshNames; set
            {
                _3dModuleMeshNames = value;
                OnPropertyChanged("_3DModuleMeshNames");
            }
        }

        /// <summary>
        /// Staging values. The property-panel button copies them into the live _3DModule values
        /// only when the viewer reports ApplyFlag.
        /// </summary>
        public string _3DModuleImageCache { get; set; } = null;
        public double _3DModuleWidthCache { get; set; } = -1;
        public double _3DModuleLengthCache { get; set; } = -1;
        public double _3DModuleHeightCache { get; set; } = -1;

        /// <summary>
        /// Starts true so the first 3D draw decodes the preview.
        /// </summary>
        public bool _3DModuleRefreshFlag { get; set; } = true;

        #endregion

        #region 构造


        /// <summary>
        ///     构造函数
        /// </summary>
        public PictureView()
        {
            // Every instance starts both background loops here. The default is 100×100 at the
            // origin.
            baseInit();
            Move(new Point(0, 0));
            Resize(new Size(100, 100));
        }

        /// <summary>
        ///     构造函数
        /// </summary>
        /// <param name="pos"></param>
        public PictureView(Point pos)
        {
            baseInit();
            Move(pos);
            Resize(new Size(100, 100));
        }

        /// <summary>
        ///     构造函数
        /// </summary>
        /// <param name="pos"></param>
        public PictureView(Point pos, Size size)
        {
            baseInit();
            Move(pos);
            Resize(size);
        }

        #endregion

        #region 开放属性

        /// <summary>
        /// Center is the element's key point.
        /// </summary>
        public override Point KeyPoint => Center;

        public TextView.FontFamilyInfo CurrentFont
        {
            get;
            set;
        }

        #endregion

        #region 通用功能

        /// <summary>
        /// Copiable properties are found by reflection once, when the type is initialised.
        /// </summary>
        public static List<PropertyInfo> PropertiesInfo { get; set; } = Global.GetCopiableProperties(MethodBase.GetCurrentMethod().DeclaringType, false);
        /// <summary>
        ///     工具箱中的信息
        /// </summary>
        public static SDrawingInfo Info { get; set; } = new SDrawingInfo()
        {
            Name = "图片",
            ControlType = typeof(PictureView),
            ItemType = typeof(Items.Picture),
            Type = SDrawingTypeCollection.GetSDrawingType(typeof(PictureView), "一般元件"),
            Icon2 = "\uE7B7",
            IconSize = 16,
            ClickEvent = (sender, e) =>
            {

            },
            ParaCreations = new ParaCreationCollection()
            {
                Paras = new List<ParaCreation>()
                {
                    new ParaCreation("起始点","请确认放置位置",0,0)
                    {
                        Action = (para,sdrawing,input) =>
                        {

                        }
                    }
                }
            }
        };

        private static SkiaSharp.SKPaint paint2 = null;
        private static SkiaSharp.SKColor simpleColor = CoreHelper.ToColor("#B0FFD400").ToSKColor();
        private static SkiaSharp.SKColor whiteColor = CoreHelper.ToColor("#ffffff").ToSKColor();
        private static SkiaSharp.SKColor selecttedColor = CoreHelper.ToColor("#10ffffff").ToSKColor();
        /// <summary>
        /// Loaded once from the application's Resources folder. Draw uses it when a frame has no
        /// image.
        /// </summary>
        public static SkiaSharp.SKImage defaultImg = DrawingAsset.GetImage(Associate.GetApplicationDirectory() + @"\Resources\Imgs\default.png");
        private static SkiaSharp.SKPaint selecttedColorPaint = new SkiaSharp.SKPaint()
        {
            Color = selecttedColor,
            IsAntialias = true,
            Style = SkiaSharp.SKPaintStyle.Fill,
        };
        /// <summary>
        /// A single paint shared by all instances for captions. Draw rewrites its size on each use.
        /// </summary>
        private static SkiaSharp.SKPaint paintText = new SkiaSharp.SKPaint
        {
            IsAntialias = Global.Instance.MapIsAntialias,
            Style = SkiaSharp.SKPaintStyle.Fill,
            TextAlign = SkiaSharp.SKTextAlign.Center,
            TextSize = 30f,
        };
        /// <summary>
        /// Stroke paint for the 3D footprint outline.
        /// </summary>
        private static SkiaSharp.SKPaint paint3DRect = new SkiaSharp.SKPaint
        {
            IsAntialias = Global.Instance.MapIsAntialias,
            Style = SkiaSharp.SKPaintStyle.Stroke,
            TextAlign = SkiaSharp.SKTextAlign.Center,
            TextSize = 30f,
            Color = CoreHelper.ToColor("#FF8000").ToSKColor()
        };

        /// <summary>
        /// Property-panel and save descriptors are built once, when the type is initialised, by the
        /// two methods below.
        /// </summary>
        public static PropertyDetailCollection PropertyShow { get; set; } = new PropertyDetailCollection(MethodBase.GetCurrentMethod().DeclaringType.Name);
        public static Dictionary<string, PropertyDetail> PropertyDetail { get; set; } = addPropertyDetail(PropertyShow);

        public static SavePropertyDetailCollection PropertySave { get; set; } = new SavePropertyDetailCollection(MethodBase.GetCurrentMethod().DeclaringType.Name);
        public static Dictionary<string, SavePropertyDetail> PropertySaveDetail { get; set; } = addSavePropertyDetail(PropertySave);

        public static new Dictionary<string, PropertyDetail> addPropertyDetail(PropertyDetailCollection collection)
        {
            // Base descriptors are added first. Each entry binds a property expression to a mapped
            // label and a control type.
            SDrawing.addPropertyDetail(collection);

            PropertyDetail PCenter = PPTHelper.PropertyAdd<PictureView, Point>(collection, (c) => c.Position, CoreHelper.Map("位置"), BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            PCenter.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);

            //尺寸
            PropertyDetail PSize = PPTHelper.PropertyAdd<PictureView, Size>(collection, (c) => c.Size, CoreHelper.Map("尺寸"), BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            PSize.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);

            PropertyDetail PIsAntialias = PPTHelper.PropertyAdd<PictureView, bool>(collection, (c) => c.IsAntialias, CoreHelper.Map("消除锯齿"), BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            PIsAntialias.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);

            //质效
            PropertyDetail PFilterQuality = PPTHelper.PropertyAdd<PictureView, SkiaSharp.SKFilterQuality>(collection, (c) => c.Quality, CoreHelper.Map("图像质量"), BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            PFilterQuality.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.ComboBox);
            // Four entries are listed in the same order as SKFilterQuality's None, Low, Medium and
            // High.
            PFilterQuality.ComboList.Add(CoreHelper.Map("关闭"));
            PFilterQuality.ComboList.Add(CoreHelper.Map("低质量"));
            PFilterQuality.ComboList.Add(CoreHelper.Map("中质量"));
            PFilterQuality.ComboList.Add(CoreHelper.Map("高质量"));

            //更改图片
            PropertyDetail PSrc = PPTHelper.PropertyAdd(collection, CoreHelper.Map("更改图片"), BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            PSrc.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.Button);

            // Opens the picture selector in the config area. When it exits with several items
            // selected, this picture's frames are copied into every other selected PictureView.
            // The property panel is then refreshed.
            PSrc.ButtonFunc = (obj, pd) =>
            {
                var self = obj as PictureView;
                PictureSelecttor pictureSelecttor = new PictureSelecttor();
                pictureSelecttor.Pic = self;

                pictureSelecttor.Exit = () =>
                {
                    //相同的切换到另一个图元
                    if (Global.Canvas.ItemSelecttion.Count > 1)
                    {
                        Global.Canvas.ItemSelecttion.Foreach(drawing =>
                        {
                            if (drawing as PictureView is PictureView picture && picture != self)
                            {
                                self.Frames.CopyTo(picture.Frames);
                            }
                            return false;
                        });
                    }

                    Global.Canvas.PropertyMonitor_Click(null, null);
                };

                Global.Canvas.ConfigAreaShow(pictureSelecttor);
            };

            PropertyDetail PFrameIndex = PPTHelper.PropertyAdd<PictureView, int>(collection, (c) => c.CurrentFrameIndex, CoreHelper.Map("当前帧"), BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            //类型
            {
                // Restricts the frame index entry to numbers.
                PFrameIndex.ValueCheckType = BradeZo.Dispatch.PPT.PropertyDetail.ValueCheckTypeEnum.Number;
            }
            PFrameIndex.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);

            PropertyDetail PAnimation = PPTHelper.PropertyAdd<PictureView, bool>(collection, (c) => c.IsAnimation, CoreHelper.Map("启用动画"), BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            PAnimation.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);

            PropertyDetail PAnimationEnable = PPTHelper.PropertyAdd<PictureView, bool>(collection, (c) => c.AnimationEnable, CoreHelper.Map("开始动画"), BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            PAnimationEnable.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);

            PropertyDetail PAnimationInterval = PPTHelper.PropertyAdd<PictureView, double>(collection, (c) => c.AnimationInterval, CoreHelper.Map("M帧间隔秒"), BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            PAnimationInterval.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            //类型
            {
                PAnimationInterval.ValueCheckType = BradeZo.Dispatch.PPT.PropertyDetail.ValueCheckTypeEnum.Number;
                // Keeps the frame interval at 0.1 s or more.
                PAnimationInterval.Double_min = 0.1;
            }


            //三维M
            PropertyDetail P3DM = PPTHelper.PropertyAdd(collection, CoreHelper.Map("三维M"), BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            P3DM.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.Title);

            PropertyDetail P3D = PPTHelper.PropertyAdd<PictureView, _3DModuleInfo>(collection, (c) => c._3DModule, CoreHelper.Map("三维模型"), BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            P3D.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.Button);
            P3D.ButtonName = "设置";
            // Creates module info if there is none and shows the viewer modally. On apply, the
            // cached size and image go to this picture and to each selected PictureView. Each gets
            // the viewer's Info and a refresh flag, so the next Draw decodes the preview again.
            P3D.ButtonFunc = (obj, pd) =>
            {
                var s = obj as PictureView;
                if (s._3DModule == null)
                    s._3DModule = new _3DModuleInfo();

                
                _3DViewer viewer = new _3DViewer(s._3DModule, s);
                viewer.ShowDialog();

                if(viewer.ApplyFlag)
                {
                    s._3DModuleImage = s._3DModuleImageCache;
                    s._3DModuleWidth = s._3DModuleWidthCache;
                    s._3DModuleLength = s._3DModuleLengthCache;
                    s._3DModuleHeight = s._3DModuleHeightCache;

                    var pictures = Global.Canvas.ItemSelecttion.Selections.Where(x => x is PictureView).Cast<PictureView>().ToList();
                    foreach (var picture in pictures)
                    {
                        picture._3DModule = viewer.Info;
                        picture._3DModuleImage = s._3DModuleImageCache;
                        picture._3DModuleWidth = s._3DModuleWidthCache;
                        picture._3DModuleLength = s._3DModuleLengthCache;
                        picture._3DModuleHeight = s._3DModuleHeightCache;
                        picture._3DModuleRefreshFlag = true;

                        picture.SafeInvalidate();
                    }

                    s._3DModule = viewer.Info;
                }
            };
            // Runs during type initialisation, because this method is called from a static
            // initialiser.
            Global.Instance.Current3DModuleOwner = null;

            return collection.Map;
        }

        public new static Dictionary<string, SavePropertyDetail> addSavePropertyDetail(SavePropertyDetailCollection collection)
        {
            // After the base set, this registers antialias, quality, frame index, IsAnimation,
            // Frames and the 3D module values for saving. AnimationInterval and AnimationEnable
            // are not among them.
            SDrawing.addSavePropertyDetail(collection);
            SavePropertyDetail PSavePIsAntialias = SavePropertyDetailHelper.PropertyAdd<PictureView, bool>(collection, (c) => c.IsAntialias, "消除锯齿", SavePropertyDetail.SerializeModeEnum.FileSystem);
            SavePropertyDetail PSavePFilterQuality = SavePropertyDetailHelper.PropertyAdd<PictureView, SkiaSharp.SKFilterQuality>(collection, (c) => c.Quality, "图像质量", SavePropertyDetail.SerializeModeEnum.FileSystem);
            SavePropertyDetail PSavePFrameIndex = SavePropertyDetailHelper.PropertyAdd<PictureView, int>(collection, (c) => c.CurrentFrameIndex, "当前帧", SavePropertyDetail.SerializeModeEnum.FileSystem);
            SavePropertyDetail PSavePAnimation = SavePropertyDetailHelper.PropertyAdd<PictureView, bool>(collection, (c) => c.IsAnimation, "启用动画", SavePropertyDetail.SerializeModeEnum.FileSystem);
            SavePropertyDetail PSavePFrames = SavePropertyDetailHelper.PropertyAdd<PictureView, FrameCollection>(collection, (c) => c.Frames, "帧", SavePropertyDetail.SerializeModeEnum.FileSystem);


            SavePropertyDetail PSavefile = SavePropertyDetailHelper.PropertyAdd<PictureView, _3DModuleInfo>(collection, (c) => c._3DModule, "_3DModule", SavePropertyDetail.SerializeModeEnum.FileSystem);
            SavePropertyDetail PSavefile2 = SavePropertyDetailHelper.PropertyAdd<PictureView, double>(collection, (c) => c._3DModuleWidth, "_3DModuleWidth", SavePropertyDetail.SerializeModeEnum.FileSystem);
            SavePropertyDetail PSavefile3 = SavePropertyDetailHelper.PropertyAdd<PictureView, double>(collection, (c) => c._3DModuleLength, "_3DModuleLength", SavePropertyDetail.SerializeModeEnum.FileSystem);
            SavePropertyDetail PSavefile4 = SavePropertyDetailHelper.PropertyAdd<PictureView, double>(collection, (c) => c._3DModuleHeight, "_3DModuleHeight", SavePropertyDetail.SerializeModeEnum.FileSystem);
            SavePropertyDetail PSavefile5 = SavePropertyDetailHelper.PropertyAdd<PictureView, string>(collection, (c) => c._3DModuleImage, "_3DModuleImage", SavePropertyDetail.SerializeModeEnum.FileSystem);


            return collection.Map;
        }

        #endregion
    }

}
