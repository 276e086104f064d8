/*
 * Models the map's path segments. The abstract PathStruct carries routing flags, station links and
 * restrictions, while LinePath, BezierPath and ArcPath each build a shape in Init and answer
 * position and heading queries on it. Interface-typed SmartArrays and links carry no serialization
 * attributes; the protobuf-numbered and JsonProperty members are what gets written. Endpoint
 * points must be set and Init called before positions are asked for, otherwise queries return
 * false. A query by distance becomes a fraction of PathLength, and a query starting at P2 walks
 * the shape backwards.
 */
using ProtoBuf;
using System.Geometry;
using System.Windows;
using System;
using System.Collections.Generic;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DalmeTo.Test;

namespace DalmeTo
{
    /// <summary>
    /// ProtoInclude numbers 100, 150 and 200 mark the subtype inside a PathStruct message and must
    /// stay apart from the members numbered 51 to 67 here. Changing any of them stops data written
    /// with the old numbers from reading back correctly.
    /// </summary>
    [ProtoContract, JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    [ProtoInclude(100, typeof(LinePath))]
    [ProtoInclude(150, typeof(BezierPath))]
    [ProtoInclude(200, typeof(ArcPath))]
    public abstract class PathStruct : Item, IPath, ICanRestrictionDevive
    {
        public SmartArray<IWithStationInfo> StationInfos { get; set; } = new SmartArray<IWithStationInfo>();

        /// <summary>
        /// Concrete WithStationInfo list that is written out, while StationInfos above holds the
        /// interface view and carries no attributes.
        /// </summary>
        [ProtoMember(64), JsonProperty]
        public List<WithStationInfo> StationInfosList { get; set; } = new List<WithStationInfo>();

        public SmartArray<IAgv> ForbiddenAgvs { get; set; } = new SmartArray<IAgv>();

        [ProtoMember(62), JsonProperty]
        public string ForbiddenAgvsStr { get; set; } = "";

        public SmartArray<IRestriction> Restrictions { get; set; } = new SmartArray<IRestriction>();

        /// <summary>
        /// Concrete Restriction items that are written out; Restrictions above is the
        /// interface-typed collection with no attributes.
        /// </summary>
        [ProtoMember(67), JsonProperty]
        public SmartArray<Restriction> RestrictionsS { get; set; } = new SmartArray<Restriction>();

        public SmartArray<IRouteWith> RouteWiths { get; set; } = new SmartArray<IRouteWith>();

        //---------------------------------------------------------------------
        public SmartArray<IAgv> AgvOnsInner { get; set; } = new SmartArray<IAgv>();

        /// <summary>
        /// Guards only the swap of AgvOnsInner's contents in SetAgvOnsInner and the read of the
        /// reference in AgvOns.
        /// </summary>
        private readonly object lockAgvOnsInner = new object();

        [ProtoMember(61), JsonProperty]
        public string AgvOnsStr { get; set; } = "";

        //---------------------------------------------------------
        public SmartArray<IVirtualRouteWith> VirtualRouteWiths { get; set; } = new SmartArray<IVirtualRouteWith>();
        
        //----------------------
        [ProtoMember(60), JsonProperty]
        public double PathAdditionRatio { get; set; } = 1;

        public PathStruct() { }

        [ProtoMember(51), JsonProperty]
        public string Mark1 { get; set; }

        [ProtoMember(52), JsonProperty]
        public string Mark2 { get; set; }

        /// <summary>
        /// Joins the two marks with an underscore, e.g. Mark1 "A" and Mark2 "B" give "A_B"; a null
        /// mark adds nothing, giving "_B".
        /// </summary>
        public string DefaultName => Mark1 + "_" + Mark2;

        public IPathShape PathShape { get; set; }

        [ProtoMember(53), JsonProperty]
        public string TypeStr { get; set; }

        [ProtoMember(66), JsonProperty]
        public double? StartPointRadian { get; set; }

        [ProtoMember(65), JsonProperty]
        public double? EndPointRadian { get; set; }

        public IStation StartStation { get; set; }

        //---------------
        public bool Unavailable { get; set; } = false;

        //----------------------
        public IStation EndStation { get; set; }

        [ProtoMember(54), JsonProperty]
        public DirectionEnum Direction { get; set; }

        [ProtoMember(63), JsonProperty]
        public double PathLength { get; set; }

        [ProtoMember(55), JsonProperty]
        public bool RouteEnable { get; set; }

        public IPocketLines BelongPocketLines { get; set; }

        /// <summary>
        ///在货袋打包算法里面常用，不打包匹货袋
        /// </summary>
        public IPocketLine PocketLine { get; set; }

        /// <summary>
        /// 是否为孤立路径
        /// </summary>
        [ProtoMember(56), JsonProperty]
        public bool IsIsolateLine { get; set; }

        /// <summary>
        /// 只允许进入路径带孤立出口的，只允许进入的路径
        /// </summary>
        [ProtoMember(57), JsonProperty]
        public bool SingleEnterLine { get; set; }

        /// <summary>
        /// 虚拟路径，用于转弯避让AGV的目标
        /// </summary>
        [ProtoMember(58), JsonProperty]
        public bool IsVirtual { get; set; }

        //--------------------------------
        public void SetAgvOnsInner(List<IAgv> agvOns)
        {
            // Replace runs under the same lock the AgvOns getter takes, so a getter call waits
            // until the replacement finishes. Use of the returned SmartArray after the getter
            // returns is outside the lock.
            lock (lockAgvOnsInner)
            {
                AgvOnsInner.Replace(agvOns);
            }            
        }

        public SmartArray<IAgv> AgvOns
        {
            get
            {
                lock (lockAgvOnsInner)
                {
                    return AgvOnsInner;
                }
            }
        }

        /// <summary>
        /// AGV移动速度初始化，将被AGV运动坐标算法更新
        /// </summary>
        [ProtoMember(59), JsonProperty]
        public double AgvSpeed { get; set; }

        public RotateDirectionEnum RotateDirection { get; set; }


        [JsonProperty]
        public ulong UIdx { get; set; }

        /// <summary>
        /// Base versions give a zero point and heading and return false, so a subtype without
        /// overrides never reports a position.
        /// </summary>
        public virtual bool GetPosAndTangent(Point startPoint, double distance, out Point pos, out double tangent)
        {
            pos = new Point();
            tangent = 0;

            return false;
        }

        public virtual bool GetPosAndTangent(Point startPoint, float t, out Point pos, out double tangent)
        {
            pos = new Point();
            tangent = 0;
            
            return false;
        }

        public virtual Point GetStartPoint()
        {
            return new Point();
        }

        public virtual Point GetEndPoint()
        {
            return new Point();
        }

        public virtual void Init()
        {
        }
    }

    [ProtoContract]
    public class LinePath : PathStruct, ILinePath
    {
        public Point P1 { get; set; }

        public Point P2 { get; set; }

        [ProtoMember(12), JsonProperty]
        public SPoint P1S { get; set; }

        [ProtoMember(13), JsonProperty]
        public SPoint P2S { get; set; }

        public LinePath() { }

        /// <summary>
        /// PathShape is built from P1 and P2 as they are at this call; later changes to either
        /// point are not seen by position queries until Init runs again.
        /// </summary>
        public override void Init()
        {
            PathShape = new Line(P1.ToVector(), P2.ToVector());
        }

        public override bool GetPosAndTangent(Point startPoint, double distance, out Point pos, out double tangent)
        {
            pos = new Point();
            tangent = 0;
            // Distance becomes a fraction of PathLength: 25 along a path of length 100 gives t =
            // 0.25. Any distance above PathLength gives t > 1, which the float overload rejects.
            float t = (float)(distance / PathLength);
            return GetPosAndTangent(startPoint, t, out pos, out tangent);
        }

        public override bool GetPosAndTangent(Point startPoint, float t, out Point pos, out double tangent)
        {
            pos = new Point();
            tangent = 0;

            // Only t above 1 is rejected; t equal to 1 yields the end point.
            if (t > 1) return false;

            bool isReverse = false;
            // When the caller starts at P2 (matched by GeometryHelper.PointEquals with 5 as its
            // last argument), the shape is sampled from the other end, so t = 0.25 is evaluated at
            // 0.75.
            if (GeometryHelper.PointEquals(startPoint, P2, 5))
            {
                t = 1 - t;
                isReverse = true;
            }

            // A path whose Init has not run has no PathShape, so it reports false with pos and
            // tangent left at zero.
            if (PathShape == null) return false;
            pos = PathShape.Position(t).ToPoint();
            var x = PathShape.Tangent(t);
            // Heading is Atan2 of the shape's tangent, in (-π, π]. In reverse, π is added and the
            // result is not wrapped, so it lies in (0, 2π]. A tangent along +X gives 0 forward and
            // π reversed.
            tangent = !isReverse ? Math.Atan2(x.Y, x.X) : Math.Atan2(x.Y, x.X) + Math.PI;
            return true;
        }

        public override Point GetStartPoint()
        {
            return P1;
        }

        public override Point GetEndPoint()
        {
            return P2;
        }
    }

    [ProtoContract]
    public class BezierPath : PathStruct, IBezierPath
    {
        public Point P1 { get; set; }

        public Point P2 { get; set; }

        public Point C1 { get; set; }

        public Point C2 { get; set; }

        [ProtoMember(12), JsonProperty]
        public SPoint P1S { get; set; }

        [ProtoMember(13), JsonProperty]
        public SPoint P2S { get; set; }

        [ProtoMember(14), JsonProperty]
        public SPoint C1S { get; set; }

        [ProtoMember(15), JsonProperty]
        public SPoint C2S { get; set; }

        public BezierPath() { }

        public override void Init()
        {
            // PathShape is built from P1, C1, C2 and P2 in that order, using their values at this
            // call.
            PathShape = new Bezier(P1.ToVector(), C1.ToVector(), C2.ToVector(), P2.ToVector());
        }

        public override bool GetPosAndTangent(Point startPoint, double distance, out Point pos, out double tangent)
        {
            pos = new Point();
            tangent = 0;
            // t is distance divided by PathLength, a stored value rather than one measured from
            // the shape here.
            float t = (float)(distance / PathLength);
            return GetPosAndTangent(startPoint, t, out pos, out tangent);
        }

        public override bool GetPosAndTangent(Point startPoint, float t, out Point pos, out double tangent)
        {
            pos = new Point();
            tangent = 0;

            if (t > 1) return false;

            bool isReverse = false;
            // Same start-at-P2 reversal and π heading shift as LinePath.
            if (GeometryHelper.PointEquals(startPoint, P2, 5))
            {
                t = 1 - t;
                isReverse = true;
            }

            if (PathShape == null) return false;
            pos = PathShape.Position(t).ToPoint();
            var x = PathShape.Tangent(t);
            tangent = !isReverse ? Math.Atan2(x.Y, x.X) : Math.Atan2(x.Y, x.X) + Math.PI;
            return true;
        }

        public override Point GetStartPoint()
        {
            return P1;
        }

        public override Point GetEndPoint()
        {
            return P2;
        }
    }

    [ProtoContract]
    public class ArcPath : PathStruct, IArcPath
    {
        public Point P1 { get; set; }

        public Point P2 { get; set; }

        public Point Center { get; set; }

        [ProtoMember(15), JsonProperty]
        public double Radius { get; set; }

        [ProtoMember(16), JsonProperty]
        public double P1Angle { get; set; }

        [ProtoMember(17), JsonProperty]
        public double P2Angle { get; set; }

        [ProtoMember(12), JsonProperty]
        public SPoint P1S { get; set; }

        [ProtoMember(13), JsonProperty]
        public SPoint P2S { get; set; }

        [ProtoMember(14), JsonProperty]
        public SPoint CenterS { get; set; }

        public ArcPath() { }

        public override void Init()
        {
            // Radius and angles are cast to float for Arc. P1 and P2 are not passed, so
            // GetStartPoint and GetEndPoint return stored points that Init does not compare with
            // the angles.
            PathShape = new Arc(Center.ToVector(), (float)Radius, (float)P1Angle, (float)P2Angle);
        }

        public override bool GetPosAndTangent(Point startPoint, double distance, out Point pos, out double tangent)
        {
            pos = new Point();
            tangent = 0;
            float t = (float)(distance / PathLength);
            return GetPosAndTangent(startPoint, t, out pos, out tangent);
        }

        public override bool GetPosAndTangent(Point startPoint, float t, out Point pos, out double tangent)
        {
            pos = new Point();
            tangent = 0;

            if (t > 1) return false;

            bool isReverse = false;
            // The reversal tests the caller's start against the stored P2, not against the point
            // the Arc gives at t = 1.
            if (GeometryHelper.PointEquals(startPoint, P2, 5))
            {
                t = 1 - t;
                isReverse = true;
            }

            if (PathShape == null) return false;
            pos = PathShape.Position(t).ToPoint();
            var x = PathShape.Tangent(t);
            tangent = !isReverse ? Math.Atan2(x.Y, x.X) : Math.Atan2(x.Y, x.X) + Math.PI;
            return true;
        }

        public override Point GetStartPoint()
        {
            return P1;
        }

        public override Point GetEndPoint()
        {
            return P2;
        }
    }
}
