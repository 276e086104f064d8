// The shell's pocket lines and passageways (Viewer's SCanvas.AnalysisPocketLines builds them when a
// map is analysed), the counterparts of the kernel's, on the shell's stations and paths.
using BradeZo.Model.Interface;
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.Linq;
using static BradeZo.Model.Navigation.RouteHelper;

namespace BradeZo.Model.Navigation
{
    /// <summary>
    /// 泊袋表示一个库(<see cref="Path"/>)两端的区域<br/>
    /// 获取库和对应的泊袋请使用辅助扩展方法<see cref="PocketLineHelper"/><br/>
    /// 注意：<see cref="PocketLines"/> 的本质是线路，实现因为线路中的<br/>
    /// 每个被经过的<see cref="IStation"/> 的先后关系而使用泊袋来形成相对完整的线路<br/>
    /// 实际案例：正在工作的 <see cref="IAgv"/> 可以经过的全新的<see cref="IPocketLine"/>的有
    ///<br/>
    /// 1：一个 ：在线(这里的在线按照定义指的是 当前<see cref="IAgv"/> 可以按照当前状态经过的泊袋)
    /// (只有一个为两个和两个以上都需要转弯，违反泊袋原则)<br/>
    /// 2：0个：不在线：当前这台<see cref="IAgv"/>不能经过且没有在[线](<see cref="PocketLines"/>)上
    /// 例子：A车在当前时刻无法到达B，即某线路让A车目前无法达B车，则说B车在当前时刻不在线上，如：B处在A车的禁行区内，A在B的工作区内
    /// (因为工作区和禁行区是始终遵循一个<see cref="IAgv"/>一个区的原则，所以不会出现重复，也无需采取多<see cref="IPocketLine"/>叠加式的搜索)<br/>
    /// (本机制兼容移动库，在A 车禁行区内的移动库在B车仍然无法到达)<br/>
    /// 3: 两个和两个以上：在线
    /// </summary>
    public class PocketLines : IPocketLines
    {
        /// <summary>
        /// A vehicle can leave sta toward the end of the order only if every later station holds no
        /// cargo. sta itself and stations in skips are passed over without a cargo check.
        /// </summary>
        public virtual bool CanOut(IStation sta, List<IStation> skips = null)
        {
            var idx      = OrderStations.IndexOf(sta);
            int startIdx = Math.Max(idx, 0);
            while (startIdx < OrderStations.Count)
            {
                var otherSta = OrderStations[startIdx];
                if (sta == otherSta)
                {
                    startIdx++;
                    continue;
                }
                //因为当跨线(地标对)时会出现一个工位到另一个工位之间没有库这种情况
                //让上层根据工作区规则查看此工作区是否属于自己
                if (skips?.Contains(otherSta) ?? false)
                {
                    startIdx++;
                    continue;
                }
                if (!otherSta.CargoAreas.IsEmpty()) return false;
                startIdx++;
            }
            return true;
        }
        /// <summary>
        /// A vehicle can enter sta from the end of the order only if every station from the end
        /// down to sta, sta included, is empty. Unlike CanOut, a station in skips blocks the way
        /// instead of being passed over.
        /// </summary>
        public virtual bool CanIn(IStation sta, List<IStation> skips = null)
        {
            var idx      = OrderStations.IndexOf(sta);
            int startIdx = OrderStations.Count - 1;
            while (startIdx >= idx)
            {
                var otherSta = OrderStations[startIdx];
                if (skips?.Contains(otherSta) ?? false) return false;
                if (!otherSta.CargoAreas.IsEmpty()) return false;
                startIdx--;
            }
            return true;
        }
        public void Dispose()
        {
            // Back references on each path are cleared first, because once Pockets is emptied the
            // paths can no longer be reached from here.
            foreach (var pocket in Pockets)
            {
                pocket.Path.PocketLine         = null;
                pocket.Path.BelongPocketLines = null;
            }
            Pockets.Clear();
        }
        public int Count => Pockets.Count;
        /// <summary>
        /// 与本对象关联的所有路径
        /// </summary>
        public List<IRoute> RelationRoutes
        {
            // Built from OrderStations, so this stays empty until Order has produced an order.
            // Distinct keeps a route once when it touches several stations.
            get
            {
                lock (lockPockets)
                {
                    List<IRoute> _relationRoutes = new List<IRoute>();
                    foreach (var sta in OrderStations)
                    {
                        if (sta.ResPoint.AsTargetRouteItems.Count > 0)
                        {
                            _relationRoutes.AddRange(sta.ResPoint.AsTargetRouteItems.Select(x => x.Parent as IRoute).ToList());
                        }
                        if (sta.ResPoint.RouteItems.Count > 0)
                        {
                            _relationRoutes.AddRange(sta.ResPoint.RouteItems.Select(x => x.Parent as IRoute).ToList());
                        }
                    }
                    return _relationRoutes.Distinct().ToList();
                }
            }
        }
        /// <summary>
        /// 与本<see cref="PocketLines"/>对象关联的并且作为目标站点的路线(并集)
        /// </summary>
        public List<IRoute> AsTargetRoutes
        {
            get
            {
                lock (lockPockets)
                {
                    var _asTargetRouteItems = new List<IRoute>();
                    foreach (var sta in OrderStations)
                    {
                        _asTargetRouteItems.AddRange(sta.AsTarget);
                    }
                    return _asTargetRouteItems.Distinct().ToList();
                }
            }
        }
        public SmartArray<IPocketLine> Pockets { set; get; } = new SmartArray<IPocketLine>();

