/*
 * Holds a movement decision for an AGV or pallet: target angles, rotate and offset flags,
 * forbidden angles, swing and route-direction data, and the movement modules picked for rotating
 * and passing. ProtoMember tags 1 to 30 mark the serialized part. The movement modules, ratios,
 * PBS data, swings and several angle values are untagged and are lost on a protobuf round trip.
 * The decision can render itself as a JObject or as info strings, can return a Clone, and is
 * disposable.
 */
using System;
using System.Collections.Generic;
using DalmeTo;
using Newtonsoft.Json.Linq;
using System.Collections.Concurrent;
using System.Geometry;
using ProtoBuf;
using Point = System.Windows.Point;

namespace DalmeTo
{
    [ProtoContract]
    public interface IDecision : IDisposable
    {
        /// <summary>
        /// Builds a Json.NET JObject view, separate from the protobuf serialization driven by the
        /// ProtoMember tags.
        /// </summary>
        public Newtonsoft.Json.Linq.JObject ToJsonObject();


        [ProtoMember(1)]
        public IViViItem Parent { get; set; }
        [ProtoMember(2)]
        public double PalletRotateRadian { get; set; } //计算 Pallet 准备旋转的角度（中间量）
        [ProtoMember(3)]
        public double LastPalletRotateRadian { get; set; } //上次的计算 Pallet 准备旋转的角度，越大越不灵敏 （中间量）
        [ProtoMember(4)]
        public bool RotateWith { get; set; } //pallet 和 agv 动作绑定

        [ProtoMember(5)]
        public IBaseInfo Info { get; set; } //计算要参考的 承载体： AGV、PALLET
        [ProtoMember(6)]
        public ActionMode Action { get; set; } //执行的动作 如： 旋转， offset
        [ProtoMember(7)]
        public string DoActionName { get; set; } //执行的动作名字

        [ProtoMember(8)]
        public double TargetAgvAngle
        {
            get; //AGV  需要旋转的角度，
            set;
        }
        [ProtoMember(9)]
		public double TargetPalletAngle
        {
            get; //Pallet  需要旋转的角度，
            set;
        }
        [ProtoMember(10)]
        public double LastTargetPalletAngle
        {
            get; //LastPallet  需要旋转的角度，
            set;
        }

        /// <summary>
        /// As a List, this serializes as a repeated protobuf field under tag 11.
        /// </summary>
        [ProtoMember(11)]
        public List<double> ForbiddenAngle { get; set; }


        /// <summary>
        /// Nullable, so null means no final restriction angle has been set, which is distinct from
        /// a value of 0.
        /// </summary>
        [ProtoMember(12)]
        public Double? FinalRestrictionAngle { get; set; }
        [ProtoMember(13)]
        public GeometryHelper.AngleRelation Relation { get; set; }//角度关系


        [ProtoMember(14)]
        public bool NeedRotate { get; set; }//是否需要转向

        [ProtoMember(15)]
        public bool NeedPalletRotate { get; set; }//是否需要Pallet转向
        [ProtoMember(16)]
        public double RotateAngle { get; set; }//需要转向角度

        /// <summary>
        /// 顶升带载的AGV无论是顶升还是下降都需要执行顶升，如果入库顶升动作之前 AGV距离目标
        /// 在实际位置偏移大角度（无旋转空间） ，顶升后货物会脱离滚筒支撑而无法回库位，为解決此问题
        /// 需要一个标识将入库行为分成两部分在制导点外部先移动偏移然后赋予准确的货物角度
        /// 然后在制导点内部执行顶升动作将货物送入库位
        /// 此标识就用来表达归入的目标角度
        /// </summary>
        [ProtoMember(17)] 
        public double? MergeIntoAngle { get; set; }


        [ProtoMember(18)]
        public double BranchAngle { get; set; }//由播报出发点求取
        [ProtoMember(19)]
        public BranchMode MaybeBranchMode { get; set; }//高级播报时标注的取到分歧和没取到分歧



        [ProtoMember(20)]
        public double? WorkAngle { get; set; }//如果要求必须按工作角度走的话这个赋值为 pallet 的位置角度
        //其他时候直接为空


        [ProtoMember(21)]
        public bool CanRoute { get; set; }//是否需要路由， true: 移动控制器不需要移动。

        public bool InnerBirth { get; set; }//由当前AGV到下一段连接是否需要检测路由（当前段进行了路由计算） 

        /// <summary>
        /// Returns (Succeed, reqMsg) pairs, one per info entry; GetInfoStringEx returns a single
        /// string instead.
        /// </summary>
        public List<(bool Succeed, string reqMsg)> GetInfoString();
        public string GetInfoStringEx();


        [ProtoMember(22)]
        public bool ForbiddenRotate { get; set; }
        [ProtoMember(23)]
        public bool ForbiddenOffset { get; set; }

        /// <summary>
        /// Nullable: null means no route direction is set.
        /// </summary>
        [ProtoMember(24)]
        public double? RouteDirection { get; set; }
        [ProtoMember(25)]
        public bool RouteDirectionCollision { get; set; } //是否 以路由方向为主 旋转方向为辅

        [ProtoMember(26)]
        public double? RouteDirectionRatio { get; set; } //是否 以路由方向为主 旋转方向为辅
        /// <summary>
        /// These movement modules, the pass list and the ratio fields that follow have no protobuf
        /// tags, so after deserialization they hold their default values.
        /// </summary>
        public IMovementModule PalletRotateMovement { get; set; }
        public IMovementModule LastPalletRotateMovement { get; set; }
        public IMovementModule RotateMovement { get; set; }
        public List<IMovementModule> PassMovements { get; set; }
        public double PassMovementsRatioAdded { get; set; }

        public double RatioMovement { get; set; }
        public double SwingsRatio { get; set; }


        [ProtoMember(27)]
        public bool AllowBackward { get; set; }
        public IDecision Clone();
        /// <summary>
        /// PBSStatus has three states (null, true or false); neither it nor PBSInfo is
        /// protobuf-tagged.
        /// </summary>
        Boolean? PBSStatus { get; set; }
        String PBSInfo { get; set; }
        /// <summary>
        /// Swing path directions are held in memory only; SwingAngle under tag 28 is the serialized
        /// swing value.
        /// </summary>
        public List<IPathDir> Swings { get; set; }

        [ProtoMember(28)]
        public double? SwingAngle { get; set; }

        [ProtoMember(29)]
        public double? TargetWorkAngle { get;  set; }

     
        [ProtoMember(30)]
        public double AgvPathDiffAngle { get;  set; }

        /// <summary>
        /// Nullable and untagged, unlike AgvPathDiffAngle at tag 30, so only the value without
        /// swing survives serialization.
        /// </summary>
        public double? AgvPathDiffAngleWithSwing { get; set; }

        /// <summary>
        /// These last members omit the public modifier, which changes nothing because interface
        /// members are public by default. None of them is protobuf-tagged.
        /// </summary>
        bool ForbiddenBackward { get; set; }

        bool SimplePaths { get; set; }


        bool ForbiddenGo { get; set; }

        double AgvAngleWithSwing { get; set; }
    }
}
