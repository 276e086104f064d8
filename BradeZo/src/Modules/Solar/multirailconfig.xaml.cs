/*
 * Edits the composite rail types in the shared RailTypes.Instance list: their names, their tracks
 * and their named cutting states, with a live drawing on MainCanvas. Selecting in LV, LV_Tracks or
 * LV_Status sets selecttedRailType, selecttedTrack or selecttedRailCutting. The track and state
 * selections then call RefreshCanvas, which clears the canvas and calls UpdateCanvas to create or
 * update one PathFigure per track through TrackDic. Each track keeps a RailCuttingPosition per
 * state, matched by Name, whose ordered VectorTrans and RotateTrans steps move the track's points
 * before drawing. Handle drags and the three "All" buttons edit those steps and then call
 * UpdateCanvas to redraw in place.
 */
using BradeZo.Items;
using BradeZo.Model;
using BradeZo.Modules.Algorithm;
using BradeZo.Viewer.View;
using System;
using System.Buffers.Text;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Shapes;
using Transforms = BradeZo.Modules.Solar.Transforms;

namespace BradeZo.Modules.Solar
{
    public partial class MultiRailConfig : UserControl, ISettingsChild
    {
        public RailConfig Parent { get; set; }
        

        bool newCreate = false;
        /// <summary>
        /// Fills the ComboBox nested in CB_TrackObject with the entries of
        /// TrackTypes.Instance.Types, then binds LV one-way to RailTypes.Instance.Types.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            foreach (var item in TrackTypes.Instance.Types)
            {
                CB_TrackObject.FindChild<ComboBox>().Items.Add(item);
            }

            // Choosing an entry in LV raises LV_SelectionChanged, which binds the track and state
            // lists to that type.
            LV.SetBinding(ListView.ItemsSourceProperty, new Binding()
            {
                Source = RailTypes.Instance,
                Path = new PropertyPath(nameof(RailTypes.Instance.Types)),
                Mode = BindingMode.OneWay
            });
        }
        /// <summary>
        /// Starts a new rail type that is not yet listed. It joins RailTypes.Instance.Types only
        /// when ApplyMultiRail_Click runs, and LV_Tracks and LV_Status stay bound to the previous
        /// type until LV selects another.
        /// </summary>
        private void Btn_Add_Click(object sender, RoutedEventArgs e)
        {
            newCreate = true;
            CB_MultiRailName.FindChild<TextBox>().Text = "";
            selecttedRailType = new RailType();
        }

        private void Btn_Remove_Click(object sender, RoutedEventArgs e)
        {
            if (selecttedRailType == null) return;
            if (MessageBox.Show("请问是否确认删除该复合轨配置？", "警告", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                // With the null-conditional, nothing is removed when Types is null.
                RailTypes.Instance.Types?.Remove(selecttedRailType);
            }
        }

        /// <summary>
        /// Writes the name box text into the current type, adds the type to the shared list if it
        /// is missing, and selects it in LV. Selecting it rebinds the track and state lists through
        /// LV_SelectionChanged. WPF raises no event when the item is already selected.
        /// </summary>
        private void ApplyMultiRail_Click(object sender, RoutedEventArgs e)
        {
            if(selecttedRailType == null)return;
            selecttedRailType.Name = CB_MultiRailName.FindChild<TextBox>().Text;
            // The Contains check keeps a type whose name was only edited from being listed twice.
            if (!RailTypes.Instance.Types.Contains(selecttedRailType)) RailTypes.Instance.Types.Add(selecttedRailType);
            LV.SelectedItem = selecttedRailType;
        }

        /// <summary>
        /// The rail type being edited. It is null until LV selects one or Btn_Add_Click creates
        /// one, and most handlers return early while it is null.
        /// </summary>
        RailType selecttedRailType = null;
        /// <summary>
        /// Handle diameter in pixels. Each handle's Left and Top are its centre minus half of this;
        /// with 8 the offset is 4.
        /// </summary>
        double handlerSize = 8;
        /// <summary>
        /// A null selection, for example after the selected type is removed, is ignored so the
        /// current type stays loaded.
        /// </summary>
        private void LV_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (LV.SelectedItem == null) return;

            selecttedRailType = LV.SelectedItem as RailType;
            // Drops the bindings to the previously selected type before LV_Tracks and LV_Status
            // are bound to the new one.
            BindingOperations.ClearAllBindings(LV_Tracks);
            BindingOperations.ClearAllBindings(LV_Status);

            LV_Tracks.SetBinding(ListView.ItemsSourceProperty, new Binding()
            {
                Source = selecttedRailType,
                Path = new PropertyPath(nameof(selecttedRailType.Tracks)),
                Mode = BindingMode.OneWay
            });

            LV_Status.SetBinding(ListView.ItemsSourceProperty, new Binding()
            {
                Source = selecttedRailType,
                Path = new PropertyPath(nameof(selecttedRailType.Cuttings)),
                Mode = BindingMode.OneWay
            });

            // Selecting the first track raises LV_Tracks_SelectionChanged, which sets
            // selecttedTrack and redraws the canvas.
            LV_Tracks.SelectedIndex = 0;

            // Loads the name so that ApplyMultiRail_Click writes the same name back unless it is
            // edited.
            CB_MultiRailName.FindChild<TextBox>().Text = selecttedRailType.Name;
        }

