/*
 * Handles the consumption settings of a station: how much of each cargo is used, and how often.
 * Serialize writes the pair list and the interval into one JObject, and Deserialize reads them
 * back from that same shape. Clone builds a separate instance with its own list of pairs.
 */
using Newtonsoft.Json.Linq;
using BradeZo.Items.RestrictionType;
using BradeZo.Model;
using BradeZo.Model.Interface;
using static BradeZo.Model.Navigation.RouteHelper;
using BradeZo.Viewer.View;
using System.ComponentModel;

namespace BradeZo.Items
{
    #region
    public partial class Station : Item,
        IStation,
        ISimpleSerialize,
        ICargoAreaOwner,
        INeedAckItem,
        ICanRestrictionDevive,
        ISimulationOwner
    {
        /// <summary>
        /// 每隔ConsumeInterval时间给出ConsumeInfos消耗的配置
        /// </summary>
        public partial class ConsumeInfo : DalmeTo.ISerialize, INotifyPropertyChanged
        {
            public void Deserialize(object obj, JObject jobj)
            {
                // The ConsumeInfos key is optional. Parsed pairs are appended to the current list,
                // which is not cleared first.
                if (jobj["ConsumeInfos"] != null)
                {
                    var jall = jobj["ConsumeInfos"] as JArray;
                    foreach (var item in jall)
                    {
                        var child = new CargoConsumePair();
                        // Each pair receives this ConsumeInfo as its owner object.
                        child.Deserialize(this, (JToken)item as JObject);
                        ConsumeInfos.Add(child);
                    }
                }

                // Unlike ConsumeInfos, this key is read without a null check.
                ConsumeInterval = jobj["ConsumeInterval"].ToObject<double>();
            }
            public JObject Serialize()
            {
                var obj = new JObject();

                var jall = new JArray();
                foreach (var item in ConsumeInfos)
                    jall.Add(item.Serialize());
                obj.Add("ConsumeInfos", jall);
                obj.Add("ConsumeInterval", ConsumeInterval);
                return obj;
            }

            /// <summary>
            /// New pair objects are created, so adding to or editing the clone's list leaves the
            /// source list unchanged.
            /// </summary>
            public ConsumeInfo Clone()
            {
                var inst = new ConsumeInfo();
                inst.ConsumeInterval = ConsumeInterval;
                foreach (var info in ConsumeInfos)
                {
                    var child = new CargoConsumePair();
                    child.CargoName = info.CargoName;
                    child.Quanlity = info.Quanlity;
                    child.GetArea = info.GetArea;
                    inst.ConsumeInfos.Add(child);
                }
                return inst;
            }

            public SmartArray<CargoConsumePair> ConsumeInfos { get; set; } = new();
            /// <summary>
            /// This default holds only until Deserialize or Clone assigns the interval.
            /// </summary>
            public double ConsumeInterval { get; set; } = 5.0;
        }
    }
    #endregion
}
