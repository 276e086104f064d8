using BradeZo.Modules.Property;
using System.Reflection;

namespace BradeZo.Dispatch.PPT
{
    /// <summary>
    /// One row of the property panel. Info is the reflected property, and it is read and written on
    /// a target object passed to GetValue and SetValue. SetValueEx and GetValueEx act on the bound
    /// property, and GetValueEx converts to the requested type. Val holds the current value and
    /// OldValue the value before saving, so the two can be compared.
    /// </summary>
    public interface IPPTBase
    {
        string TextInfo { get; set; }
        bool IsReadonly { get; set; }
        PropertyDetail Detail { get; set; }
        object ItemOrDataModel { get; set; }
        bool IsDefaultValue { get; set; }
        PropertyInfo Info { get; set; }
        IGlobalProperty GInfo { get; set; }
        /// <summary>
        /// 使用PPT(属性窗)来改变该项需要特别加以说明
        /// </summary>
        void SetValue(object obj, object value);
        object GetValue(object obj);
        /// <summary>
        /// Set when the value was changed through the panel rather than in code.
        /// </summary>
        bool ManualChanged { get; set; }
        string Name { get; set; }
        /// <summary>
        /// 2024.7.17 指代当前PPT值的领域
        /// </summary>
        object Val { get; set; }
        /// <summary>
        /// 2024.7.17 *改值用于在属性选项卡存储之前的值
        /// </summary>
        object OldValue { get; set; }
        /// <summary>
        /// 2024.7.21 * 可选择被设置
        /// </summary>
        bool IsSelectted { get; set; }
        /// <summary>
        /// 是否在Map中显示到界面
        /// 写代码的时候尤其注意需要在需要初始化的界面初始化自己想要的值
        /// </summary>
        bool ShowInMapFlag { get; set; }
        /// <summary>
        /// 确保在被用之前会加载一次
        /// </summary>
        void initDetail();
        /// <summary>
        /// 设置Detail属性信息
        /// </summary>
        /// <param name="value">属性信息</param>
        void setDetail(PropertyDetail value);
        /// <summary>
        /// 返回PPT当前显示的值
        /// 使用PPT(属性窗)来改变该项需要特别加以说明
        /// </summary>
        /// <returns></returns>
        object getPPTValue();
        /// <summary>
        /// 返回PPT保存的旧值
        /// </summary>
        /// <returns></returns>
        object getOldValue();
        /// <summary>
        /// 获取最新的属性对象值
        /// </summary>
        /// <returns></returns>
        object refreshValue();
        /// <summary>
        /// 移除自身
        /// </summary>
        void RemoveSelf();
        /// <summary>
        /// 设置PPT属性控件名称
        /// </summary>
        /// <param name="name"></param>
        void SetName(string name);
        /// <summary>
        /// 获得PPT属性控件名称
        /// </summary>
        /// <returns></returns>
        string GetName();
        /// <summary>
        /// 获得在Map中显示样式
        /// </summary>
        /// <returns>true:显示 false:不显示</returns>
        bool GetShowInMapValue();
        /// <summary>
        /// 设置在Map中显示样式
        /// </summary>
        /// <param name="show">true:显示 false:不显示</param>
        void SetShowInMapValue(bool show);

        /// <summary>
        /// 从PPT向真实PPT属性设置值
        /// </summary>
        /// <param name="value"></param>
        void SetValueEx(object value);
        /// <summary>
        /// 从真实PPT属性向PPT获取值，并进行类型转换
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        object GetValueEx(System.Type type);
    }
}