        private readonly object lockPockets = new object();

        /// <summary>
        /// First pocket on the given path, or null. This lookup does not take lockPockets.
        /// </summary>
        public IPocketLine this[IPath path] => Pockets.Where(x => x.Path == path).FirstOrDefault();
        /// <summary>
        /// 添加一个泊袋
        /// </summary>
        /// <param name="line"></param>
        public void AddOne(IPocketLine line)
        {
            lock (lockPockets)
            {
                Pockets.Add(line);
            }
        }
        /// <summary>
        /// 移除一个泊袋
        /// </summary>
        /// <param name="line"></param>
        public void RemoveOne(IPocketLine line)
        {
            lock (lockPockets)
            {
                Pockets.Remove(line);
            }
        }
        //主线上的工作站集合(即库一端的工作站)
        //库一端没有其他关联库或者车所属的泊袋
        public List<IStation> GateParking { set; get; } = new List<IStation>();

        /// <summary>
        /// 计算每个库的父库(一头库，一尾库),实际上把所有泊袋进行了排序
        /// </summary>
        public virtual void Order()
        {
            // Finds an end station that no other pocket refers to and walks pocket by pocket to
            // the far end. It then rebuilds OrderStations and Pockets in that sequence, with Next
            // and Prev links.
            lock (lockPockets)
            {

                //先找到一端库
                IStation firstSta = null;
                IPocketLine curLine = null;

                //保存库的次序顺序
                List<IStation> staOrders = new List<IStation>();
                List<StationInfo> mappingStas = new List<StationInfo>();
                //逐个泊袋库寻找
                //如果发现一个库，这个库的两端没有其他库引用它，则说明这个库是最左库
                foreach (var pocket in Pockets)
                {
                    // A station is an end when no other pocket has it as Sta1 or Sta2. Sta1 is
                    // tested first, then Sta2, and the first end found wins.
                    var leftPocket = Pockets.Where(x => x != pocket && x.Sta1 == pocket.Sta1).FirstOrDefault();
                    var rightPocket = Pockets.Where(x => x != pocket && x.Sta2 == pocket.Sta1).FirstOrDefault();
                    if (leftPocket == null && rightPocket == null)
                    {
                        if (firstSta == null)
                        {
                            firstSta = pocket.Sta1;
                            curLine = pocket;
                            staOrders.Add(pocket.Sta1);
                            break;
                        }
                    }
                    var leftPocket1 = Pockets.Where(x => x != pocket && x.Sta1 == pocket.Sta2).FirstOrDefault();
                    var rightPocket1 = Pockets.Where(x => x != pocket && x.Sta2 == pocket.Sta2).FirstOrDefault();
                    if (leftPocket1 == null && rightPocket1 == null)
                    {
                        if (firstSta == null)
                        {
                            firstSta = pocket.Sta2;
                            curLine = pocket;
                            staOrders.Add(pocket.Sta2);
                            break;
                        }
                    }
                }
                if (firstSta != null)
                {
                    //以左里向右站点并记录次序
                    while (true)
                    {
                        // Each pass steps across curLine to its far station. Reaching a station
                        // already in the order ends the walk, so a ring cannot loop forever.
                        if (firstSta == null) break;
                        //获得当前库另一侧的库
                        var otherSta = curLine.Sta1 == firstSta ? curLine.Sta2 : curLine.Sta1;
                        //如果次序里没有
                        if (staOrders.IndexOf(otherSta) == -1)
                        {
                            staOrders.Add(otherSta);//记录次序

                            List<IPocketLine> otherRoutes = Pockets.Where(x => x != curLine && (x.Sta1 == otherSta || x.Sta2 == otherSta)).ToList();

                            //这里的算法为线性搜索，除了直接连接的其他分叉线路，一律不予考虑，
                            //这样做的原因：1：代码简单明了，且直接有效。2：连线第三方站点由另外一个泊袋接手处理
                            if (otherRoutes == null) break;
                            else
                            {
                                // Exactly one further pocket means the lane continues. None means
                                // the far end, and two or more mean a fork; both stop the walk.
                                if (otherRoutes.Count == 1)
                                {
                                    var otherBag = otherRoutes.FirstOrDefault();
                                    //线性去除环路
                                    curLine.Next = otherBag;
                                    firstSta = otherSta;
                                    curLine = otherBag;
                                }
                                else break;
                            }
                        }
                        else break;
                    }
                    //到这里已经拿到有效站点次序了
                    var linesOrder = new List<IPocketLine>();
                    // With fewer than two stations, OrderStations and Pockets keep their earlier
                    // contents. A last station with a single path is a dead end, so the order is
                    // flipped to start there: A---B with B on one path becomes B---A.
                    if (staOrders.Count >= 2)
                    {
                        //如果 A-------B（A为起点，B是输送线头) ，反转站点集合为 B----A。 （形成的一般为倒轨）
                        //输送线头：指的是没有出度和入度的输送线站点，这在地图逻辑中是相当危险的（因为复杂性的原因，图几乎不形成的中间建满叉的站点，这违反图的法则)
                        if (staOrders.LastOrDefault()?.PathInfos.Count == 1) staOrders.Reverse();

                        IPocketLine lastLine = null;
                        //从次序关系里得到泊袋集合的次序
                        for (int j = 0; j < staOrders.Count - 1; j++)
                        {
                            var sta1 = staOrders[j];
                            var sta2 = staOrders[j + 1];
                            //得到两个站点之间的泊袋
                            var thisLine = Pockets.Where(x => (x.Sta1 == sta1 && x.Sta2 == sta2) || (x.Sta2 == sta1 && x.Sta1 == sta2)).FirstOrDefault();

                            if (thisLine != null)
                            {
                                if (lastLine != null)
                                {
                                    lastLine.Next = thisLine;
                                    thisLine.Prev = lastLine;
                                }
                                linesOrder.Add(thisLine);
                                lastLine = thisLine;
                            }
                        }
                        // Pockets is replaced by the walked chain only. Pockets off the lane, such
                        // as those past a fork, are no longer in this set afterwards.
                        OrderStations.Clear();
                        OrderStations.AddRange(staOrders);
                        Pockets.Clear();
                        Pockets.AddRange(linesOrder);
                    }
                }
                //判断最后一个是否正常，是否存在一尾站点在库里中间
                //存在的话则表示倒轨
                var lastStation = OrderStations.LastOrDefault();
                // Gate keeps its earlier value when the order is empty.
                if (lastStation != null)
                {
                    // With other than two paths, the last station is itself the Gate. With exactly
                    // two, Gate moves to the first station outside the order on a path that
                    // belongs to none of these pockets, when there is one.
                    if (lastStation.PathInfos.Count != 2)
                        Gate = lastStation;
                    else
                    {
                        //找到不属于任何此泊袋集合的其他路径
                        var paths = lastStation.PathInfos.Where(x => Pockets.Where(y => y.Path == x.Path).Count() == 0).FirstOrDefault();
                        var notInPath = paths != null ? paths.Path.StationInfos.Where(x => OrderStations.IndexOf(x.StationModel) == -1).FirstOrDefault() : null;
                        if (notInPath != null) Gate = notInPath.StationModel;
                        else Gate = lastStation;
                    }

                }

                // Paths at Gate with an end outside the order are the branches leaving the lane.
                // Their stations other than Gate become GateParking.
                if (Gate != null)
                {
                    //得到分支库进行反序
                    var infos = Gate.PathInfos.Where(x => OrderStations.IndexOf(x.InStation) == -1 || OrderStations.IndexOf(x.OutStation) == -1).ToList();
                    if (infos.Count > 0)
                    {
                        //得到分支上站点集合（排除了Gate)
                        var stations = infos.Select(x => x.Path.StationInfos.Where(e => e.StationModel != Gate).Select(t => (IStation)t.StationModel).ToList()).ToList();
                        // Cleared only when such branches exist; otherwise GateParking keeps its
                        // earlier contents.
                        GateParking.Clear();
                        foreach (var list in stations)
                        {
                            GateParking.AddRange(list);
                        }
                    }
                }
            }
        }

