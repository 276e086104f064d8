/*
 * A WPF dialog turns the two to four drawings it is given into a linear or rectangular array of
 * copies, and the nested classes keep that array in place afterwards. Apply_Click checks the
 * counts, fills an ArrayInfo and calls Generate. Generate wraps each given drawing as an anchor,
 * clones the first anchor onto each grid point as a child, and registers the array in
 * Global.Instance.ArrayInfos. When an anchor moves, Refresh recomputes every child's grid centre.
 * RefreshFlag tells a child whether a move came from Refresh or from the user, and only a user
 * move records a new offset from the centre.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using BradeZo.Modules.Algorithm;
using BradeZo.UControl;
using BradeZo.Viewer.View;

using Newtonsoft.Json.Linq;
using BradeZo.Viewer.View.CargoDir;
using BradeZo.Model;
using System.ComponentModel;
using System;
using QRCoder;
using BradeZo.Items;
using Microsoft.Win32;
using System.Geometry;
using System.Runtime.InteropServices;
namespace BradeZo.Modules.RegisterDir
{
    public partial class ArrayBindingWin : Window
    {
        #region 属性
        /// <summary>
        /// Number of selected points the dialog was opened with. 2 gives a linear array; 3 or 4
        /// gives a rectangular one, both in Window_Loaded and in Apply_Click.
        /// </summary>
        public int PointCount { get; set; }
        /// <summary>
        /// Drawings handed in by the caller; Apply_Click copies them into ArrayInfo.Objects, and
        /// they become the anchors.
        /// </summary>
        public List<ISDrawing> SDrawings { get; set; } = new List<ISDrawing>();
        #region 阵列化相关
        /// <summary>
        /// Role written onto each drawing: Anchor for the given drawings, Child for generated
        /// clones, None once the array is disposed.
        /// </summary>
        public enum ArrayInfoRoleEnum
        {
            None = 0,
            Anchor,
            Child
        }
        /// <summary>
        /// D1 places copies on the segment between two anchors; D2 places them on a grid spanned by
        /// the anchors.
        /// </summary>
        public enum ArrayTypeEnum
        {
            D1,
            D2
        }
        /// <summary>
        /// Wraps one user-placed drawing that defines the array; a Position change on it makes the
        /// owning array re-lay its children.
        /// </summary>
        public class ArrayAnchorInfo : ISerialize, IDisposable
        {
            public void Delete()
            {
                Dispose();
            }
            public ArrayInfo Parent { get; set; }
            /// <summary>
            /// Unsubscribes from the drawing so a disposed anchor no longer triggers Refresh. Safe
            /// to call when Object is null.
            /// </summary>
            public void Dispose()
            {
                if (Object != null)
                    Object.PropertyChanged -= Object_PropertyChanged;
            }
            public BradeZo.Viewer.View.ISDrawing Object { get; set; }
            public ArrayAnchorInfo()
            {
            }
            /// <summary>
            /// Subscribes at once, so sdrawing must not be null here.
            /// </summary>
            public ArrayAnchorInfo(ArrayInfo parent, BradeZo.Viewer.View.ISDrawing sdrawing)
            {
                Parent = parent;
                Object = sdrawing;
                Object.PropertyChanged += Object_PropertyChanged;
            }
            /// <summary>
            /// Every move of an anchor re-lays the whole array through Parent.Refresh. When Parent
            /// is null, for example during loading before ArrayInfo.Deserialize assigns it, the
            /// move is ignored.
            /// </summary>
            private void Object_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == nameof(ISDrawing.Position))
                {
                    Parent?.Refresh();
                }
            }
            /// <summary>
            /// Only the drawing's ID is stored; the anchor's position lives in the drawing itself.
            /// </summary>
            public JObject Serialize()
            {
                JObject jObject = new JObject();
                if (Object != null)
                {
                    jObject.Add(new JProperty("Object", Object.ID));
                }
                return jObject;
            }
            /// <summary>
            /// Resolves the stored ID against the views of Global.Instance.CurrentNetwork.Items and
            /// appends itself to the list passed in as obj. The anchor is added even when no view
            /// matches and Object stays null; callers that read Object must allow for that.
            /// </summary>
            public void Deserialize(object obj, JObject jobj)
            {
                if (jobj["Object"] != null)
                {
                    Guid id = jobj["Object"].ToObject<Guid>();
                    Object = Global.Instance?.CurrentNetwork?.Items.Where(x => x.View.ID == id)?.FirstOrDefault()?.View;
                }
                (obj as Global.SafeList<ArrayAnchorInfo>).Add(this);
                // Subscribing only after the lookup means an unresolved anchor listens to nothing.
                if (Object != null)
                    Object.PropertyChanged += Object_PropertyChanged;
            }
        }

        /// <summary>
        /// Wraps one generated clone. The clone sits at a polar offset (OffsetDist, OffsetRadian)
        /// from its grid Center, so a child the user nudged keeps that nudge when the grid moves.
        /// </summary>
        public class ArrayChildInfo : ISerialize, IDisposable
        {
            public ArrayInfo Parent { get; set; }
            public void Delete()
            {
                Dispose();
            }
            /// <summary>
            /// Unsubscribes only; the drawing's array role is cleared by ArrayInfo.Dispose.
            /// </summary>
            public void Dispose()
            {
                if (Object != null)
                    Object.PropertyChanged -= Object_PropertyChanged;
            }
            public BradeZo.Viewer.View.ISDrawing Object { get; set; }
            /// <summary>
            /// Distance and angle from Center to the drawing's KeyPoint. Both are 0 when the child
            /// is created, so the clone lands exactly on its grid point until the user moves it.
            /// </summary>
            public double OffsetDist { get; set; } = 0;
            public double OffsetRadian { get; set; } = 0;
            /// <summary>
            /// Backing field; writing it directly skips the move that the Center setter performs.
            /// </summary>
            Point center = new Point();
            /// <summary>
            /// Assigning Center always moves the drawing as well, even when the value is unchanged;
            /// Refresh depends on this to reposition children.
            /// </summary>
            public Point Center
            {
                get => center;
                set
                {
                    center = value;
                    CenterChanged();
                }
            }
            /// <summary>
            /// Grid indices: D1Idx counts along the first direction and D2Idx along the second.
            /// Linear arrays always use D2Idx 0. The ArrayInfo indexer finds children by this pair.
            /// </summary>
            public int D1Idx { get; set; } = 0;
            public int D2Idx { get; set; } = 0;
            /// <summary>
            /// Puts the drawing at Center plus the stored polar offset, then recalculates its
            /// bounds. Object must be set. Example: Center (100,100), OffsetDist 0 gives a target
            /// of (100,100) whatever the angle.
            /// </summary>
            public void CenterChanged()
            {
                Point p = GeometryHelper.GetPointOnCircle(center, OffsetDist, OffsetRadian);
                Object.Move(p);
                Object.CalcBound();
            }
            public ArrayChildInfo() : base()
            {
            }
            /// <summary>
            /// Subscribes immediately, so sdrawing must be non-null.
            /// </summary>
            public ArrayChildInfo(ArrayInfo parent, ISDrawing sdrawing, int d1Idx, int d2Idx) : this()
            {
                Parent = parent;
                Object = sdrawing;
                D1Idx = d1Idx;
                D2Idx = d2Idx;
                Object.PropertyChanged += Object_PropertyChanged;
            }
            /// <summary>
            /// Only a user move records an offset. While Parent.RefreshFlag is true, Refresh is the
            /// one moving the drawing, and recording would overwrite the offset with whatever the
            /// move produced. A child with no Parent records nothing.
            /// </summary>
            private void Object_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == nameof(ISDrawing.Position))
                {
                    if (Parent != null)
                    {
                        if (!Parent.RefreshFlag)
                        {
                            OffsetDist = BradeZo.Modules.Algorithm.GeometryHelper.Dist(this.Center, Object.KeyPoint);
                            OffsetRadian = BradeZo.Modules.Algorithm.GeometryHelper.Radian(this.Center, Object.KeyPoint, 0);
                        }
                    }
                }
            }
            /// <summary>
            /// A child whose Object is null serialises as an empty object, which then fails the
            /// Object check when loaded.
            /// </summary>
            public JObject Serialize()
            {
                JObject jObject = new JObject();
                if (Object != null)
                {
                    jObject.Add(new JProperty("Object", Object.ID));
                    jObject.Add(new JProperty("Center", CoreHelper.convertToString(Center)));
                    jObject.Add(new JProperty("OffsetDist", OffsetDist));
                    jObject.Add(new JProperty("OffsetRadian", OffsetRadian));
                    jObject.Add(new JProperty("D1Idx", D1Idx));
                    jObject.Add(new JProperty("D2Idx", D2Idx));
                }
                return jObject;
            }
            /// <summary>
            /// Restores geometry and indices, appends itself to the list passed as obj, places the
            /// drawing, and only then subscribes.
            /// </summary>
            public void Deserialize(object obj, JObject jobj)
            {
                if (jobj["Object"] != null)
                {
                    Guid id = jobj["Object"].ToObject<Guid>();
                    Object = Global.Instance?.CurrentNetwork?.Items.Where(x => x.View.ID == id)?.FirstOrDefault()?.View;
                }
                // A child whose drawing no longer exists is dropped: it is never added to the
                // list, so the array loses that grid slot.
                if (Object == null) return;
                // This setter already moves the drawing, using the offsets of a fresh instance (0,
                // 0), because the saved offsets are read only below.
                if (jobj["Center"] != null) Center = CoreHelper.fromString<Point>(jobj["Center"]);
                if (jobj["OffsetDist"] != null) OffsetDist = jobj["OffsetDist"].ToObject<double>();
                if (jobj["OffsetRadian"] != null) OffsetRadian = jobj["OffsetRadian"].ToObject<double>();
                if (jobj["D1Idx"] != null) D1Idx = jobj["D1Idx"].ToObject<int>();
                if (jobj["D2Idx"] != null) D2Idx = jobj["D2Idx"].ToObject<int>();
                (obj as Global.SafeList<ArrayChildInfo>).Add(this);
                {
                    // Second placement, now with the loaded offset, so the drawing ends at Center
                    // plus its saved nudge rather than exactly on Center.
                    Point p = GeometryHelper.GetPointOnCircle(center, OffsetDist, OffsetRadian);
                    Object.Move(p);
                    Object.CalcBound();
                }
                // Subscribing last keeps the placement moves above from being recorded as user
                // offsets.
                Object.PropertyChanged += Object_PropertyChanged;
            }
        }

        /// <summary>
        /// One array: its anchors, its generated children, the sizes and spacing of the grid, and
        /// the fitted rectangle used to lay out D2 grids. Generate builds it once; Refresh keeps it
        /// up to date; Serialize and Deserialize persist it.
        /// </summary>
        public class ArrayInfo : ISerialize, IDisposable
        {
            /// <summary>
            /// Set only for the span of Refresh; children read it to ignore moves that Refresh
            /// causes.
            /// </summary>
            public bool RefreshFlag { get; set; } = false;
            public Guid ID { get; set; } = Guid.NewGuid();
            public ArrayTypeEnum Type { get; set; } = ArrayTypeEnum.D1;
            /// <summary>
            /// Item counts per direction, anchors included. Apply_Click rejects values of 2 or
            /// less, so spacing is computed over D1Sum - 1 and D2Sum - 1 intervals.
            /// </summary>
            public int D1Sum { get; set; } = 2;
            public int D2Sum { get; set; } = 2;
            public bool AutoGenPath { get; set; } = false;
            public ArrayAnchorInfo RefreshAnchor { get; set; }
            /// <summary>
            /// Generated clones. Their D1Idx/D2Idx pairs are the keys for the indexer.
            /// </summary>
            public Global.SafeList<ArrayChildInfo> Children { get; set; } = new Global.SafeList<ArrayChildInfo>();
            public Global.SafeList<ArrayAnchorInfo> Anchors { get; set; } = new Global.SafeList<ArrayAnchorInfo>();
            /// <summary>
            /// Input for Generate only; every entry becomes an anchor there.
            /// </summary>
            public Global.SafeList<ISDrawing> Objects { get; set; } = new Global.SafeList<ISDrawing>();

            /// <summary>
            /// Spacing between neighbouring items, recomputed by Generate and Refresh. Example:
            /// anchors 300 apart with D1Sum 4 gives 300 / 3 = 100.
            /// </summary>
            public double D1Interval { get; set; } = 0;
            public double D2Interval { get; set; } = 0;
            public Rect Bound { get; set; }
            /// <summary>
            /// Minimum-area rectangle fitted around the anchor key points. SLine1 and SLine2 are
            /// the two edge directions the grid steps along.
            /// </summary>
            public Vector2Helper.SRectangle Rect { get; set; }
            public Vector2Helper.SLine SLine3 { get; set; }
            public Vector2Helper.SLine SLine4 { get; set; }
            public bool AffineEnable { get; set; }=false;
            public void Delete()
            {
                Dispose();
            }
            /// <summary>
            /// Detaches every anchor and child drawing from the array by clearing its ID, reference
            /// and role, and drops their event subscriptions. The drawings themselves are left in
            /// place.
            /// </summary>
            public void Dispose()
            {
                foreach (ArrayAnchorInfo x in Anchors)
                {
                    if (x.Object != null)
                    {
                        x.Object.BelongArrayInfoID = Guid.Empty;
                        x.Object.BelongArrayInfo = null;
                        x.Object.ArrayInfoRole = ArrayInfoRoleEnum.None;
                    }
                    x.Delete();
                }
                foreach (ArrayChildInfo x in Children)
                {
                    x.Object.BelongArrayInfoID = Guid.Empty;
                    x.Object.BelongArrayInfo = null;
                    x.Object.ArrayInfoRole = ArrayInfoRoleEnum.None;
                    x.Delete();
                }
                
            }

            /// <summary>
            /// Anchors nearest the two ends of Rect.SLine1. Generate sets them for regular D2
            /// grids, and they round-trip through the drawing IDs.
            /// </summary>
            public ArrayAnchorInfo RowDefine1 { get; set; }
            public ArrayAnchorInfo RowDefine2 { get; set; }
            /// <summary>
            /// Returns the first child whose index pair matches, or null when no child has that
            /// pair.
            /// </summary>
            public ArrayChildInfo this[int d1idx, int d2idx]
            {
                get => Children.Where(x => x.D1Idx == d1idx && x.D2Idx == d2idx).FirstOrDefault();
            }
            #region 序列化反序列化

            /// <summary>
            /// Anchors and children are stored as nested lists; RowDefine1 and RowDefine2 are
            /// stored as drawing IDs, which may be null.
            /// </summary>
            public JObject Serialize()
            {
                JObject jObject = new JObject();
                jObject.Add(new JProperty("ID", ID));
                jObject.Add(new JProperty("Type", Type));
                jObject.Add(new JProperty("D1Sum", D1Sum));
                jObject.Add(new JProperty("D2Sum", D2Sum));
                jObject.Add(new JProperty("RowDefine1",RowDefine1?.Object?.ID));
                jObject.Add(new JProperty("RowDefine2", RowDefine2?.Object?.ID));
                jObject.Add(new JProperty("AutoGenPath", AutoGenPath));
                jObject.Add(new JProperty("AffineEnable", AffineEnable));
                jObject.Add(new JProperty("Children", Children.Serialize()));
                jObject.Add(new JProperty("Anchors", Anchors.Serialize()));

                return jObject;
            }
            /// <summary>
            /// Scalars are restored first, then children and anchors with Parent set on each, and
            /// last the rectangle. Refresh runs at the end, so a loaded array is re-laid against
            /// the anchors' current positions.
            /// </summary>
            public void Deserialize(object obj, JObject jobj)
            {
                if (jobj["ID"] != null)
                {
                    ID = jobj["ID"].ToObject<Guid>();
                }
                if (jobj["Type"] != null)
                {
                    Type = (ArrayTypeEnum)jobj["Type"].ToObject<int>();
                }
                if (jobj["D1Sum"] != null)
                {
                    D1Sum = jobj["D1Sum"].ToObject<int>();
                }
                if (jobj["D2Sum"] != null)
                {
                    D2Sum = jobj["D2Sum"].ToObject<int>();
                }
                if (jobj["AutoGenPath"] != null)
                {
                    AutoGenPath = jobj["AutoGenPath"].ToObject<bool>();
                }
                if (jobj["AffineEnable"] != null)
                {
                    AffineEnable = jobj["AffineEnable"].ToObject<bool>();
                }
                // Parent is assigned after the lists are filled; until then the child and anchor
                // handlers have no array to refresh.
                if (jobj["Children"] != null)
                {
                    Children.Deserialize(null, jobj["Children"] as JObject);
                    foreach (ArrayChildInfo x in Children)
                    {
                        x.Parent = this;
                    }
                }
                if (jobj["Anchors"] != null)
                {
                    Anchors.Deserialize(null, jobj["Anchors"] as JObject);
                    foreach (ArrayAnchorInfo x in Anchors)
                    {
                        x.Parent = this;
                    }
                }
                // An anchor whose drawing was not found has a null Object, and x.Object.ID then
                // throws. The empty catch leaves RowDefine1/RowDefine2 unset in that case.
                try
                {
                    if (jobj["RowDefine1"] != null)
                    {
                        Guid t = jobj["RowDefine1"].ToObject<Guid>();
                        RowDefine1 = Anchors.Where(x => x.Object.ID == t).FirstOrDefault();
                    }
                    if (jobj["RowDefine2"] != null)
                    {
                        Guid t = jobj["RowDefine2"].ToObject<Guid>();
                        RowDefine2 = Anchors.Where(x => x.Object.ID == t).FirstOrDefault();
                    }
                }
                catch
                {

                }
                // The affine branch of Refresh reads Rect without fitting it, so the rectangle is
                // rebuilt here from the anchors that resolved.
                if (Type == ArrayTypeEnum.D2 && AffineEnable)
                {
                    Rect = Vector2Helper.GetMinAreaFittingRectangle(Anchors.Where(x => x.Object != null).Select(x => x.Object.KeyPoint.ToVector()).ToList());
                    Bound = Rect.CalcBound();
                }
                Refresh();
            }
            #endregion

            public ArrayInfo() : base()
            {
            }
            /// <summary>
            /// Moves every existing child to its recomputed grid centre; it never creates or
            /// removes children. Any exception ends the pass silently, and the finally block still
            /// clears RefreshFlag.
            /// </summary>
            public void Refresh()
            {
                try
                {
                    // Raised before any child moves so their handlers keep their recorded offsets.
                    this.RefreshFlag = true;
                    if (Type == ArrayTypeEnum.D1)
                    {
                        // Runs only with exactly two anchors; other counts leave the children
                        // where they are.
                        if (Anchors.Count == 2)
                        {
                            if (D1Sum != 0)
                            {
                                if (Anchors?.Count > 1)
                                {
                                    if (Anchors[0].Object != null && Anchors[1].Object != null)
                                    {
                                        double _dist = GeometryHelper.Dist(Anchors[0].Object.KeyPoint, Anchors[1].Object.KeyPoint);
                                        // Same spacing as Generate: D1Sum 3 over a distance of 200
                                        // gives count 2 and an interval of 100, and i = 1 places
                                        // the single child at the midpoint.
                                        int count = D1Sum - 1;
                                        D1Interval = _dist / count;
                                        double radian = GeometryHelper.Radian(Anchors[0].Object.KeyPoint, Anchors[1].Object.KeyPoint, 0);
                                        List<Point> list = new List<Point>();
                                        // Starts at 1 and stops before count, because index 0 and
                                        // index count are the two anchors.
                                        for (int i = 1; i < count; i++)
                                        {
                                            Point p = GeometryHelper.PointOnCircle(Anchors[0].Object.KeyPoint, D1Interval * i, radian);
                                            this[i, 0].Center = p;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else if (Type == ArrayTypeEnum.D2)
                    {
                        // Regular grid: every centre is recomputed from a freshly fitted
                        // rectangle, so the grid follows the anchors however they move.
                        if (!AffineEnable)
                        {
                            #region --常规矩阵阵列
                            List<Point> points = new List<Point>();
                            List<(ISDrawing, ISDrawing, double)> sLines = new();
                            for (int i = 0; i < Anchors.Count; i++)
                            {
                                for (int j = i + 1; j < Anchors.Count; j++)
                                {
                                    double _dist = GeometryHelper.Dist(Anchors[i].Object.KeyPoint, Anchors[j].Object.KeyPoint);
                                    sLines.Add((Anchors[i].Object, Anchors[j].Object, _dist));
                                }
                                points.Add(Anchors[i].Object.KeyPoint);
                            }

                            // Unlike Generate, this fit also passes the array itself to
                            // GetMinAreaFittingRectangle.
                            Rect = Vector2Helper.GetMinAreaFittingRectangle(points.Select(x => x.ToVector()).ToList(), this);
                            Bound = Rect.CalcBound();
                            var d1Sum = D1Sum - 1;
                            var d2Sum = D2Sum - 1;
                            D1Interval = Rect.SLine1Length / d1Sum;
                            D2Interval = Rect.SLine2Length / d2Sum;
                            List<Point> _points = new List<Point>();
                            // Row i steps along SLine2 from SLine1.P1, and column j steps along
                            // SLine1 from that row's start.
                            for (int i = 0; i < d2Sum + 1; i++)
                            {
                                Point p = GeometryHelper.PointOnCircle(Rect.SLine1.P1.ToPoint(), D2Interval * i, Rect.SLine2.Radian);
                                for (int j = 0; j < d1Sum + 1; j++)
                                {
                                    // The four corner cells are skipped because Generate created
                                    // no child there. Example: D1Sum 3 and D2Sum 3 give 9 cells
                                    // and 5 children.
                                    if (i == 0 && j == 0) continue;
                                    if (i == 0 && j == d1Sum) continue;
                                    if (i == d2Sum && j == 0) continue;
                                    if (i == d2Sum && j == d1Sum) continue;
                                    var p2 = GeometryHelper.PointOnCircle(p, D1Interval * j, Rect.SLine1.Radian);
                                    // Column j is D1Idx and row i is D2Idx, matching the pair
                                    // Generate used.
                                    this[j, i].Center = p2;
                                }
                            }
                            #endregion
                        }
                        else
                        {
                            #region --线性矩阵
                            // This branch does not recompute Rect. It classifies anchors against
                            // whatever rectangle the last Generate, load or regular Refresh left, so the
                            // corner roles stay as first assigned.
                            var row1 = Anchors.OrderBy(x => BradeZo.Modules.Algorithm.GeometryHelper.Dist(x.Object.KeyPoint, Rect.SLine1.P1.ToPoint())).FirstOrDefault();
                            // The two anchors nearest the ends of SLine1 and the one nearest the
                            // far end of SLine2 are taken as three corners.
                            var row2 = Anchors.OrderBy(x => BradeZo.Modules.Algorithm.GeometryHelper.Dist(x.Object.KeyPoint, Rect.SLine1.P2.ToPoint())).FirstOrDefault();
                            var c3 = Anchors.OrderBy(x => BradeZo.Modules.Algorithm.GeometryHelper.Dist(x.Object.KeyPoint, Rect.SLine2.P2.ToPoint())).FirstOrDefault();
                            List<ISDrawing> lines = new List<ISDrawing>();
                            lines.Add(row1.Object);
                            lines.Add(row2.Object);
                            lines.Add(c3.Object);
                            // The fourth corner is the first anchor that is not one of those
                            // three. With fewer than four distinct anchors nothing is re-laid.
                            var nh = Anchors.Where(x => !lines.Contains(x.Object)).ToList();
                            if (nh.Count > 0)
                            {
                                // Four quadrilateral edges: sline1 and sline4 are divided into
                                // D1Sum - 1 parts, and sline2 and sline3 into D2Sum - 1 parts.
                                Vector2Helper.SLine sline1 = new Vector2Helper.SLine(row1.Object.KeyPoint, row2.Object.KeyPoint);
                                Vector2Helper.SLine sline2 = new Vector2Helper.SLine(row1.Object.KeyPoint, c3.Object.KeyPoint);
                                Vector2Helper.SLine sline3 = new Vector2Helper.SLine(row2.Object.KeyPoint, nh.FirstOrDefault().Object.KeyPoint);
                                Vector2Helper.SLine sline4 = new Vector2Helper.SLine(c3.Object.KeyPoint, nh.FirstOrDefault().Object.KeyPoint);

                                var d1Sum = D1Sum - 1;
                                var d2Sum = D2Sum - 1;

                                List<IPathShape> shapes1 = new List<IPathShape>();
                                List<IPathShape> shapes2 = new List<IPathShape>();
                                // Each line joins the points at the same fraction along two
                                // opposite edges. The grid therefore follows a skewed four-sided
                                // shape rather than a rectangle.
                                for (int i = 0; i < d1Sum + 1; i++)
                                {
                                    double d2 = sline1.Dist / d1Sum;
                                    double d3 = sline4.Dist / d1Sum;
                                    Point p = GeometryHelper.PointOnCircle(sline1.P1.ToPoint(), d2 * i, sline1.Radian);
                                    Point p1 = GeometryHelper.PointOnCircle(sline4.P1.ToPoint(), d3 * i, sline4.Radian);
                                    Vector v = p - p1;
                                    // Both ends are pushed 10% of the segment's length past the
                                    // edges, so grid lines still cross at the border. Example: p
                                    // (10,0) and p1 (0,0) become (-1,0) and (11,0).
                                    double dx = v.X * 1.1;
                                    double dy = v.Y * 1.1;
                                    p = new Point(p.X - dx, p.Y - dy);
                                    p1 = new Point(p1.X + dx, p1.Y + dy);
                                    shapes1.Add(new System.Geometry.Line(p.ToVector(), p1.ToVector()));
                                }
                                for (int i = 0; i < d2Sum + 1; i++)
                                {
                                    double d2 = sline2.Dist / d2Sum;
                                    double d3 = sline3.Dist / d2Sum;
                                    Point p = GeometryHelper.PointOnCircle(sline2.P1.ToPoint(), d2 * i, sline2.Radian);
                                    Point p1 = GeometryHelper.PointOnCircle(sline3.P1.ToPoint(), d3 * i, sline3.Radian);
                                    Vector v = p - p1;
                                    double dx = v.X * 1.1;
                                    double dy = v.Y * 1.1;
                                    p = new Point(p.X - dx, p.Y - dy);
                                    p1 = new Point(p1.X + dx, p1.Y + dy);
                                    shapes2.Add(new System.Geometry.Line(p.ToVector(), p1.ToVector()));
                                }
                                // Every shapes1 line is intersected with every shapes2 line; c5
                                // counts shapes2 lines and becomes D1Idx, and c4 counts shapes1
                                // lines and becomes D2Idx.
                                int c4 = 0, c5 = 0;
                                foreach (var x in shapes1)
                                {
                                    c5 = 0;
                                    foreach (var x1 in shapes2)
                                    {
                                        var pairs = x.Intersects(x1 as System.Geometry.Line);
                                        if (pairs != null)
                                        {
                                            foreach (var x2 in pairs)
                                            {
                                                Point p = x.Position(x2.Left).ToPoint();
                                                // A crossing within 10 units of any anchor is an
                                                // anchor position and gets no child; the next
                                                // crossing of the pair, if any, is tried.
                                                if (Anchors.Where(x => BradeZo.Modules.Algorithm.GeometryHelper.Dist(x.Object.KeyPoint, p) < 10).Any())
                                                {
                                                    continue;
                                                }
                                                // Only the first usable crossing of each pair is
                                                // used.
                                                this[c5, c4].Center = p;
                                                break;
                                            }
                                        }
                                        c5++;
                                    }
                                    c4++;
                                }
                            }
                            #endregion
                        }
                    }
                    // One SafeInvalidate on the first anchor's drawing follows the whole pass,
                    // rather than one per child.
                    if (Anchors?.Count > 0 && Anchors[0]?.Object != null)
                        Anchors[0].Object.SafeInvalidate();
                }
                catch (Exception)
                {
                }
                finally
                {
                    // Cleared in finally so a failed pass cannot leave children ignoring later
                    // user moves.
                    this.RefreshFlag = false;
                }
                
            }
            /// <summary>
            /// Run once per new array: it converts Objects into anchors, creates the child clones
            /// at their first centres, and registers the array globally. Calling it twice would add
            /// the Objects as anchors again.
            /// </summary>
            public void Generate()
            {
                // Each given drawing is tagged with this array's ID and role so it can be found
                // again by BelongArrayInfoID.
                foreach (var x in Objects)
                {
                    ArrayAnchorInfo a = new ArrayAnchorInfo(this, x);
                    x.ArrayInfoRole = ArrayInfoRoleEnum.Anchor;
                    x.BelongArrayInfo = this;
                    x.BelongArrayInfoID = ID;
                    Anchors.Add(a);
                }
                if (Type == ArrayTypeEnum.D1)
                {
                    // Children are created only for exactly two anchors and a non-zero D1Sum. With
                    // D1Sum 1, count is 0 and the loop does not run.
                    if (Anchors.Count == 2)
                    {
                        if (D1Sum != 0)
                        {
                            double _dist = GeometryHelper.Dist(Anchors[0].Object.KeyPoint, Anchors[1].Object.KeyPoint);
                            int count = D1Sum - 1;
                            D1Interval = _dist / count;
                            double radian = GeometryHelper.Radian(Anchors[0].Object.KeyPoint, Anchors[1].Object.KeyPoint, 0);
                            List<Point> list = new List<Point>();
                            // Example: D1Sum 4 over 300 gives children i = 1 and 2 at 100 and 200
                            // from the first anchor, for four items in all.
                            for (int i = 1; i < count; i++)
                            {
                                Point p = GeometryHelper.PointOnCircle(Anchors[0].Object.KeyPoint, D1Interval * i, radian);
                                // Each child clones the first anchor and is shifted by the vector
                                // between key points, so the clone's KeyPoint lands on p whatever
                                // its shape.
                                ISDrawing sdrawing = Anchors[0].Object.Clone(null);
                                Vector v = p - Anchors[0].Object.KeyPoint;
                                sdrawing.Move(sdrawing.KeyPoint + v);
                                sdrawing.CalcBound();
                                sdrawing.ArrayInfoRole = ArrayInfoRoleEnum.Child;
                                sdrawing.BelongArrayInfo = this;
                                sdrawing.BelongArrayInfoID = ID;
                                // The initializer sets Center after the constructor has
                                // subscribed, so the Center setter's move runs with offsets still
                                // 0.
                                Children.Add(new ArrayChildInfo(this, sdrawing, i, 0) { Center = p });
                            }
                        }
                    }
                }
                else if (Type == ArrayTypeEnum.D2)
                {
                    if (!AffineEnable)
                    {
                        #region --常规矩阵阵列
                        List<Point> points = new List<Point>();
                        List<(ISDrawing, ISDrawing, double)> sLines = new();
                        for (int i = 0; i < Anchors.Count; i++)
                        {
                            for (int j = i + 1; j < Anchors.Count; j++)
                            {
                                double _dist = GeometryHelper.Dist(Anchors[i].Object.KeyPoint, Anchors[j].Object.KeyPoint);
                                sLines.Add((Anchors[i].Object, Anchors[j].Object, _dist));
                            }
                            points.Add(Anchors[i].Object.KeyPoint);
                        }

                        // The first fit; Refresh repeats it every pass, while the affine branch
                        // keeps this one.
                        Rect = Vector2Helper.GetMinAreaFittingRectangle(points.Select(x => x.ToVector()).ToList());
                        Bound = Rect.CalcBound();

                        // Nearest anchors to the two ends of SLine1. An anchor may be nearest to
                        // both ends.
                        RowDefine1 = Anchors.OrderBy(x => BradeZo.Modules.Algorithm.GeometryHelper.Dist(x.Object.KeyPoint, Rect.SLine1.P1.ToPoint())).FirstOrDefault();
                        RowDefine2 = Anchors.OrderBy(x => BradeZo.Modules.Algorithm.GeometryHelper.Dist(x.Object.KeyPoint, Rect.SLine1.P2.ToPoint())).FirstOrDefault();

                        var d1Sum = D1Sum - 1;
                        var d2Sum = D2Sum - 1;
                        D1Interval = Rect.SLine1Length / d1Sum;
                        D2Interval = Rect.SLine2Length / d2Sum;
                        List<Point> _points = new List<Point>();
                        // Same walk over the grid as in Refresh, but here each visited cell gets a
                        // new clone instead of a new Center.
                        for (int i = 0; i < d2Sum + 1; i++)
                        {
                            Point p = GeometryHelper.PointOnCircle(Rect.SLine1.P1.ToPoint(), D2Interval * i, Rect.SLine2.Radian);
                            for (int j = 0; j < d1Sum + 1; j++)
                            {
                                if (i == 0 && j == 0) continue;
                                if (i == 0 && j == d1Sum) continue;
                                if (i == d2Sum && j == 0) continue;
                                if (i == d2Sum && j == d1Sum) continue;
                                var p2 = GeometryHelper.PointOnCircle(p, D1Interval * j, Rect.SLine1.Radian);
                                ISDrawing sdrawing = Anchors[0].Object.Clone(null);
                                Vector v = p2 - Anchors[0].Object.KeyPoint;
                                sdrawing.Move(sdrawing.KeyPoint + v);
                                sdrawing.CalcBound();
                                sdrawing.ArrayInfoRole = ArrayInfoRoleEnum.Child;
                                sdrawing.BelongArrayInfo = this;
                                sdrawing.BelongArrayInfoID = ID;
                                // Indices are (j, i), so Refresh's this[j, i] addresses the same
                                // child.
                                Children.Add(new ArrayChildInfo(this, sdrawing, j, i) { Center = p2 });
                            }
                        }
                        #endregion
                    }
                    else
                    {
                        #region --线性矩阵
                        List<Point> points = new List<Point>();
                        List<(ISDrawing, ISDrawing, double)> sLines = new();
                        for (int i = 0; i < Anchors.Count; i++)
                        {
                            for (int j = i + 1; j < Anchors.Count; j++)
                            {
                                double _dist = GeometryHelper.Dist(Anchors[i].Object.KeyPoint, Anchors[j].Object.KeyPoint);
                                sLines.Add((Anchors[i].Object, Anchors[j].Object, _dist));
                            }
                            points.Add(Anchors[i].Object.KeyPoint);
                        }

                        // This fitted rectangle only classifies the corners; the grid itself is
                        // built from the anchors' own edges below.
                        Rect = Vector2Helper.GetMinAreaFittingRectangle(points.Select(x => x.ToVector()).ToList());
                        Bound = Rect.CalcBound();

                        // Corner selection and edge construction match the affine branch of
                        // Refresh, so both arrive at the same index pairs.
                        var row1 = Anchors.OrderBy(x => BradeZo.Modules.Algorithm.GeometryHelper.Dist(x.Object.KeyPoint, Rect.SLine1.P1.ToPoint())).FirstOrDefault();
                        var row2 = Anchors.OrderBy(x => BradeZo.Modules.Algorithm.GeometryHelper.Dist(x.Object.KeyPoint, Rect.SLine1.P2.ToPoint())).FirstOrDefault();
                        var c3 = Anchors.OrderBy(x => BradeZo.Modules.Algorithm.GeometryHelper.Dist(x.Object.KeyPoint, Rect.SLine2.P2.ToPoint())).FirstOrDefault();
                        List<ISDrawing> lines = new List<ISDrawing>();
                        lines.Add(row1.Object);
                        lines.Add(row2.Object);
                        lines.Add(c3.Object);
                        var nh = Anchors.Where(x => !lines.Contains(x.Object)).ToList();
                        if (nh.Count > 0)
                        {
                            Vector2Helper.SLine sline1 = new Vector2Helper.SLine(row1.Object.KeyPoint, row2.Object.KeyPoint);
                            Vector2Helper.SLine sline2 = new Vector2Helper.SLine(row1.Object.KeyPoint, c3.Object.KeyPoint);
                            Vector2Helper.SLine sline3 = new Vector2Helper.SLine(row2.Object.KeyPoint, nh.FirstOrDefault().Object.KeyPoint);
                            Vector2Helper.SLine sline4 = new Vector2Helper.SLine(c3.Object.KeyPoint, nh.FirstOrDefault().Object.KeyPoint);


                            var d1Sum = D1Sum - 1;
                            var d2Sum = D2Sum - 1;

                            List<IPathShape> shapes1 = new List<IPathShape>();
                            List<IPathShape> shapes2 = new List<IPathShape>();
                            // Extended grid lines are built exactly as in Refresh; see the 10%
                            // example there.
                            for (int i = 0; i < d1Sum + 1; i++)
                            {
                                double d2 = sline1.Dist / d1Sum;
                                double d3 = sline4.Dist / d1Sum;
                                Point p = GeometryHelper.PointOnCircle(sline1.P1.ToPoint(), d2 * i, sline1.Radian);
                                Point p1 = GeometryHelper.PointOnCircle(sline4.P1.ToPoint(), d3 * i, sline4.Radian);
                                Vector v = p - p1;
                                double dx = v.X * 1.1;
                                double dy = v.Y * 1.1;
                                p = new Point(p.X - dx, p.Y - dy);
                                p1 = new Point(p1.X + dx, p1.Y + dy);
                                shapes1.Add(new System.Geometry.Line(p.ToVector(), p1.ToVector()));
                            }
                            for (int i = 0; i < d2Sum + 1; i++)
                            {
                                double d2 = sline2.Dist / d2Sum;
                                double d3 = sline3.Dist / d2Sum;
                                Point p = GeometryHelper.PointOnCircle(sline2.P1.ToPoint(), d2 * i, sline2.Radian);
                                Point p1 = GeometryHelper.PointOnCircle(sline3.P1.ToPoint(), d3 * i, sline3.Radian);
                                Vector v = p - p1;
                                double dx = v.X * 1.1;
                                double dy = v.Y * 1.1;
                                p = new Point(p.X - dx, p.Y - dy);
                                p1 = new Point(p1.X + dx, p1.Y + dy);
                                shapes2.Add(new System.Geometry.Line(p.ToVector(), p1.ToVector()));
                            }
                            // A child is cloned for each pair's first crossing that is not within
                            // 10 units of an anchor, indexed (c5, c4).
                            int c4 = 0, c5 = 0;
                            foreach (var x in shapes1)
                            {
                                c5 = 0;
                                foreach (var x1 in shapes2)
                                {
                                    var pairs = x.Intersects(x1 as System.Geometry.Line);
                                    if (pairs != null)
                                    {
                                        foreach (var x2 in pairs)
                                        {
                                            Point p = x.Position(x2.Left).ToPoint();
                                            // Cells at anchors get no child, so the indexer
                                            // returns null for those pairs later.
                                            if (Anchors.Where(x => BradeZo.Modules.Algorithm.GeometryHelper.Dist(x.Object.KeyPoint, p) < 10).Any())
                                            {
                                                continue;
                                            }
                                            ISDrawing sdrawing = Anchors[0].Object.Clone(null);
                                            Vector v = p - Anchors[0].Object.KeyPoint;
                                            sdrawing.Move(sdrawing.KeyPoint + v);
                                            sdrawing.CalcBound();
                                            sdrawing.ArrayInfoRole = ArrayInfoRoleEnum.Child;
                                            sdrawing.BelongArrayInfo = this;
                                            sdrawing.BelongArrayInfoID = ID;
                                            // As in the D1 case, Center is set after subscription,
                                            // so the clone is placed exactly on p.
                                            Children.Add(new ArrayChildInfo(this, sdrawing, c5, c4) { Center = p });
                                            break;
                                        }
                                    }
                                    c5++;
                                }
                                c4++;
                            }
                        }
                        #endregion
                    }
                }
                // Registration happens after generation for every type, including the D1 case
                // where no children were made.
                Global.Instance.ArrayInfos.Add(this);
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// count decides linear versus rectangular mode, and sdrawings become the anchors when
        /// Apply is pressed.
        /// </summary>
        public ArrayBindingWin(int count, List<ISDrawing> sdrawings)
        {
            InitializeComponent();
            PointCount = count;
            SDrawings = sdrawings;
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Reads the counts from the templated controls, validates them, builds and generates the
        /// array, then closes. Any failed check resets the box to 2 and leaves the dialog open.
        /// </summary>
        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            ArrayInfo arrayInfo = new ArrayInfo();
            var d1Sum = CB_Array1Sum.FindChild<TextBox>().Text;
            var d2Sum = CB_Array2Sum.FindChild<TextBox>().Text;
            var affine = CB_Affine.FindChild<CheckBox>().IsChecked;
            // Rejects text that CoreHelper.isInteger does not accept before Convert.ToInt32 runs.
            if (!CoreHelper.isInteger(d1Sum))
            {
                MessageBox.Show("数量必须为正数!");
                CB_Array1Sum.FindChild<TextBox>().Text = "2";
                return;
            }
            // The second count is checked only for three or more points. With two points its box
            // is collapsed on load and still holds "2".
            if (PointCount >= 3)
            { 
                if (!CoreHelper.isInteger(d2Sum))
                {
                    MessageBox.Show("数量必须为正数!");
                    CB_Array2Sum.FindChild<TextBox>().Text = "2";
                    return;
                }
            }
            // Exactly two points give D1; any other count gives D2.
            arrayInfo.Type = (ArrayTypeEnum)(PointCount == 2 ? 0 : 1);
            arrayInfo.D1Sum = Convert.ToInt32(d1Sum);
            arrayInfo.D2Sum = Convert.ToInt32(d2Sum);
            // Counts of 2 or less are refused, so a line has at least one child and a regular grid
            // at least one non-corner cell.
            if (arrayInfo.D1Sum <= 2)
            {
                MessageBox.Show("数量必须大于2");
                CB_Array1Sum.FindChild<TextBox>().Text = "2";
                return;
            }
            if (PointCount >= 3)
            {
                if (arrayInfo.D2Sum <= 2)
                {
                    MessageBox.Show("数量必须大于2");
                    CB_Array2Sum.FindChild<TextBox>().Text = "2";
                    return;
                }
            }
            // .Value throws if the checkbox is left in the indeterminate state.
            arrayInfo.AutoGenPath = CB_AutoAddLine.FindChild<CheckBox>().IsChecked.Value;
            arrayInfo.AffineEnable = CB_Affine.FindChild<CheckBox>().IsChecked.Value;
            arrayInfo.Objects.AddRange(SDrawings);
            // Generate creates the children and registers the array before the dialog closes.
            arrayInfo.Generate();
            this.Close();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {

        }

        /// <summary>
        /// Fills the type combo and fixes it to the point count: index 0 for two points, 1 for
        /// three or four. It is made read-only because the type comes from PointCount and not from
        /// the user's choice.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            CB_Array1Sum.FindChild<TextBox>().Text = "2";
            CB_Array2Sum.FindChild<TextBox>().Text = "2";
            CB_Affine.FindChild<CheckBox>().IsChecked = false;
            CB_ArrayType.FindChild<ComboBox>().Items.Add("线形阵列");
            CB_ArrayType.FindChild<ComboBox>().Items.Add("矩形阵列");
            if (PointCount == 2)
                CB_ArrayType.FindChild<ComboBox>().SelectedIndex = 0;
            else if (PointCount == 3 || PointCount == 4)
                CB_ArrayType.FindChild<ComboBox>().SelectedIndex = 1;
            CB_ArrayType.FindChild<ComboBox>().IsReadOnly = true;
            // The second count has no meaning for a linear array, so its box is hidden.
            if (PointCount == 2)
                CB_Array2Sum_Border.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Lets the window be dragged by this border. DragMove returns once the button is released;
        /// the synthetic MouseLeftButtonUp is raised after that so handlers waiting for the release
        /// still receive one.
        /// </summary>
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            DragMove();
            RaiseEvent(new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, MouseButton.Left)
            {
                RoutedEvent = MouseLeftButtonUpEvent
            });
        }
    }
}
