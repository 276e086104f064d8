/*
 * Finishes pointer gestures on the canvas and runs the map analyses that follow edits.
 * GetViewAttach snaps the cursor into horizontal and vertical alignment with points of other
 * drawings and stores both matches on the canvas; OnMouseUp clears them once a gesture ends.
 * OnMouseUp resets press, drag and selection state, passes the release to the hit item or to the
 * global view being created, and turns the before/after transforms in TranslateInfo into one undo
 * entry. The Delay* methods hand work to delay task objects. DelayAnalysisMap and DelayAnalysis
 * detach paths from stations before GlobalAnalysis recomputes the links on a background task.
 * SameMarkCheck flags stations that share a mark value or a position, and AnalysisPocketLines
 * groups paths into pocket lines and passageways by how many paths meet at each end station, while
 * PocketLinesDispose tears those groups down.
 */
using Newtonsoft.Json;
using BradeZo.Model.Navigation;
using Newtonsoft.Json.Linq;
using BradeZo.Items;
using BradeZo.Modules;
using BradeZo.Modules.Algorithm;
using BradeZo.Modules.UndoRedo;
using BradeZo.Viewer.View.Controls;
using BradeZo.Viewer.View.Controls.Info;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Resources;

namespace BradeZo.Viewer.View
{
    /// <summary>
    /// 画板
    /// </summary>
    public partial class SCanvas : UserControl, INotifyPropertyChanged, ISCanvas
    {
        /// <summary>
        /// Converts the screen point to view coordinates and looks for two matches among the
        /// drawings of the areas in view. A vertical match is a point whose X lies within
        /// attachMinDis of the cursor; a horizontal match is a point whose Y does. A candidate only
        /// counts when its full distance from the cursor exceeds minDisWithCenter. The method
        /// returns null when nothing matches; otherwise it returns the cursor with X taken from the
        /// vertical match and Y from the horizontal match.
        /// </summary>
        public Point? GetViewAttach(Point _curMouseScreenPos, ISDrawing curDrawing)
        {
            // The move tool never snaps. It returns before the stored attach infos are
            // overwritten, so they keep the values from the previous call.
            if (DrawingItem is BradeZo.Items.MoveTool)
            {
                return null;
            }
            Point curMouseViewPos = TransPointToView(
                _curMouseScreenPos
                );


            AttachViewInfo horAttachViewInfo = null;
            AttachViewInfo verAttachViewInfo = null;
            // Gathers the map children of every area returned for the current view area, removes
            // duplicates, keeps those passing GetValidNetwork2 and sorts them by Depth. Each axis
            // keeps the first match it finds, so drawings with a lower Depth win when several
            // align.
            var areas = AreaList.GetAreas(BradeZo.Model.Global.Instance.AreaList, ViewAreaConvert
                     );
            var mapDrawings = areas.SelectMany(x => BradeZo.Model.Global.Instance.AreaList.GetMapChildren(x)).Distinct().Where(x => DrawingAsset.GetValidNetwork2(x)).OrderBy(x => x.Depth);
            // With no candidates, both matches stay null and the method returns null below.
            if (mapDrawings.Count() > 0)
            {
                foreach (var iThing in mapDrawings)
                {
                    if (iThing is ISDrawing)
                    {
                        // The drawing passed as curDrawing is skipped so it cannot snap to its own
                        // points.
                        if (iThing is ISDrawing iTingSDrawing && iTingSDrawing == curDrawing)
                            continue;

                        // With more than one item selected, every selected drawing is skipped, not
                        // only curDrawing. With a single selection, only curDrawing is excluded.
                        if (ItemSelecttion.Count > 1 && ItemSelecttion.Contains(iThing as ISDrawing))
                        {
                            continue;
                        }
                        // Paths offer their start, end and key points as candidates. A path that
                        // is also a PolygonView offers each polygon vertex as well.
                        if (iThing is IPath iPath)
                        {
                            Point startPoint = iPath.GetStartPoint();
                            Point endPoint = iPath.GetEndPoint();
                            Point keyPoint = iPath.KeyPoint;
                            // This is only searched while no vertical match exists, so a match
                            // from an earlier drawing is never replaced by a later one. Start, end
                            // and key point form an else-if chain. If the start point is within
                            // attachMinDis on X but too close to the cursor overall, the end and
                            // key points of this drawing are not tried.
                            if (verAttachViewInfo == null)
                            {
                                if (
                                    Math.Abs(startPoint.X - curMouseViewPos.X) <= BradeZo.Model.Global.attachMinDis

                                    )
                                {
                                    if (
                                       GeometryHelper.Dist(startPoint, curMouseViewPos) > BradeZo.Model.Global.minDisWithCenter
                                        )
                                    {
                                        verAttachViewInfo = new AttachViewInfo()
                                        {
                                            ViewPoint = startPoint,
                                            MousePoint = curMouseViewPos,
                                            Drawing = iThing as ISDrawing
                                        };
                                    }
                                }
                                else if (
                                    Math.Abs(endPoint.X - curMouseViewPos.X) <= BradeZo.Model.Global.attachMinDis
                                    )
                                {
                                    if (
                                       GeometryHelper.Dist(endPoint, curMouseViewPos) > BradeZo.Model.Global.minDisWithCenter
                                        )
                                    {
                                        verAttachViewInfo = new AttachViewInfo()
                                        {
                                            ViewPoint = endPoint,
                                            MousePoint = curMouseViewPos,
                                            Drawing = iThing as ISDrawing

                                        };
                                    }
                                }
                                else if (
                                    Math.Abs(keyPoint.X - curMouseViewPos.X) <= BradeZo.Model.Global.attachMinDis
                                    )
                                {
                                    if (
                                       GeometryHelper.Dist(keyPoint, curMouseViewPos) > BradeZo.Model.Global.minDisWithCenter
                                        )
                                    {
                                        verAttachViewInfo = new AttachViewInfo()
                                        {
                                            ViewPoint = keyPoint,
                                            MousePoint = curMouseViewPos,
                                            Drawing = iThing as ISDrawing

                                        };
                                    }
                                }
                                // Vertices are tested after the path's own points. A qualifying
                                // vertex overwrites a match just taken from this drawing's start,
                                // end or key point. The break keeps the first qualifying vertex in
                                // Points order.
                                if (iThing is Controls.PolygonView iTingPgView)
                                {
                                    foreach (var polyPoint in iTingPgView.Polygons.Points)
                                    {
                                        if (
                                   Math.Abs(polyPoint.Point.X - curMouseViewPos.X) <= BradeZo.Model.Global.attachMinDis
                               )
                                        {
                                            if (
                                               GeometryHelper.Dist(polyPoint.Point, curMouseViewPos) > BradeZo.Model.Global.minDisWithCenter
                                                )
                                            {
                                                verAttachViewInfo = new AttachViewInfo()
                                                {
                                                    ViewPoint = polyPoint.Point,
                                                    MousePoint = curMouseViewPos,
                                                    Drawing = iThing as ISDrawing
                                                };
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            // Mirrors the vertical search using Y values. It runs independently,
                            // so one drawing can supply both matches.
                            if (horAttachViewInfo == null)
                            {
                                if (
                                Math.Abs(startPoint.Y - curMouseViewPos.Y) <= BradeZo.Model.Global.attachMinDis
                                )
                                {
                                    if (
                                    GeometryHelper.Dist(startPoint, curMouseViewPos) > BradeZo.Model.Global.minDisWithCenter
                                    )
                                    {
                                        horAttachViewInfo = new AttachViewInfo()
                                        {
                                            ViewPoint = startPoint,
                                            MousePoint = curMouseViewPos,
                                            Drawing = iThing as ISDrawing

                                        };
                                    }
                                }
                                else if (Math.Abs(endPoint.Y - curMouseViewPos.Y) <= BradeZo.Model.Global.attachMinDis
                                    )
                                {
                                    if (
                                    GeometryHelper.Dist(endPoint, curMouseViewPos) > BradeZo.Model.Global.minDisWithCenter
                                    )
                                    {
                                        horAttachViewInfo = new AttachViewInfo()
                                        {
                                            ViewPoint = endPoint,
                                            MousePoint = curMouseViewPos,
                                            Drawing = iThing as ISDrawing

                                        };
                                    }
                                }
                                else if (Math.Abs(keyPoint.Y - curMouseViewPos.Y) <= BradeZo.Model.Global.attachMinDis
                                   )
                                {
                                    if (
                                    GeometryHelper.Dist(keyPoint, curMouseViewPos) > BradeZo.Model.Global.minDisWithCenter
                                    )
                                    {
                                        horAttachViewInfo = new AttachViewInfo()
                                        {
                                            ViewPoint = keyPoint,
                                            MousePoint = curMouseViewPos,
                                            Drawing = iThing as ISDrawing

                                        };
                                    }
                                }
                                // As in the vertical search, the first qualifying vertex replaces
                                // a horizontal match taken from this drawing's path points.
                                if (iThing is Controls.PolygonView polygonView)
                                {
                                    foreach (var polyPoint in polygonView.Polygons.Points)
                                    {
                                        if (Math.Abs(polyPoint.Point.Y - curMouseViewPos.Y) <= BradeZo.Model.Global.attachMinDis
                                           )
                                        {
                                            if (
                                            GeometryHelper.Dist(polyPoint.Point, curMouseViewPos) > BradeZo.Model.Global.minDisWithCenter
                                            )
                                            {
                                                horAttachViewInfo = new AttachViewInfo()
                                                {
                                                    ViewPoint = polyPoint.Point,
                                                    MousePoint = curMouseViewPos,
                                                    Drawing = iThing as ISDrawing
                                                };
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else if (iThing is ISDrawing)
                        {
                            // Drawings that are not paths contribute only their KeyPoint. When
                            // KeyPoint is null the drawing is skipped entirely.
                            var keyPointEx = (iThing as ISDrawing)?.KeyPoint;
                            if (keyPointEx is not Point keyPoint)
                                continue;
                            var sketchStation = keyPoint;
                            if (verAttachViewInfo == null)
                            {
                                if (
                                    Math.Abs(sketchStation.X - curMouseViewPos.X) <= BradeZo.Model.Global.attachMinDis
                                    )
                                {
                                    if (
                                       GeometryHelper.Dist(sketchStation, curMouseViewPos) > BradeZo.Model.Global.minDisWithCenter
                                        )
                                    {
                                        verAttachViewInfo = new AttachViewInfo()
                                        {
                                            ViewPoint = sketchStation,
                                            MousePoint = curMouseViewPos,
                                            Drawing = iThing as ISDrawing

                                        };
                                    }
                                }
                            }
                            if (horAttachViewInfo == null)
                            {
                                if (
                                    Math.Abs(sketchStation.Y - curMouseViewPos.Y) <= BradeZo.Model.Global.attachMinDis
                                   )
                                {
                                    if (
                                       GeometryHelper.Dist(sketchStation, curMouseViewPos) > BradeZo.Model.Global.minDisWithCenter
                                        )
                                    {
                                        horAttachViewInfo = new AttachViewInfo()
                                        {
                                            ViewPoint = sketchStation,
                                            MousePoint = curMouseViewPos,
                                            Drawing = iThing as ISDrawing

                                        };
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Both results are stored even when null, which replaces whatever the previous call
            // left behind.
            HorAttachViewInfo = horAttachViewInfo;
            VerAttachViewInfo = verAttachViewInfo;
            if (HorAttachViewInfo == null && VerAttachViewInfo == null)
            {
                return null;
            }
            else
            {
                // Only the snapped axes are changed. Example: cursor at (103, 48), a horizontal
                // match at y 50 and a vertical match at x 100 give (100, 50). With only the
                // horizontal match the result is (103, 50).
                Point curPoint = curMouseViewPos;
                if (HorAttachViewInfo != null)
                    curPoint = new Point(curPoint.X, HorAttachViewInfo.ViewPoint.Y);
                if (VerAttachViewInfo != null)
                    curPoint = new Point(VerAttachViewInfo.ViewPoint.X, curPoint.Y);
                return curPoint;
            }
        }

        /// <summary>
        /// Ends any press. It first resets the move, drag and rotate state and the area move
        /// offsets. It then handles the release either as a click on empty space or as a release
        /// forwarded to the hit item. Shared cleanup follows, then the drag stop event, and finally
        /// the undo record for any transformed drawings.
        /// </summary>
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            BradeZo.Model.Global.Instance.MoveHandler = false;
            Draging = false;
            RotateSelecttion = 0d;
            MouseUpPoint = e.GetPosition(this);
            MoveAreaX = 0;
            MoveAreaY = 0;
            // hitInfo is a tuple. Item1 tells whether the press hit an item and Item2 is the
            // object that receives the release. A null hitInfo is treated the same as a miss.
            if (hitInfo == null || !hitInfo.Item1)
            {
                // A release within 5 units of the press point, with Ctrl not held, counts as a
                // click on empty space. It hides both selection borders and clears the selection
                // unless IsDrawing is set. Holding Ctrl keeps the current selection.
                if (GeometryHelper.Dist(MouseDownPoint, MouseUpPoint) <= 5 && !(
                            (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control
                            ))
                {
                    SelectBorder.Size = new System.Windows.Size(0, 0);
                    SelectBorder.Visible = false;
                    SelectBorder.Invalidate();
                    // Corners at float.MinValue serve as the empty value here. AttachPointPosition
                    // and multiSelectStartPoint get the same kind of value further down.
                    SelecttedRectangle = new SKRect(float.MinValue, float.MinValue, float.MinValue, float.MinValue);
                    this.SelectionBorder.Size = new System.Windows.Size(0, 0);
                    this.SelectionBorder.Visible = false;
                    this.SelectionBorder.Invalidate();
                    // Before a multi-selection is cleared, DelayAnalysis copies the selected
                    // stations and paths synchronously, so the work it queues still sees them
                    // after the Clear below. MultiMove and IgnoreAnalysis are set only for the
                    // duration of that synchronous call.
                    if (ItemSelecttion.Count > 1)
                    {
                        BradeZo.Model.Global.Instance.MultiMove = true;
                        BradeZo.Model.Global.Instance.IgnoreAnalysis = true;
                        BradeZo.Model.Global.Canvas.DelayAnalysis();
                        BradeZo.Model.Global.Instance.MultiMove = false;
                        BradeZo.Model.Global.Instance.IgnoreAnalysis = false;
                    }
                    if (!IsDrawing)
                        ItemSelecttion.Clear();
                }
                // Runs for any left-button release on empty space, whether or not it counted as a
                // click.
                if (e.ChangedButton == MouseButton.Left)
                {
                    UKeyNavigate.Clear();
                    MoveCargo.Clear();
                }

            }
            else
            {
                // The hit item receives the release in view coordinates, matching what
                // GetViewAttach uses.
                var mouseP = e.GetPosition(this);
                Point curMouseViewPos = TransPointToView(
                    mouseP
                    );
                hitInfo?.Item2?.OnMouseUp(curMouseViewPos, e);
                // The previously highlighted path is repainted once and then forgotten.
                if (PrevHitPath != null)
                {
                    PrevHitPath.SafeInvalidate();
                    PrevHitPath = null;
                }
                if (this.ItemSelecttion.Count > 1)
                {
                    MultiSelecttedMouseUp();
                }
            }
            // Shared cleanup for both branches, so the next press starts with no hit, no pressed
            // buttons and no recorded rectangle.
            RecordSelecttedRectangle = new System.Windows.Size(0, 0);
            hitInfo = null;
            hitItemFlag = false;
            mouseDown = false;
            mouseRightDown = false;
            // A rubber-band selection is evaluated by MultiSelectCalc before its flag is cleared
            // and its border hidden.
            if (multiSelect)
                MultiSelectCalc();
            multiSelect = false;
            SelectBorder.Size = new System.Windows.Size(0, 0);
            SelectBorder.Visible = false;
            SelectBorder.Invalidate();
            // The global view being created also gets the release. If it marked itself for
            // deletion during that call, it is deleted here, focus returns to mainBorder and the
            // cursor is reset.
            if (CurrentCreateGlobalView != null)
            {
                var curMouseViewPos = TransPointToView(e.GetPosition(this));
                CurrentCreateGlobalView.OnMouseUp(curMouseViewPos, e);
            }
            if (CurrentCreateGlobalView != null && CurrentCreateGlobalView.DeleteFlag)
            {
                CurrentCreateGlobalView.Delete();
                CurrentCreateGlobalView = null;
                mainBorder.Focus();
                Cursor = Cursors.Arrow;
            }
            ReleaseMouseCapture();
            // The drag offset is measured from the drag origin to the release point. Example:
            // origin (10, 20) and release (60, 5) give dragX 50 and dragY -15.
            if (_dragActive && IsDraggingEnabled)
            {
                _dragActive = false;
                var _releasePos = MouseUpPoint;
                var dragX = _releasePos.X - _originScreenCoordPosition.X;
                var dragY = _releasePos.Y - _originScreenCoordPosition.Y;
                DragStop?.Invoke(this, new SCanvas.DragMoveEventArgs(e, dragX, dragY));

            }

            AttachPointPosition = new System.Windows.Point(double.MinValue, double.MinValue);
            multiSelectStartPoint = new SKPoint(float.MinValue, float.MinValue);
            // TranslateInfo holds, for each drawing, its key point, radian and size from before
            // the gesture. A drawing counts as changed when its key point differs beyond the
            // tolerance argument of 1, its radian or size differs, or KeyInfoChanged reports a
            // change. Drawings still in IsDrawing are skipped. Only changed drawings are added to
            // Currents.
            if (TranslateInfo != null)
            {
                bool add = false;
                foreach (var original in TranslateInfo.Origins)
                {
                    var drawing = original.Item1;
                    if (drawing.IsDrawing)
                        continue;
                    if (!GeometryHelper.PointEquals(drawing.KeyPoint, original.Item2, 1) || drawing.Radian != original.Item3
                        || drawing.Size != original.Item4 || drawing.KeyInfoChanged(original.Item2))
                    {
                        add = true;
                        this.TranslateInfo.AddCurrent(drawing, drawing.KeyPoint, drawing.Radian, drawing.Size, drawing.KeyInfo);
                    }
                }
                // When nothing changed, no undo entry is made. TranslateInfo is cleared in both
                // cases, so the next gesture starts a new record.
                if (add)
                {
                    var intervalInfo = new UnRedo.UnRedoInfo()
                    {
                        Action = UnRedo.ActionType.MultiTransform,
                        Object = TranslateInfo
                    };
                    // The log line names the action mapped to MultiTransform and lists the changed
                    // drawings. Any exception while building or writing it is swallowed, so the
                    // undo entry below is still added.
                    try
                    {
                        var act = UnRedo.IntervalInfo.ActionTypeMapping.Where(x => x.Item1 == intervalInfo.Action).Select(x => new Model.KeyValueSC<string, string>(x.Item2, x.Item3)).FirstOrDefault();
                        var db = string.Format(
                                            "操作记录 : {0} {1}"
                                            , act.name
                                            , string.Join(",", TranslateInfo.Currents.Select(x => x.Item1?.ToString())));
                        BradeZo.Model.SLogHelper.SLogCreate(db, BradeZo.Model.SLogTypeEnum.Info, BradeZo.Model.SLogSourceEnum.UI);
                    }
                    catch
                    {

                    }
                    // All changed drawings share one MultiTransform entry, so a single undo
                    // reverts the whole gesture.
                    UnRedo.Instance.IntervalInfosAdd(intervalInfo);
                }
                this.TranslateInfo = null;
            }
            // The snap results from GetViewAttach only apply while the button is down.
            this.HorAttachViewInfo = null;
            this.VerAttachViewInfo = null;
        }

        /// <summary>
        /// 全局鼠标滚轮触发
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            // Each global view the iteration visits is offered the wheel delta. Any view returning
            // true marks the event handled, and the base handler is still called afterwards.
            BradeZo.Model.Global.Instance.GlobalViewsForeach((view) =>
             {
                 if (view.OnMouseWheel(e.Delta))
                     e.Handled = true;
                 return false;
             });
            base.OnPreviewMouseWheel(e);
        }

        /// <summary>
        /// Queues a full re-analysis of the map. It disposes both global path caches, detaches
        /// every path from its stations and then awaits GlobalAnalysis(true). KeepText holds the
        /// status text for the whole run and is released at the end.
        /// </summary>
        public void DelayAnalysisMap()
        {
            delayTaskMultiOperator.Action(async () =>
            {
                BradeZo.Model.Global.Instance.AnalysisText.KeepText = true;
                BradeZo.Model.Global.Instance.AnalysisText.SetText(CoreHelper.Map("分析节点中"));
                BradeZo.Model.Global.Instance.PathGetterCacheGlobal?.Dispose();
                BradeZo.Model.Global.Instance.PathDirCacheGlobal?.Dispose();
                foreach (var path in BradeZo.Model.Global.Instance.Paths)
                {
                    // Links are removed from both sides. Each station drops the PathInfos entries
                    // that point at this path, and the path then clears its StationInfos.
                    path.StationInfos.Foreach(info =>
                    {
                        // The matching entries are collected into a list first and then removed in
                        // one call.
                        var infos = info.StationModel.PathInfos.WhereToList(x => x?.Path == path);
                        info.StationModel.PathInfos.RemoveRange(infos);
                    });
                    path.StationInfos.Clear();
                }

                BradeZo.Model.Global.Instance.AnalysisText.SetText(CoreHelper.Map("路径轮廓计算"));
                await GlobalAnalysis(true);

                BradeZo.Model.Global.Instance.AnalysisText.KeepText = false;
            });
        }

        /// <summary>
        /// Captures the selected stations and paths into lists now, not when the queued work runs.
        /// Later changes to the selection, such as OnMouseUp clearing it, therefore do not change
        /// what gets detached. Only those paths are unlinked before GlobalAnalysis runs with all
        /// set to false.
        /// </summary>
        public void DelayAnalysis()
        {
            var drawings
                = BradeZo.Model.Global.Canvas.ItemSelecttion.Selections.Where(x => x is ISDrawing).Cast<ISDrawing>();
            var stationsEx = drawings.Where(x => x is StationView).Cast<StationView>();
            var stations = stationsEx.ToList();
            var pathsEx = drawings.Where(x => x is IPath).Cast<IPath>();
            var paths = pathsEx.ToList();
            delayTaskMultiOperator.Action(async () =>
            {
                var pathsCount = paths.Count;
                var stationsCount = stations.Count;
                BradeZo.Model.Global.Instance.AnalysisText.KeepText = true;
                BradeZo.Model.Global.Instance.AnalysisText.SetText(CoreHelper.Map("分析节点中"));
                foreach (var path in paths)
                {
                    path.StationInfos.Foreach(info =>
                    {
                        var infos = info.StationModel.PathInfos.WhereToList(x => x?.Path == path);
                        info.StationModel.PathInfos.RemoveRange(infos);
                    });
                    path.StationInfos.Clear();
                }

                BradeZo.Model.Global.Instance.AnalysisText.SetText(CoreHelper.Map("路径轮廓计算"));
                await GlobalAnalysis();

                BradeZo.Model.Global.Instance.AnalysisText.KeepText = false;
            });
        }

        /// <summary>
        /// Cancels the token of the previous call and creates a new one, so each call replaces the
        /// earlier token. Task.Run only honours that token if it is cancelled before the work
        /// starts, and CalcStationPathInfo does not receive it. The awaited task is the empty
        /// continuation, which is skipped on cancellation. Here KeepText is set to true but never
        /// reset; the Delay* callers reset it themselves.
        /// </summary>
        public async Task GlobalAnalysis(bool all = false)
        {
            List<IPath> normalPaths = new();
            if (globalAnalysisCancellationToken != null)
                globalAnalysisCancellationToken.Cancel();
            globalAnalysisCancellationToken = new();
            BradeZo.Model.Global.Instance.AnalysisText.KeepText = true;
            BradeZo.Model.Global.Instance.AnalysisText.SetText(CoreHelper.Map("分析节点中"));

            await Task.Run(async () =>
            {
                await CalcStationPathInfo(all, normalPaths);
            }, globalAnalysisCancellationToken.Token).ContinueWith((task) =>
            {
            }, TaskContinuationOptions.NotOnCanceled);
        }

        /// <summary>
        /// Hands SameMarkCheck to sameMarkCheckDelayTask instead of running it directly.
        /// </summary>
        public void DelaySameMarkCheck()
        {
            sameMarkCheckDelayTask.Action(() =>
            {
                SameMarkCheck();
            });
        }

        /// <summary>
        /// Compares each unordered pair of stations once, because i2 starts after i1. That gives
        /// n(n-1)/2 checks, so 4 stations mean 6 pairs. Each matching pair raises a warning, while
        /// each message box appears at most once after the loop. The duplicate flags are only ever
        /// set to true here, never cleared.
        /// </summary>
        public void SameMarkCheck()
        {

            List<Station> stationsDup = new List<Station>();
            List<Station> stationsPointDup = new List<Station>();

            int len = BradeZo.Model.Global.Instance.Stations.Count;
            for (int i1 = 0; i1 < len; i1++)
            {
                for (int i2 = i1 + 1; i2 < len; i2++)
                {
                    var station1 = BradeZo.Model.Global.Instance.Stations[i1];
                    var station2 = BradeZo.Model.Global.Instance.Stations[i2];

                    // When AgvMapEditorObjectNetWork is set, pairs with either station in that
                    // network are skipped, and stations in different networks are still compared.
                    // When it is null, only stations in the same network are compared.
                    if (BradeZo.Model.Global.Instance.AgvMapEditorObjectNetWork != null)
                    {
                        if (station1.Network == BradeZo.Model.Global.Instance.AgvMapEditorObjectNetWork || station2.Network == BradeZo.Model.Global.Instance.AgvMapEditorObjectNetWork)
                            continue;
                    }
                    else if (station1.Network != station2.Network)
                        continue;
                    if (station1 == null || station2 == null)
                        continue;
                    // Only station2, the later station in the list, is flagged and added. The
                    // first station of a duplicate pair is not marked by this pair.
                    if (station1.MarkPointValueMirror == station2.MarkPointValueMirror)
                    {
                        stationsDup.Add(station2);
                        BradeZo.PublicAPI.Tools.Warnning($"{CoreHelper.Map("M存在相同的地标号")}:{station2.MarkPointValueMirror}", BradeZo.PublicAPI.Tools.WarnningType.Warnning);
                        (station2.View as BradeZo.Viewer.View.Controls.StationView).IsMarkDuplicate = true;
                    }
                    // Overlap is judged on the view key points with a tolerance argument of 1.
                    if (GeometryHelper.PointEquals(station1.View.KeyPoint, station2.View.KeyPoint, 1))
                    {
                        stationsPointDup.Add(station2);
                        BradeZo.PublicAPI.Tools.Warnning($"{CoreHelper.Map("M存在重叠的地标")}:{station2.MarkPointValueMirror}", BradeZo.PublicAPI.Tools.WarnningType.Warnning);
                        (station2.View as BradeZo.Viewer.View.Controls.StationView).IsPointDuplicate = true;
                    }
                }
            }
            if (stationsDup.Count > 0)
                MessageBox.Show(CoreHelper.Map("M存在相同的地标号"));
            if (stationsPointDup.Count > 0)
                MessageBox.Show(CoreHelper.Map("M存在重叠的地标"));
        }

        /// <summary>
        /// Hands AnalysisPocketLines to pocketLinesDelayTask.
        /// </summary>
        public void DelayAnalysisPocketLines()
        {
            pocketLinesDelayTask.Action(() =>
            {
                AnalysisPocketLines();
            });
        }

        /// <summary>
        /// Clears the pocket data on every global path, then disposes each non-null group in both
        /// singleton collections and empties the collections. AnalysisPocketLines only groups paths
        /// whose BelongPocketLines is null, so this needs to run first for a full rebuild.
        /// </summary>
        public void PocketLinesDispose()
        {
            foreach (var path in BradeZo.Model.Global.Instance.Paths)
            {
                path.PocketLine = null;
                path.BelongPocketLines?.Dispose();
                path.BelongPocketLines = null;
                path.IsIsolateLine = false;
                path.SingleEnterLine = false;
            }
            BradeZo.Model.Navigation.PocketLinesCollection.Instance.Collections.Foreach(pocketlines =>
            {
                if (pocketlines == null)
                    return;
                pocketlines.Dispose();
            });
            BradeZo.Model.Navigation.PocketLinesCollection.Instance.Collections.Clear();
            BradeZo.Model.Navigation.PassageWaysCollection.Instance.Collections.Foreach(passageWays =>
            {
                if (passageWays == null)
                    return;
                passageWays.Dispose();
            });
            BradeZo.Model.Navigation.PassageWaysCollection.Instance.Collections.Clear();
        }

        /// <summary>
        /// Clears PocketLineReady while it runs and sets it again at the end. The first pass marks
        /// ungrouped paths as isolated. The second pass classifies each ungrouped path that joins
        /// exactly two stations, using how many paths meet at each end: a lone segment, a dead-end
        /// chain found by SearchPocketLines, or a passageway found by SearchPassageway.
        /// </summary>
        public void AnalysisPocketLines()
        {
            BradeZo.Model.Global.Instance.PocketLineReady = false;

            foreach (var station in BradeZo.Model.Global.Instance.Stations)
            {
                station.PathInfos.Foreach(pathInfo =>
                {
                    var iPath = pathInfo.Path;
                    // Paths that already belong to a group are skipped in both passes. Groups left
                    // from an earlier run stay in place unless PocketLinesDispose has cleared
                    // them.
                    if (iPath.BelongPocketLines == null)
                    {
                        if (iPath.StationInfos.Count == 2)
                        {
                            var s1 = iPath.StationInfos[0].StationModel;
                            var s2 = iPath.StationInfos[1].StationModel;
                            // Example: a path between station A with 2 paths and station B with 5
                            // is marked isolated. If both ends have 3 paths, the flag is left
                            // unchanged.
                            if (s1.PathInfos.Count == 2 || s2.PathInfos.Count == 2)
                                iPath.IsIsolateLine = true;
                        }
                    }
                });
            }

            var temp = new List<IPath>();
            foreach (var iPath in BradeZo.Model.Global.Instance.Paths)
            {
                if (iPath.StationInfos.Count == 2)//属于两个站点的路
                {
                    if (iPath.BelongPocketLines != null)
                    {
                        // Every path in a new group gets BelongPocketLines, so later paths of the
                        // same chain are skipped here and each chain is grouped once.
                        continue;
                    }
                    var s1 = iPath.StationInfos[0].StationModel;
                    var s2 = iPath.StationInfos[1].StationModel;
                    // Both ends have only this path, so the segment forms a pocket group on its
                    // own.
                    if (s1.PathInfos.Count == 1 && s2.PathInfos.Count == 1)
                    {
                        var pocketLines = new Model.Navigation.PocketLines();
                        iPath.BelongPocketLines = pocketLines;
                        Model.Navigation.PocketLineHelper.Add(pocketLines, new Model.Navigation.PocketLine(iPath));
                        iPath.IsIsolateLine = true;
                        iPath.SingleEnterLine = true;
                        Model.Navigation.PocketLineHelper.Add(Model.Navigation.PocketLinesCollection.Instance, pocketLines);
                        pocketLines.Order();
                    }
                    else if (s1.PathInfos.Count == 1 || s2.PathInfos.Count == 1)
                    {
                        // cs is the end that has more than one path, and the search continues from
                        // there. Example: s1 with 1 path and s2 with 3 gives cs = s2.
                        var cs = s1.PathInfos.Count == 1 ? s2 : s1;

                        var infos = new List<IPath>();
                        infos.Add(iPath);
                        SearchPocketLines(iPath, cs, infos);

                        var pocketLines = new Model.Navigation.PocketLines();
                        foreach (var item in infos)
                        {
                            item.BelongPocketLines = pocketLines;
                            Model.Navigation.PocketLineHelper.Add(pocketLines, new Model.Navigation.PocketLine(item));
                            item.IsIsolateLine = true;
                            item.SingleEnterLine = true;
                        }
                        Model.Navigation.PocketLineHelper.Add(Model.Navigation.PocketLinesCollection.Instance, pocketLines);
                        pocketLines.Order();

                    }
                    else if ((s1.PathInfos.Count == 2 && s2.PathInfos.Count > 2) || (s1.PathInfos.Count > 2 && s2.PathInfos.Count == 2))
                    {
                        // cs is the end with exactly two paths. Example: s1 with 3 paths and s2
                        // with 2 gives cs = s2, and the search follows the chain through it.
                        var cs = s1.PathInfos.Count > 2 ? s2 : s1;
                        var infos = new List<IPath>();
                        infos.Add(iPath);
                        SearchPassageway(iPath, cs, infos);
                        // A passageway is created only if the search found more than this one path
                        // and no station on the chain is a dead end with a single path. Otherwise
                        // the paths stay ungrouped and their SingleEnterLine flags are not
                        // touched.
                        if (infos.Count > 1)
                        {
                            var distinctStation = infos.SelectMany(x => x.StationInfos.Select(y => y.StationModel)).Distinct().ToList();
                            if (!distinctStation.Where(x => x.PathInfos?.Count == 1).Any())
                            {
                                var passageWays = new Model.Navigation.PassageWays();
                                foreach (var item in infos)
                                {
                                    item.BelongPocketLines = passageWays;
                                    Model.Navigation.PocketLineHelper.Add(passageWays, new Model.Navigation.PocketLine(item));
                                    item.IsIsolateLine = true;
                                    item.SingleEnterLine = false;
                                }
                                Model.Navigation.PocketLineHelper.Add(Model.Navigation.PassageWaysCollection.Instance, passageWays);
                                passageWays.Order();
                            }
                        }
                    }
                }
            }
            // Set only after both passes finish.
            BradeZo.Model.Global.Instance.PocketLineReady = true;
        }
    }
}
