/*
 * Records a lock on one grid cell, given as an integer pair, held either by an AGV or by an item
 * along with its resource point; each constructor sets one holder and leaves the other null.
 */
using BradeZo.Model.Interface;
using BradeZo.Viewer.View;

namespace BradeZo.Model.Navigation
{
    public class AreaLock : IAreaLock
    {
        public (int, int) Area { get; set; }
        public IAgv? Agv { get; set; }
        public IResPoint? ResPoint { get; set; }
        public Items.IItem? Item { get; set; }
        public bool IsAgvBound { get; set; } = false;


        public AreaLock((int, int) area, IAgv agv, IResPoint resPoint)
        {
            Area = area;
            Agv = agv;
            ResPoint = resPoint;
        }

        public AreaLock((int, int) area, Items.IItem item, IResPoint resPoint)
        {
            Area = area;
            Item = item;
            ResPoint = resPoint;
        }




    }
}