        /// <summary>
        /// Needs a current type and a chosen track type. TrackHelper.TrackFactory builds the track,
        /// which is appended to Tracks. The canvas is redrawn only when a track or state is next
        /// selected.
        /// </summary>
        private void ApplyAddTrack_Click(object sender, RoutedEventArgs e)
        {
            if(selecttedRailType == null)return;
            if (CB_TrackObject.FindChild<ComboBox>().SelectedIndex == -1)return;
            var trackType = CB_TrackObject.FindChild<ComboBox>().SelectedItem as ITrackType;
            selecttedRailType.Tracks.Add(TrackHelper.TrackFactory(trackType));
        }

        /// <summary>
        /// Static brushes shared by every instance: handle fills, the centre marker stroke, handle
        /// borders and the track stroke colour.
        /// </summary>
        public static Brush MoveColor = "#C9FF00".ToBrush();
        public static Brush RotateColor = "#FF54ED".ToBrush();
        public static Brush MainCenterColor = "#FF0000".ToBrush();


        public static Brush MoveBorderColor = "#F0FFB8".ToBrush();
        public static Brush RotateBorderColor = "#FCB1F4".ToBrush();
        public static Brush TraceColor = "#C0C0C0".ToBrush();

        /// <summary>
        /// Canvas position of the move handle. UpdateCanvas sets it to the canvas centre plus the
        /// summed VectorTrans steps of the selected track's current state.
        /// </summary>
        public Point MovePos { get; set; }
        /// <summary>
        /// Canvas position of the rotate handle: the transformed end point of a straight track or
        /// the transformed start point of a curve.
        /// </summary>
        public Point RotatePos { get; set; }
        /// <summary>
        /// Handles are created lazily. RefreshCanvas sets them to null and UpdateCanvas recreates
        /// them, so they must be added to MainCanvas again after every clear.
        /// </summary>
        public Ellipse MainCenterHandler { get; set; }
        public Ellipse MoveHandler { get; set; }
        public Ellipse RotateHandler { get; set; }


        /// <summary>
        /// Only this track gets its handles placed, and only its cutting position is edited by
        /// dragging.
        /// </summary>
        ITrack selecttedTrack = null;
        /// <summary>
        /// Maps each drawn track to its PathFigure so UpdateCanvas can move existing geometry
        /// instead of adding Paths. It is cleared together with MainCanvas.Children in
        /// RefreshCanvas and must stay in step with them.
        /// </summary>
        Dictionary<ITrack, PathFigure> TrackDic = new Dictionary<ITrack, PathFigure>();

        TrackType selecttedTrackType = null;
        /// <summary>
        /// The state being edited. Tracks hold their transforms for it in RailCuttingPosition
        /// entries found by Name, so states sharing a name share those entries.
        /// </summary>
        RailCutting selecttedRailCutting = null;