        public IStation Gate { get; set; }

        public IStation this[int idx]
        {
            get
            {
                // Out of range gives null instead of throwing, and CheckAgvs relies on this.
                if ((idx < 0) || (idx >= OrderStations.Count)) return null;
                return OrderStations[idx];
            }
        }
        public class StationInfo
        {
            public IStation Sta { set; get; }
            public IStation Next { set; get; }
            public IStation Prev { set; get; }
        }
        public SmartArray<IStation> OrderStations { set; get; } = new SmartArray<IStation>();

        /// <summary>
        /// 指定范围内检查 agv 对象
        /// </summary>
        /// <param name="_from"></param>
        /// <param name="_to"></param>
        /// <returns></returns>
        public List<IAgv> CheckAgvs(int? _from, int? _to)
        {
            // Null bounds mean the first and last index, reversed bounds are swapped, and both
            // ends are inclusive: CheckAgvs(5, 2) scans 2 to 5. With an empty order and both
            // bounds null, the range becomes -1 to 0 and yields no vehicles. A vehicle on several
            // stations is returned once.
            List<IAgv> agvs = new List<IAgv>();
            int _f = 0;
            int _t = 0;
            if (_from == null)
                _f = 0;
            else
                _f = _from.Value;
            if (_to == null)
                _t = OrderStations.Count - 1;
            else
                _t = _to.Value;

            if (_f > _t)
            {
                var tmp = _f;
                _f = _t;
                _t = tmp;
            }

            for (int i = _f; i <= _t; i++)
            {
                if (this[i]?.AgvOns != null && this[i].AgvOns.Count > 0)
                    agvs.AddRange(this[i]?.AgvOns);
            }
            var allAgvs = agvs.Distinct().ToList();
            return allAgvs;
        }
        /// <summary>
        /// 当前泊袋集关联的所有的站点
        /// </summary>
        public List<IStation> Stations
        {
            get
            {
                // Covers every station on the pockets' paths, not only the ordered ones, and does
                // not take lockPockets.
                List<IStation> _sta = new List<IStation>();
                var paths = Pockets.Select(x => x.Path).ToList();
                foreach (var path in paths)
                {
                    var statList = path.StationInfos.Select(x => (IStation)x.StationModel).ToList();
                    _sta.AddRange(statList);
                }
                return _sta.Distinct().ToList();
            }
        }

