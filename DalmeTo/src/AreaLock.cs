/*
 * Holds a single grid cell locked either by an AGV or by an item, together with its resource
 * point. Each constructor fills one of the two owners and leaves the other null.
 */
using System.Windows;
using static DalmeTo.GeometryHelper;

namespace DalmeTo
{
    public class AreaLock : IAreaLock
    {
        public (int, int) Area { get; set; }
        public IAgv Agv { get;set; }  
        public IResPoint ResPoint { get; set; }
        public IItem Item { get; set; }
        /// <summary>
        /// Starts false and neither constructor sets it, so a lock is marked AGV-bound only by
        /// outside assignment.
        /// </summary>
        public bool IsAgvBound { get; set; } = false;


        /// <summary>
        /// 小车占用
        /// </summary>
        public AreaLock ((int, int) area, IAgv agv, IResPoint resPoint)
        { 
            Area = area;
            Agv = agv;
            ResPoint = resPoint;
        }

        /// <summary>
        /// AGV顶到货物
        /// </summary>
        public AreaLock((int, int) area, IItem item, IResPoint resPoint)
        {
            Area = area;
            Item = item;
            ResPoint = resPoint;
        }
    }
}
