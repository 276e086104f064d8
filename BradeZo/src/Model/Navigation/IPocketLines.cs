/*
 * Groups pocket lines into one area. The area has an entry gate, gate parking stations, an ordered
 * station array, the pocket lines themselves and the routes that relate to it or target it. The
 * int indexer returns a station and the IPath indexer returns that path's pocket line, while
 * IndexOf maps a station back to an index. AddOne and RemoveOne change the line set, and Order is
 * called separately. CanIn and CanOut judge entry and exit at a station and can skip given
 * stations when judging. CheckAgvs inspects vehicles between two optional indices and returns
 * those that can leave.
 */
using BradeZo.Model.Interface;
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;

namespace BradeZo.Model.Navigation
{
    public interface IPocketLines : IDisposable
    {
        System.Collections.Generic.List<IRoute> RelationRoutes { get; }
        System.Collections.Generic.List<IRoute> AsTargetRoutes { get; }
        List<IStation> Stations { get; }
        /// <summary>
        /// 进入口
        /// </summary>
        Interface.IStation Gate { get; set; }
        List<Interface.IStation> GateParking { get; set; }
        RouteHelper.SmartArray<Interface.IStation> OrderStations { get; set; }
        RouteHelper.SmartArray<IPocketLine> Pockets { get; set; }
        int Count { get; }

        IStation this[int idx] { get; }

        IPocketLine this[IPath path] { get; }

        /// <summary>
        /// 是否能出车，skips指内部可能不用经过的车，常用于障碍站外判断时排除不必要的内部车
        /// </summary>
        /// <param name="sta"></param>
        /// <param name="skips"></param>
        /// <returns></returns>
        bool CanOut(IStation sta, List<IStation> skips = null);
        /// <summary>
        /// 是否能进车，skips指内部可能不用经过的车，常用于障碍站外判断时排除不必要的内部车
        /// </summary>
        /// <param name="sta"></param>
        /// <param name="skips"></param>
        /// <returns></returns>
        bool CanIn(IStation sta, List<IStation> skips = null);
        /// <summary>
        /// 检测way中的agv
        /// </summary>
        /// <returns>返回可外出的智能体组</returns>
        List<IAgv> CheckAgvs(int? _from, int? _to);

        void AddOne(IPocketLine line);
        void RemoveOne(IPocketLine line);
        void Order();
        int IndexOf(IStation station);

    }
}
