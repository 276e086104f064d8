using static BradeZo.Model.Global;
using System;

namespace BradeZo.Items
{
    /// <summary>
    /// 序列化类型的时候需要的属性
    /// </summary>
    public class CargoAInfo : ICargoAInfo
    {

        /// <summary>
        /// 属性名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 属性值
        /// </summary>
        public object Value { get; set; }
        /// <summary>
        /// 属性类型  这里指 Value 的类型
        /// </summary>
        public Type Type { get; set; }

        /// <summary>
        /// This is null when Type is null, as it is for a null value added through
        /// CargoAInfos.Add(name, value).
        /// </summary>
        public string TypeName => Type?.FullName;


        /// <summary>
        /// This is a shallow copy, so a reference-type Value is shared with the original.
        /// </summary>
        public CargoAInfo Clone()
        {
            var info = new CargoAInfo();
            info.Name = this.Name;
            info.Value = Value;
            info.Type = Type;
            return info;
        }

    }
}
