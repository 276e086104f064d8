namespace BradeZo.Dispatch.LowCode
{
    /// <summary>
    /// Entrance or exit node of a state; StateMachine points back to the owning state node.
    /// </summary>
    public interface IStateIONode : IStateInfo
    {
        /// <summary>
        /// 指向父级状态机节点
        /// </summary>
        public Nodes.Logic.StateMachineNode StateMachine { get; set; }
    }
}
