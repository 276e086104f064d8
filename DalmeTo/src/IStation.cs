using System;
using System.Collections.Generic;
using System.Geometry;
using System.Windows;
using ProtoBuf;
using Point = System.Windows.Point;

namespace DalmeTo
{
    /// <summary>
    /// Map node that owns cargo areas, resource locks and pocket memberships.
    /// </summary>
    public interface IStation : IItem , ITrans, ICargoAreaOwner, ICanRestrictionDevive
    {
        public Guid ID { get; set; }
        public string IDStr { get;  set; }
        public string NetworkGUIDStr { get; set; }

        /// <summary>
        /// 此索引在路由换成中间遍历中的序列值，路由路径中的 RouteItem （RouteItem 对应查询也是IPath）
        /// 起始是站点（人机交互），   StartIdx 和 EndIdx 是容器索引
        /// IRouteItem 有 PathDir 包含 StartIdx 一般是 Out, EndIdx 一般是In
        /// </summary>
        public int CurrentIdx { get; set; }

        /// <summary>
        /// 字符串信息在人为操作的时候进行转换，且不参与序列化和反序列化过程
        /// </summary>
        public string Mark { get; set; }
        public ulong UIdx { get; set; }
        public bool StaEnable { get; set; }


        //如下属性是工程对象需要包含的几何信息
        public Point Position { get; set; }    //修改这个属性后全局递归刷新受影响的几何对象坐标
        public SPoint PositionS { get; set; }    //修改这个属性后全局递归刷新受影响的几何对象坐标


        //点 到路径 为IN
        public SmartArray<IOnPathInfo> PathInfos { get; set; }  

        public SmartArray<IStation> RelationStations { get; set; }

        /// <summary>
        /// 货物区域
        /// </summary>
        public string CargoAreasStr { get; set; }
         
        /// <summary>
        /// 资源点
        /// </summary>
        public IResPoint ResPoint { get; set; }

    
        /// <summary>
        /// Routes that target this station; the list changes while routing runs.
        /// </summary>
        public List<IRoute> AsTarget { get; }    //这个accesser frames 和 useless是会变得，

        
        public List<IPocketLines> BelongPocketLines { get; }     //比如 agv2 在 agv1-agv3 的范围就属于


        /// <summary>
        /// 异常停止 , null 正常停止 ，
        /// true 因为避障停止
        /// false 因为碰撞停止
        /// </summary>
        public SmartArray<IAgv> AgvOns { get; }
        public void SetAgvOnsInner(List<IAgv> agvOns);
        
        public RotateDirectionEnum RotateDirection { get; set; }

        /// <summary>
        /// 托盘预计角度
        /// </summary>
        public double CargoPalletAngle { get; set; }

        public string StationTypeName { get; set; }
        /// <summary>
        /// 快速Empty
        /// </summary>
        public bool EmptyQuick { get; set; }

        public bool NeedAck { get; set; }

        //将智能调度的分区数据放在这里
        public int WareHouseRow { get; set; }
        public int WareHouseColumn { get; set; }
        public string WareHouseFloor { get; set; }
    }
}
