using static BradeZo.Model.Global;
using BradeZo.Modules.Property;
using System;

namespace BradeZo.Modules.Database
{
    /// <summary>
    /// 实时数据库条目
    /// </summary>
    public interface IROMItem
    {
        /// <summary>
        /// 名称
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// 绑定的GUID
        /// </summary>
        Guid? GUID { get; set; }

        /// <summary>
        /// 保存类型
        /// </summary>
        SaveTypeEnum SaveType { get; set; }

        /// <summary>
        /// 显示面板的上一个值
        /// </summary>
        object ValuePreview { get; set; }

        /// <summary>
        /// 数值类型
        /// </summary>
        Type Type { get; set; }

        /// <summary>
        /// 需要写入数据库
        /// </summary>
        bool NeedWrite { get; set; }

        /// <summary>
        /// 新添加的元素
        /// </summary>
        bool NewWrite { get; set; }

        /// <summary>
        /// 上次保存入数据库的值
        /// </summary>
        object ValueCache { get; set; }

        /// <summary>
        /// 禁止UI侧改变这个值(不用填入rom.ini文件)
        /// </summary>
        bool ForbiddenUIModify { get; set; }

        /// <summary>
        /// 来自全局属性
        /// </summary>
        bool FromGP { get; set; }
    }

    /// <summary>
    /// 数据成员存储类型（影响数据存放位置）
    /// </summary>
    public enum SaveTypeEnum
    {
        /// <summary>
        /// 整数
        /// </summary>
        Integer,

        /// <summary>
        /// 实数
        /// </summary>
        Real,

        /// <summary>
        /// 文本
        /// </summary>
        Text,
    }
}
