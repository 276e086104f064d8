/*
 * Base restriction that carries a name, enable and global flags and a mode, saves them to JSON or
 * protobuf, and asks event subscribers to judge a routing step. Serialize writes the runtime
 * type's full name plus the four settings, and Deserialize reads those settings back. Both are
 * virtual, so a subclass can add its own fields. Name, Enable and Global raise PropertyChanged on
 * every set.
 */
using Newtonsoft.Json.Linq;
using ProtoBuf;
using CommonStruct;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace DalmeTo
{
    [ProtoContract]
    public class Restriction : IRestriction, INotifyPropertyChanged
    {
        public event TestRoutingEventHandler TestRoutingEvent;
        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        public bool TestRoutingEventConnectted() => TestRoutingEvent != null;

        public bool? OnTestRouting(string sourceMark, string destMark, string prevMark, string curMark, string prevPath, string curPath, IAgv agv, double angle)
        {
            // With no subscriber the result is null rather than false, so callers can tell "nobody
            // asked" from "refused".
            return TestRoutingEvent?.Invoke(this, new TestRoutingEventArgs { SourceMark = sourceMark, DestMark = destMark, PrevMark = prevMark, CurMark = curMark, PrevPath = prevPath, CurPath = curPath, Agv = agv, AgvAngle = angle });
        }

        public virtual JObject Serialize()
        {
            var j = new JObject();

            // The name comes from GetType(), so a subclass records its own type, not Restriction.
            j.Add(new JProperty("Type", Type.FullName));
            j.Add(new JProperty("Name", Name));
            j.Add(new JProperty("Enable", Enable));
            j.Add(new JProperty("Global", Global));
            // Mode is stored as its integer value and cast back in Deserialize, so reordering the
            // enum members changes what saved data means.
            j.Add(new JProperty("Mode", (int)Mode));
            return j;
        }

        public virtual void Deserialize(object obj, JObject jobj)
        {
            // A key missing from jobj is skipped, and that property keeps its current value, such
            // as Enable staying true.
            if (jobj["Name"] != null) Name = jobj["Name"].ToString();
            if (jobj["Enable"] != null) Enable = jobj["Enable"].ToObject<bool>();
            if (jobj["Global"] != null) Global = jobj["Global"].ToObject<bool>();
            if (jobj["Mode"] != null) Mode = (RestrictionModeType)jobj["Mode"].ToObject<int>();
        }

        public ICanRestrictionDevive Owner { get; set; }

        /// <summary>
        /// ProtoMember numbers 1 to 5 fix the protobuf field layout, so changing one makes earlier
        /// saved data read into the wrong property.
        /// </summary>
        [ProtoMember(1)]
        public string ID { get; set; }

        public Type Type => GetType();

        private string name = "未命名";
        [ProtoMember(2)]
        public string Name
        {
            get => name;
            set
            {
                name = value;
                // CallerMemberName supplies "Name" as the changed property name.
                OnPropertyChanged();
            }
        }

        private bool enable = true;
        [ProtoMember(3)]
        public bool Enable
        {
            get => enable;
            set
            {
                enable = value;
                OnPropertyChanged();
            }
        }

        private bool global = true;
        [ProtoMember(4)]
        public bool Global
        {
            get => global;
            set
            {
                global = value;
                OnPropertyChanged();
            }
        }


        public virtual string TypeNameShow { get; }


        public virtual bool Union { get; set; }


        [ProtoMember(5)]
        public virtual RestrictionModeType Mode { get; set; } = RestrictionModeType.AffectBothIngoingAndOutgoing;
        /// <summary>
        /// This one static map is shared by every instance and subclass, keyed by string.
        /// </summary>
        public static Dictionary<string, Type> TypeMapping = new Dictionary<string, Type>();
    }
}
