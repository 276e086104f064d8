using Newtonsoft.Json.Linq;
using static BradeZo.Model.Rule.NetWork;
using BradeZo.Viewer.View;
using System;

namespace BradeZo.Model.Event
{
    /// <summary>
    /// An event is identified by its name alone.
    /// </summary>
    public interface IDEvent
    {
        string Name { get; set; }
    }
    /// <summary>
    /// IO类型
    /// </summary>
    public enum DEventIOType {
        Input,  // 标识 I
        Output,  // 标识 O
        IO,  // 标识 IO
    }
    /// <summary>
    /// IO属性
    /// </summary>
    public interface IDEventIO
    {
        string Name { get; set; }
        DEventIOType IOType { get; set; }
        /// <summary>
        /// Runtime type of the value carried on this IO, kept next to its direction.
        /// </summary>
        System.Type Type { get;set; }
    }
}
