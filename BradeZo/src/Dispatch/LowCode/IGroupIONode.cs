/*
 * Group entry or exit info that also points back to its GroupNode.
 */
namespace BradeZo.Dispatch.LowCode
{
    public interface IGroupIONode : IGroupInfo
    {
        /// <summary>
        /// 指向父级节点
        /// </summary>
        public GroupNode GroupNode { get; set; }
    }
}
