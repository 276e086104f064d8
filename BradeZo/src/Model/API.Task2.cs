using System.Collections.Generic;
using BradeZo.Items;
using BradeZo.Model.Interface;

namespace BradeZo.Model
{
    public static partial class API
    {
        /// <summary>
        /// Where a merge candidate of a waiting Task2 comes from (Task2.CacheRatios).
        /// </summary>
        public enum Task2PickFromEnum
        {
            IdleAgv,
            AllocationTask,
            UnallocationTask
        }

        /// <summary>
        /// A Task2's priority; Each_Task2 allocates the higher ones first (Normal is 0).
        /// </summary>
        public enum Task2PriorityEnum
        {
            Normal,
            High,
            Highest
        }

        /// <summary>
        /// What the vehicle does for a Task2.
        /// </summary>
        public enum Task2ActionEnum
        {
            PickAndDrop
        }

        /// <summary>
        /// A free vehicle of an allocation round: the mark it stands on, the vehicle, and whether
        /// the round has taken it.
        /// </summary>
        internal class FreeAgv<TCurrent, TAgv, TUsed>
        {
            public FreeAgv(TCurrent current, TAgv agv, TUsed used)
            {
                this.current = current;
                this.agv = agv;
                this.used = used;
            }

            public TCurrent current { get; set; }
            public TAgv agv { get; set; }
            public TUsed used { get; set; }
        }

        /// <summary>
        /// What one allocation round of Each_Task2 knows, from which CalcCacheRatios scores a
        /// task's candidates: the free vehicles, the vehicle type most of them have, and the
        /// allocated and the unallocated tasks.
        /// </summary>
        internal class RefreshCacheUsing
        {
            public List<FreeAgv<string, Agv, bool>> freeAgvs { get; set; } = new List<FreeAgv<string, Agv, bool>>();
            public AgvType moreAgvType { get; set; }
            public List<Task2> allocationTasks { get; set; } = new List<Task2>();
            public List<Task2> unallocationTasks { get; set; } = new List<Task2>();
        }

        /// <summary>
        /// The shapes of the request body Test() posts (serialised as JSON).
        /// </summary>
        internal record ak<T1, T2, T3>(T1 Item1, T2 Item2, T3 Item3);
        internal record al<T1>(T1 Item1);
        internal record am<T1>(T1 Item1);
        internal record an<T1, T2>(T1 Item1, T2 Item2);
    }
}