        /// <summary>
        /// Redraws without clearing. Track positions are computed around the canvas centre from
        /// ActualWidth and ActualHeight, and selecttedRailType must be set because its Tracks is
        /// iterated without a null check.
        /// </summary>
        public void UpdateCanvas()
        {
            var width = MainCanvas.ActualWidth;
            var height = MainCanvas.ActualHeight;
            // For an 800 by 600 canvas the centre is (400,300). All geometry and transform pivots
            // are measured from it, so a resize shifts everything on the next redraw.
            Point center = new Point(width / 2, height / 2);
            if (MoveHandler == null)
            {
                MoveHandler = new Ellipse() { Width = handlerSize, Height = handlerSize, Fill = MoveColor, Stroke = MoveBorderColor, StrokeThickness = 1, };
                MainCanvas.Children.Add(MoveHandler);
                // The high ZIndex keeps the handles above track Paths that are added to the canvas
                // later.
                MoveHandler.SetValue(Panel.ZIndexProperty, 9999999);
            }
            if (RotateHandler == null)
            {
                RotateHandler = new Ellipse() { Width = handlerSize, Height = handlerSize, Fill = RotateColor, Stroke = RotateBorderColor, StrokeThickness = 1, };
                MainCanvas.Children.Add(RotateHandler);
                RotateHandler.SetValue(Panel.ZIndexProperty, 9999999);
            }
            foreach (var item in selecttedRailType.Tracks)
            {
                Point pos1 = new Point();
                Point pos2 = new Point();
                Point centerMove = new Point();

                // Finds this track's entry for the current state, adding one if a state is
                // selected but the track has none, so drawing also changes the model. With no
                // state selected the names are compared with null, so a track is drawn
                // untransformed unless one of its cuttings has a null Name.
                RailCuttingPosition theCutting = null;
                if (selecttedRailCutting != null && !item.Cuttings.Where(x => x.Name == selecttedRailCutting?.Name).Any())
                {
                    theCutting = new RailCuttingPosition(selecttedRailCutting);
                    item.Cuttings.Add(theCutting);
                }
                else
                    theCutting = item.Cuttings.Where(x => x.Name == selecttedRailCutting?.Name).FirstOrDefault();

                // A straight track is a horizontal segment centred on the canvas. For 200 px at
                // centre (400,300), pos1 is (300,300) and pos2 is (500,300).
                if (item.Type.Type == TrackTypeEnum.Straight)
                {
                    var StraightTrack = item.Type as StraightTrackType;
                    var length = API.ToPixelSize(StraightTrack.Length);

                    pos1 = center + new Vector(-length / 2, 0);
                    pos2 = center + new Vector(length / 2, 0);

                    if (theCutting != null)
                    {
                        List<Point> points = new List<Point>() { pos1, pos2 };
                        // Steps run in list order. A VectorTrans shifts every point and adds to
                        // centerMove, and a RotateTrans turns every point by Radian about the
                        // canvas centre plus its Center. Order changes the result: (500,300)
                        // shifted by (50,0) gives (550,300) before any rotation uses it.
                        theCutting.Trans.Foreach(trans =>
                        {
                            if (trans is VectorTrans vectorTrans)
                            {
                                for (int i = 0; i < points.Count; i++)
                                {
                                    points[i] += vectorTrans.Vector;
                                }
                                // centerMove sums translations only, so it marks where the state
                                // moved the canvas centre; the move handle is drawn there.
                                centerMove += vectorTrans.Vector;
                            }
                            else if (trans is RotateTrans rotateTrans)
                            {

                                for (int i = 0; i < points.Count; i++)
                                {
                                    // The pivot is relative to the canvas centre, so a Center of
                                    // (0,0) rotates about the canvas middle.
                                    var Vector = points[i] - (center.ToVector() + rotateTrans.Center);
                                    var rotatedVector = Vector.Rotate(rotateTrans.Radian);
                                    points[i] = rotatedVector + (center.ToVector() + rotateTrans.Center);
                                }
                            }
                        });
                        pos1 = points[0];
                        pos2 = points[1];
                    }

                    // Reuses the figure built by the branch below, whose first segment is the
                    // LineSegment created there.
                    if (TrackDic.ContainsKey(item))
                    {
                        PathFigure pathFigure = TrackDic[item];
                        pathFigure.StartPoint = pos1;
                        (pathFigure.Segments[0] as LineSegment).Point = pos2;
                    }
                    else
                    {
                        // New tracks get a 10 px stroke in TraceColor and are registered in
                        // TrackDic so later calls only move them.
                        Path path = new Path() { StrokeThickness = 10, Stroke = TraceColor, };
                        LineSegment lineSegment = new LineSegment(pos2, true);
                        PathFigure pathFigure = new PathFigure()
                        {
                            StartPoint = pos1,
                            IsClosed = false
                        };
                        pathFigure.Segments.Add(lineSegment);

                        PathGeometry geometry = new PathGeometry();
                        geometry.Figures.Add(pathFigure);
                        path.Data = geometry;

                        MainCanvas.Children.Add(path);
                        TrackDic.Add(item, pathFigure);
                    }

                    // The rotate handle of a straight track sits on its transformed end point.
                    if (selecttedTrack == item) RotatePos = pos2;
                }

                else if (item.Type.Type == TrackTypeEnum.Curve)
                {
                    // Curve end points lie on a circle of Radius pixels round the canvas centre,
                    // at StartAngle and EndAngle converted from degrees to radians.
                    var CurveTrack = item.Type as CurveTrackType;
                    var Radius = API.ToPixelSize(CurveTrack.Radius);
                    var StartAngle = CurveTrack.StartAngle;
                    var EndAngle = CurveTrack.EndAngle;

                    pos1 = Algorithm.GeometryHelper.PointOnCircle(center, Radius, Algorithm.GeometryHelper.AngleToRadian(StartAngle));
                    pos2 = Algorithm.GeometryHelper.PointOnCircle(center, Radius, Algorithm.GeometryHelper.AngleToRadian(EndAngle));


                    // The start tangent is the radial direction plus π/2 and the end tangent the
                    // radial direction minus π/2. These set where the Bezier control points go.
                    var StartRadian = Algorithm.GeometryHelper.Radian(center, pos1) + (Math.PI / 2);
                    var EndRadian = Algorithm.GeometryHelper.Radian(center, pos2) - (Math.PI / 2);
                    // Both control points lie 0.594 × Radius from their end point along the
                    // tangent; a 100 px radius gives 59.4 px. Math.Abs keeps that distance
                    // positive for a negative radius.
                    var bezierCoef = 0.594;
                    var bezierDist1 = Math.Abs(Radius * bezierCoef);
                    var bezierDist2 = Math.Abs(Radius * bezierCoef);
                    Point controlPos1 = Algorithm.GeometryHelper.PointOnCircle(pos1, bezierDist1, StartRadian);
                    Point controlPos2 = Algorithm.GeometryHelper.PointOnCircle(pos2, bezierDist2, EndRadian);

                    if (theCutting != null)
                    {
                        // End points and control points are transformed together so the curve
                        // keeps its shape when moved or turned.
                        List<Point> points = new List<Point>() { pos1, pos2,controlPos1,controlPos2 };
                        theCutting.Trans.Foreach(trans =>
                        {
                            if (trans is VectorTrans vectorTrans)
                            {
                                for (int i = 0; i < points.Count; i++)
                                {
                                    points[i] += vectorTrans.Vector;
                                }
                                centerMove += vectorTrans.Vector;
                            }
                            else if (trans is RotateTrans rotateTrans)
                            {

                                for (int i = 0; i < points.Count; i++)
                                {
                                    var Vector = points[i] - (center.ToVector() + rotateTrans.Center);
                                    var rotatedVector = Vector.Rotate(rotateTrans.Radian);
                                    points[i] = rotatedVector + (center.ToVector() + rotateTrans.Center);
                                }
                            }
                        });
                        pos1 = points[0];
                        pos2 = points[1];
                        controlPos1 = points[2];
                        controlPos2 = points[3];
                    }

                    // The existing figure's first segment is the BezierSegment created in the else
                    // branch, so its three points are replaced in place.
                    if (TrackDic.ContainsKey(item))
                    {
                        PathFigure pathFigure = TrackDic[item];
                        pathFigure.StartPoint = pos1;
                        (pathFigure.Segments[0] as BezierSegment).Point1 = controlPos1;
                        (pathFigure.Segments[0] as BezierSegment).Point2 = controlPos2;
                        (pathFigure.Segments[0] as BezierSegment).Point3 = pos2;
                    }
                    else
                    {
                        Path path = new Path() { StrokeThickness = 10, Stroke = TraceColor, };
                        BezierSegment bezierSegment = new BezierSegment(controlPos1,controlPos2,pos2, true);

                        PathFigure pathFigure = new PathFigure()
                        {
                            StartPoint = pos1,
                            IsClosed = false
                        };

                        pathFigure.Segments.Add(bezierSegment);

                        PathGeometry geometry = new PathGeometry();
                        geometry.Figures.Add(pathFigure);
                        path.Data = geometry;

                        MainCanvas.Children.Add(path);
                        TrackDic.Add(item, pathFigure);
                    }

                    // The rotate handle of a curve sits on its transformed start point.
                    if (selecttedTrack == item) RotatePos = pos1;

                }

                if (selecttedTrack == item)
                {

                    // centerMove is an offset from the canvas centre, so adding the centre gives
                    // the move handle's canvas position.
                    MovePos = centerMove + center.ToVector();
                    MoveHandler.SetValue(Canvas.LeftProperty, MovePos.X - (handlerSize / 2));
                    MoveHandler.SetValue(Canvas.TopProperty, MovePos.Y - (handlerSize / 2));


                    RotateHandler.SetValue(Canvas.LeftProperty, RotatePos.X - (handlerSize / 2));
                    RotateHandler.SetValue(Canvas.TopProperty, RotatePos.Y - (handlerSize / 2));
                }
            }
        }

