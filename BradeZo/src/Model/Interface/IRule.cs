using Microsoft.Win32;
using BradeZo.Model.Rule;
using BradeZo.Viewer.View;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Xml.Serialization;
using System.Text.Json.Serialization;
using Newtonsoft.Json.Linq;
using System.Xaml;
using System.Runtime.CompilerServices;
using BradeZo.Model.Commu;

namespace BradeZo.Model.Interface
{
    /// <summary>
    /// 规则类型
    /// </summary>
    public interface IRuleType
    {
        /// <summary>
        /// Name is the identifier, ShowName the display label, and Description free text.
        /// </summary>
        string Name { get; set; }
        string ShowName { get; set; }
        string Description { get; set; }
    }
    /// <summary>
    /// 规则实体
    /// </summary>
    public interface IRuleEntity
    {
        /// <summary>
        /// 规则名
        /// </summary>
        string Name { get; set; }
        /// <summary>
        /// 规则是否使能
        /// </summary>
        bool Enable { get; set; }
        /// <summary>
        /// 规约
        /// </summary>
        RuleN Rule { get; set; }
        /// <summary>
        /// 规则触发器
        /// </summary>
        RuleTriggerCollection Triggers { get; set; }
    }
    /// <summary>
    /// 规约
    /// </summary>
    public interface IRuleN
    {
        /// <summary>
        /// 规约名称
        /// </summary>
        string Name { get; set; }
        /// <summary>
        /// 显示名称
        /// </summary>
        string ShowName { get; set; }
        /// <summary>
        /// 描述
        /// </summary>
        string Description { get; set; }
        /// <summary>
        /// 参数列表
        /// </summary>
        RuleParaCollection Paras { get; set; }
    }
    /// <summary>
    /// 规则参数
    /// </summary>
    public interface IRuleParaN
    {
        /// <summary>
        /// 参数名称
        /// </summary>
        string Name { get; set; }
        /// <summary>
        /// 参数显示名称
        /// </summary>
        string ShowName { get; set; }
        /// <summary>
        /// 描述
        /// </summary>
        string Description { get; set; }
        /// <summary>
        /// 父亲指向
        /// </summary>
        IRuleN Parent { get; set; }
        /// <summary>
        /// WPF控件类型
        /// </summary>
        public Type ControlType { get; set; }
        /// <summary>
        /// Type of the value for typed parameters such as IRuleParaValue&lt;T&gt;, kept beside the
        /// WPF ControlType.
        /// </summary>
        public Type GenericType { get; set; }
        /// <summary>
        /// Untyped access, so callers can handle any parameter without knowing T.
        /// IRuleParaValue&lt;T&gt; gives the typed Value, Min and Max.
        /// </summary>
        void SetValue(object val);
        object GetValue();
        /// <summary>
        /// Clone takes the new parent, so the copy points at the rule it is placed under instead of
        /// at the source's Parent.
        /// </summary>
        RuleParaN Clone(IRuleN parent);
    }

    /// <summary>
    /// Min and Max are stored beside Value to describe its allowed range.
    /// </summary>
    public interface IRuleParaValue<T> : IRuleParaN
    {
        /// <summary>
        /// 参数值
        /// </summary>
        T Value { get; set; }
        /// <summary>
        /// 最小值
        /// </summary>
        T Min { get; set; }
        /// <summary>
        /// 最大值
        /// </summary>
        T Max { get; set; }
    }
    /// <summary>
    /// 触发器
    /// </summary>
    /// <summary>
    /// A rule's node graph of triggers and their connections (RuleTriggerCollection).
    /// </summary>
    public interface IRuleTriggerCollection { }

    public interface IRuleTrigger
    {
        /// <summary>
        /// 显示名称
        /// </summary>
        string Name { get; set; }
        /// <summary>
        /// 描述
        /// </summary>
        string Description { get; set; }
        /// <summary>
        /// 关联的规约
        /// </summary>
        RuleN Relation { get; set; }
        /// <summary>
        /// 参数列表
        /// </summary>
        RuleParaCollection Paras { get; set; }
        /// <summary>
        /// 检查器脚本
        /// </summary>
        Func<IRunTimeInfoCollection, RuleParaCollection, bool> CheckFunc { get; set; }
        /// <summary>
        /// Returns the node type IRuleTriggerN, not IRuleTrigger.
        /// </summary>
        IRuleTriggerN Clone();
    }

    /// <summary>
    /// 触发器
    /// </summary>
    public interface IRuleTriggerN : DalmeTo.ISerialize
    {
        /// <summary>
        /// 输入
        /// </summary>
        ParaInputs Inputs { get; set; }
        /// <summary>
        /// 输出
        /// </summary>
        ParaOutputs Outputs { get; set; }
        /// <summary>
        /// 克隆自
        /// </summary>
        IRuleTriggerN CloneFrom { get; set; }
        /// <summary>
        /// 父亲指向
        /// </summary>
        RuleTriggerCollection Parent { get; set; }
        /// <summary>
        /// GUI对象
        /// </summary>
        object View { get; set; }
        /// <summary>
        /// 选择状态
        /// </summary>
        bool IsSelectted { get; set; }
        /// <summary>
        /// 坐标
        /// </summary>
        Point Position { get; set; }
        /// <summary>
        /// 名称,例如：StationTriggerType.此种名称
        /// </summary>
        string Name { get; set; }
        /// <summary>
        /// 显示的名称
        /// </summary>
        string ShowName { get; set; }
        /// <summary>
        /// 居住ID
        /// </summary>
        int ID { get; set; }
        /// <summary>
        /// 克隆副本
        /// </summary>
        /// <returns></returns>
        IRuleTriggerN Clone();
        /// <summary>
        /// 位置重定向
        /// </summary>
        event Rule.NetWork.PositionChangedEventHandler PositionChanged;
        /// <summary>
        /// 特定事件绑定
        /// </summary>
        Action<object, object> Subscribe { get; set; }
    }
}
