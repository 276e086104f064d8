/*
 * A pocket of path lines with one gate, parking stations and an ordered station list. Lines are
 * added and removed one at a time, and Order arranges them. It answers CanIn and CanOut for a
 * station, with an optional list of stations to skip, looks up lines by path and stations by
 * position, and lists the AGVs inside a nullable index range.
 */
using System;
using System.Collections.Generic;

namespace DalmeTo
{

    /// <summary>
    /// 口袋状物理结构（闭塞区段可以根据AGV原地时间确定）的必经路径，现实意义指示牌
    /// 只有一个 IStation 才 描述为指示牌，
    /// 描述里面的一条线段通向的出入口
    /// </summary>
    public interface IPocketLines : IDisposable
    {
        public bool CanOut(IStation sta, List<IStation> skips = null);
        public bool CanIn(IStation sta, List<IStation> skips = null);

        public SmartArray<IPocketLine> Pockets { get; set; }
        public int Count { get; }
        public List<IRoute> RelationRoutes { get; }
        public List<IRoute> AsTargetRoutes { get; }


        public IPocketLine this[IPath path] { get; }


        public void AddOne(IPocketLine line);
        public void RemoveOne(IPocketLine line);

        /// <summary>
        /// 启动排序， 可以根据 口袋记录， AGV的进入点 求出轨迹点起始门点（Gate） 和结束门点（Parking）
        /// </summary>
        public void Order();



        public IStation Gate//入口
        {
            get; set;
        }

        public List<IStation> GateParking
        {
            get; set;
        }
        public SmartArray<IStation> OrderStations
        {
            get; set;
        }
        /// <summary>
        /// Two indexers coexist: an IPath yields the pocket line, and an int yields a station from
        /// the ordered sequence.
        /// </summary>
        public IStation this[int idx] { get; }


        /// <summary>
        /// 返回口袋中位于_from_to范围内的所有Agvs
        /// </summary>
        /// <param name="_from">如果为null 从头开始</param>
        /// <param name="_to">如果为null 到结尾结束</param>
        /// <returns></returns>
        public List<IAgv> CheckAgvs(int? _from, int? _to);
        public int IndexOf(IStation station);

        public List<IStation> Stations
        {
            get; 
        }
    }
}