        /// <summary>
        /// Full redraw: it clears all children and TrackDic, drops the handles, draws the centre
        /// marker and calls UpdateCanvas. When the current type has no tracks it returns with the
        /// canvas empty and the handles null.
        /// </summary>
        public void RefreshCanvas()
        {
            MainCanvas.Children.Clear();
            TrackDic.Clear();
            MoveHandler = null;
            RotateHandler = null;
            if (selecttedRailType?.Tracks?.Count == 0) return;
            var width = MainCanvas.ActualWidth;
            var height = MainCanvas.ActualHeight;
            Point center = new Point(width / 2, height / 2);

            // The centre marker is an unfilled ring with a MainCenterColor stroke, drawn on the
            // canvas centre that every transform pivot is measured from.
            MainCenterHandler = new Ellipse() { Width = handlerSize, Height = handlerSize, Stroke = MainCenterColor, StrokeThickness = 1 };
            MainCanvas.Children.Add(MainCenterHandler);
            // Its ZIndex is ten times that of the handles, so it stays on top of them.
            MainCenterHandler.SetValue(Panel.ZIndexProperty, 99999999);
            MainCenterHandler.SetValue(Canvas.LeftProperty, center.X - (handlerSize / 2));
            MainCenterHandler.SetValue(Canvas.TopProperty, center.Y - (handlerSize / 2));

            UpdateCanvas();
        }

       
        /// <summary>
        /// Removes the selected track after confirmation and clears selecttedTrack so no handles
        /// are placed. RefreshCanvas then drops its Path, because TrackDic is rebuilt from the
        /// remaining tracks.
        /// </summary>
        private void Btn_RemoveTrack_Click(object sender, RoutedEventArgs e)
        {
            if (selecttedTrack == null) return;
            if (MessageBox.Show("请问是否确认删除该单轨？", "警告", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                selecttedRailType.Tracks?.Remove(selecttedTrack);
                selecttedTrack = null;
                RefreshCanvas();
            }
        }

        /// <summary>
        /// A null selection, as when the list is cleared or rebound, leaves selecttedTrack at its
        /// previous value.
        /// </summary>
        private void LV_Tracks_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if(LV_Tracks.SelectedItem == null)return;
            selecttedTrack = LV_Tracks.SelectedItem as ITrack;
            RefreshCanvas();
        }

