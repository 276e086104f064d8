/*
 * Describes a path between a start station and an end station: its shape, direction, length, end
 * radians, pocket membership, routing and availability flags, route links, speed, and the AGVs on
 * it or forbidden from it. String forms such as IDStr, NetworkGUIDStr, ForbiddenAgvsStr and
 * AgvOnsStr sit beside the typed members. GetPosAndTangent samples a position and tangent and
 * reports success as a bool.
 */
using System;
using System.Collections.Generic;
using System.Geometry;
using System.Windows;

namespace DalmeTo
{

    public interface IPath : IItem, ITrans, ICanRestrictionDevive
    {
        public Guid ID { get; set; }
        public ulong UIdx { get; set; }
        public string IDStr { get; set; }
        public string NetworkGUIDStr { get; set; }
        public string TypeStr { get; set; }
        public string ForbiddenAgvsStr { get; set; }
        public string AgvOnsStr { get; set; }
        public IPathShape PathShape { get; set; }
        /// <summary>
        /// Nullable radians, so null means that end angle is unset.
        /// </summary>
        public double? StartPointRadian { get; set; }
        public double? EndPointRadian { get; set; }

        /// <summary>
        /// 点上面的标牌 与路径上面的一一映射
        /// 主要用于播报信息使用的， 为了方便业务修改，可以增加到路上（映射关系）
        /// </summary>
        public SmartArray<IWithStationInfo> StationInfos { get; set; }


        /// <summary>
        /// 构造阶段初始设置起点角度和终点角度
        /// </summary>
        /// <returns></returns>
        public Point GetStartPoint();
        public Point GetEndPoint();
        public IStation StartStation { get; set; }
        public IStation EndStation { get; set; }

        public DirectionEnum Direction { get; set; }

        public double PathLength { get; set; }  //AGV中是带载的参考长度（一次性最大长度）（带载路径计算使用）
        //为了占据AGV位置改为 实时AGV列表。
       
        public SmartArray<IAgv> ForbiddenAgvs { get; set; }


        /// <summary>
        /// false 为 禁用状态， 路由线路禁用（Take）
        /// </summary>
        public bool RouteEnable { get; set; }
        public IPocketLines BelongPocketLines { get; set; }
        public IPocketLine PocketLine { get; set; }

        public bool IsIsolateLine { get; set; }

        /// <summary>
        /// OneDirectionEnter 为true的时候，只允许从Start进Path
        /// 注意，如果 为true , 必须把这个路径作为一个单向通行路的方向判定依据
        /// ---- 单向通行路的判定
        /// 1，方向判定两条腿（Start，End） 
        /// 2，OneDirectionEnter  只允许 Start (Out) 且 End 为In END
        /// </summary>
        public bool SingleEnterLine { get; set; }


        public bool Unavailable { get; set; }

        public SmartArray<IRouteWith> RouteWiths { get; set; }

        public bool IsVirtual { get; set; }
        public SmartArray<IVirtualRouteWith> VirtualRouteWiths { get; set; }

        
        public double AgvSpeed { get; set; }


        /// <summary>
        /// 路径的标识
        /// 磁条默认都是直行
        /// 码带有的可能有左右转标识
        /// </summary>
        public RotateDirectionEnum RotateDirection { get; set; }


        public string DefaultName { get; }

        /// <summary>
        /// 增加额外有效路径长度 可以为负数 默认为 0.0
        /// </summary>
        public double PathAdditionRatio { get; set; }



        /// <summary>
        /// AgvOns is get-only; its content is replaced through SetAgvOnsInner, which takes a List.
        /// </summary>
        public SmartArray<IAgv> AgvOns { get; }
        public void SetAgvOnsInner(List<IAgv> agvOns);

        /// <summary>
        /// The overloads differ by the second argument: a double is a distance and a float is a
        /// parameter t. A literal such as 1.5 picks the distance form, while 1.5f picks the t form.
        /// </summary>
        public bool GetPosAndTangent(Point startPoint, double distance, out Point pos, out double tangent);
        public bool GetPosAndTangent(Point startPoint, float t, out Point pos, out double tangent);
        public void Init();
    }
}
