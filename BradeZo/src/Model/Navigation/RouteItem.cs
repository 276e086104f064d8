/*
 * Represents one navigation segment of a route. It ties a path view and a travel direction
 * (PathDir) to entry and exit stations, tracks progress along the segment as ratios, and
 * serializes itself to JSON. The NeedSplit, UseRatio and Completed setters forward their value to
 * the CloneFrom item, so a cloned segment keeps its source in step; UseRatio also refreshes the
 * ratio of CloneFromParent. The remaining ratio and length come from UseRatio measured against
 * CanRunRatio when it is set, otherwise against EndRatio. GetPosition samples the path geometry at
 * the current UseRatio.
 */
using System.Collections.Generic;
using System;
using System.Diagnostics;
using System.Windows;
using Newtonsoft.Json.Linq;
using BradeZo.Dispatch.LowCode.Nodes.Logic;
using BradeZo.Items;
using BradeZo.Model.Interface;
using BradeZo.Model.Navigation;
using BradeZo.Modules.Algorithm;
using BradeZo.Viewer.View;
using BradeZo.Viewer.View.Controls;
using static BradeZo.Dispatch.LowCode.Nodes.Logic.GetPropertySmartNode;

namespace BradeZo.Model.Navigation
{
    /// <summary>
    /// 地图路径导航
    /// </summary>
    public class RouteItem : IRouteItem
    {
        /// <summary>
        /// Builds the JSON description of the segment, with its length in world units, its speed
        /// for the parent route's Agv, the path type name, a shape string, and entry and exit marks
        /// with their coordinates. Decision and Path are dereferenced without a null check, so both
        /// must be set before calling.
        /// </summary>
        public JObject ToJsonObject()
        {
            JObject route = new JObject();
            var decision = Decision.ToJsonObject();
            route.Add(new JProperty("Decision", decision));
            route.Add(new JProperty("Length", API.ToWorldSize(Length)));
            route.Add(new JProperty("Speed", RouteHelper.GetSpeed(this, this.Parent?.Agv)));
            route.Add(new JProperty("PathType", Path.GetType().Name));
            #region Shape
            // Holds comma-separated "Key:value" pairs, and stays empty when Path is not a line,
            // Bezier or arc view.
            string shape = "";
            if (Path is LineView line)
            {
                // Start and End are taken from the InStation and OutStation key points, not from
                // the path's own ends, so they follow the travel direction. Each point is
                // converted to the path's dot coordinate and then to world units. If a station
                // View is not a StationView, the `as` cast yields null and reading KeyPoint
                // throws.
                shape += "Start:" + CoreHelper.toString(API.ToWorldPoint(line.Model.Dot.ConvertToDotCoordinate(((InStation.View as StationView)!).KeyPoint)));
                shape += ",End:" + CoreHelper.toString(API.ToWorldPoint(line.Model.Dot.ConvertToDotCoordinate(((OutStation.View as StationView)!).KeyPoint)));
            }
            else if (Path is BezierView bezier)
            {
                shape += "Start:" + CoreHelper.toString(API.ToWorldPoint(bezier.Model.Dot.ConvertToDotCoordinate(((InStation.View as StationView)!).KeyPoint)));
                shape += ",End:" + CoreHelper.toString(API.ToWorldPoint(bezier.Model.Dot.ConvertToDotCoordinate(((OutStation.View as StationView)!).KeyPoint)));
                // When travel begins at the path's start, C1 precedes C2; otherwise they are
                // swapped, so the control points are listed in travel order to match Start and
                // End.
                if (this.PathDir.InFrom == InFromEnum.Start)
                {
                    shape += ",Control1:" + CoreHelper.toString(API.ToWorldPoint(bezier.Model.Dot.ConvertToDotCoordinate(bezier.C1)));
                    shape += ",Control2:" + CoreHelper.toString(API.ToWorldPoint(bezier.Model.Dot.ConvertToDotCoordinate(bezier.C2)));
                }
                else
                {
                    shape += ",Control1:" + CoreHelper.toString(API.ToWorldPoint(bezier.Model.Dot.ConvertToDotCoordinate(bezier.C2)));
                    shape += ",Control2:" + CoreHelper.toString(API.ToWorldPoint(bezier.Model.Dot.ConvertToDotCoordinate(bezier.C1)));
                }
            }
            else if (Path is ArcView arc)
            {
                shape += "Start:" + CoreHelper.toString(API.ToWorldPoint(arc.Model.Dot.ConvertToDotCoordinate(((InStation.View as StationView)!).KeyPoint)));
                shape += ",End:" + CoreHelper.toString(API.ToWorldPoint(arc.Model.Dot.ConvertToDotCoordinate(((OutStation.View as StationView)!).KeyPoint)));
                // An arc adds its center point and its radius, with the radius converted by
                // ToWorldSize in the same way as Length.
                shape += ",Center:" + CoreHelper.toString(API.ToWorldPoint(arc.Model.Dot.ConvertToDotCoordinate(arc.Center)));
                shape += ",Radius:" + API.ToWorldSize(arc.Radius).ToString();
            }
            #endregion

            #region PathInfo
            route.Add(new JProperty("Shape", shape));
            // The null-conditional operator writes a JSON null when a mark point is missing,
            // instead of throwing.
            route.Add(new JProperty("InMarkPoint", InMarkPoint?.MarkPointValueMirror));
            route.Add(new JProperty("OutMarkPoint", OutMarkPoint?.MarkPointValueMirror));
            route.Add(new JProperty("InCoordinate", InMarkPoint?.WorldPoint.toString()));
            route.Add(new JProperty("OutCoordinate", OutMarkPoint?.WorldPoint.toString()));
            #endregion

            return route;
        }



