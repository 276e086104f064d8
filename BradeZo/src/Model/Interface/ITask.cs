using BradeZo.Model.TaskInfo;
using BradeZo.Viewer.View;
using System;
using System.ComponentModel;

namespace BradeZo.Model.Interface
{
    /// <summary>
    /// 任务接口
    /// </summary>
    public interface ITask
    {
        /// <summary>
        /// 任务名称
        /// </summary>
        string Name { get; set; }
        /// <summary>
        /// 显示任务名称
        /// </summary>
        string ShowName { get; set; }
        /// <summary>
        /// 小任务序列
        /// </summary>
        Global.SafeList<TaskItem> TaskItems { get; set; }
        /// <summary>
        /// 连接
        /// </summary>
        Global.SafeList<TaskIOConnection> Connections { get; set; }
        /// <summary>
        /// 额外的任务信息
        /// </summary>
        object TaskInfo { get; set; }
    }

    /// <summary>
    /// 任务IO
    /// 用于在实例管理中使用
    /// </summary>
    public interface ITaskIO : INotifyPropertyChanged, DalmeTo.ISerialize
    {
        /// <summary>
        /// 方向
        /// </summary>
        public TaskIODirection Direction { get; set; }
        /// <summary>
        /// 索引
        /// </summary>
        int Idx { get; set; }
        /// <summary>
        /// 数据类型
        /// </summary>
        Type Type { get; set; }
        /// <summary>
        /// 父亲节点
        /// </summary>
        ITaskIOs Parent { get; set; }
        /// <summary>
        /// IO控件
        /// </summary>
        object View { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        string Name { get; set; }
        /// <summary>
        /// 描述
        /// </summary>
        string Description { get; set; }
        /// <summary>
        /// 必须项
        /// </summary>
        bool Required { get; set; }
        /// <summary>
        /// 阻塞IO的完成状态///如果父亲是TaskEntity类型的task对象, 此值用于阻塞IO的完成 状态（父亲是任务类型的时候使用）
        /// </summary>
        bool PendingValid { get; set; }
        /// <summary>
        /// 值反转
        /// 对于 AGV标记点  TaskIO  父亲是任务类型
        /// AGV 如果为正向运动 则 该值有值
        /// AGV 如果为反向运动 则 该值会被后赋值 而前值为 初始值    反向优先
        /// 当AGV运动结束时 使用者一直为这个值
        /// </summary>
        object ValueMirror { get; set; }
        /// <summary>
        /// Display string for the value. The value itself changes through SetValue and the
        /// ValueMirror pair.
        /// </summary>
        string ValuePreview { get; set; }
        /// <summary>
        /// 初始值
        /// 对于 AGV标记点  TaskIO  父亲是任务类型
        /// 正向优先
        /// </summary>
        object InitValueMirror { get; set; }
        /// <summary>
        /// 设置值
        /// </summary>
        /// <param name="value">设置的值</param>
        /// <returns>true为设置成功, 数据类型不匹配时采用强制转型，如果失败则返回false</returns>
        bool SetValue(object value);
        /// <summary>
        /// 克隆自
        /// </summary>
        TaskIO CloneFrom { get; set; }
        /// <summary>
        /// 克隆
        /// </summary>
        /// <returns></returns>
        TaskIO Clone();
        
        /// <summary>
        /// 删除
        /// </summary>
        void Delete();
        /// <summary>
        /// 连接信息
        /// </summary>
        Global.SafeListObserverable<ITaskIOConnection> Connections { get; set; }
        /// <summary>
        /// 添加连接
        /// </summary>
        /// <param name="connection"></param>
        void ConnectionsAdd(ITaskIOConnection connection);
        /// <summary>
        /// 移除一个连接
        /// </summary>
        /// <param name="connection"></param>
        void ConnectionsRemove(ITaskIOConnection connection);
    }

    /// <summary>
    /// 任务IO连接信息
    /// </summary>
    public interface ITaskIOConnection : DalmeTo.ISerialize
    {
        /// <summary>
        /// 输入
        /// </summary>
        ITaskIO Input { get; set; }
        /// <summary>
        /// 输出
        /// </summary>
        ITaskIO Output { get; set; }
        /// <summary>
        /// 对象Binding
        /// </summary>
        object View { get; set; }
    }

    /// <summary>
    /// 出入任务IO集合
    /// </summary>
    public interface ITaskIOs
    {
        /// <summary>
        /// 父亲指向
        /// </summary>
        ITaskIOsOwner Parent { get; set; }
        /// <summary>
        /// 单个IO索引
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        ITaskIO this[string name] { get; }
        /// <summary>
        /// 下属管理的IO
        /// </summary>
        Global.SafeList<ITaskIO> IOs { get; set; }
        /// <summary>
        /// 添加任务IO
        /// </summary>
        /// <param name="para">待添加的IO</param>
        /// <returns>添加结果，为空则添加失败</returns>
        TaskIOs Add(ITaskIO para);
        /// <summary>
        /// Collection-wide counterpart of ITaskIO.Delete. Add above returns null on failure, so
        /// check its result before using it.
        /// </summary>
        void Delete();
    }

    /// <summary>
    /// What holds an IO collection (ITaskIOs.Parent): a task step or a step function.
    /// </summary>
    public interface ITaskIOsOwner { }
}
