using Newtonsoft.Json.Linq;
using BradeZo.Items;
using BradeZo.Model.Interface;
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.Windows;

namespace BradeZo.Model.Navigation
{
    /// <summary>
    /// 线路基本行单位
    /// </summary>
    public interface IRouteItem
    {
        /// <summary>
        /// 序列化对象变量
        /// </summary>
        /// <returns></returns>
        JObject ToJsonObject();
        /// <summary>
        /// The ratios here are fractions along the path, measured from its start as UseRatio
        /// describes. UseLength, RestRatio and RestLength are read-only, so change the ratios
        /// instead of trying to set these.
        /// </summary>
        double RouteRatio { get; set; }
        /// <summary>
        /// 曾经使用的比例，表示从标线起点到当前位置的比例
        /// </summary>
        double UseRatio { get; set; }
        /// <summary>
        /// 上次使用比例
        /// </summary>
        double PrevRatio { get; set; }
        /// <summary>
        /// 当前已使用的长度
        /// </summary>
        double UseLength { get; }
        /// <summary>
        /// 决策根据结果
        /// </summary>
        Decision Decision { get; set; }
        Guid ID { get; set; }
        /// <summary>
        /// 路线子行路线是否完成，所有子路线完成了，才认为整个路线完成了
        /// </summary>
        bool Completed { get; set; }
        /// <summary>
        /// 是否被分配任务编号
        /// </summary>
        bool Assigned { get; set; }
        int StartIdx { get; set; }
        int EndIdx { get; set; }
        /// <summary>
        /// 路线结束时的比率
        /// </summary>
        double EndRatio { get; set; }
        /// <summary>
        /// 可运行比率
        /// </summary>
        double? CanRunRatio { get; set; }
        /// <summary>
        /// 剩余可运行比率
        /// </summary>
        double RestRatio { get; }
        /// <summary>
        /// 剩余可运行距离
        /// </summary>
        double RestLength { get; }

        double Distance { get; }

        /// <summary>
        /// 运行方向描述
        /// </summary>
        IPathDir PathDir { get; set; }

        /// <summary>
        /// 路径
        /// </summary>
        IPath Path { get; set; }

        /// <summary>
        /// 所属路线
        /// </summary>
        IRoute Parent { get; set; }
        IRoute CloneFromParent { get; set; }

        /// <summary>
        /// 此对象所产生的克隆体
        /// </summary>
        IRouteItem CloneFrom { get; set; }
        (Point loc, double angle) GetPosition();
        bool EqualsWithCloneFrom(IRouteItem other);
        bool SamePathDir(IRouteItem other);
        /// <summary>
        /// 要继续分割元素
        /// </summary>
        bool NeedSplit { get; set; }

        /// <summary>
        /// The In and Out members describe the item's two ends: entry and exit mark point, station,
        /// mark text and angle.
        /// </summary>
        IMarkPoint InMarkPoint { get; }
        IMarkPoint OutMarkPoint { get; }
        IStation InStation { get; }
        IStation OutStation { get; }
        double Length { get; }
        string InMark { get; }
        string OutMark { get; }
        double InAngle { get; }
        double OutAngle { get; }
        /// <summary>
        /// 区域控制集合
        /// 可有多个任务截断，所以是列表
        /// </summary>
        List<IAreaLockCollection> ALC { get; set; }
        /// <summary>
        /// 视野区域控制集合
        /// 可有多个任务截断，所以是列表
        /// </summary>
        List<IAreaLockCollection> VALC { get; set; }
    }
}
