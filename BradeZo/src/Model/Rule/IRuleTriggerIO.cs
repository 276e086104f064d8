/*
 * Defines one input or output port of a rule trigger. It has a direction, an index, the carried
 * Type, the owning IRuleTriggerIOs, a UI view, a name and a description. Values are held untyped
 * in ValueMirror and InitValueMirror, with ValuePreview as a string form. SetValue reports a bool
 * outcome, and PendingValid marks a value as pending. ConnectionsAdd and ConnectionsRemove change
 * the observable connection list, and Clone returns a concrete RuleTriggerIO.
 */
using Newtonsoft.Json.Linq;
using static BradeZo.Model.Global;
using BradeZo.Viewer.View;
using System;
using System.ComponentModel;

namespace BradeZo.Model.Rule
{
    public interface IRuleTriggerIO : INotifyPropertyChanged, ISerialize
    {
        /// <summary>
        /// 输入/输出方向
        /// </summary>
        RuleTriggerIODirection Direction { get; set; }
        /// <summary>
        ///  标识位
        /// </summary>
        int Idx { get; set; }
        /// <summary>
        /// 承载的值类型
        /// </summary>
        Type Type { get; set; }
        /// <summary>
        /// 所属者指针
        /// </summary>
        IRuleTriggerIOs Parent { get; set; }
        /// <summary>
        /// UI对象
        /// </summary>
        object View { get; set; }

        string Name { get; set; }
        /// <summary>
        /// 描述
        /// </summary>
        string Description { get; set; }
        /// <summary>
        /// 是否有值挂起
        /// </summary>
        bool PendingValid { get; set; }
        /// <summary>
        /// 值镜像
        /// </summary>
        object ValueMirror { get; set; }

        string ValuePreview { get; set; }

        object InitValueMirror { get; set; }

        bool SetValue(object value);
        RuleTriggerIO CloneFrom { get; set; }
        RuleTriggerIO Clone();
        SafeListObserverable<IRuleTriggerIOConnection> Connections { get; set; }
        void ConnectionsAdd(IRuleTriggerIOConnection connection);
        void ConnectionsRemove(IRuleTriggerIOConnection connection);
        void Delete();
    }

    /// <summary>
    /// This has the same Input and Output pair as TaskIODirection, but it is a distinct type, so
    /// the two are not interchangeable without a cast.
    /// </summary>
    public enum RuleTriggerIODirection
    {
        Input,Output
    }
}
