using static BradeZo.Core.Enum_Untity;
using System.Threading.Tasks;

namespace BradeZo.Modules.Authority
{
    /// <summary>
    /// 权限等级枚举
    /// </summary>
    public enum AuthorityLevelEnum
    {
        /// <summary>
        /// 观察者
        /// </summary>
        [DescriptionUserDefine("浏览者")]
        Viewer = 0x00,
        /// <summary>
        /// 使用者
        /// </summary>
        [DescriptionUserDefine("使用者")]
        User = 0x01,
        /// <summary>
        /// 视图设计者
        /// </summary>
        [DescriptionUserDefine("设计者")]
        Editor = 0x04,
        /// <summary>
        /// 开发者/维护者
        /// </summary>
        [DescriptionUserDefine("开发者")]
        Master = 0x08,
        /// <summary>
        /// 用户自定义
        /// </summary>
        [DescriptionUserDefine("用户自定义")]
        UserDefine = 0x10
    }
    /// <summary>
    /// 权限组合项的操作
    /// </summary>
    public enum AuthorityOperateEnum
    {
        /// <summary>
        /// 读取
        /// </summary>
        [DescriptionUserDefine("允许读取")]
        Read = 0x01,
        /// <summary>
        /// 创建
        /// </summary>
        [DescriptionUserDefine("允许创建")]
        Create = 0x02,
        /// <summary>
        /// 修改
        /// </summary>
        [DescriptionUserDefine("允许修改")]
        Modify = 0x04,
        /// <summary>
        /// 删除
        /// </summary>
        [DescriptionUserDefine("允许删除")]
        Delete = 0x08
    }
    /// <summary>
    /// The enums above use bit values, so for example Read | Modify is 5. These members are plain
    /// sequence numbers from Authority = 0 to BS_System = 13, so they cannot be combined that way.
    /// Inserting or reordering a member changes every later value.
    /// </summary>
    public enum MainOperateEnum
    {
        /// <summary>
        /// 系统权限
        /// </summary>
        [DescriptionUserDefine("系统权限")]
        Authority,
        /// <summary>
        /// 地图操作
        /// </summary>
        [DescriptionUserDefine("地图操作")]
        MapOperate,
        /// <summary>
        /// 属性操作
        /// </summary>
        [DescriptionUserDefine("属性操作")]
        PropertyOperate,
        /// <summary>
        /// 规则配置
        /// </summary>
        [DescriptionUserDefine("规则配置")]
        RuleConfig,
        /// <summary>
        /// 事件配置
        /// </summary>
        [DescriptionUserDefine("事件配置")]
        EventConfig,
        /// <summary>
        /// 通讯配置
        /// </summary>
        [DescriptionUserDefine("通讯配置")]
        CommuConfig,
        /// <summary>
        /// 导航配置
        /// </summary>
        [DescriptionUserDefine("导航配置")]
        NavigationConfig,
        /// <summary>
        /// 操作配置
        /// </summary>
        [DescriptionUserDefine("操作配置")]
        OperateConfig,
        /// <summary>
        /// 用户自定义变量配置
        /// </summary>
        [DescriptionUserDefine("用户自定义变量配置")]
        UserDefineVariableConfig,
        /// <summary>
        /// 脚本编辑
        /// </summary>
        [DescriptionUserDefine("脚本编辑")]
        ScriptEdit,
        /// <summary>
        /// 任务下发
        /// </summary>
        [DescriptionUserDefine("任务下发")]
        Task,
        /// <summary>
        /// 退出系统
        /// </summary>
        [DescriptionUserDefine("退出系统")]
        ExitSystem,
        /// <summary>
        /// 可视化编程
        /// </summary>
        [DescriptionUserDefine("可视化编程")]
        UIProgramSystem,
        /// <summary>
        /// B/S系统
        /// </summary>
        [DescriptionUserDefine("B/S系统")]
        BS_System
    }

}