        public bool Assigned { get; set; } = false;

        /// <summary>
        /// 进入此Path后需要处理解除的影响区域，会被克隆给RouteAgvExactue
        /// </summary>
        public List<IAreaLockCollection> ALC { get; set; } = new();

        /// <summary>
        /// 后续会抛出到Route中，ALC=>VALC=>Route.VALC
        /// </summary>
        public List<IAreaLockCollection> VALC { get; set; } = new();

        #region 实现Clone
        /// <summary>导航路径单元ID</summary>
        public Guid ID { get; set; } = Guid.Empty;

        #endregion

        private bool needSplit = false;
        /// <summary>
        /// Backing field for CanRunRatio; it is hidden from the debugger view.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double? ebf = null;
        private double useRatio = 0;
        private bool completed = false;
        public RouteItem()
        {
            // Every new item gets a fresh ID. SamePathDir and EqualsWithCloneFrom treat two items
            // as equal only when they are the same reference or carry the same ID.
            ID = Guid.NewGuid();
        }

        public double PrevRatio { get; set; } = 0;

        /// <summary>
        /// Defaults to 1, meaning the whole path can be driven; the UseRatio setter caps progress
        /// at this value.
        /// </summary>
        private double endRatio = 1;

        [LowCodePropertyAttribute("系统所属Path", PropertyRWEnum.RO)]
        public IPath Path { get; set; }

        [LowCodePropertyAttribute("导航路径单元长度", PropertyRWEnum.RO)]
        public double Length
        {
            get
            {
                // Without a Path, Length is 0, whereas Distance returns NaN in the same case.
                if (Path == null)
                {
                    return 0;
                }
                return Path.PathLength;
            }
        }

        [LowCodePropertyAttribute("入口地标点", PropertyRWEnum.RO)]
        public IMarkPoint InMarkPoint => InStation?.MarkPoint;

        [LowCodePropertyAttribute("出口地标点", PropertyRWEnum.RO)]
        public IMarkPoint OutMarkPoint => OutStation?.MarkPoint;

        [LowCodePropertyAttribute("导航所属路径", PropertyRWEnum.RO)]
        public BradeZo.Model.Interface.IRoute Parent { get; set; }
        public BradeZo.Model.Interface.IRoute CloneFromParent { get; set; }
        public IRouteItem CloneFrom { get; set; }

        [LowCodePropertyAttribute("入口地标值", PropertyRWEnum.RO)]
        public string InMark => InMarkPoint?.GetValue().ToString();

        [LowCodePropertyAttribute("出口地标值", PropertyRWEnum.RO)]
        public string OutMark => OutMarkPoint?.GetValue().ToString();

        [LowCodePropertyAttribute("入口站点", PropertyRWEnum.RO)]

        public IStation InStation => PathDir == null ? null : PathDir.InStation;

        [LowCodePropertyAttribute("出口站点", PropertyRWEnum.RO)]
        public IStation OutStation => PathDir == null ? null : PathDir.OutStation;

        [LowCodePropertyAttribute("入口切角", PropertyRWEnum.RO)]
        public double InAngle => PathDir == null ? 0 : PathDir.InAngle;

        [LowCodePropertyAttribute("出口切角", PropertyRWEnum.RO)]
        public double OutAngle => PathDir == null ? 0 : PathDir.OutAngle;
        [LowCodePropertyAttribute("入口索引", PropertyRWEnum.RO)]
        public int StartIdx { get; set; }//InStation

        [LowCodePropertyAttribute("出口索引", PropertyRWEnum.RO)]
        public int EndIdx { get; set; }//OutStation

        [LowCodePropertyAttribute("路径向量", PropertyRWEnum.RO)]
        public IPathDir PathDir { get; set; }

        public bool NeedSplit
        {
            get { return needSplit; }
            set
            {
                // Forwards the value to the clone source, skipping a self-reference; if that
                // source forwards in turn, the value travels further up the chain.
                this.needSplit = value;
                if (CloneFrom != null && CloneFrom != this)
                {
                    CloneFrom.NeedSplit = needSplit;
                }
            }
        }

