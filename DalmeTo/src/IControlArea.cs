/*
 * Contract for a named control area that tracks the AGVs hitting it, the AGVs targeting it and the
 * items hitting it. Flags and a maximum capacity sit alongside and govern collisions, multiple
 * passes and waiting on entry.
 */
using System.Collections.Generic;

namespace DalmeTo
{
    public interface IControlArea
    {
        /// <summary>
        /// 名字
        /// </summary>
        public string Name { get; set; }
        public ControlAreaTypeEnum ControlType { get; set; }


        public SmartArray<IAgv> HitAgvs { get; set; }
        public SmartArray<IAgv> AsTargetAgvs { get; set; }
        public SmartArray<IItem> HitItems { get; set; }
        public SmartArray<IAgv> Cache { get; set; }
        /// <summary>
        /// trueOccupy defaults to false, so a call with no argument gets the unfiltered occupancy
        /// list.
        /// </summary>
        public List<IAgv> GetOccupyAgvs(bool trueOccupy = false); //trueOccupy 是否排除重叠的
        public bool CollisionPreventAgvMove { get; set; }
        public bool AutoLetCollisionAgvGoToParking { get; set; }
        public bool AllowMultiPass { get; set; }

        public bool EnterWait { get; set; }

        public int CollisionMaxCapacity { get; set; }
    }
}