        #region 状态编辑

        /// <summary>
        /// Makes a new unnamed state current and clears the name box. The state joins the type's
        /// Cuttings only in ApplyAddStatus_Click.
        /// </summary>
        private void Btn_AddStatus_Click(object sender, RoutedEventArgs e)
        {
            if (selecttedRailType == null) return;
            selecttedRailCutting = new RailCutting();
            TB_StatusName.FindChild<TextBox>().Text = "";
        }

        /// <summary>
        /// Only the type's Cuttings list changes. RailCuttingPosition entries with that name stay
        /// on each track and would be found again by a state with the same name.
        /// </summary>
        private void Btn_RemoveStatus_Click(object sender, RoutedEventArgs e)
        {
            if (selecttedRailCutting == null) return;
            if (MessageBox.Show("请问是否确认删除该切轨状态？", "警告", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                selecttedRailType.Cuttings.Remove(selecttedRailCutting);
            }
        }

        /// <summary>
        /// Needs a non-empty name, because names are the key that links the state to each track's
        /// RailCuttingPosition.
        /// </summary>
        private void ApplyAddStatus_Click(object sender, RoutedEventArgs e)
        {
            if (selecttedRailType == null) return;
            if (TB_StatusName.FindChild<TextBox>().Text == "") return;
            selecttedRailCutting.Name = TB_StatusName.FindChild<TextBox>().Text;
            selecttedRailType.Cuttings.Add(selecttedRailCutting);
            // Selecting the new state raises LV_Status_SelectionChanged, which redraws the canvas
            // for it.
            LV_Status.SelectedItem = selecttedRailCutting;
        }

        /// <summary>
        /// Redrawing for the newly selected state also creates a RailCuttingPosition for it on
        /// every track that lacks one.
        /// </summary>
        private void LV_Status_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (selecttedRailType == null) return;
            if (LV_Status.SelectedItem == null) return;
            selecttedRailCutting = LV_Status.SelectedItem as RailCutting;
            RefreshCanvas();
        }

        #endregion end

        /// <summary>
        /// Set in Canvas_MouseDown and cleared in Canvas_MouseUp. dragType 0 means the move handle
        /// was grabbed and 1 means the rotate handle.
        /// </summary>
        bool drag = false;
        int dragType = 0;
        Point originMousePos = new Point();
        Vector mouseDiff = new Vector();
        bool mousedown = false;


        /// <summary>
        /// Picks a handle within 10 px of the press point. The move handle is tested first, so it
        /// wins when both handles are that close. A press at (403,304) with MovePos at (400,300) is
        /// 5 px away and starts a move drag.
        /// </summary>
        private void Canvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            mousedown = true;
            if (selecttedTrack == null) return;

