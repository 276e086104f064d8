/*
 * An object that carries global properties. It is identified by a Guid, holds a
 * GPropertyCollection and raises change notifications named by the caller member.
 */
using static BradeZo.Model.Global;
using System;

namespace BradeZo.Modules.Property
{
    /// <summary>
    /// 全局属性的承载对象
    /// </summary>
    public interface IGlobalPropertyOwner : System.ComponentModel.INotifyPropertyChanged
    {
        Guid ID { get; set; }
        void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "");
        GPropertyCollection GProperties { get; set; }
    }
}
