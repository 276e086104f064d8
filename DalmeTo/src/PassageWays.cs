/*
 * Lets a sorted pocket-line set be checked from both of its ends. Order runs the base sort, then
 * copies its station order, gate and parking into side 1. It builds side 2 from the reversed
 * order, with the first sorted station as gate 2. CanOut and CanIn scan each side on its own and
 * pass when either side is free of cargo, so they rely on Order having run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DalmeTo
{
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
            base.Order();

            // Gate and the parking lists are replaced here, while the two ordered side lists below
            // are appended to rather than replaced.
            Gate1 = Gate;
            GateParking1 = GateParking.ToList();
            OrderStations1.AddRange(OrderStations.ToList());
            var reversedStations = OrderStations.ToList();
            reversedStations.Reverse();
            OrderStations2.AddRange(reversedStations);
            Gate2 = OrderStations2.LastOrDefault();
            // Takes every station at either end of any path through gate 2, once each, and keeps
            // only those outside the ordered range as gate 2's outside parking.
            var lst = Gate2.PathInfos.SelectMany(x=>new List<IStation>() { x.InStation, x.OutStation }).Distinct().ToList();
            lst = lst.Where(x => !OrderStations2.Contains(x)).ToList();
            GateParking2 = lst;
        }

        /// <summary>
        /// Side 1 checks the stations after sta and side 2 those before it. Example with order
        /// A,B,C,D and sta B: side 1 checks C and D, side 2 checks A, so cargo on C alone still
        /// returns true. If sta is absent, each side starts at index 0 and checks every station.
        /// </summary>
        public override bool CanOut(IStation sta, List<IStation> skips = null)
        {
            bool leftClear = true;
            bool rightClear = true;
            //从左数
            var idx = OrderStations1.IndexOf(sta);
            for (int i = Math.Max(idx, 0); i < OrderStations1.Count; i++)
            {
                var otherSta = OrderStations1[i];
                // The station's own cargo never blocks leaving.
                if (sta == otherSta)
                    continue;
                //因为当跨线(地标对)时会出现一个工位到另一个工位之间没有库这种情况
                //让上层根据工作区规则查看此工作区是否属于自己
                if (skips?.Contains(otherSta) ?? false)
                    continue;
                if (!CargoHelper.IsEmpty(otherSta.CargoAreas))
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
                if (!CargoHelper.IsEmpty(otherSta.CargoAreas))
                {
                    rightClear = false;
                    break;
                }
            }
            return leftClear || rightClear;
        }
        /// <summary>
        /// Scans each side from its far end back to sta inclusive, so sta must be empty too, and a
        /// station in skips blocks that side instead of being ignored. Example with order A,B,C,D
        /// and sta B: side 1 checks D, C, B and side 2 checks A, B.
        /// </summary>
        public override bool CanIn(IStation sta, List<IStation> skips = null)
        {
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
                if (!CargoHelper.IsEmpty(otherSta.CargoAreas))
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
                if (!CargoHelper.IsEmpty(otherSta.CargoAreas))
                {
                    rightClear = false;
                    break;
                }
            }
            return leftClear || rightClear;

        }
    }
}
