using System;

namespace BradeZo.Viewer.View.Toys
{
    /// <summary>
    /// 应用于属性定义，如果属性的类型可转换成用其它控件（例如文本到超连接控件）来表示，则可使用本特性。
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class WidgetsAttribute : Attribute
    {
        /// <summary>
        /// 构造并初始化小应用程序属性。
        /// </summary>
        /// <param name="widgetTypes">要支持的小应用类型。</param>
        public WidgetsAttribute(params Type[] widgetTypes)
        {
            // The params array is stored as given. A call with no arguments stores an empty array,
            // while an explicit null stores null.
            WidgetTypes = widgetTypes;
        }

        /// <summary>
        /// 获取小应用程序的类型集。
        /// </summary>
        public Type[] WidgetTypes { get; }
    }

    /// <summary>
    /// 指示某个属性将始终根据属性值的伴随类型来决定显示具体的小应用。
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class WeakMatchAttribute : Attribute
    {
        /// <summary>
        /// 构造 WeakMatchAttribute 的新实例。
        /// </summary>
        public WeakMatchAttribute()
        {
            
        }
    }
}