        public int IndexOf(IStation station)
        {
            return OrderStations.IndexOf(station);
        }
    }

    /// <summary>
    /// 泊袋集通道
    /// (继承 <see cref="IPocketLines"/>，方便后续基于此开发从一个要完成任意A点到B点的 <see cref="IPocketLines"/>)
    /// 本通道的作用：界定两台入度或者出度为一的车之间<see cref="IPocketLines"/>范围，便于在这个范围内根据 库 的状态开关此 通道
    /// </summary>
    public class PassageWays : PocketLines, IPassageWays
    {
        /// <summary>
        /// 车进入该范围最外层的口
        /// </summary>
        public IStation Gate1 { set; get; }
        /// <summary>
        /// 车进入该范围最外层的口
        /// </summary>
        public IStation Gate2 { set; get; }
        /// <summary>
        /// 口 1 外侧的站点
        /// </summary>
        public List<IStation> GateParking1 { set; get; } = new List<IStation>();
        /// <summary>
        /// 口 2 外侧的站点
        /// </summary>
        public List<IStation> GateParking2 { set; get; } = new List<IStation>();


        /// <summary>
        /// 有序的站点 1
        /// </summary>
        public SmartArray<IStation> OrderStations1 { set; get; } = new SmartArray<IStation>();
        /// <summary>
        /// 有序的站点 2
        /// </summary>
        public SmartArray<IStation> OrderStations2 { set; get; } = new SmartArray<IStation>();

