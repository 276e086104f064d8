using Newtonsoft.Json.Linq;
using static BradeZo.Model.Global;
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;

namespace BradeZo.Modules.Property
{
    /// <summary>
    /// 全局属性
    /// </summary>
    public interface IGlobalProperty : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// 控件外壳
        /// </summary>
        IGlobalProperty Parent { get; set; }

        /// <summary>
        /// 属性名(中文)
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// 值类型
        /// </summary>
        Type Type { get; set; }

        /// <summary>
        /// 所属基类型
        /// </summary>
        Type OwnerType { get; set; }

        /// <summary>
        /// 控件类型表
        /// </summary>
        List<Type> WidgetTypes { get; set; }

        /// <summary>
        /// 自动全局属性
        /// </summary>
        bool AutoRom { get; set; }

        /// <summary>
        /// 拿到值
        /// </summary>
        /// <returns></returns>
        object GetValue(object obj);

        /// <summary>
        /// 设置值
        /// </summary>
        /// <param name="val"></param>
        void SetValue(object obj, object val);

        /// <summary>
        /// 控件类型表是否包含该类型
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        bool WidgetTypesContains(Type type);
    }
}