        public Decision Decision { get; set; }

        [LowCodePropertyAttribute("当前导航距离", PropertyRWEnum.RO)]
        public double Distance => Path == null ? double.NaN : Path.PathLength;

        [LowCodePropertyAttribute("当前路径占比", PropertyRWEnum.RO)]
        public double RouteRatio { get; set; }

        [LowCodePropertyAttribute("已经驶过百分比，相对路径", PropertyRWEnum.RO)]
        public double UseRatio
        {
            get => useRatio;
            set
            {
                useRatio = value;
                // Only the upper bound is clamped. For example, with endRatio 0.8, setting 0.95
                // stores 0.8. Negative values are kept as given.
                if (useRatio > endRatio) useRatio = endRatio;
                if (CloneFrom != null && CloneFrom != this)
                {
                    CloneFrom.UseRatio = useRatio;
                    // After the source item is updated, the source route's Radio is recomputed
                    // from that item, but only when the source route differs from this item's
                    // Parent.
                    if (CloneFromParent != null && CloneFromParent != Parent) CloneFromParent.Radio = CloneFromParent.GetRatio(CloneFrom);
                }
            }
        }

        public bool Completed
        {
            get => completed;
            set
            {
                completed = value;
                if (CloneFrom != null && CloneFrom != this) CloneFrom.Completed = completed;
            }
        }

        public static IRouteItem GetCloneRoot(IRouteItem routeItem)
        {
            if (routeItem == null) return null;
            // Follows CloneFrom links up to the item that has none. The prev == last check ends
            // the walk when an item's CloneFrom is itself: with A.CloneFrom = A, the first pass
            // sets prev = A and last = A, the next pass breaks, and A is returned.
            var last = routeItem;
            var prev = (IRouteItem)null;
            while (true)
            {
                if (prev == last) break;
                if (last?.CloneFrom != null) { prev = last; last = last.CloneFrom; }
                else break;
            }
            return last;
        }

        /// <summary>
        /// 是否同样的路径，这个判断前提是this属于route中的元素
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool SamePathDir(IRouteItem other)
        {
            // Compares only identity or ID and never looks at PathDir; EqualsWithCloneFrom applies
            // the same test.
            if (other == null) return false;
            else if (this == other) return true;
            if (this.ID == other.ID) return true;
            return false;
        }
        public bool EqualsWithCloneFrom(IRouteItem other)
        {
            if (other == null) return false;
            else if (this == other) return true;
            if (this.ID == other.ID) return true;
            return false;
        }
        /// <summary>
        /// 可以运行的终点比例，考虑到安全距离和阻塞位置等可能导致的现实运动距离小于Path.Length
        /// </summary>
        [LowCodePropertyAttribute("终点百分比，相对路径", PropertyRWEnum.RO)]
        public double EndRatio
        {
            get { return endRatio; }
            set
            {
                endRatio = value;
                // Values above 1 are clamped to 1. Lowering the value does not re-clamp a UseRatio
                // already stored; the new limit applies on the next UseRatio assignment.
                if (endRatio > 1) endRatio = 1;
            }
        }



        /// <summary>
        /// 可运行的曲线比例
        /// </summary>
        public double? CanRunRatio { get => ebf; set => ebf = value; }

        [LowCodePropertyAttribute("已经驶路径长度", PropertyRWEnum.RO)]
        public double UseLength => UseRatio * Length;

        [LowCodePropertyAttribute("剩余百分比，相对路径", PropertyRWEnum.RO)]
        public double RestRatio => CanRunRatio == null ? Math.Abs(UseRatio - EndRatio) : Math.Abs(UseRatio - CanRunRatio.Value);

        [LowCodePropertyAttribute("剩余路径长度，相对路径", PropertyRWEnum.RO)]
        public double RestLength => RestRatio * Length;

        #region IRouteItem

        public void Init()
        {
        }

        #endregion

        public override string ToString()
        {
            // Null marks render as empty text in the interpolated string.
            return $"{InMark}-{OutMark} ({StartIdx}-{EndIdx}), UseRatio: {UseRatio}, EndRadio: {EndRatio}";
        }

        public (Point loc, double angle) GetPosition()
        {
            // Samples the path at UseRatio, cast to float, using the InStation key point as the
            // reference end so that the ratio is measured in travel direction. The tangent comes
            // back in radians and is converted with GeometryHelper.RadianToAngle. Path, InStation
            // and InStation.View must all be non-null.
            Path.GetPosAndTangent(this.InStation.View.KeyPoint, (float)this.UseRatio, out var position, out var radiu);
            return (position, GeometryHelper.RadianToAngle(radiu));
        }



    }
}
