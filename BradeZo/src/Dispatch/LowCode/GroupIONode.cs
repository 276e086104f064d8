/*
 * Defines the pin node that sits inside a group's subnetwork, marked as the entry or the exit side
 * by two flags. Serialize writes the base node data plus the endpoint names and both flags.
 * Deserialize restores position, ID, parent network and flags. Clone copies position and flags and
 * keeps the source ID in CopyFromID. GroupNode relies on these to rebuild the shared
 * GroupIOBinding and to match copied endpoints back to their originals.
 */
using Newtonsoft.Json.Linq;
using BradeZo.Dispatch.LowCode.Editor;
using System;
using System.Windows;
using System.Windows.Controls;

namespace BradeZo.Dispatch.LowCode
{
    /// <summary>
    /// 表示分组节点内部的引脚节点，实现了IGroupIONode接口和IGroupInfo接口。
    /// </summary>
    public class GroupIONode : LowCodeNode, IGroupIONode, IGroupInfo
    {

        public static string NameDefine { get; set; } = "引脚";
        public static string FIcon { get; set; } = "\xe6dc";

        public override string Name => NameDefine;

        public GroupNode GroupNode { get; set; }

        private GroupIOBinding _ioBinding = null;
        public GroupIOBinding IOBinding { get => _ioBinding; set => _ioBinding = value; }

        public bool IsExtrance { get; set; } = false;
        public bool IsExit { get; set; } = false;

        public GroupIONode() : base()
        {
        }



        /// <summary>
        /// 序列化
        /// </summary>
        /// <returns></returns>
        public override JObject Serialize()
        {
            JObject obj = base.Serialize();
            obj["Name"] = NameDefine;

            // Only endpoint names are written under InputsName and OutputsName;
            // GroupNode.Deserialize restores endpoint IDs from each entry's Name and ID in the
            // "Inputs" and "Outputs" arrays.
            JArray Inputs = new JArray();
            foreach (InputEndpoint item in this.Inputs)
            {
                Inputs.Add(item.Name);
            }
            JArray Outputs = new JArray();
            foreach (OutputEndpoint item in this.Outputs)
            {
                Outputs.Add(item.Name);
            }
            obj.Add(new JProperty("InputsName", Inputs));
            obj.Add(new JProperty("OutputsName", Outputs));

            obj.Add(new JProperty("IsExtrance", IsExtrance));
            obj.Add(new JProperty("IsExit", IsExit));

            return obj;
        }

        /// <summary>
        /// 反序列化
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public static GroupIONode Deserialize(JToken node)
        {

            // Every key read here must be present: a missing key gives a null token, and ToString
            // or ToObject on it throws.
            string Name = node["Name"].ToString();
            long ID = node["ID"].ToObject<long>();
            long Parent = node["Parent"].ToObject<long>();
            Point? Position = node["Position"].ToObject<Point>();
            string TypeName = node["TypeName"].ToString();
            JArray InputsInfo = node["Inputs"] as JArray;
            JArray OutputsInfo = node["Outputs"] as JArray;

            GroupIONode ioNode = new GroupIONode();

            bool IsExtrance = node["IsExtrance"].ToObject<bool>();
            bool IsExit = node["IsExit"].ToObject<bool>();
            // The parent comes from the stored Parent ID; GroupNode.Deserialize later replaces it
            // with the group's subnetwork.
            Network network = Global.GetNetworkFromID(Parent);
            ioNode.Parent = network;
            ioNode.Position = (Point)Position;
            ioNode.ID = ID;
            Global.Instance.IdAdd(ID);
            ioNode.IsExtrance = IsExtrance;
            ioNode.IsExit = IsExit;
            return ioNode;
        }

        /// <summary>
        /// 复制
        /// </summary>
        /// <returns></returns>
        public override LowCodeNode Clone()
        {
            // Uses the runtime type, so a subclass clones as its own type; that type needs a
            // public parameterless constructor.
            Type t = this.GetType();
            GroupIONode node = Activator.CreateInstance(t) as GroupIONode;

            node.Position = this.Position;
            // GroupNode.Clone finds this copy by comparing CopyFromID with the source ID.
            // Endpoints, Parent and IOBinding are left unset here; GroupNode.Clone fills in the
            // binding and the parent.
            node.CopyFromID = this.ID;
            node.IsExtrance = this.IsExtrance;
            node.IsExit = this.IsExit;

            return node;
        }

    }
}
