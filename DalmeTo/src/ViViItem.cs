/*
 * Holds one candidate route of a path search: Routes is the sequence of node indices, and
 * PathInfos holds the matching segments as (node pair, path direction, decision). RoutesAdd only
 * tests whether the edge from the last node to a target index is usable and passes the movement
 * check. Calc appends an edge after the registered ratio function accepts it, and updates the
 * angles, the sorted angle keys and the rotation count. Clone starts a branch that links back
 * through CloneParent, which GetCloneParent walks. The weighted total is cached in
 * RatioDistanceTemp, and -1 marks it as stale.
 */
using CommonStruct;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DalmeTo
{
	public class ViViItem : IViViItem, IDisposable
	{
		/// <summary>
		/// Releases the collections and both parent links; Routes and InfoCache1 must be non-null
		/// here, but PathInfos may be null.
		/// </summary>
		public void Dispose()
		{
			PathInfos?.Clear();
			Routes.Clear();
			InfoCache1.Clear();
			Parent = null;
			CloneParent = null;
		}
		/// <summary>
		/// -1 means stale: the next unforced full-route GetRatioDistance call recomputes this value
		/// and stores it.
		/// </summary>
		public int RatioDistanceTemp { get; set; } = -1;

		public double RatiosAverage { get; set; } = 1;//计算的平均系数
		int lastAgvAngleSimple = 0;
		double lastAgvAngle;

		int lastPalletAngleSimple = 0;
		double lastPalletAngle;

		/// <summary>
		/// Mirrors the last element of Routes; the constructor, Calc and LastIndex keep it in step,
		/// and HopeDistance and GetCloneParent read it.
		/// </summary>
		public int LastIndexCache { get; set; } = -1;
		public bool StopBirth { get; set; } = false;
        public List<long> InfoCache1 { get; set; } = new List<long>();
		/// <summary>
		/// long.MaxValue means no estimate yet; ManhDistTrend returns 0 when the clone parent still
		/// holds it.
		/// </summary>
		public long LastHopeDistance { get; set; } = long.MaxValue;

		/// <summary>
		/// Copies the list so that later Routes.Add calls leave the caller's list alone; the list
		/// must be non-empty.
		/// </summary>
		public ViViItem(List<int> routes)
        {
			Routes = routes.ToList();
			LastIndexCache = Routes.Last();
		}

        public ViViItem()
        {
        }

        /// <summary>
        /// Returns null if no segment touches the station; otherwise sums the segment lengths
        /// before the first segment entering it. Example: lengths 5, 7, 3 with the station entering
        /// the third give 12; if it is only the last exit, all three give 15.
        /// </summary>
        public double? DistanceToStation(IStation station)
		{
			double distance = 0;
			if (!PathInfos.Where(x => x.dir.InStation == station || x.dir.OutStation == station).Any()) return null;

			foreach (var item in PathInfos)
			{
				if (item.dir.InStation == station)
					break;
				distance += item.dir.Path.PathLength;
			}
			return distance;
		}

		/// <summary>
		/// With fewer than 12 segments, prints the station marks joined by dashes, including the
		/// final exit; longer routes print a status line.
		/// </summary>
		public override string ToString()
		{
			if (PathInfos == null || PathInfos.Count  == 0) return "";

			string ret = "";
			var froms = PathInfos.Select(x => x.dir.InStation).ToList();
			if (froms.Count < 12)
			{
				froms.Add(PathInfos?.LastOrDefault().dir.OutStation);
				var marks = froms.Select(x => x.Mark).ToList();
				ret = string.Join(" - ", marks);
			}
			else
			{
				ret = $"LastSta:{MapAnalysisInfo.Instance[LastIndex]?.Mark}, LAA:{LastAgvAngle}, LPA:{LastPalletAngle}, Ratio:{RatioDistanceTemp}, RA:{Math.Floor(RatiosAverage)}, Rest:{LastHopeDistance}";
			}

			return ret;
		}

		public double RealDistanceTemp { get; set; } = 0;

		/// <summary>
		/// Walks up CloneParent to the first item whose cached last node is matchIdx; it gives null
		/// at a self-link, at a null parent, or after twice the starting route length steps.
		/// </summary>
		public IViViItem GetCloneParent(IViViItem current, int matchIdx)
		{
            if (current == null)
                return null;
			int i = 0, len = current.Routes.Count*2;
            while (true)
            {
				if(current.LastIndexCache == matchIdx) return current;
				if(current == current.CloneParent) return null;
				if (i >= len) return null;
				current = current.CloneParent;
				if (current == null) return null;
				i++;
			}
        }

		/// <summary>
		/// Without a decision, returns the neutral values: 0 added and 1 for each factor. The
		/// direction factor comes from RouteDirectionRatio only on a flagged collision and is
		/// capped at 1, so 1.4 becomes 1 and 0.5 stays 0.5.
		/// </summary>
		public static (double PassMovementsRatioAdded, double RatioMovement, double RatioDirection, double SwingsRatio) GetRatios(IDecision decision, IAgv agv)
		{
			double PassMovementsRatioAdded = 0;
			double RatioMovement = 1;

			double RatioDirectionPath = 1;
			double SwingsRatio = 1;

			if (decision != null)
			{
				PassMovementsRatioAdded = decision.PassMovementsRatioAdded;
				RatioMovement = decision.RatioMovement;

				SwingsRatio = decision.SwingsRatio;
				if (decision.RouteDirectionCollision)
					RatioDirectionPath = (!decision.RouteDirectionRatio.HasValue) ? 1 : decision.RouteDirectionRatio.Value;
				RatioDirectionPath = RatioDirectionPath > 1 ? 1 : RatioDirectionPath;
			}

			return (PassMovementsRatioAdded, RatioMovement, RatioDirectionPath, SwingsRatio);
		}

		public double GetRatiosAverage()
		{
			GetRatioDistance(out double ratioAverage, null, true);
			return ratioAverage;
		}
		/// <summary>
		/// Each segment with a decision adds Ratio × length × movement × direction × swing, plus
		/// the pass-movement term. Example: 2 × 100 × 1 × 0.5 × 1 + 10 = 110. With an endStation
		/// the sum stops after the segment leaving that station and nothing is cached.
		/// </summary>
		public double GetRatioDistance(out double ratioAverage, IStation endStation = null, bool force = false)
		{
			ratioAverage = double.MaxValue;
			if (PathInfos == null || PathInfos.Count == 0) return double.NaN;
			double ret = 0;
			if (endStation == null && !force)
			{
				if (RatioDistanceTemp != -1)
				{//为-1重新计算
					ratioAverage = RatiosAverage;
					return RatioDistanceTemp;
				}
			}

			double endRatioAverage = 1;
			// Counts recomputations on the owning collection, so Parent must be set.
			Parent.CalcRatioDistCount++;

			foreach (var (item, pathDir, decision) in PathInfos)
			{
				if (decision == null)
				{
					continue;
				}

				var (PassMovementsRatioAdded, RatioMovement, RatioDirectionPath, SwingsRatio) = GetRatios(decision, this?.Parent?.Agv);

				double segmentRatioDistance = 0;

				if (pathDir != null)
					segmentRatioDistance = pathDir.Ratio * pathDir.Path.PathLength * RatioMovement * RatioDirectionPath * SwingsRatio + PassMovementsRatioAdded;

				ret += segmentRatioDistance;
				endRatioAverage += pathDir.Ratio;
				if (endStation != null &&
					pathDir.OutStation == endStation)
				{
					break;
				}
			}

			if (endStation == null)
			{
				// Truncated, so 110.9 is cached as 110; the average is (1 + sum of ratios) /
				// segment count, so ratios 1 and 2 over two segments give 2.
				RatioDistanceTemp = (int)ret;
				RatiosAverage = endRatioAverage / PathInfos.Count;
			}
			// After a partial call this is the previously stored average.
			ratioAverage = RatiosAverage;
			return ret;
		}

		/// <summary>
		/// Raw path lengths only, with no ratios, skipping segments without a path; the sum is also
		/// stored in RealDistanceTemp.
		/// </summary>
		public double GetAllPathDistance()
		{
			if (PathInfos == null || PathInfos.Count == 0) return double.NaN;
			double ret = 0;
			foreach (var item in PathInfos)
			{
                if (item.dir?.Path != null)
					ret += item.dir.Path.PathLength;
			}
			RealDistanceTemp = ret;
			return ret;
		}

		public IViViCollection Parent { get; set; }

		public List<int> Routes { get; set; }
        public int RotateCount { get; set; } = 0;

        public bool NeedRemove { get; set; } = false;

        public long Distance { get; set; } = 0;
        public int LastAgvAngleSimple => lastAgvAngleSimple;
        public double LastAgvAngle
		{
			get => lastAgvAngle;
			// Rounds half away from zero and keeps a 6-unit bucket truncated toward zero: 92.5
			// gives 93 and bucket 15, and −7 gives bucket −1.
			set
			{
				lastAgvAngle = Math.Round(value, MidpointRounding.AwayFromZero);
				lastAgvAngleSimple = (int)(lastAgvAngle / 6);
			}
		}
		public int LastPalletAngleSimple => lastPalletAngleSimple;
		public double LastPalletAngle
		{
			get => lastPalletAngle;
			set
			{
				lastPalletAngle = Math.Round(value, MidpointRounding.AwayFromZero);
				lastPalletAngleSimple = (int)(lastPalletAngle / 6);
			}
		}
		public int Depth { get; set; } = 0;

        /// <summary>
        /// Reading this also refreshes LastIndexCache, and Routes must not be empty.
        /// </summary>
        public int LastIndex { get { LastIndexCache = Routes.Last(); return LastIndexCache; } }
        public int Index { get; set; }
        public PathInfo PathInfos { get; set; } = null;

        private static double ratioManhattan = 1;

        /// <summary>
        /// Forced weighted distance plus the Manhattan distance from the last node to the
        /// collection's destination, times ratioManhattan: 300 with nodes at (0,0) and (30,40)
        /// gives 370. Returns long.MaxValue when the destination is -1 or either node is unknown.
        /// </summary>
        public long HopeDistance
		{
			get
			{
				var s = MapAnalysisInfo.Instance[LastIndexCache];
				var e = Parent.DestNode == -1 ? null : MapAnalysisInfo.Instance[Parent.DestNode];
				if (s != null && e != null)
				{
					double distx = Math.Abs(s.Position.X - e.Position.X),
						disty = Math.Abs(s.Position.Y - e.Position.Y);

					double ratio;
					return (long)(GetRatioDistance(out ratio, null, true) + (long)((distx + disty) * ratioManhattan));
				}
				return long.MaxValue;
			}
		}

		public long ManhattanDist => LastHopeDistance;

		/// <summary>
		/// A negative result means the remaining estimate shrank compared with the branch this item
		/// was cloned from.
		/// </summary>
		public long ManhDistTrend()
		{
			if (CloneParent == null || CloneParent.LastHopeDistance == long.MaxValue) return 0;
			return LastHopeDistance - CloneParent.LastHopeDistance;
		}

		/// <summary>
		/// Sets Index and looks up the path in the collection cache, or fetches it from the map and
		/// caches it. It rejects the path if it is forbidden for this AGV, temporarily forbidden,
		/// disabled, missing, of NaN length, or one-way the wrong way. Virtual paths pass without
		/// the movement check, and Routes is not extended here.
		/// </summary>
		public bool RoutesAdd(IViViCollection collection, IRunTimeInfoCollection runtimes, IAgv agv, int idx)
		{
			Index = idx;
			int last = LastIndex;
			IPath path = null;
			if (collection.Cache.PathGetterCache?.TryGetRecord(last, idx, out IPath p) ?? false)
				path = p;
			else
			{
				path = MapAnalysisInfo.GetPath(last, idx, MapAnalysisInfo.GetPathOrderEnum.Increase);
				collection.Cache.PathGetterCache?.Add(last, idx, path);
			}

			if (path?.ForbiddenAgvs?.Count > 0 && path.ForbiddenAgvs.IndexOf(agv) != -1) return false;
			if ((agv.TemporaryForbiddenPath?.IndexOf(path) ?? -1) != -1) return false;
			if (!(path?.RouteEnable ?? false)) return false;
			if (path == null) return false;
			if (double.IsNaN(path.PathLength)) return false;
			var from = path.StationInfos.Where(x => x.RelationType == RelationTypeEnum.FromIn).FirstOrDefault();
			var to = path.StationInfos.Where(x => x.RelationType == RelationTypeEnum.ToOut).FirstOrDefault();

			if (path.Direction != DirectionEnum.BOTH)
			{
				// An IN path is usable only when the last node is its FromIn station; an OUT path
				// only when the target index is.
				if (path.Direction == DirectionEnum.IN && from?.Station.CurrentIdx != last) return false;
				if (path.Direction == DirectionEnum.OUT && from?.Station.CurrentIdx != idx) return false;
			}

            (double, double) ratioCache = (0, 1);
			PathDir pathDir = null;
			// The side is chosen by which end station matches the last node; a path touching
			// neither end is rejected.
			if (last == from?.Station.CurrentIdx) pathDir = new PathDir(InFromEnum.FromIn, path);
			else if (last == to?.Station.CurrentIdx) pathDir = new PathDir(InFromEnum.FromOut, path);
			else return false;

			Decision decision = new Decision();
			decision.Parent = this;
			decision.Info = new BaseInfo(agv, LastAgvAngle, LastPalletAngle, pathDir, PathInfos?.LastOrDefault().dir);
			
			//防止快递车直接被跳过
			if (decision?.Info?.CurPath?.Path?.IsVirtual == true)
			{
				decision.CanRoute = true;
				return true;
			}
			else
			{
				// Marks the decision as simple when the entry station has at most two paths.
				decision.SimplePaths = (decision?.Info?.CurPath?.InStation)?.PathInfos.Count <= 2;
				
				bool demondCheckFailed = !DecisionHelper.CheckMovements(decision);
				if (demondCheckFailed)
					return false;
				else
					return true;
			}
		}

		/// <summary>
		/// Appends the segment only if the RouteRatios function returns a value; the angles are
		/// already updated when it returns false. The segment Ratio becomes 1 plus the absolute
		/// result, so −0.3 gives 1.3; a NaN result leaves it at 1.
		/// </summary>
		public bool Calc(IViViCollection collection, IRunTimeInfoCollection runtimes, IPathDir pathDir, IDecision decision, int last, int idx)
		{
			IAgv agv = decision?.Info?.Dev as IAgv;

			if (PathInfos == null) PathInfos = new PathInfo();

			(double, double) ratio = (0, 1);
			LastAgvAngle = decision.TargetAgvAngle;
			LastPalletAngle = Math.Floor(decision.TargetPalletAngle);
			lock (collection)
			{
                //计算距离和累计系数
                var res = RouteAPICollection.Instance.GetRouteAPI<RouteRatios>()?.RatioFunc.Invoke(runtimes, pathDir, decision, this, false);
				if (res != null)
				{
					Distance += (long)pathDir.Path.PathLength;
					ratio.Item1 += (long)pathDir.Path.PathLength;
					PathInfos.Add((new(last, idx), pathDir, decision));
				}
				else return false;
				if (res != null && !double.IsNaN(res.Value))
					ratio.Item2 += Math.Abs(res.Value);
				pathDir.Ratio = ratio.Item2;
			}
			Routes.Add(idx);
			if (decision != null)
			{
				var agvAngle = Math.Round(decision.TargetAgvAngle, MidpointRounding.AwayFromZero);//解决Save功能求值后因double值偏差放大过度出现的加载不等值的问题
				// Packs the node, the rounded AGV angle and the pallet angle into one key and
				// keeps InfoCache1 sorted.
				long allAngle = PathInfo.GetValue(idx, (int)agvAngle, (int)decision.TargetPalletAngle);
				this.InfoCache1.AddSorted(allAngle);
			}
			LastIndexCache = Routes.Last();
            // ACTION2 moves and explicit rotations both count.
            if (decision.Action == ActionMode.ACTION2 || decision.NeedRotate)
            {
                RotateCount++;
            }
            return true;
		}

        public IViViItem CloneParent { get; set; }
		/// <summary>
		/// The branch shares Parent and points back to this item. Routes and InfoCache1 go into new
		/// lists and PathInfos goes through its own Clone. The weighted cache is reset to -1, and
		/// setting the angles rebuilds their buckets.
		/// </summary>
		public IViViItem Clone()
		{
			var ret = new ViViItem();
			ret.Parent = this.Parent;
			ret.CloneParent = this;
			if (PathInfos == null) PathInfos = new CommonStruct.PathInfo();
			ret.PathInfos = PathInfos.Clone();
			ret.Routes = Routes.ToList();
			ret.InfoCache1 = this.InfoCache1.ToList();
			ret.Distance = Distance;
			ret.LastAgvAngle = LastAgvAngle;
			ret.LastPalletAngle = LastPalletAngle;
			ret.Index = Index;
            ret.RotateCount = RotateCount;
			ret.RatioDistanceTemp = -1;
			ret.RealDistanceTemp = RealDistanceTemp;
			ret.LastHopeDistance = LastHopeDistance;
			ret.Depth = Depth;
			return ret;
		}

	}
}
