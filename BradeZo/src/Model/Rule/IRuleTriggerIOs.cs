using Newtonsoft.Json.Linq;
using static BradeZo.Model.Global;
using BradeZo.Model.Interface;

namespace BradeZo.Model.Rule
{
    /// <summary>
    /// IO参数集合
    /// </summary>
    public interface IRuleTriggerIOs
    {
        IRuleTriggerN Parent { get; set; }
        /// <summary>
        /// 简单列表
        /// </summary>
        SafeList<IRuleTriggerIO> IOs { get; set; }
        /// <summary>
        /// Looks an IO up by name. What a missing or repeated name returns is left to the
        /// implementation.
        /// </summary>
        IRuleTriggerIO this[string name] { get; }
        /// <summary>
        /// 添加
        /// </summary>
        /// <param name="para"></param>
        /// <returns></returns>
        IRuleTriggerIOs Add(IRuleTriggerIO para);
        void Delete();
    }
}