            originMousePos = e.GetPosition(MainCanvas);
            if (GeometryHelper.Dist(originMousePos, MovePos) < 10)
            {
                mouseDiff = MovePos - originMousePos;
                drag = true;
                dragType = 0;
            }
            else if (GeometryHelper.Dist(originMousePos, RotatePos) < 10)
            {
                mouseDiff = MovePos - originMousePos;
                drag = true;
                dragType = 1;
            }

            Focus();
            e.Handled = true;
        }

        /// <summary>
        /// Needs a selected track and state, and gives the track a RailCuttingPosition for the
        /// state even when nothing is being dragged.
        /// </summary>
        private void Canvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (selecttedTrack == null) return;
            var movePos = e.GetPosition(MainCanvas);
            // Translation snaps to steps of one twentieth of ToPixelSize(1).
            var halfLength = API.ToPixelSize(1) / 20;
            #region 切割状态

            if (selecttedRailCutting == null) return;

            RailCuttingPosition theCutting = null;
            if (!selecttedTrack.Cuttings.Where(x => x.Name == selecttedRailCutting.Name).Any())
            {
                theCutting = new RailCuttingPosition(selecttedRailCutting);
                selecttedTrack.Cuttings.Add(theCutting);
            }
            else
                theCutting = selecttedTrack.Cuttings.Where(x => x.Name == selecttedRailCutting.Name).FirstOrDefault();

            var width = MainCanvas.ActualWidth;
            var height = MainCanvas.ActualHeight;
            Point center = new Point(width/2,height/2);
            Point centerMove = new Point(0,0);
            // Sums the existing translations to find the moved centre that rotation pivots around.
            theCutting.Trans.Foreach(trans =>
            {
                if(trans is VectorTrans vectorTrans)centerMove += vectorTrans.Vector;
            }
            );
            if(drag)
            {
                if (dragType == 0)
                {
                    MovePos = movePos;
                    // A move drag edits the first VectorTrans, creating one if it is missing.
                    var vectorTrans = theCutting.Trans?.Trans?.Where(x => x is VectorTrans)?.FirstOrDefault() as VectorTrans;
                    if (vectorTrans == null)
                    {
                        vectorTrans = new VectorTrans();
                        // A new translation goes in front of a leading RotateTrans so it is
                        // applied before the rotation.
                        if (theCutting.Trans.Trans.FirstOrDefault() is RotateTrans) theCutting.Trans.Trans.Insert(0, vectorTrans);
                        else theCutting.Trans.Trans.Add(vectorTrans);

                    }
                    // The translation is absolute, measured from the canvas centre to the mouse.
                    // With a 5 px step, an offset of (23,-12) gives (4.6,-2.4), which the int
                    // casts cut toward zero to (4,-2), so the stored vector is (20,-10).
                    var vector = (movePos - center) / halfLength;
                    vector = new Vector(((int)(vector.X)), ((int)vector.Y));
                    vectorTrans.Vector = vector * halfLength;

                    // The rotation pivot follows the new translation so the track turns about its
                    // moved centre.
                    var rotTrans = theCutting.Trans?.Trans?.Where(x => x is RotateTrans)?.FirstOrDefault() as RotateTrans;
                    if(rotTrans!=null)rotTrans.Center = vectorTrans.Vector.ToPoint();
                }
                else if (dragType == 1)
                {
                    // A rotate drag edits the first RotateTrans, appending one if it is missing,
                    // and pivots it on the moved centre.
                    var rotTrans = theCutting.Trans?.Trans?.Where(x => x is RotateTrans)?.FirstOrDefault() as RotateTrans;
                    if (rotTrans == null)
                    {
                        rotTrans = new RotateTrans();
                        theCutting.Trans.Trans.Add(rotTrans);
                    }
                    rotTrans.Center = centerMove;
                    // The angle from the pivot to the mouse is cut toward zero to whole steps of
                    // π/36 (5°). For 0.30 rad, 0.30 / 0.0873 is about 3.44, which truncates to 3
                    // and gives 0.2618 rad.
                    rotTrans.Radian = (int)(Algorithm.GeometryHelper.Radian(centerMove + center.ToVector(), movePos) / (Math.PI / 36)) * (Math.PI / 36);
                }

                // Redraws in place; UpdateCanvas recomputes MovePos and RotatePos for the selected
                // track, replacing the raw mouse position stored above.
                UpdateCanvas();
            }


            originMousePos = movePos;

            // The handles are null after RefreshCanvas returned early for a type with no tracks,
            // hence the null-conditional calls.
            MoveHandler?.SetValue(Canvas.LeftProperty, MovePos.X - (handlerSize / 2));
            MoveHandler?.SetValue(Canvas.TopProperty, MovePos.Y - (handlerSize / 2));


            RotateHandler?.SetValue(Canvas.LeftProperty, RotatePos.X - (handlerSize / 2));
            RotateHandler?.SetValue(Canvas.TopProperty, RotatePos.Y - (handlerSize / 2));
            #endregion
        }

        /// <summary>
        /// Places the handles at their last computed positions and ends the drag.
        /// </summary>
        private void Canvas_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (selecttedTrack == null) return;
            Point pos = e.GetPosition(MainCanvas);
            MoveHandler?.SetValue(Canvas.LeftProperty, MovePos.X - (handlerSize / 2));
            MoveHandler?.SetValue(Canvas.TopProperty, MovePos.Y - (handlerSize / 2));


            RotateHandler?.SetValue(Canvas.LeftProperty, RotatePos.X - (handlerSize / 2));
            RotateHandler?.SetValue(Canvas.TopProperty, RotatePos.Y - (handlerSize / 2));

            drag = false;
        }

        private void Canvas_MouseWheel(object sender, MouseWheelEventArgs e)
        {
          
        }

        /// <summary>
        /// Turns the whole current state about the canvas centre by the number of degrees typed in
        /// the box inside Btn_Rotate. Every track gets its entry and steps created if missing. Text
        /// that is not numeric changes nothing, but the box is still reset to "0".
        /// </summary>
        private void AllRotate_Click(object sender, RoutedEventArgs e)
        {
            if (selecttedRailType == null) return;
            if (selecttedRailCutting == null) return;
            var width = MainCanvas.ActualWidth;
            var height = MainCanvas.ActualHeight;
            Point center = new Point(width/2, height/2);
            var text = Btn_Rotate.FindChild<TextBox>().Text;
            if(text.isNumber())
            {
                var radian = Convert.ToDouble(text).AngleToRadian();
                RailCuttingPosition theCutting = null;
                foreach (var item in selecttedRailType.Tracks)
                {
                    if (!item.Cuttings.Where(x => x.Name == selecttedRailCutting.Name).Any())
                    {
                        theCutting = new RailCuttingPosition(selecttedRailCutting);
                        item.Cuttings.Add(theCutting);
                    }
                    else
                        theCutting = item.Cuttings.Where(x => x.Name == selecttedRailCutting.Name).FirstOrDefault();
                    // A RotateTrans created here pivots on the canvas centre until the Center is
                    // set below.
                    var rotTrans = theCutting.Trans?.Trans?.Where(x => x is RotateTrans)?.FirstOrDefault() as RotateTrans;
                    if (rotTrans == null)
                    {
                        rotTrans = new RotateTrans();
                        rotTrans.Center = new Point(0,0);
                        theCutting.Trans.Trans.Add(rotTrans);
                    }
                    // If a RotateTrans was just added first, the new VectorTrans is inserted
                    // before it, so translation precedes rotation.
                    var vectorTrans = theCutting.Trans?.Trans?.Where(x => x is VectorTrans)?.FirstOrDefault() as VectorTrans;
                    if (vectorTrans == null)
                    {
                        vectorTrans = new VectorTrans();
                        if (theCutting.Trans.Trans.FirstOrDefault() is RotateTrans) theCutting.Trans.Trans.Insert(0, vectorTrans);
                        else theCutting.Trans.Trans.Add(vectorTrans);

                    }

                    // Rotates the translation vector about the canvas centre in polar form by
                    // keeping its distance and adding the angle. A zero translation stays zero and
                    // only the rotation angle grows.
                    Point p = center + vectorTrans.Vector;
                    double originalRadian = Algorithm.GeometryHelper.Radian(center, p);
                    double distance = Algorithm.GeometryHelper.Dist(center,p);
                    Point newPoint = Algorithm.GeometryHelper.PointOnCircle(center, distance, originalRadian + radian);

                    // The pivot follows the rotated translation, so each track keeps its place
                    // relative to its own moved centre.
                    vectorTrans.Vector = newPoint - center;
                    rotTrans.Center = vectorTrans.Vector.ToPoint();

                    // The angle is added rather than set, so repeated clicks accumulate.
                    rotTrans.Radian += radian;

                }

            }
            // Resets the input and redraws in place with the new transforms.
            Btn_Rotate.FindChild<TextBox>().Text = "0";
            UpdateCanvas();
        }

        /// <summary>
        /// Shifts every track of the current state horizontally by the typed distance, converted to
        /// pixels by API.ToPixelSize. Missing entries, rotations and translations are created as in
        /// AllRotate_Click.
        /// </summary>
        private void AllHorVector_Click(object sender, RoutedEventArgs e)
        {
            if (selecttedRailType == null) return;
            if (selecttedRailCutting == null) return;
            var width = MainCanvas.ActualWidth;
            var height = MainCanvas.ActualHeight;
            Point center = new Point(width / 2, height / 2);
            var text = Btn_HorVector.FindChild<TextBox>().Text;
            if (text.isNumber())
            {
                var length = API.ToPixelSize(Convert.ToDouble(text));
                RailCuttingPosition theCutting = null;
                foreach (var item in selecttedRailType.Tracks)
                {
                    if (!item.Cuttings.Where(x => x.Name == selecttedRailCutting.Name).Any())
                    {
                        theCutting = new RailCuttingPosition(selecttedRailCutting);
                        item.Cuttings.Add(theCutting);
                    }
                    else
                        theCutting = item.Cuttings.Where(x => x.Name == selecttedRailCutting.Name).FirstOrDefault();
                    var rotTrans = theCutting.Trans?.Trans?.Where(x => x is RotateTrans)?.FirstOrDefault() as RotateTrans;
                    if (rotTrans == null)
                    {
                        rotTrans = new RotateTrans();
                        rotTrans.Center = new Point(0, 0);
                        theCutting.Trans.Trans.Add(rotTrans);
                    }
                    var vectorTrans = theCutting.Trans?.Trans?.Where(x => x is VectorTrans)?.FirstOrDefault() as VectorTrans;
                    if (vectorTrans == null)
                    {
                        vectorTrans = new VectorTrans();
                        if (theCutting.Trans.Trans.FirstOrDefault() is RotateTrans) theCutting.Trans.Trans.Insert(0, vectorTrans);
                        else theCutting.Trans.Trans.Add(vectorTrans);

                    }

                    // The pivot moves with the translation: a shift of L turns a vector (vx,vy)
                    // into (vx+L,vy) and a Center (cx,cy) into (cx+L,cy).
                    vectorTrans.Vector += new Vector(length, 0);
                    rotTrans.Center += new Vector(length, 0);
                }
            }
            Btn_HorVector.FindChild<TextBox>().Text = "0";
            UpdateCanvas();

        }

        /// <summary>
        /// Shifts every track of the current state vertically by the typed distance in pixels.
        /// Positive values move down because WPF canvas Y grows downward.
        /// </summary>
        private void AllVerVector_Click(object sender, RoutedEventArgs e)
        {

            if (selecttedRailType == null) return;
            if (selecttedRailCutting == null) return;
            var width = MainCanvas.ActualWidth;
            var height = MainCanvas.ActualHeight;
            Point center = new Point(width / 2, height / 2);
            var text = Btn_VerVector.FindChild<TextBox>().Text;
            if (text.isNumber())
            {
                var length = API.ToPixelSize(Convert.ToDouble(text));
                RailCuttingPosition theCutting = null;
                foreach (var item in selecttedRailType.Tracks)
                {
                    if (!item.Cuttings.Where(x => x.Name == selecttedRailCutting.Name).Any())
                    {
                        theCutting = new RailCuttingPosition(selecttedRailCutting);
                        item.Cuttings.Add(theCutting);
                    }
                    else
                        theCutting = item.Cuttings.Where(x => x.Name == selecttedRailCutting.Name).FirstOrDefault();
                    var rotTrans = theCutting.Trans?.Trans?.Where(x => x is RotateTrans)?.FirstOrDefault() as RotateTrans;
                    if (rotTrans == null)
                    {
                        rotTrans = new RotateTrans();
                        rotTrans.Center = new Point(0, 0);
                        theCutting.Trans.Trans.Add(rotTrans);
                    }
                    var vectorTrans = theCutting.Trans?.Trans?.Where(x => x is VectorTrans)?.FirstOrDefault() as VectorTrans;
                    if (vectorTrans == null)
                    {
                        vectorTrans = new VectorTrans();
                        if (theCutting.Trans.Trans.FirstOrDefault() is RotateTrans) theCutting.Trans.Trans.Insert(0, vectorTrans);
                        else theCutting.Trans.Trans.Add(vectorTrans);

                    }

                    // The pivot moves with the translation, keeping each rotation centred on the
                    // moved track.
                    vectorTrans.Vector += new Vector(0,length);
                    rotTrans.Center += new Vector(0,length);
                }
            }
            Btn_VerVector.FindChild<TextBox>().Text = "0";
            UpdateCanvas();
        }
    }
}
