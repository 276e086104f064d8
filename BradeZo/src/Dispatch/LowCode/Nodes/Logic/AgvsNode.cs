/*
 * Fills one output endpoint with a list of all AGVs copied from the global model when Load runs.
 * The node has no input or signal endpoints and never subscribes to anything, so the list changes
 * only when Load is called again.
 */
using BradeZo.Items;
using BradeZo.Model;
using BradeZo.Model.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace BradeZo.Dispatch.LowCode.Nodes.Logic
{
    /// <summary>
    /// 获取Agv集合
    /// </summary>

    public class AgvsNode : LowCodeNode
    {
        public static NodeSort MainType { get; set; } = new SystemNodeType();
        public static string NameDefine { get; set; } = "获取Agv集合";//节点类型名称,全局唯一!
        public static string FIcon { get; set; } = "";
        public static bool CanUse { get; set; } = true;
        public static int SortIndex { get; set; } = 11;
        //程序集中的所有引脚
        public static List<System.Reflection.PropertyInfo> EndpointsProperties { get; set; } = LowCodeNode.GetAllEndpointsInfo(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Every instance returns the same static type name, which is the node's display name.
        /// </summary>
        public override string Name => NameDefine;

        //输出端点
        private ValueNodeOutput<List<Agv>> Agvs { get; set; } = new ValueNodeOutput<List<Agv>>() 
        { 
            Name = "Agv列表",
            Helper = Assist.Append(new Assist.HelperInfo(), "").ToString(),
        };

        public AgvsNode()
        {
            Helper = Assist.Append(new Assist.HelperInfo(), "").ToString();
            // Agvs is the only endpoint this node adds, and it adds no inputs.
            OutputsAdd(Agvs);
        }

        Action<object, object> action = null;
        /// <summary>
        /// ToList takes a new snapshot of the AGV collection. AGVs added or removed later are not
        /// seen until Load runs again.
        /// </summary>
        public override void Load()
        {
            Agvs.Value = BradeZo.Model.Global.Instance.Agvs.ToList();
        }

        public override void Dispose()
        {
            base.Dispose();
        }

    }
}