        public override void Order()
        {
            // The base order gives direction 1, and direction 2 is the same stations reversed, so
            // the lane can be entered or left at either end.
            base.Order();

            Gate1 = Gate;
            GateParking1 = GateParking.ToList();
            // Both lists are appended to, not cleared, so they hold a single copy of the order
            // only when Order runs once on this object.
            OrderStations1.AddRange(OrderStations.ToList());
            var oo = OrderStations.ToList();
            oo.Reverse();
            OrderStations2.AddRange(oo);
            // Gate2 is the first station of the base order, while Gate1 may lie just outside it.
            // GateParking2 holds the stations directly linked to Gate2 that are not in the lane.
            Gate2 = OrderStations2.LastOrDefault();
            var lst = Gate2.PathInfos.SelectMany(x=>new List<IStation>() { x.InStation, x.OutStation }).Distinct().ToList();
            lst = lst.Where(x => !OrderStations2.Contains(x)).ToList();
            GateParking2 = lst;
        }

        public override bool CanOut(IStation sta, List<IStation> skips = null)
        {
            // Leaving succeeds if either direction is clear of cargo. Each direction is checked
            // the same way as the base CanOut.
            bool leftClear = true;
            bool rightClear = true;
            //从左数
            var idx = OrderStations1.IndexOf(sta);
            for (int i = Math.Max(idx, 0); i < OrderStations1.Count; i++)
            {
                var otherSta = OrderStations1[i];
                if (sta == otherSta)
                    continue;
                //因为当跨线(地标对)时会出现一个工位到另一个工位之间没有库这种情况
                //让上层根据工作区规则查看此工作区是否属于自己
                if (skips?.Contains(otherSta) ?? false)
                    continue;
                if (!otherSta.CargoAreas.IsEmpty())
                {
                    leftClear = false;
                    break;
                }
            }
            //从右数
            idx = OrderStations2.IndexOf(sta);
            for (int i = Math.Max(idx, 0); i < OrderStations2.Count; i++)
            {
                var otherSta = OrderStations2[i];
                if (sta == otherSta)
                    continue;
                //因为当跨线(地标对)时会出现一个工位到另一个工位之间没有库这种情况
                //让上层根据工作区规则查看此工作区是否属于自己
                if (skips?.Contains(otherSta) ?? false)
                    continue;
                if (!otherSta.CargoAreas.IsEmpty())
                {
                    rightClear = false;
                    break;
                }
            }
            return leftClear || rightClear;
        }
        public override bool CanIn(IStation sta, List<IStation> skips = null)
        {
            // Entering succeeds if the lane is empty from either end down to sta, sta included. A
            // station in skips blocks that direction.
            bool leftClear = true;
            bool rightClear = true;
            //从左数
            var idx = OrderStations1.IndexOf(sta);
            for (int i = OrderStations1.Count - 1; i >= idx; i--)
            {
                var otherSta = OrderStations1[i];
                if (skips?.Contains(otherSta) ?? false)
                {
                    leftClear = false;
                    break;
                }
                if (!otherSta.CargoAreas.IsEmpty())
                {
                    leftClear = false;
                    break;
                }
            }
            //从右数
            idx = OrderStations2.IndexOf(sta);
            for (int i = OrderStations2.Count - 1; i >= idx; i--)
            {
                var otherSta = OrderStations2[i];
                if (skips?.Contains(otherSta) ?? false)
                {
                    rightClear = false;
                    break;
                }
                if (!otherSta.CargoAreas.IsEmpty())
                {
                    rightClear = false;
                    break;
                }
            }
            return leftClear || rightClear;

        }
    }

