/*
 * Serializable base for map items, plus a network record. Item pairs runtime-only Guid and object
 * links with string copies that protobuf-net and Json.NET write. It registers StationStruct,
 * AgvStruct and PathStruct as protobuf subtypes, so a base-typed field keeps its concrete type.
 * Each Item builds its own LetterBox and handles its new-letter event through a virtual method.
 */
using ProtoBuf;
using System;
using System.Windows;
using System.Threading.Tasks;
using System.Numerics;

using Newtonsoft.Json;

namespace DalmeTo
{
    //================================Item=================================//
    [ProtoContract, JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    [ProtoInclude(10, typeof(StationStruct))]
    [ProtoInclude(50, typeof(AgvStruct))]
    [ProtoInclude(100, typeof(PathStruct))]
    public class Item : IItem, ITrans
    {
        public Guid ID { get; set; }

        public INetwork Network { get; set; }


        public Guid NetworkGUID { get; set; }

        //--------------------------
        public ILetterBox LetterBox { get; set; }
//=====================================================

        public Item()
        {
            // The LetterBox is given this item as owner and subscribed before any subclass
            // constructor body runs, so an override of LetterBox_NewLetterEvent is called without
            // extra wiring.
            LetterBox = new LetterBox(this);
            LetterBox.NewLetterEvent += LetterBox_NewLetterEvent;
        }

        /// <summary>
        /// Runs for each NewLetterEvent from this item's LetterBox; the base does nothing and
        /// completes at once.
        /// </summary>
        public virtual async Task LetterBox_NewLetterEvent(object sender, NewLetterEventArgs e)
        {

        }


//-------------------------------------------------------------------------


        [ProtoMember(500), JsonProperty]
        public string IDStr { get; set; }

        [ProtoMember(501), JsonProperty]
        public string NetworkGUIDStr { get; set; }

        [ProtoMember(502), JsonProperty]
        public virtual double Width { get; set; }

        [ProtoMember(503), JsonProperty]
        public virtual double Length { get; set; }

        /// <summary>
        /// Height has only a setter, and it writes Length. A JSON value named Height is therefore
        /// read into Length, and nothing is written back under that name.
        /// </summary>
        [JsonProperty]
        public virtual double Height
        {
            set
            {
                Length = value;
            }   
        }

        public SmartArray<IControlArea> ControlAreas { get; set; } = new SmartArray<IControlArea>();

        public event GetPropertiesAsyncEventHandler GetPropertiesAsyncEvent;
        public string InvokeGetProperty(string message)
        {
            // Returns null when nothing is subscribed; with several handlers the multicast call
            // returns only the last handler's string.
            return GetPropertiesAsyncEvent?.Invoke(this, new GetPropertiesAsyncEventArgs(message));
        }

        public virtual void PropertiesChanged()
        {

        }

//-------------------------------------------------------------------------

        public virtual void Dispose()
        {
        }
    }

    [ProtoContract, JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class Network : INetwork
    {
        public Guid ID { get; set; }

        [ProtoMember(1), JsonProperty]
        public string IDStr { get; set; }

        [JsonProperty]
        public string WareHouseFloorNumber { get; set; }

        public Network()
        {
        }
    }
}
