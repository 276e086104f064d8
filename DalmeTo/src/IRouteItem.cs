using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Windows;
using DalmeTo;

namespace DalmeTo
{
    /// <summary>
    /// One route step; Parent and Path are not serialized and are re-bound through PathID.
    /// </summary>
    [ProtoContract]
    public interface IRouteItem
    {

        public Guid ID { get; set; }

        [ProtoMember(1)]
        public string IDStr { get; set; }

        public Newtonsoft.Json.Linq.JObject ToJsonObject();


        /// <summary>
        /// 路由计算过程需要记录是否已经计算过状态
        /// </summary>
        [ProtoMember(2)]
        public bool Completed { get; set; }


        public IPath Path { get; set; }

        [ProtoMember(3)]
        public string PathID { get; set; }

        /// <summary>
        /// 核心业务的标识，如果是to 必须绑定
        /// </summary>
        [ProtoMember(4)]
        public bool Assigned { get; set; }

        /// <summary>
        /// IRoute 不能反序列化
        /// </summary>
        public IRoute Parent { get; set; }


        public IRoute CloneFromParent { get; set; }
        public IRouteItem CloneFrom { get; set; }


        /// <summary>
        /// 站点会有行为宣告(decisions)
        /// </summary>
        public IStation InStation { get; }
        public IStation OutStation { get; }

        /// <summary>
        /// 整条连接线的长度
        /// </summary>
        public double Length { get; }
        /// <summary>
        /// 描述的是进入路径习惯角度
        /// 必须有人告诉站点 agvMarks 对应的角度是多少，这样系统才能描述完整
        /// </summary>
        public string InMark { get; }
        public string OutMark { get; }


        public double InAngle { get; }
        public double OutAngle { get; }


        /// <summary>
        /// 每个routeItem作为一段路径，描述时候要指明进入这个路径规约的角度
        /// </summary>
        public IDecision Decision { get; set; }

        /// <summary>
        /// path Stations 包含
        /// </summary>
        [ProtoMember(7)]     
        public int StartIdx { get; set; }
        [ProtoMember(8)]
        public int EndIdx { get; set; }    //如果这个点和下一个点的路径是 中转连接， 可以通过 PartIdx属性知道计算path的时候要使用的 path部分
        //一般StartIdx Out方向
        //一般EndIdx In 方向
        public IPathDir PathDir { get; set; }


        public double Distance { get; }


        /// <summary>
        ///  0- 1.0 的比列 一个线路最大占比
        /// </summary>
        [ProtoMember(10)]
        public double RouteRatio { get; set; }

        /// <summary>
        /// 路由中实际使用的比率， 此值小于等于 RouteRatio
        /// </summary>
        [ProtoMember(11)]
        public double UseRatio { get; set; }

        [ProtoMember(12)]
        public double PrevRatio { get; set; }
        public double UseLength { get;  }

        [ProtoMember(13)]
        public double EndRatio { get; set; }
        /// <summary>
        /// Null means no run limit was computed.
        /// </summary>
        public Double? CanRunRatio { get; set; }
        public double RestRatio { get; }

        public double RestLength { get; }

        /// <summary>
        /// 如果正在路径路过并探测到障碍物，AGV停止在路径上面，此时不属于AGV正处在的资源点
        /// </summary>
        public (Point, double) GetPosition();
        public bool EqualsWithCloneFrom(IRouteItem other);

        /// <summary>
        /// 相同的PathDir（避免转身时候相同的Path误判）
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool SamePathDir(IRouteItem other);


        [ProtoMember(14)]
        public bool NeedSplit { get; set; } //需要拆分的更短些长度
    

        /// <summary>
        /// 在线路径 为了寻找上次的锁信息
        /// </summary>
        public List<IAreaLockCollection> ALC { get; set; }
        /// <summary>
        /// 非在线路由
        /// </summary>
        public List<IAreaLockCollection> VALC { get; set; }
    }
}
