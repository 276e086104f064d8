/*
 * Describes node categories for display: NodeSort declares a label, an icon glyph string and a
 * brush, and each subclass overrides all three with fixed defaults. Labels pass through the Map
 * extension except the LINQ one, and colours are built from hex strings with ToBrush. The
 * properties stay settable, so an instance can change its own values.
 */
using BradeZo.Viewer.View;
using System.Windows.Media;

namespace BradeZo.Dispatch.LowCode
{
    /// <summary>
    /// Abstract base whose virtual, settable properties let each category supply defaults and each
    /// instance replace them.
    /// </summary>
    public abstract class NodeSort
    {
        public virtual string Sort { get; set; }

        public virtual string Icon { get; set; }

        public virtual Brush Color { get; set; }
    }

    /// <summary>
    /// 普通
    /// </summary>
    public class NormalNodeType : NodeSort
    {
        /// <summary>
        /// Uncategorized default; its icon string is the same one GroupNodeType uses.
        /// </summary>
        public override string Sort { get; set; } = "未分类".Map();

        public override string Icon { get; set; } = "\uE883";

        /// <summary>
        /// Each subclass builds its brush once per instance from a hex colour string.
        /// </summary>
        public override Brush Color { get; set; } = "#606060".ToBrush();
    }

    /// <summary>
    /// 逻辑
    /// </summary>
    public class LogicNodeType : NodeSort
    {
        public override string Sort { get; set; } = "逻辑".Map();

        public override string Icon { get; set; } = "\uE665";

        public override Brush Color { get; set; } = "#6A9009".ToBrush();
    }

    /// <summary>
    /// 数学
    /// </summary>
    public class MathNodeType : NodeSort
    {
        public override string Sort { get; set; } = "数学".Map();

        public override string Icon { get; set; } = "\uE62A";

        public override Brush Color { get; set; } = "#90a030".ToBrush();
    }

    /// <summary>
    /// 事件
    /// </summary>
    public class EventNodeType : NodeSort
    {
        public override string Sort { get; set; } = "事件".Map();

        public override string Icon { get; set; } = "\uE661";

        public override Brush Color { get; set; } = "#326392".ToBrush();
    }

    /// <summary>
    /// 流程控制
    /// </summary>
    public class FlowControlNodeType : NodeSort
    {
        public override string Sort { get; set; } = "流程控制".Map();

        public override string Icon { get; set; } = "\uE728";

        public override Brush Color { get; set; } = "#71AB29".ToBrush();
    }

    /// <summary>
    /// 功能函数
    /// </summary>
    public class FunctionNodeType : NodeSort
    {
        public override string Sort { get; set; } = "功能函数".Map();

        public override string Icon { get; set; } = "\uE77C";

        public override Brush Color { get; set; } = "#424874".ToBrush();
    }

    /// <summary>
    /// 分组
    /// </summary>
    public class GroupNodeType : NodeSort
    {
        /// <summary>
        /// Label text equals the node Name that Network.Deserialize checks when splitting its two
        /// loading passes.
        /// </summary>
        public override string Sort { get; set; } = "分组".Map();

        public override string Icon { get; set; } = "\uE883";

        public override Brush Color { get; set; } = "#7B1FA2".ToBrush();
    }

    /// <summary>
    /// 常量
    /// </summary>
    public class ConstantNodeType : NodeSort
    {
        public override string Sort { get; set; } = "常量".Map();

        public override string Icon { get; set; } = "\uE69B";

        public override Brush Color { get; set; } = "#703F61".ToBrush();
    }

    /// <summary>
    /// 系统
    /// </summary>
    public class SystemNodeType : NodeSort
    {
        public override string Sort { get; set; } = "系统".Map();

        public override string Icon { get; set; } = "\uE70F";

        public override Brush Color { get; set; } = "#3081A0".ToBrush();
    }

    /// <summary>
    /// 通讯
    /// </summary>
    public class CommuNodeType : NodeSort
    {
        public override string Sort { get; set; } = "通讯".Map();

        public override string Icon { get; set; } = "\uE720";

        public override Brush Color { get; set; } = "#AA763D".ToBrush();
    }

    /// <summary>
    /// Web急速App
    /// </summary>
    public class WebNodeType : NodeSort
    {
        /// <summary>
        /// The label, not just the class name, identifies this category.
        /// </summary>
        public override string Sort { get; set; } = "Web急速APP".Map();

        public override string Icon { get; set; } = "\uE794";

        public override Brush Color { get; set; } = "#469A8F".ToBrush();
    }

    /// <summary>
    /// 数据
    /// </summary>
    public class DataNodeType : NodeSort
    {
        public override string Sort { get; set; } = "数据".Map();

        public override string Icon { get; set; } = "\uE928";

        public override Brush Color { get; set; } = "#635185".ToBrush();
    }

    /// <summary>
    /// 周期与时间
    /// </summary>
    public class TimeNodeType : NodeSort
    {
        public override string Sort { get; set; } = "周期与时间".Map();

        public override string Icon { get; set; } = "\uE682";

        public override Brush Color { get; set; } = "#516385".ToBrush();
    }

    /// <summary>
    /// LINQ
    /// </summary>
    public class LINQNodeType : NodeSort
    {
        /// <summary>
        /// The only label not passed through Map, so it is used exactly as written.
        /// </summary>
        public override string Sort { get; set; } = "LINQ";

        public override string Icon { get; set; } = "\uE719";

        public override Brush Color { get; set; } = "#3F5290".ToBrush();
    }
}
