/*
 * A restriction owned by an ICanRestrictionDevive, with enable, global and mode settings. Routing
 * checks go through TestRoutingEvent. OnTestRouting passes source, destination, previous and
 * current marks and paths, the AGV and an angle, and returns a nullable bool.
 */
using System;
using System.ComponentModel;
using System.Geometry;

namespace DalmeTo
{
    /// <summary>
    /// A handler may return null as a third answer besides true and false.
    /// </summary>
    public delegate bool? TestRoutingEventHandler(object sender, TestRoutingEventArgs e); //返回 True 专用， false 不用

    public interface IRestriction : INotifyPropertyChanged
    {
        public event TestRoutingEventHandler TestRoutingEvent;
        public bool TestRoutingEventConnectted();

        public bool? OnTestRouting(string sourceMark, string destMark, string prevMark, string curMark, string prevPath, string curPath, IAgv agv, double angle);
        public Type Type { get; }
        public ICanRestrictionDevive Owner { get; set; }
        public string ID { get; set; }
        public string Name { get; set; }
        public bool Enable { get; set; }
        public bool Global { get; set; }
        public RestrictionModeType Mode { get; set; }
    }
}
