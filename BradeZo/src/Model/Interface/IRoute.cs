using Modbus.Message;
using Newtonsoft.Json.Linq;
using BradeZo.Model.Navigation;
using static BradeZo.Model.Navigation.RouteHelper;
using BradeZo.Model.TaskInfo;
using BradeZo.Viewer.View;
using System;
using System.Collections;
using System.Collections.Generic;
namespace BradeZo.Model.Interface
{
    /// <summary>
    /// 路径接口
    /// </summary>
    public interface IRoute
    {
        /// <summary>
        /// Text form of the route. ToJsonObject gives a Newtonsoft JObject for further editing.
        /// </summary>
        string ToJson();
        JObject ToJsonObject();
        /// <summary>
        /// 一比一复制 到当前
        /// </summary>
        /// <param name="route"></param>
        void ReplaceFrom(Interface.IRoute route,IRouteItem curRouteItem);
        /// <summary>
        /// 所属Agv
        /// </summary>
        IAgv Agv { get; set; }
        /// <summary>
        /// 复制来源
        /// </summary>
        IRoute CloneFrom { get; set; }
        /// <summary>
        /// 相等但是子项目不同条件成立
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        bool EqualsWithCloneFrom(Interface.IRoute other);
        /// <summary>
        /// 空路径
        /// </summary>
        bool Empty { get; }
        /// <summary>
        /// 结束站
        /// </summary>
        IStation TargetStation { get; set; }
        /// <summary>
        /// 附加信息
        /// </summary>
        BradeZo.Model.TaskInfo.ITaskEntity Task { get; set; }
        
        /// <summary>
        /// 绑定Vivi
        /// </summary>
        BradeZo.Items.IViViItem ViVi { get; set; }
        /// <summary>
        /// 路径节点个数
        /// </summary>
        int Count { get; }
        /// <summary>
        /// Ratio-weighted distance. CalcRatioDistCount below describes which stations of the route
        /// it counts.
        /// </summary>
        double GetRatioDist();
        /// <summary>
        /// Positional access bounded by Count. IRoute does not derive from IEnumerable, but because
        /// it declares GetEnumerator, foreach works through the C# pattern. LINQ operators do not.
        /// </summary>
        IRouteItem this[int idx] { get; }
        /// <summary>
        /// 路径节点
        /// </summary>
        BradeZo.Model.Navigation.RouteHelper.SmartArray<IRouteItem> Routes { get; set; }
        /// <summary>
        /// 经过的站
        /// </summary>
        List<IStation> Stations { get; }
        /// <summary>
        /// 起站
        /// </summary>
        IStation FromSta { get; }
        /// <summary>
        /// 终站
        /// </summary>
        IStation ToSta { get; }
        /// <summary>
        /// 释放
        /// </summary>
        /// <param name="allRelease">重置Item的状态变为初始状态</param>
        void Release(bool allRelease = false);
        /// <summary>
        /// 释放所有剩余路径点
        /// </summary>
        /// <param name="deleteAll">包括Finished</param>
        void Kill(bool deleteAll);
        /// <summary>
        /// 移除资源点
        /// </summary>
        void RemoveResPoints(IRouteItem item);

        /// <summary>
        /// 移除该路径和该路径包含的路径节点
        /// </summary>
        /// <param name="item"></param>
        void RemoveRouteWith(IRouteItem item);
        /// <summary>
        /// 该路径到指定标记点 置为FinishedState
        /// </summary>
        /// <param name="mark"></param>
        void FinishLastRouteItems2(string mark);
        /// <summary>
        /// 距离
        /// </summary>
        double Distance { get; set; }
        /// <summary>
        /// 比例
        /// </summary>
        double Radio { get; set; }
        /// <summary>
        /// 完成
        /// </summary>
        bool Finished { get; set; }
        /// <summary>
        /// 获取经过路径占比
        /// </summary>
        /// <param name="routeItem"></param>
        /// <returns></returns>
        double GetRatio(IRouteItem routeItem);
        /// <summary>
        /// 遍历
        /// </summary>
        /// <returns></returns>
        IEnumerator<IRouteItem> GetEnumerator();
        /// <summary>
        /// 当前正在执行的路径Route项，并且路径状态为RuNING
        /// </summary>
        /// <param name="path">路径</param>
        /// <param name="skipFinished">默认跳过完成的</param>
        /// <returns></returns>
        IRouteItem GetCurrentRouteItem(IPath path, bool skipFinished= true);
        /// <summary>
        /// 完成比较之前的路径，由于原路径可能存在比较大量的Path点
        /// </summary>
        /// <param name="lastPrev"></param>
        void FinishLastRouteItems(IRouteItem lastPrev);
        /// <summary>
        /// 将该路径的路径节点中 包含路径起始站 在mark 之前的 节点都设置为Finished
        /// </summary>
        /// <param name="mark">被比较对象</param>
        IRouteItem FinishLastRouteItems(string mark);
        /// <summary>
        /// 判断链表中是否存在该站
        /// </summary>
        /// <param name="station">站</param>
        /// <returns>存在返回true</returns>
        bool ContainsStation(IStation station);
        /// <summary>
        /// 判断链表中是否存在该路径
        /// </summary>
        /// <param name="path">路径</param>
        /// <returns>存在返回true</returns>
        bool ContainsPath(IPath path);
        /// <summary>
        /// 索引
        /// </summary>
        /// <param name="station"></param>
        /// <returns></returns>
        IRouteItem IndexOfStation(Interface.IStation station);
        /// <summary>
        /// 索引
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        IRouteItem IndexOfPath(IPath path);
        /// <summary>
        /// 生成时间
        /// </summary>
        DateTime GeneratorTime { get; set; }

        /// <summary>
        /// 生成次数
        /// </summary>
        int GenerateNumber { get; set; }

        /// <summary>
        /// 目标站   >=  FromSta.IndexOf(ToSta) 目标路径跳过的距离  + 2
        /// 之前所经过的站可以记录  如果目标站小于跳过的站
        /// 区域锁扩大的维度为： (]
        ///        <para>|<---||---|跳过的站----||---|现在站----       |---->  可变扩大的区域锁         </para>
        /// <para> (从开始的站)-----skip路径-----(    当前站    ]----------fViVi延申路径---------      </para>
        /// 跳过的站的数量 不是很准确  此处千万注意：也就是说fViVi延申路径上的站一个都没经过：更加保守
        /// 何况存在最坏的情况： 站 - 弧度 - 站 - 弧度 - 站
        /// </summary>
        int CalcRatioDistCount { get; set; }

        /// <summary>
        /// 移除viviRacuManner的个数
        /// </summary>
        int RemoveViVisCount { get; set; }

        /// <summary>
        /// 取消和拼接Vivi路径数量
        /// </summary>
        List<(int depth,double ratio)> EveryDepthViVisCount { get; set; }

        /// <summary>
        /// 路径被选择的时间
        /// </summary>
        double CostTime { get; set; }
        /// <summary>
        /// 最后走过的区域锁，该值用于强制保留区域锁
        /// </summary>
        ISLock CurSLock { get; set; }
        /// <summary>
        /// AGV预判用区域锁优先级
        /// </summary>
        int VirtualAreaLockPriority { get; set; }
    }
}