    public static class PocketLineHelper
    {
        public static void Add(this PocketLinesCollection collection, IPocketLines lines)
        {
            collection.Collections.Add(lines);
        }
        public static void Add(this PassageWaysCollection collection, IPassageWays ways)
        {
            collection.Collections.Add(ways);
        }
        public static void Remove(this PocketLinesCollection collection, IPocketLines lines)
        {
            collection.Collections.Remove(lines);
        }

        public static void Add(this IPocketLines lines, IPocketLine line)
        {
            lines.AddOne(line);
        }
        public static void Remove(this IPocketLines lines, IPocketLine line)
        {
            if (lines == null) return;
            if (lines.Pockets.IndexOf(line) != -1)
                lines.RemoveOne(line);

            // Once the last pocket is gone, the set is dropped from the shared collection. The
            // path's BelongPocketLines is cleared only in that case.
            if (lines.Pockets.Count == 0)
            {
                PocketLinesCollection.Instance.Collections.Remove(lines);
                if (line.Path != null)
                    line.Path.BelongPocketLines = null;
            }
        }
        public static void Remove(this IPocketLines lines, IPath path)
        {
            if (lines == null) return;
            // Only the first pocket on the path is removed.
            var pocket = lines.Pockets.Where(x => x.Path == path).FirstOrDefault();
            if (pocket != null)
                Remove(lines, pocket);
        }
        public static void Delete(this IPocketLines lines)
        {
            // Unlike Dispose, this clears only BelongPocketLines and also unregisters the set from
            // the shared collection.
            if (lines == null) return;
            foreach (var item in lines.Pockets)
            {
                item.Path.BelongPocketLines = null;
            }
            lines.Pockets.Clear();
            PocketLinesCollection.Instance.Collections.Remove(lines);
        }
    }

    /// <summary>
    /// One path of a pocket set, with its two end stations and its neighbours in the set's order.
    /// </summary>
    public class PocketLine : IPocketLine
    {
        public IPath Path { get; set; }

        public IStation Sta1 => Path?.StationInfos?.GetEndPoint(DalmeTo.RelationTypeEnum.Same);
        public IStation Sta2 => Path?.StationInfos?.GetEndPoint(DalmeTo.RelationTypeEnum.Opposite);

        /// <summary>
        /// path is dereferenced to set the back-reference, so it must not be null.
        /// </summary>
        public PocketLine(IPath path)
        {
            this.Path = path;
            path.PocketLine = this;
        }

        public IPocketLine Prev { get; set; }

        public IPocketLine Next { get; set; }
    }

    public class PocketLinesCollection
    {
        private static PocketLinesCollection instance = new PocketLinesCollection();
        public static PocketLinesCollection Instance => instance;
        public RouteHelper.SmartArray<IPocketLines> Collections { get; set; } = new RouteHelper.SmartArray<IPocketLines>();
    }

    public class PassageWaysCollection
    {
        private static PassageWaysCollection instance = new PassageWaysCollection();
        public static PassageWaysCollection Instance => instance;
        public RouteHelper.SmartArray<IPassageWays> Collections { get; set; } = new RouteHelper.SmartArray<IPassageWays>();
    }
}
