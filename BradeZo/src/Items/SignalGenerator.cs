/*
 * Models a signal-generator item that holds an ordered list of numbered signal slots. Each slot
 * has an on/off trigger and an animation of timed frames, and the slot count follows SignalCount.
 * Incoming states, given as a dictionary or a single index, update the first slot with a matching
 * Number, and NewSignalEvent is raised only when a value changes. The generator links to an AGV by
 * name and keeps that AGV's back-reference current. It registers with communication media as they
 * join or leave its Commus collection. Static tables, built when the type loads, list which
 * properties the editor shows and which are saved to file.
 */
using Newtonsoft.Json.Linq;
using BradeZo.Dispatch.PPT;
using BradeZo.Model;
using static BradeZo.Model.API;
using BradeZo.Model.Commu;
using static BradeZo.Model.Global;
using BradeZo.Model.Interface;
using BradeZo.Model.Simulator;
using BradeZo.PublicAPI;
using BradeZo.Viewer.View;
using BradeZo.Viewer.View.Controls;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace BradeZo.Items
{
    public class SignalGenerator : BaseItem, ISignalGenerator
    {      
        /// <summary>
        /// Raised by both SignalRecv overloads only when a matching slot's trigger actually
        /// changes, and before the new value is stored, so handlers still read the old state.
        /// </summary>
        public event ISignalGenerator.NewSignalEventHandler NewSignalEvent;
        /// <summary>
        /// One step of a signal animation: a trigger level plus the delay after the previous frame.
        /// Only Trigger and DelayWithPrev go into its JSON.
        /// </summary>
        public class SignalFrame : DalmeTo.ISerialize, IDisposable
        {
            public Newtonsoft.Json.Linq.JObject Serialize()
            {
                JObject jmain = new JObject();
                jmain.Add(new JProperty("Trigger", Trigger));
                jmain.Add(new JProperty("DelayWithPrev", DelayWithPrev));
                return jmain;
            }

            /// <summary>
            /// A null obj skips all reading. Otherwise obj becomes Parent (null if it is not a
            /// SignalFrameAnimation), and both "Trigger" and "DelayWithPrev" must be present for
            /// ToObject to be called on them.
            /// </summary>
            public void Deserialize(object obj, JObject jobj)
            {
                if (obj == null) return;
                Parent = obj as SignalFrameAnimation;
                Trigger = jobj["Trigger"].ToObject<bool>();
                DelayWithPrev = jobj["DelayWithPrev"].ToObject<double>();
            }

            public SignalFrameAnimation Parent { get; set; }

            public bool NotUse { get; set; } = true;

            public bool Trigger { get; set; }
            public double DelayWithPrev { get; set; } = 1;           //与前一段间隔
            public double DelayWithPrevCurrent { get; set; }          //动画的剩余时间

            /// <summary>
            /// Copies only Trigger and DelayWithPrev, so the copy gets Parent null, NotUse true and
            /// DelayWithPrevCurrent 0.
            /// </summary>
            public SignalFrame Clone()
            {
                SignalFrame answer = new SignalFrame();
                answer.Trigger = Trigger;
                answer.DelayWithPrev = DelayWithPrev;
                return answer;
            }

            public void Dispose()
            {

            }
        }
        //包含一系列的信号帧
        public class SignalFrameAnimation : DalmeTo.ISerialize, IDisposable
        {
            /// <summary>
            /// Writes frames in list order under "Frames". Deserialize reads them back in the same
            /// order, so the sequence of delays survives a round trip.
            /// </summary>
            public Newtonsoft.Json.Linq.JObject Serialize()
            {
                JObject jmain = new JObject();
                Newtonsoft.Json.Linq.JArray jarr = new Newtonsoft.Json.Linq.JArray();
                Frames.Foreach((frame) =>
                {
                    jarr.Add(frame.Serialize());
                });
                jmain.Add(new JProperty("Frames", jarr));
                return jmain;
            }

            /// <summary>
            /// Appends to the existing Frames list rather than replacing it, so frames already
            /// present are kept. A null obj skips the frames entirely. Each frame gets this
            /// animation as its parent.
            /// </summary>
            public void Deserialize(object obj, JObject jobj)
            {
                if (obj == null) return;
                Parent = obj as SignalType;
                if (jobj["Frames"] != null)
                {
                    Newtonsoft.Json.Linq.JArray jarr = jobj["Frames"] as Newtonsoft.Json.Linq.JArray;
                    foreach (Newtonsoft.Json.Linq.JToken jobjItem in jarr)
                    {
                        SignalFrame frameItem = new SignalFrame();
                        frameItem.Deserialize(this, jobjItem as JObject);
                        Frames.Add(frameItem);
                    }                   
                }                         
            }

            /// <summary>
            /// 所属的SignalType
            /// </summary>
            public SignalType Parent { get; set; }
            public SafeList<SignalFrame> Frames { get; set; } = new SafeList<SignalFrame>();

            /// <summary>
            /// Deep-copies the frame list: each frame is cloned, so editing the copy's frames
            /// leaves this animation untouched. Parent is shared, not copied.
            /// </summary>
            public SignalFrameAnimation Clone()
            {
                SignalFrameAnimation copy = new SignalFrameAnimation(Parent);
                Frames.Foreach((frame) =>
                {
                    SignalFrame frameCopy = frame.Clone();
                    copy.Frames.Add(frameCopy);
                });
                return copy;
            }

            /// <summary>
            /// Leaves Parent null until Deserialize or the caller sets it.
            /// </summary>
            public SignalFrameAnimation()
            {

            }

            public SignalFrameAnimation(SignalType parent)
            {
                this.Parent = parent;
            }

            public void Dispose()
            {
                Frames.Foreach((frame) =>
                {
                    frame.Dispose();
                });
            }
        }

        /// <summary>
        /// One numbered signal slot. Setting Number, Name or Trigger redraws the owning generator's
        /// view. The redraw is silently skipped while Parent or its View is null, such as on a
        /// SignalType created without a Parent.
        /// </summary>
        public class SignalType : ISignalType, DalmeTo.ISerialize
        {
            public SignalGenerator Parent { get; set; }

            public int Number
            {
                get
                {
                    return number;
                }
                set
                {
                    number = value;
                    Parent?.View?.SafeInvalidate();
                }
            }

            /// <summary>
            /// -1 is the number RefreshSignals gives new slots. Lookups in the indexer and
            /// SignalRecv go by Number, so such a slot only answers to index -1.
            /// </summary>
            private int number = -1;

            public string Name
            {
                get
                {
                    return name;
                }
                set
                {
                    name = value;
                    Parent?.View?.SafeInvalidate();
                }
            }
            private string name = "";

            public bool Trigger
            {
                get
                {
                    return trigger;
                }
                set
                {
                    trigger = value;
                    Parent?.View?.SafeInvalidate();
                }
            }
            private bool trigger = false;

            public SignalFrameAnimation Animation { get; set; }

            /// <summary>
            /// Every SignalType owns an animation from construction, which is why Serialize calls
            /// Animation.Serialize without a null check.
            /// </summary>
            public SignalType()
            {
                Animation = new SignalFrameAnimation(this);
            }

            /// <summary>
            /// Trigger is not written, so a deserialized signal starts with its trigger off.
            /// </summary>
            public JObject Serialize()
            {
                JObject jmain = new JObject();
                CommuHelper.JsonAdd(jmain, "Number", Number);
                CommuHelper.JsonAdd(jmain, "Name", Name);
                CommuHelper.JsonAdd(jmain, "Animation", Animation.Serialize());
                return jmain;
            }

            /// <summary>
            /// Requires the "Number" and "Name" keys. "Animation" is optional; when present, it
            /// replaces the default animation with a newly built one whose Parent is this signal.
            /// The obj argument is not read.
            /// </summary>
            public void Deserialize(object obj,JObject jobj)
            {              
                Number = jobj["Number"].ToObject<int>();
                Name = jobj["Name"].ToString();
                if(jobj["Animation"]!=null)
                {
                    SignalFrameAnimation animation = new SignalFrameAnimation(this);
                    animation.Deserialize(this, jobj["Animation"]  as JObject);
                    Animation = animation;
                }               
            }            
        }

        public interface ISignalType
        {
            int Number { get; set; }
            string Name { get; set; }
            bool Trigger { get; set; }
        }

        /// <summary>
        /// Slots drawn by the view, with their count kept equal to SignalCount by RefreshSignals.
        /// Numbers need not be unique, because lookups take the first match.
        /// </summary>
        public SafeListObserverable<SignalType> Signals { get; set; } = new SafeListObserverable<SignalType>();

        /// <summary>
        /// Four slots by default; every constructor creates them through Init.
        /// </summary>
        private int signalCount = 4;
        public bool Fold { get; set; } = false;
        /// <summary>
        /// Cached AGV for relationAgv. RelationAgvObj fills it lazily, and the RelationAgv setter
        /// refreshes it.
        /// </summary>
        private IAgv relationAgvObj = null;

        /// <summary>
        /// The last AGV name applied, kept so the setter can clear the old AGV's back-reference
        /// when the name changes.
        /// </summary>
        private string relationAgvPrev = "";
        private string relationAgv = "";

        public List<string> QuickSignals { get; set; } = new List<string>();
        /// <summary>
        /// SIGNALType objects matching QuickSignals by name, set by the selector button. It is not
        /// among the saved properties, so only the names in QuickSignals persist.
        /// </summary>
        internal List<SIGNALType> QuickSignalsConv { get; set; } = new List<SIGNALType>();
        public void Test()
        {
            
        }

        /// <summary>
        /// Each constructor builds the view before Init, because Init calls RefreshSignals, which
        /// ends by invalidating View.
        /// </summary>
        public SignalGenerator()
        {
            View = new SignalGeneratorView();
            View.Model = this;
            Init();
        }

        public SignalGenerator(Point pos)
        {
            View = new SignalGeneratorView(pos);
            View.Model = this;
            Init();
        }

        public SignalGenerator(double x, double y)
        {
            View = new SignalGeneratorView(new Point(x, y));
            View.Model = this;
            Init();
        }

        /// <summary>
        /// Gives the AGV named by RelationAgv this generator as its RelationSignalGenerator, or
        /// does nothing if no AGV matches. If no AGV of that name existed when RelationAgv was set,
        /// this is where the link gets made.
        /// </summary>
        public override void AllLoaded()
        {
            IAgv agv = API.GetAgv(RelationAgv);
            if (agv != null)
            {
                agv.RelationSignalGenerator = this;
            }
        }

        public override void Init()
        {
            RefreshSignals(signalCount);
        }

        public string Name { get; set; }

        /// <summary>
        /// Does not read jobj. It re-links every signal's Parent to this generator, which
        /// SignalType.Deserialize leaves unset, so later changes to a signal redraw this view.
        /// Returns this.
        /// </summary>
        public override IItem DeserializeItem(object obj, JObject jobj)
        {
            Signals.Foreach((signal) =>
            {
                signal.Parent = this;
            });
            return this;
        }

        /// <summary>
        /// Negative values are ignored. Otherwise Signals is resized before the count is stored;
        /// for example, 4 to 6 appends two placeholder slots, and 6 to 3 drops the last three.
        /// </summary>
        public int SignalCount
        {
            get
            {
                return signalCount;
            }
            set
            {
                if (value < 0) return;
                RefreshSignals(value);
                signalCount = value;
            }
        }

        /// <summary>
        /// Looks the AGV up on first read when a name is set. A failed lookup leaves the cache
        /// null, so each later read tries again.
        /// </summary>
        public IAgv RelationAgvObj
        {
            get
            {
                if (relationAgvObj == null && !string.IsNullOrEmpty(relationAgv)) relationAgvObj = API.GetAgv(relationAgv);
                return relationAgvObj;
            }
        }

        /// <summary>
        /// Always stores the name and re-resolves the cache. Only when the name differs from the
        /// previous one does it move the back-reference, clearing the old AGV's
        /// RelationSignalGenerator and setting the new one's to this. Setting "" detaches the
        /// generator from the previous AGV.
        /// </summary>
        public string RelationAgv
        {
            get
            {
                return relationAgv;
            }
            set
            {
                relationAgv = value;
                if (relationAgvPrev != relationAgv)
                {
                    IAgv prev = API.GetAgv(relationAgvPrev);
                    IAgv now = API.GetAgv(relationAgv);
                    if (prev != null) prev.RelationSignalGenerator = null;
                    if (now != null) now.RelationSignalGenerator = this;
                }
                relationAgvObj = API.GetAgv(relationAgv);
                relationAgvPrev = relationAgv;
            }
        }

        /// <summary>
        /// 修正信号的数量
        /// </summary>
        public void RefreshSignals(int currentCount)
        {
            // Adds or removes only at the end, so existing slots keep their settings. New slots
            // get a placeholder name, Number -1 and trigger off. A count of 0 removes every slot.
            if (currentCount > Signals.Count)
            {
                int appendCount = currentCount - Signals.Count;
                for (int i = 0; i < appendCount; i++)
                {
                    Signals.Add(new SignalType()
                    {
                        Parent = this,
                        Name = "未设置",
                        Number = -1,
                        Trigger = false
                    });
                }
            }
            else if (currentCount < Signals.Count)
            {
                int removeCount = Signals.Count - currentCount;
                for (int i = 0; i < removeCount; i++)
                {
                    // LastOrDefault is null for an empty list or a null entry, and the check keeps
                    // Remove from being called with null.
                    if (Signals.LastOrDefault() != null) Signals.Remove(Signals.LastOrDefault());
                }
            }
            View.SafeInvalidate();
        }

        /// <summary>
        /// Looks up by signal Number, not list position. It returns the Trigger of the first slot
        /// whose Number equals idx, or false if none matches. For slots numbered 5 and 7, this[7]
        /// reads the second slot and this[0] is false.
        /// </summary>
        public bool this[int idx]
        {
            get
            {
                SignalType find = Signals.Where((x) => { return x.Number == idx; }).FirstOrDefault();
                if (find == null) return false;
                return find.Trigger;
            }
        }

        /// <summary>
        /// Applies each Number-to-state pair to the first matching slot and skips unknown numbers.
        /// The event fires once per changed entry, and the view is redrawn once after all pairs are
        /// applied.
        /// </summary>
        public void SignalRecv(Dictionary<int, bool> trigger)
        {
            foreach (var kv in trigger)
            {
                SignalType find = Signals.Where((x) => { return x.Number == kv.Key; }).FirstOrDefault();
                if (find != null)
                {
                    if (find.Trigger != kv.Value) NewSignalEvent?.Invoke(this, new NewSignalEventArgs(kv.Key, kv.Value));
                    find.Trigger = kv.Value;
                }
            }
            View.SafeInvalidate();
        }

        /// <summary>
        /// Single-entry form of the dictionary overload with the same rules. The view is redrawn
        /// even when no slot matches.
        /// </summary>
        public void SignalRecv(int index, bool trigger)
        {
            SignalType find = Signals.Where((x) => { return x.Number == index; }).FirstOrDefault();
            if (find != null)
            {
                if (find.Trigger != trigger) NewSignalEvent?.Invoke(this, new NewSignalEventArgs(index, trigger));
                find.Trigger = trigger;
            }
            View.SafeInvalidate();
        }

        /// <summary>
        /// Created when the simulator starts and disposed and cleared when it stops, so it is null
        /// while the simulator is not running.
        /// </summary>
        public SignalGeneratorVirtual SignalGeneratorVirtual { get; set; }
        public override void StartSimulator()
        {
            // An existing instance is reused if start is called twice without a stop.
            if (SignalGeneratorVirtual == null) SignalGeneratorVirtual = new SignalGeneratorVirtual(this);
            base.StartSimulator();
        }
        public override void StopSimulator()
        {
            SignalGeneratorVirtual?.Dispose();
            SignalGeneratorVirtual = null;
            base.StopSimulator();
        }
        public bool AsQuickSignalsViewer { get; set; }

        /// <summary>
        /// For each medium added to Commus, fetches the event map for SignalGenerator on that
        /// medium and registers this item with it; removed media are unregistered the same way.
        /// Media without a map are skipped. Registration errors are traced with their stack trace,
        /// while unregistration errors are swallowed so the remaining removed media are still
        /// processed.
        /// </summary>
        protected override void Commus_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e != null && e.NewItems != null)
            {
                foreach (var item in e.NewItems)
                {
                    if (item is ICommuMedia commu)
                    {
                        try
                        {
                            var cfgOfInfo = CommuHelper.GetEventMap<SignalGenerator>(commu);
                            if (cfgOfInfo == null) continue;
                            cfgOfInfo.InnerRegister(this);
                        }
                        catch (Exception exc)
                        {
                            Tools.trace(exc.Message + "\r\n" + exc.StackTrace, 0);
                        }
                    }
                }
            }
            if (e != null && e.OldItems != null)
            {
                foreach (var item in e.OldItems)
                {
                    if (item is ICommuMedia commu)
                    {
                        try
                        {
                            var cfgOfInfo = CommuHelper.GetEventMap<SignalGenerator>(commu);
                            if (cfgOfInfo == null) continue;
                            cfgOfInfo.InnerUnRegister(this);
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the editor's property list: base item properties first, then name, signal count,
        /// quick-viewer flag, related AGV and the quick-signal selector. Each label goes through
        /// CoreHelper.Map.
        /// </summary>
        public static Dictionary<string, PropertyDetail> addPropertyDetail(PropertyDetailCollection collection)
        {
            BaseItem.addPropertyDetail(collection);
            PropertyDetail pd;
            pd = collection.PropertyAdd<SignalGenerator, string>((c) => c.Name, CoreHelper.Map("名称"), BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);

            pd = collection.PropertyAdd<SignalGenerator, int>((c) => c.SignalCount, CoreHelper.Map("信号数量"), BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);

            pd = collection.PropertyAdd<SignalGenerator, bool>((c) => c.AsQuickSignalsViewer, CoreHelper.Map("作为快速信号浏览器"), BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);
            pd = collection.PropertyAdd<SignalGenerator, string>((c) => c.RelationAgv, CoreHelper.Map("关联到Agv"), BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.ComboBox);
            pd.ComboBoxValueType = BradeZo.Dispatch.PPT.PropertyDetail.ComboBoxValueTypeEnum.String;
            // Runs when the combo box binds. It lists every AGV name with an empty entry first, so
            // the relation can be cleared.
            pd.ComboListBindingAction = (agv, pd) =>
            {
                if (pd == null) return;
                List<string> sel = Global.Instance.Agvs.Select(x => x.Name).ToList();
                sel.Insert(0, "");
                pd.ComboList = sel;
            };

            pd = collection.PropertyAdd<SignalGenerator, List<string>>((c) => c.QuickSignals, CoreHelper.Map("信号选择器"), BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            pd.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.Button);
            // Opens the selector preselected with the SIGNALs whose names are in QuickSignals,
            // dropping names that have no matching signal. After the dialog returns, both the name
            // list and the object list are rebuilt from the form's selection.
            pd.ButtonFunc = (obj, pd) =>
            {
                SignalGenerator sg = obj as SignalGenerator;
                SIGNALSelectFrm frm = new SIGNALSelectFrm();
                frm.Selectted = sg.QuickSignals.Where(x => API.SIGNALs.Where(y => y.Name == x).Any()).Select(x => API.SIGNALs.Where(y => y.Name == x).FirstOrDefault()).ToList();
                frm.ShowDialog();
                sg.QuickSignals = frm.Selectted.Select(x => x.Name).ToList();
                sg.QuickSignalsConv = frm.Selectted.Select(x => x).ToList();
            };
            return collection.Map;
        }

        /// <summary>
        /// Lists the properties written to file, after those of the base item. Signals is saved as
        /// a whole list, and quick signals are saved by name only.
        /// </summary>
        public static Dictionary<string, SavePropertyDetail> addSavePropertyDetail(SavePropertyDetailCollection collection)
        {
            BaseItem.addSavePropertyDetail(collection);
            var pd = collection.PropertyAdd<SignalGenerator, string>
                (
                    (x) => x.Name,
                    "名称",
                    SavePropertyDetail.SerializeModeEnum.FileSystem
                );
            var pdSignalCount = collection.PropertyAdd<SignalGenerator, int>
            (
                (x) => x.SignalCount,
                "信号数量",
                SavePropertyDetail.SerializeModeEnum.FileSystem
            );

            var pdSignalType = collection.PropertyAdd<SignalGenerator, SafeListObserverable<SignalType>>
            (
                (x) => x.Signals,
                "信号",
                SavePropertyDetail.SerializeModeEnum.FileSystem
            );

            var pdAsQuick = collection.PropertyAdd<SignalGenerator, bool>
            (
                (x) => x.AsQuickSignalsViewer,
                "AsQuickSignalsViewer",
                SavePropertyDetail.SerializeModeEnum.FileSystem
            );

            var pdQuickSignals = collection.PropertyAdd<SignalGenerator, List<string>>
            (
                (x) => x.QuickSignals,
                "QuickSignals",
                SavePropertyDetail.SerializeModeEnum.FileSystem
            );
            var pdRelationAgv = collection.PropertyAdd<SignalGenerator, string>
            (
                (x) => x.RelationAgv,
                "RelationAgv",
                SavePropertyDetail.SerializeModeEnum.FileSystem
            );
            var pdFold = collection.PropertyAdd<SignalGenerator, bool>
            (
                (x) => x.Fold,
                "Fold",
                SavePropertyDetail.SerializeModeEnum.FileSystem
            );

            return collection.Map;
        }

        public static List<PropertyInfo> PropertiesInfo { get; set; } = Global.GetCopiableProperties(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType, false);//MethodBase.GetCurrentMethod提供的是当前的方法,而DeclaringType指的是当前类型,这里两个括号！
        public static PropertyDetailCollection PropertyShow { get; set; } = new PropertyDetailCollection(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
        /// <summary>
        /// Static initializers run in declaration order, so PropertyShow and PropertySave must stay
        /// above the fields that pass them to addPropertyDetail and addSavePropertyDetail, or those
        /// calls receive null.
        /// </summary>
        public static Dictionary<string, PropertyDetail> PropertyDetail { get; set; } = addPropertyDetail(PropertyShow);
        public static SavePropertyDetailCollection PropertySave { get; set; } = new SavePropertyDetailCollection(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
        public static Dictionary<string, SavePropertyDetail> PropertySaveDetail { get; set; } = addSavePropertyDetail(PropertySave);
    }
}
