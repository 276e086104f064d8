/*
 * Holds one AGV's telemetry, counters and time statistics as plain settable properties with no
 * logic of its own. Properties tagged with LowCodeProperty carry a label and a read-write flag for
 * the low-code property nodes, while the untagged ones carry no such tag.
 */
using static BradeZo.Dispatch.LowCode.Nodes.Logic.GetPropertySmartNode;
using BradeZo.Modules.Information;
using SkiaSharp;
using System.Windows;
using System.Windows.Controls;

namespace BradeZo.Model.Interface
{
    public class AgvInfo : IAgvInfo
    {

        public Point Location { get; set; }
        [LowCodeProperty("AGV当前地标", PropertyRWEnum.RW)]
        public string Mark { get; set; }
        [LowCodeProperty("AGV当前速度", PropertyRWEnum.RW)]
        public double Speed { get; set; }
        [LowCodeProperty("AGV当前角度", PropertyRWEnum.RW)]
        public double Angle { get; set; }
        [LowCodeProperty("AGV当前电量百分比", PropertyRWEnum.RW)]
        public double BatteryCapacity { get; set; }
        [LowCodeProperty("AGV当前电池电压", PropertyRWEnum.RW)]
        public double BatteryVoltage { get; set; }
        [LowCodeProperty("AGV已经行驶的距离", PropertyRWEnum.RW)]
        public double Distance { get; set; }
        /// <summary>
        /// Starts at 0, which is also the default for a double.
        /// </summary>
        public double CommuQuality { get; set; } = 0;
        public double CrossMarkIdCount { get; set; }
        public int ErrorCount { get; set; }
        public int TaskCount { get; set; }
        public int TaskFinishedCount { get; set; }
        public int TaskErrorCount { get; set; }

        /// <summary>
        /// These are doubles, so RecordHelper.AddTime can add elapsed seconds to them; whatever
        /// writes them that way makes the unit seconds.
        /// </summary>
        public double WorkingTime { get; set; }
        public double OfflineTime { get; set; }
        public double OnlineTime { get; set; }
        public double ErrorTime { get; set; }
        [LowCodeProperty("AGV空闲时间", PropertyRWEnum.RW)]
        public double IdleTime { get; set; }
        public double NavigationTime { get; set; }

        public double DistancePerHour { get; set; }

        public double WorkingTimeTotal { get; set; }

        public double IdleTimeTotal { get; set; }

        public double OfflineTimeTotal { get; set; }

        public double OnlineTimeTotal { get; set; }

        public int TaskFinishedTotalCount { get; set; }

        public int TaskErrorTotalCount { get; set; }

        /// <summary>
        /// Created with each instance, so it is not null unless something assigns null.
        /// </summary>
        public InfoWarningCarousel InfoWarningCarousel { get; set; } = new InfoWarningCarousel();
    }
}
