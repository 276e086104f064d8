/*
 * Pairs a predicate with an action over a decision: Match is a Func<IDecision,bool> that tests a
 * decision, and Calc is an Action<IDecision> that applies the calculation. Both are assignable and
 * stay null until set. Priority, Mode and ratio values sit alongside them.
 */
using System;

namespace DalmeTo
{
    public interface IMovementModule
    {
        public string Name { get; set; }
        public int SpecialCode {  get; set; } 
        /// <summary>
        /// 匹配条件
        /// </summary>
        public Func<IDecision, bool> Match { get; set; }
        /// <summary>
        /// 执行代码块
        /// </summary>
        public Action<IDecision> Calc { get; set; }

        /// <summary>
        /// 优先级
        /// </summary>
        public int Priority { get; set; }

        public ActionMode Mode { get; set; }

        //碰撞中使用（比列颗粒）
        public double Ratio { get; set; }
        public double RatioAdded { get; set; }
    }


    /// <summary>
    /// Lists what a moving device supports: rotation, offset, swing, one-direction handling,
    /// any-angle turns, any-direction offset, and a maximum turn angle.
    /// </summary>
    public interface IMoveableDev
    {
        public bool SupportRotate { get; set; }//支持旋转
        public bool SupportOffset { get; set; }//支持偏移
        public bool OneDirectionDev { get; set; }//是否需要分辨正反
        public bool SupportSwing { get; set; }//支持摆动
        public double MaxTurnAngle { get; set; }//最大角度
        public bool AnyAngleRotate { get; set; }//是否任意角度转弯
        public bool AnyDirectionOffset { get; set; }//是否任意方向偏移
    }
}
