using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace DalmeTo
{
    /// <summary>
    /// 路由，点与点直连使用候选点，
    /// 通过点（白色点） 不使用路由 ， 直接加入Path列表
    /// 
    /// 做目的地的节点
    /// 1 直连时候的可选择节点
    /// 2 黑色点节点(转弯点)
    /// 3点上有磁条使用 （分岔点）
    /// 
    /// </summary>
    [ProtoContract]
    public interface IRoute
    {
        

        /// <summary>
        /// Takes over the content of another route starting at curRouteItem.
        /// </summary>
        public void ReplaceFrom(IRoute route, IRouteItem curRouteItem);
        public IRoute CloneFrom { get; set; }

        [ProtoMember(1)]
        public Core.ISTask Task { get; set; }//内存关系描述，在序列化下不成立
        /// <summary>
        /// Equal when both routes come from the same CloneFrom source.
        /// </summary>
        public bool EqualsWithCloneFrom(IRoute other);
        [ProtoMember(2)]
        public IAgv Agv { get; set; }//内存关系描述，在序列化下不成立
        public bool Empty { get; }
        public IStation TargetStation { get; set; }
        public IViViItem ViVi { get; set; }//绑定容器, -----与task的区别，task 是agv的一个属性，是一个外部可读可控的属性 此属性可关联到 CustomEventArgs.Data


        public int Count { get; }
        /// <summary>
        /// 剩余路长
        /// </summary>
        /// <returns></returns>
        public double GetRatioDist();

        /// <summary>
        /// 基于当前路由剩余路长（RemoveViVi条件等）返回相等位置的 IRouteItem就是正式控制行为的Routes序列 （复合路由）
        /// </summary>
        /// <param name="idx"></param>
        /// <returns></returns>
        public IRouteItem this[int idx] { get; }


        /// <summary>
        /// 路由中参与到路径计算的点
        /// 默认用来做路由点的 一般是5点集合， 黑色点转弯点 与 分岔点
        /// Stations  IStation对象序列的缓存（成员Stations(Route.asTarget属性)与类Route的成员Stations属性区分开，
        /// Stations为构造路由过程的中间缓存数据，查找过程中通过Stations为性能提升做了较大优化）
        /// </summary>
        [ProtoMember(4)]
        public SmartArray<IRouteItem> Routes { get; set; }
        [ProtoMember(3)]
        public List<IStation> Stations { get; }

        [ProtoMember(5)]
        public IStation FromSta { get;  }
        [ProtoMember(6)]
        public IStation ToSta { get;  }
        /// <summary>
        /// 走过的点的Res释放掉
        /// </summary>
        /// <param name="allRelease"> 默认释放之前扫描过了的（公共点不会释放）</param>
        public void Release(bool allRelease = false);
        /// <summary>
        /// When deleteAll is true everything is removed, not just the unfinished part.
        /// </summary>
        public void Kill(bool deleteAll);
        /// <summary>
        /// Remove 资源点释放, 一般释放都是AGV离开时执行
        /// </summary>
        /// <param name="item">指定RouteItem 释放， 如果所有资源点被释放路由表没意义</param>
        public void RemoveResPoints(IRouteItem item);
        public void RemoveRouteWith(IRouteItem item);
         

        public void FinishLastRouteItems2(string mark);

		#region serialize

		//AGV获取的 路线详细记录
		//AGV获取的 应该路线条数记录
		//AGV获取的 路线行走百分比详细记录
		[ProtoMember(7)]
		public double Distance { get; set; }
		/// <summary>
		/// Spelled Radio; it holds the travelled ratio, while GetRatio gives the ratio for a single
		/// item.
		/// </summary>
		[ProtoMember(8)]
		public double Radio { get; set; }
		[ProtoMember(9)]
		public bool Finished { get; set; } 
		#endregion



		#region 路由操作





		/// <summary>
		/// path 方向 进入点出去点一致
		/// 封装 GetRadio
		/// </summary>
		public double GetRatio(IRouteItem routeItem);


		public System.Collections.Generic.IEnumerator<IRouteItem> GetEnumerator();

		/// <summary>
		/// 获取到当前的RouteItem
		/// 
		/// 问题： 某个时刻AGV脱离Path进入到一个土包,由于没有执行解锁， 这条Path会一直被判断为占用不能加入到路由
		/// </summary>
		/// <param name="path"></param>
		/// <param name="skipFinished">查找是否跳过已完成的节点（一个Path相同的Path重复问题）</param>
		/// <returns></returns>
		public IRouteItem GetCurrentRouteItem(IPath path, bool skipFinished = true);
		/// <summary>
		/// Marks items up to lastPrev as finished.
		/// </summary>
		public void FinishLastRouteItems(IRouteItem lastPrev);  //标志某个节点是Finish状态
		public IRouteItem FinishLastRouteItems(string mark);

		public bool ContainsStation(IStation station);
		public bool ContainsPath(IPath path);

		public IRouteItem IndexOfStation(IStation station);
		public IRouteItem IndexOfPath(IPath path);

		#endregion

		[ProtoMember(10)]
		public DateTime GeneratorTime { get; set; } //产生的时间
        [ProtoMember(11)]
		public int GenerateNumber { get; set; } //产生的次数
        public int CalcRatioDistCount { get; set; }
		public int RemoveViVisCount { get; set; }
        /// <summary>
        /// int depth  double prev after
        /// </summary>
		public System.Collections.Generic.List<(int, double)> EveryDepthViVisCount { get; set; }
		//统计 某个commander 
		[ProtoMember(12)]
		public double CostTime { get; set; }  //路由计算耗时time
		[ProtoMember(13)]
		public ISLock CurSLock { get; set; }

		/// <summary>
		/// Priority used when routes compete for virtual area locks.
		/// </summary>
		public int VirtualAreaLockPriority { get;  set; }


		public string ToJson();
	}
}
