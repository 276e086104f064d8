/*
 * Saves, restores and evaluates small images attached around a parent drawing, each bound to a
 * value on that drawing or on its Model. AttachToyCollection writes each bound toy's runtime type,
 * angles and BindingInfo to JSON. On load it recreates the toy by reflection and sets Parent
 * before BindingInfo resolves the bound property against that parent. ToyCheck reads the bound
 * value and either picks an image from ToyInfo.ImgsSort in proportion to the value (Value mode) or
 * selects the first matching BindingPair, whose frames Animation then steps through by elapsed
 * time. Derived toys centre themselves on a point on a circle around the parent's KeyPoint and
 * draw CurrentImg or their static Info.Img.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BradeZo.Viewer;
using BradeZo.Viewer.View.Toys;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace BradeZo.Viewer.View.Toys
{
    /// <summary>
    /// 附加图元集合
    /// </summary>
    public class AttachToyCollection : ISerialize
    {
        /// <summary>
        /// 挂件
        /// </summary>
        public Model.Navigation.RouteHelper.SmartArray<IAttachToy> AttachToys { get; set; } = new Model.Navigation.RouteHelper.SmartArray<IAttachToy>();

        /// <summary>
        /// 序列化
        /// </summary>
        /// <returns></returns>
        public Newtonsoft.Json.Linq.JObject Serialize()
        {
            JObject jobj = new JObject();

            JArray jarr = new JArray();

            // Only toys whose BindingInfo and bound Object are both set are written, so an unbound
            // toy is dropped on save. This filter also matters because BindingInfo.Serialize calls
            // Object.GetType() and would throw on a null Object.
            AttachToys.Foreach((IAttachToy toy) =>
            {
                if (toy.BindingInfo != null
                    && toy.BindingInfo.Object != null)
                {
                    JObject jele = new JObject();
                    // The full type name is what Deserialize passes to Type.GetType to recreate
                    // the toy, so renaming or moving a toy class breaks loading of saved files.
                    jele.Add(new JProperty("Type", toy.GetType().FullName));

                    jele.Add(new JProperty("Radian", toy.Radian));

                    jele.Add(new JProperty("ParentRadian", toy.ParentRadian));

                    jele.Add(new JProperty("ParentDistance", toy.ParentDistance));

                    jele.Add(new JProperty("BindingInfo", toy.BindingInfo.Serialize()));

                    jarr.Add(jele);
                }
            });

            jobj.Add(new JProperty("AttachToyCollection", jarr));
            return jobj;
        }

        /// <summary>
        /// 反序列化
        /// </summary>
        /// <param name="jobj"></param>
        public void Deserialize(object obj, JObject jobj)
        {
            // If obj isn't an ISDrawing, parent becomes null. The toys are still created, but
            // their bindings can't resolve an Object.
            if (obj == null) return;
            ISDrawing parent = obj as ISDrawing;

            if (jobj["AttachToyCollection"] != null)
            {
                JArray jarr = jobj["AttachToyCollection"] as JArray;
                foreach (var jele in jarr)
                {
                    string full_type = jele["Type"].ToString();

                    // Type.GetType with a name that isn't assembly-qualified only searches the
                    // calling assembly and the core library. Entries it can't resolve, abstract
                    // types and types that don't implement IAttachToy are skipped without error.
                    Type type = Type.GetType(full_type);

                    if (type == null
                        || type.IsAbstract
                        || !typeof(IAttachToy).IsAssignableFrom(type))
                        continue;

                    // Activator.CreateInstance needs a public parameterless constructor on the toy
                    // type.
                    IAttachToy toy = Activator.CreateInstance(type) as IAttachToy;

                    // Parent must be assigned before the BindingInfo is deserialized at the steps
                    // below, because BindingInfo.Deserialize resolves the bound object from
                    // toy.Parent and toy.Parent.Model.
                    toy.Parent = parent;

                    toy.Radian = jele["Radian"].ToObject<double>();

                    toy.ParentRadian = jele["ParentRadian"].ToObject<double>();

                    toy.ParentDistance = jele["ParentDistance"].ToObject<double>();

                    // Without a "BindingInfo" entry the toy keeps the default BindingInfo created
                    // by its own initializer.
                    if (jele["BindingInfo"] != null)
                    {
                        BindingInfo binding = new BindingInfo();

                        binding.Deserialize(toy, (JObject)jele["BindingInfo"]);

                        toy.BindingInfo = binding;
                    }

                    AttachToys.Add(toy);
                }
            }
        }
    }

    /// <summary>
    /// 图元可选择的类型
    /// </summary>
    public class ToyInfo
    {
        private string showName = "";
        /// <summary>
        /// 显示名称
        /// </summary>
        public string ShowName
        {
            // Lazily maps Name through CoreHelper.Map on the first read and caches the result. The
            // empty string means "not yet mapped", so assigning "" makes the next read map Name
            // again.
            get
            {
                if (showName == "")
                    showName = CoreHelper.Map(Name);
                return showName;
            }
            set { showName = value; }
        }

        private string showDescription = "";
        /// <summary>
        /// 显示说明
        /// </summary>
        public string ShowDescription
        {
            // Same lazy caching as ShowName, applied to Description.
            get
            {
                if (showDescription == "")
                    showDescription = CoreHelper.Map(Description);
                return showDescription;
            }
            set { showDescription = value; }
        }

        /// <summary>
        /// 是否可用
        /// </summary>
        public bool Enable { get; set; } = false;

        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; } = CoreHelper.Map("未定义");

        /// <summary>
        /// 说明
        /// </summary>
        public string Description { get; set; } = "";

        /// <summary>
        /// 图元类
        /// </summary>
        public Type Type { get; set; }

        /// <summary>
        /// 图元类用于显示的图片
        /// </summary>
        public string Img { get; set; } = "";

        /// <summary>
        /// 指定范围颜色图片
        /// </summary>
        public Dictionary<double, string> ImgsSort { get; set; } = new Dictionary<double, string>();

        /// <summary>
        /// 创建图标
        /// </summary>
        public string Icon { get; set; } = "";

        /// <summary>
        /// 图标大小
        /// </summary>
        public double IconSize { get; set; } = 13;

        /// <summary>
        /// 允许放置在哪些元素中
        /// </summary>
        public List<Type> AllowTypes { get; set; } = new List<Type>();
    }

    /// <summary>
    /// Describes what an attached toy is bound to: a target Object plus either a reflected property
    /// (PInfo) or a global property (GInfo). It also holds how the value maps to images or
    /// animations, by proportional range in Value mode or by matching BindingPairs in KVPair mode.
    /// </summary>
    public class BindingInfo : ISerialize
    {
        /// <summary>
        /// Mode is saved as its underlying integer (Value = 0, KVPair = 1) and read back with
        /// ToObject, so reordering these members changes how existing files load.
        /// </summary>
        public enum BindingMode
        {
            Value,
            KVPair
        }

        /// <summary>
        /// 序列化
        /// </summary>
        /// <returns></returns>
        public Newtonsoft.Json.Linq.JObject Serialize()
        {
            // Requires ToyInfo and Object to be non-null. Only the short type name of Object is
            // saved, and Deserialize matches it against the parent's or the parent Model's type
            // name.
            JObject jobj = new JObject();
            // The "ToyInfo" name is written for reference only; Deserialize ignores it and instead
            // takes the static Info of the toy's own class.
            jobj.Add(new JProperty("ToyInfo", ToyInfo.Name));
            jobj.Add(new JProperty("PropertyName", PropertyName));
            jobj.Add(new JProperty("ObjectType", Object.GetType().Name));
            // GInfoName is written only for global-property bindings. Its presence is what makes
            // Deserialize use a global-property lookup instead of reflecting PropertyName.
            if (GInfo != null)
                jobj.Add(new JProperty("GInfoName", GInfo.Name));
            jobj.Add(new JProperty("Mode", Mode));
            jobj.Add(new JProperty("MaxValue", MaxValue));
            jobj.Add(new JProperty("MinValue", MinValue));

            JArray jarr_pair = new JArray();

            Pairs.Foreach((pair) =>
            {
                jarr_pair.Add(pair.Serialize());
            });

            jobj.Add(new JProperty("Pairs", jarr_pair));
            return jobj;
        }

        /// <summary>
        /// 反序列化
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="jobj"></param>
        public void Deserialize(object obj, JObject jobj)
        {
            if (obj == null) return;
            // obj is expected to be the IAttachToy that owns this binding, with Parent already
            // assigned by the caller.
            IAttachToy toy = obj as IAttachToy;

            // Finds the static Info property on the toy's runtime type. getValue(null) works only
            // because the property is static; derived toys hide the base Info with their own "new
            // static" declaration.
            var info = toy.GetType().GetProperty("Info", System.Reflection.BindingFlags.Static
                                                         | System.Reflection.BindingFlags.Instance
                                                         | System.Reflection.BindingFlags.NonPublic
                                                         | System.Reflection.BindingFlags.Public);
            if (info != null)
                ToyInfo = info.GetValue(null) as ToyInfo;

            PropertyName = jobj["PropertyName"].ToObject<string>();

            if (toy.Parent != null)
            {
                string object_type = jobj["ObjectType"].ToString();

                // The binding target is resolved in two places: first the parent drawing itself,
                // then its Model. The saved ObjectType name decides which one. If neither name
                // matches, Object, PInfo and GInfo stay null and ToyCheck does nothing for this
                // toy.
                if (toy.Parent.GetType().Name == object_type)
                {
                    if (jobj["GInfoName"] != null && toy.Parent is Modules.Property.IGlobalPropertyOwner)
                    {
                        string ginfo_name = jobj["GInfoName"].ToString();
                        Object = toy.Parent;
                        // Object is set even when Exist finds no global property, in which case
                        // GInfo may be null and ToyCheck reads no value.
                        GInfo = Modules.Property.GlobalPropertyHelper.Exist(toy.Parent.GetType(), ginfo_name);
                    }
                    else
                    {
                        // For a plain property, Object is set only when a public property named
                        // PropertyName exists on the target type.
                        var pinfo = toy.Parent.GetType().GetProperty(PropertyName);
                        if (pinfo != null)
                        {
                            Object = toy.Parent;
                            PInfo = pinfo;
                        }
                    }
                }
                else if (toy.Parent.Model.GetType().Name == object_type)
                {
                    if (jobj["GInfoName"] != null && toy.Parent.Model != null)
                    {
                        string ginfo_name = jobj["GInfoName"].ToString();
                        Object = toy.Parent.Model;
                        GInfo = Modules.Property.GlobalPropertyHelper.Exist(toy.Parent.Model.GetType(), ginfo_name);
                    }
                    else
                    {
                        var pinfo = toy.Parent.Model.GetType().GetProperty(PropertyName);
                        if (pinfo != null)
                        {
                            Object = toy.Parent.Model;
                            PInfo = pinfo;
                        }
                    }
                }
            }

            // These keys are read unconditionally, so a saved binding missing Mode, MaxValue or
            // MinValue throws here.
            Mode = jobj["Mode"].ToObject<BindingMode>();
            MaxValue = jobj["MaxValue"].ToObject<double>();
            MinValue = jobj["MinValue"].ToObject<double>();

            if (jobj["Pairs"] != null)
            {
                JArray jarr = jobj["Pairs"] as JArray;

                foreach (var jele in jarr)
                {
                    BindingPair pair = new BindingPair();
                    // Parent has to be set before pair.Deserialize, because
                    // BindingFrameAnimation.Deserialize copies pair.Parent into its own Parent.
                    pair.Parent = this;
                    pair.Deserialize(this, (JObject)jele);
                    Pairs.Add(pair);
                }
            }
        }

        /// <summary>
        /// Supplies ImgsSort for ToyCheck. It is filled from the toy class's static Info on load
        /// and shared by reference when cloned.
        /// </summary>
        public ToyInfo ToyInfo { get; set; }

        /// <summary>
        /// 绑定对象
        /// </summary>
        public object Object { get; set; }

        /// <summary>
        /// 绑定对象属性名称
        /// </summary>
        public string PropertyName { get; set; }

        /// <summary>
        /// 绑定属性info
        /// </summary>
        public System.Reflection.PropertyInfo PInfo { get; set; }

        /// <summary>
        /// 绑定全局属性
        /// </summary>
        public Modules.Property.IGlobalProperty GInfo { get; set; }

        /// <summary>
        /// 绑定模式
        /// </summary>
        public BindingMode Mode { get; set; } = BindingMode.Value;

        /// <summary>
        /// 绑定最小值 (Mode==BindingMode.Value)
        /// </summary>
        public double MinValue { get; set; } = 0;

        /// <summary>
        /// 绑定最大值 (Mode==BindingMode.Value)
        /// </summary>
        public double MaxValue { get; set; } = 24;

        /// <summary>
        /// 绑定的多关系
        /// </summary>
        public Model.Global.SafeListObserverable<BindingPair> Pairs { get; set; } = new Model.Global.SafeListObserverable<BindingPair>();

        /// <summary>
        /// The condition a BindingPair tests. A non-null Value means match by equality; otherwise a
        /// Min/Max pair means match by inclusive numeric range. Type records the runtime type used
        /// to convert the saved strings back.
        /// </summary>
        public class BindingValue : ISerialize
        {
            public Newtonsoft.Json.Linq.JObject Serialize()
            {
                var jobj = new Newtonsoft.Json.Linq.JObject();
                jobj.Add(new JProperty("Value", Value));
                jobj.Add(new JProperty("MinValue", MinValue));
                jobj.Add(new JProperty("MaxValue", MaxValue));
                // Type is dereferenced unconditionally, so a BindingValue must have Type set
                // before it is serialized.
                jobj.Add(new JProperty("Type", Type.FullName));
                return jobj;
            }

            public void Deserialize(object obj, Newtonsoft.Json.Linq.JObject jobj)
            {
                if (obj == null) return;
                BindingPair parent = obj as BindingPair;

                Type = Type.GetType(jobj["Type"].ToString());

                // Each value is read as a string and converted to Type with Convert.ChangeType. A
                // JSON null leaves the member null, which is how ToyCheck tells value matches from
                // range matches.
                if (jobj["Value"].ToObject<string>() != null)
                    Value = Convert.ChangeType(jobj["Value"].ToObject<string>(), Type);

                if (jobj["MinValue"].ToObject<string>() != null)
                    MinValue = Convert.ChangeType(jobj["MinValue"].ToObject<string>(), Type);

                if (jobj["MaxValue"].ToObject<string>() != null)
                    MaxValue = Convert.ChangeType(jobj["MaxValue"].ToObject<string>(), Type);
            }

            public object Value { get; set; }

            public object MinValue { get; set; }

            public object MaxValue { get; set; }

            public Type Type { get; set; }

            /// <summary>
            /// Shallow copy. The object values and the Type reference are shared with the original.
            /// </summary>
            public BindingValue Clone()
            {
                BindingValue clon = new BindingValue();
                clon.Value = Value;
                clon.MinValue = MinValue;
                clon.MaxValue = MaxValue;
                clon.Type = Type;
                return clon;
            }
        }

        /// <summary>
        /// One animation frame. Animation uses Img as the image to show and DelayWithPrev as the
        /// number of seconds that must pass after the previous frame before this one is shown.
        /// </summary>
        public class BindingFrame : ISerialize
        {
            public Newtonsoft.Json.Linq.JObject Serialize()
            {
                var jobj = new Newtonsoft.Json.Linq.JObject();
                jobj.Add(new JProperty("Img", Img));
                jobj.Add(new JProperty("Radian", Radian));
                jobj.Add(new JProperty("SizeRatio", SizeRatio));
                jobj.Add(new JProperty("DelayWithPrev", DelayWithPrev));

                return jobj;
            }

            public void Deserialize(object obj, Newtonsoft.Json.Linq.JObject jobj)
            {
                if (obj == null) return;
                BindingFrameAnimation parent = obj as BindingFrameAnimation;

                Img = jobj["Img"].ToObject<string>();
                Radian = jobj["Radian"].ToObject<double>();
                SizeRatio = jobj["SizeRatio"].ToObject<double>();
                DelayWithPrev = jobj["DelayWithPrev"].ToObject<double>();
            }

            public string Img { get; set; }

            public double Radian { get; set; }

            public double SizeRatio { get; set; }

            /// <summary>
            /// The default of 1 means a new frame waits one second after its predecessor.
            /// </summary>
            public double DelayWithPrev { get; set; } = 1;

            public BindingFrame Clone()
            {
                BindingFrame clon = new BindingFrame();
                clon.Img = Img;
                clon.Radian = Radian;
                clon.SizeRatio = SizeRatio;
                clon.DelayWithPrev = DelayWithPrev;

                return clon;
            }
        }

        /// <summary>
        /// An ordered list of frames played by AttachToy.Animation. Parent and ParentPair link it
        /// back to the binding that owns it.
        /// </summary>
        public class BindingFrameAnimation : ISerialize
        {
            public Newtonsoft.Json.Linq.JObject Serialize()
            {
                var jobj = new Newtonsoft.Json.Linq.JObject();
                var jarr = new JArray();

                Frames.Foreach((frame) =>
                {
                    jarr.Add(frame.Serialize());
                });

                jobj.Add(new JProperty("Frames", jarr));

                return jobj;
            }

            public void Deserialize(object obj, Newtonsoft.Json.Linq.JObject jobj)
            {
                if (obj == null) return;
                // obj must be a BindingPair whose Parent is already set; otherwise parent.Parent
                // throws.
                BindingPair parent = obj as BindingPair;
                Parent = parent.Parent;
                ParentPair = parent;

                if (jobj["Frames"] != null)
                {
                    JArray jarr = jobj["Frames"] as JArray;

                    foreach (var jele in jarr)
                    {
                        BindingFrame frame = new BindingFrame();
                        frame.Deserialize(this, (JObject)jele);
                        Frames.Add(frame);
                    }
                }
            }

            public BindingInfo Parent { get; set; }

            public BindingPair ParentPair { get; set; }


            /// <summary>
            /// Copies each frame into a new list but leaves Parent and ParentPair unset.
            /// BindingPair.Clone assigns them after this returns.
            /// </summary>
            public BindingFrameAnimation Clone()
            {
                BindingFrameAnimation clon = new BindingFrameAnimation();
                Frames.Foreach((frame) =>
                {
                    BindingFrame frame_clon = frame.Clone();
                    clon.Frames.Add(frame_clon);
                });
                return clon;
            }

            /// <summary>
            /// 动画帧
            /// </summary>
            public Model.Global.SafeList<BindingFrame> Frames { get; set; } = new Model.Global.SafeList<BindingFrame>();
        }

        /// <summary>
        /// 绑定的两个元素
        /// </summary>
        public class BindingPair : ISerialize
        {
            public Newtonsoft.Json.Linq.JObject Serialize()
            {
                var jobj = new Newtonsoft.Json.Linq.JObject();
                // Value and Animation must both be non-null to serialize, and Deserialize expects
                // both keys to be present.
                jobj.Add(new JProperty("Value", Value.Serialize()));

                jobj.Add(new JProperty("Animation", Animation.Serialize()));
                return jobj;
            }

            public void Deserialize(object obj, Newtonsoft.Json.Linq.JObject jobj)
            {
                if (obj == null) return;
                BindingInfo parent = obj as BindingInfo;

                BindingValue value = new BindingValue();
                value.Deserialize(this, (JObject)jobj["Value"]);
                Value = value;

                BindingFrameAnimation ani = new BindingFrameAnimation();
                ani.Deserialize(this, (JObject)jobj["Animation"]);
                Animation = ani;
            }

            /// <summary>
            /// 绑定值
            /// </summary>
            public BindingValue Value { get; set; }

            /// <summary>
            /// 绑定的动画
            /// </summary>
            public BindingFrameAnimation Animation { get; set; }

            /// <summary>
            /// 绑定
            /// </summary>
            public BindingInfo Parent { get; set; }

            public BindingPair Clone()
            {
                BindingPair clon = new BindingPair();
                clon.Value = Value.Clone();
                clon.Animation = Animation.Clone();

                // Links the cloned animation to the new pair. clon.Parent is still null at this
                // point; BindingInfo.Clone assigns the pair's Parent only after this returns.
                clon.Animation.ParentPair = clon;
                clon.Animation.Parent = clon.Parent;

                return clon;
            }

        }

        /// <summary>
        /// Copies the resolved property handles, settings and a deep copy of Pairs, each
        /// re-parented to the new binding. Object is not copied, so the clone has no target until
        /// one is assigned.
        /// </summary>
        public BindingInfo Clone()
        {
            BindingInfo clon = new BindingInfo();
            clon.ToyInfo = ToyInfo;
            clon.PInfo = PInfo;
            clon.GInfo = GInfo;
            clon.PropertyName = PropertyName;
            clon.Mode = Mode;
            clon.MaxValue = MaxValue;
            clon.MinValue = MinValue;
            Pairs.Foreach((pair) =>
            {
                BindingPair pair_clon = pair.Clone();
                pair_clon.Parent = clon;
                clon.Pairs.Add(pair_clon);
            });

            return clon;
        }
    }
}


namespace BradeZo.Viewer.View.Toys
{
    /// <summary>
    /// Base for attached toys. It holds the binding, the placement relative to the parent
    /// (ParentRadian, ParentDistance), the state of the frame animation, and no-op drawing and
    /// input hooks for derived toys to override.
    /// </summary>
    public class AttachToy : IAttachToy
    {
        /// <summary>
        /// 获取具备编辑特性的属性
        /// </summary>
        /// <returns></returns>
        public static List<Tuple<System.Reflection.PropertyInfo, WidgetsAttribute>> GetWidgetProperty(Type type)
        {
            // Collects every readable property of the given type, public or not, static or
            // instance, that carries a WidgetsAttribute, paired with that attribute. Properties
            // without the attribute are left out.
            var collection = new List<Tuple<System.Reflection.PropertyInfo, WidgetsAttribute>>();

            var pinfos = type.GetProperties(System.Reflection.BindingFlags.Static
                                            | System.Reflection.BindingFlags.Instance
                                            | System.Reflection.BindingFlags.NonPublic
                                            | System.Reflection.BindingFlags.Public);

            foreach (var pinfo in pinfos)
            {
                if (pinfo.CanRead)
                {
                    WidgetsAttribute atr = (WidgetsAttribute)Attribute.GetCustomAttribute(pinfo, typeof(WidgetsAttribute));
                    if (atr != null)
                    {
                        collection.Add(new Tuple<System.Reflection.PropertyInfo, WidgetsAttribute>(pinfo, atr));
                    }
                }
            }

            return collection;
        }

        /// <summary>
        /// 克隆新的对象
        /// </summary>
        /// <returns></returns>
        public IAttachToy Clone()
        {
            var type = GetType();
            // Creates the same runtime type as this toy, so derived toys need a parameterless
            // constructor. Parent, Position and animation state are not copied.
            AttachToy toy = Activator.CreateInstance(type) as AttachToy;

            toy.Radian = Radian;

            toy.ParentRadian = ParentRadian;

            toy.ParentDistance = ParentDistance;

            toy.BindingInfo = BindingInfo.Clone();

            return toy;
        }

        /// <summary>
        /// 动画接口
        /// </summary>
        internal BindingInfo.BindingFrameAnimation AnimationFrames { get; set; } = null;

        internal BindingInfo.BindingFrame CurrentFrame { get; set; } = null;

        internal BindingInfo.BindingFrame NextFrame { get; set; } = null;

        /// <summary>
        /// Time of the last frame switch. Animation measures the delay of the next frame from here.
        /// </summary>
        internal DateTime FrameTimeRecord { get; set; } = DateTime.Now;

        /// <summary>
        /// Advances the frame animation chosen by ToyCheck. The first call shows the first frame.
        /// Later calls move to NextFrame once its DelayWithPrev seconds have passed since
        /// FrameTimeRecord. For example, with frames A, B (DelayWithPrev 2) and C (DelayWithPrev
        /// 1), A shows for at least 2 s, then B for at least 1 s, then C.
        /// </summary>
        public virtual void Animation()
        {
            if (AnimationFrames != null && AnimationFrames.Frames.Count > 0)
            {
                Visible = true;

                if (CurrentFrame == null)
                {
                    FrameTimeRecord = DateTime.Now;

                    CurrentFrame = AnimationFrames.Frames.First();

                    // IndexOf finds the first occurrence, so the frame after the current one is
                    // looked up by position in Frames.
                    int index = AnimationFrames.Frames.IndexOf(CurrentFrame);
                    if (index + 1 < AnimationFrames.Frames.Count)
                        NextFrame = AnimationFrames.Frames[index + 1];
                    else
                        NextFrame = null;
                }
                else
                {
                    // Duration makes the elapsed time positive whichever order the subtraction
                    // uses, giving the seconds since the last switch.
                    double delay = (FrameTimeRecord.Subtract(DateTime.Now)).Duration().TotalSeconds;

                    // After the last frame, CurrentFrame is cleared so the following call starts
                    // again from the first frame; the sequence loops for as long as
                    // AnimationFrames stays set.
                    if (NextFrame == null)
                        CurrentFrame = null;
                    else
                    {
                        if (delay >= NextFrame.DelayWithPrev)
                        {
                            FrameTimeRecord = DateTime.Now;

                            CurrentFrame = NextFrame;

                            int index = AnimationFrames.Frames.IndexOf(CurrentFrame);
                            if (index + 1 < AnimationFrames.Frames.Count)
                                NextFrame = AnimationFrames.Frames[index + 1];
                            else
                                NextFrame = null;
                        }
                    }
                }

                // The parent is redrawn only when a frame is current, so the call that clears
                // CurrentFrame after the last frame leaves the image as it was.
                if (CurrentFrame != null)
                {
                    CurrentImg = CurrentFrame.Img;
                    Parent.Invalidate();
                }
            }
            else
            {
                // In KVPair mode, having no animation means no pair matched, so the toy is cleared
                // and hidden. In Value mode visibility is left to ToyCheck.
                if (BindingInfo.Mode == BindingInfo.BindingMode.KVPair)
                {
                    CurrentFrame = null;
                    CurrentImg = "";

                    Visible = false;
                }
            }
        }

        #region Choice

        /// <summary>
        /// Last bound value seen by ToyCheck, kept as a boxed object. Comparing against it skips
        /// image lookups and animation changes when the value hasn't changed.
        /// </summary>
        public object OldValue { get; set; } = null;

        /// <summary>
        /// Reads the bound value through PInfo, falling back to GInfo, then updates CurrentImg
        /// directly in Value mode or chooses AnimationFrames in KVPair mode. Any exception,
        /// including a null value reaching Equals, is swallowed by the empty catch, so the toy
        /// keeps its previous state.
        /// </summary>
        public virtual void ToyCheck()
        {
            try
            {
                if (BindingInfo.Object != null)
                {
                    object value = null;

                    if (BindingInfo.PInfo != null)
                        value = BindingInfo.PInfo.GetValue(BindingInfo.Object);
                    else if (BindingInfo.GInfo != null)
                        value = BindingInfo.GInfo.GetValue(BindingInfo.Object);

                    if (BindingInfo.Mode == BindingInfo.BindingMode.Value)
                    {
                        Visible = true;

                        if (value is bool)
                        {
                            var val = (bool)value;

                            // An empty ImgsSort leaves the method early, before OldValue is
                            // updated, so the same value is processed again on the next call.
                            if (BindingInfo.ToyInfo.ImgsSort.Count == 0) return;

                            // val is boxed for Equals, which is true only when OldValue is a bool
                            // with the same value. A change from a non-bool or null OldValue
                            // therefore always updates the image.
                            if (!val.Equals(OldValue))
                            {
                                if (val)
                                {
                                    CurrentImg = BindingInfo.ToyInfo.ImgsSort.Last().Value;
                                    Parent.Invalidate();
                                }
                                else
                                {
                                    CurrentImg = BindingInfo.ToyInfo.ImgsSort.First().Value;
                                    Parent.Invalidate();
                                }
                            }

                            OldValue = value;
                        }
                        else if (CoreHelper.IsNumber(value))
                        {
                            if (!value.Equals(OldValue))
                            {
                                var dvalue = Convert.ToDouble(value);
                                double radio = 0;

                                if (BindingInfo.ToyInfo.ImgsSort.Count == 0) return;

                                // Maps the value linearly into 0..1 over MinValue..MaxValue,
                                // clamps it, then scales it to an index into ImgsSort. Example:
                                // Min 0, Max 24, value 12 and five images give count 4, rad 0.5
                                // and index 2 (the third image); a value of 30 clamps to 1 and
                                // gives index 4 (the last image).
                                var total_distance = BindingInfo.MaxValue - BindingInfo.MinValue;
                                var cur_disatance = dvalue - BindingInfo.MinValue;

                                if (cur_disatance < 0) radio = 0;

                                var rad = cur_disatance / total_distance;

                                if (rad > 1) rad = 1;
                                if (rad < 0) rad = 0;

                                radio = rad;

                                var count = BindingInfo.ToyInfo.ImgsSort.Count - 1;

                                // The cast truncates, so only a value at or above MaxValue reaches
                                // the last image.
                                var index = (int)(count * radio);

                                CurrentImg = BindingInfo.ToyInfo.ImgsSort.ElementAt(index).Value;

                                Parent.Invalidate();

                            }

                            OldValue = value;
                        }
                    }
                    else if (BindingInfo.Mode == BindingInfo.BindingMode.KVPair)
                    {
                        bool finded = false;

                        // Equals on boxed values also compares their types; a boxed int 3 does not
                        // equal a boxed double 3.0. A pair's Value must therefore have the same
                        // runtime type as the bound property, which BindingValue.Type and
                        // Convert.ChangeType control.
                        if (!value.Equals(OldValue))
                        {
                            // Pairs are tested in list order and the first one that matches wins.
                            // The finded flag stops the loop on the next pass.
                            foreach (var pair in BindingInfo.Pairs)
                            {
                                if (finded) break;

                                if (pair.Value.Value != null)       //if Value!=null   binding model =1
                                {
                                    #region

                                    if (BindingInfo.ToyInfo.ImgsSort.Count == 0) return;

                                    if (pair.Value.Value.Equals(value))
                                    {
                                        finded = true;
                                        // The animation is restarted from its first frame only
                                        // when a different pair is chosen. Matching the same pair
                                        // again keeps the current frame and timing.
                                        if (AnimationFrames != pair.Animation)
                                        {
                                            AnimationFrames = pair.Animation;
                                            CurrentFrame = null;
                                        }
                                    }

                                    #endregion
                                }
                                else if (pair.Value.MinValue != null && pair.Value.MaxValue != null)  //if Value==null || MinValue,MaxValue !=null binding model =2
                                {
                                    if (value is bool)
                                    {
                                        #region Bool

                                        if (pair.Value.Equals(value))
                                        {
                                            finded = true;
                                            if (AnimationFrames != pair.Animation)
                                            {
                                                AnimationFrames = pair.Animation;
                                                CurrentFrame = null;
                                            }
                                        }
                                        #endregion
                                    }
                                    else if (CoreHelper.IsNumber(value))
                                    {
                                        #region Number
                                        // Numeric ranges are inclusive at both ends. Min 10 and
                                        // Max 20 match 10, 15 and 20, but not 20.5.
                                        double min = Convert.ToDouble(pair.Value.MinValue);
                                        double max = Convert.ToDouble(pair.Value.MaxValue);

                                        double cur_value = Convert.ToDouble(value);

                                        if (cur_value >= min && cur_value <= max)
                                        {
                                            finded = true;
                                            if (AnimationFrames != pair.Animation)
                                            {
                                                AnimationFrames = pair.Animation;
                                                CurrentFrame = null;
                                            }
                                        }
                                        #endregion
                                    }
                                }
                            }

                            //没有找到符合条件的动画
                            if (!finded)
                            {
                                AnimationFrames = null;
                                CurrentFrame = null;
                            }
                        }

                        OldValue = value;
                    }
                }
            }
            catch
            {

            }
        }

        #endregion

        /// <summary>
        /// Default type descriptor. Derived toys replace it with their own "new static Info", and
        /// BindingInfo.Deserialize reads it by reflection from the toy's runtime type.
        /// </summary>
        public static ToyInfo Info { get; set; } = new ToyInfo();

        /// <summary>
        /// 绑定信息
        /// </summary>
        public BindingInfo BindingInfo { get; set; } = new BindingInfo();

        /// <summary>
        /// Drawing the toy is attached to. CalcBound, Depth, Layer and the binding lookup all
        /// depend on it.
        /// </summary>
        public ISDrawing Parent { get; set; }

        public Point Position { get; set; }

        public Point PrevPosition { get; set; }

        /// <summary>
        /// 宽高
        /// </summary>
        public Size Size { get; set; } = new Size(40, 40);

        /// <summary>
        /// 弧度，图元默认朝向，将副组件偏差角归0时图元的弧度
        /// </summary>
        public double Radian { get; set; }

        /// <summary>
        /// 父组件弧度
        /// </summary>
        public double ParentRadian { get; set; } = 0;

        /// <summary>
        /// 父组件距离
        /// </summary>
        public double ParentDistance { get; set; } = 0;

        public Rect Bound { get; set; }

        public Rect PrevBound { get; set; }

        public SkiaSharp.SKPoint SPos { get; set; }

        public SkiaSharp.SKPoint SCenter { get; set; }

        public SkiaSharp.SKSize SSize { get; set; }

        public SkiaSharp.SKRect SBound { get; set; }

        /// <summary>
        /// Visible
        /// </summary>
        public bool Visible { get; set; }

        /// <summary>
        /// 图元图片
        /// </summary>
        public string CurrentImg { get; set; } = "";

        /// <summary>
        /// 层级
        /// </summary>
        public int Depth { get => Parent == null ? 1 : Parent.Depth; }

        /// <summary>
        /// 图层
        /// </summary>
        public Layer Layer
        {
            get
            {
                return Parent == null ? null : Parent.Layer;
            }
        }

        /// <summary>
        /// Empty hooks for derived toys to override. The base toy draws nothing and computes no
        /// bound.
        /// </summary>
        public virtual void Draw(SkiaSharp.SKCanvas canvas, DrawingFromEnum from)
        {
        }

        public virtual void CalcBound()
        {
        }


        public virtual void OnMouseUp(Point p)
        {

        }

        public virtual void OnMouseDown(Point p, SCanvas.HitTestMouseClickCount cnt)
        {

        }

        public virtual void OnMouseRightDown(Point p, SCanvas.HitTestMouseClickCount cnt)
        {

        }

        public virtual void OnMouseOver(Point p)
        {

        }

        public virtual void OnKeyDown(System.Windows.Input.KeyEventArgs e)
        {

        }

        /// <summary>
        /// Reports whether p is inside Bound and returns p unchanged, so the result is only as
        /// current as the last CalcBound.
        /// </summary>
        public virtual Tuple<bool, Point> HitTest(Point p, SCanvas.HitTestMouseMode mode, SCanvas.HitTestMouseClickCount cnt)
        {
            if (Bound.Contains(p))
                return new Tuple<bool, Point>(true, p);
            else
                return new Tuple<bool, Point>(false, p);
        }
    }


    /// <summary>
    /// 附加AO操作记录
    /// </summary>
    public class Toy_AdditionAOFlag : AttachToy
    {
        public new static ToyInfo Info { get; set; } = new ToyInfo()
        {
            Enable = true,
            Name = "附加AO操作",
            Description = "",
            Type = typeof(Toy_AdditionAOFlag),
            Img = $"{Associate.GetApplicationDirectory()}\\Resources\\SysImgs\\操作日志.svg",
        };

        /// <summary>
        /// Draws only while the parent is visible. The image is looked up by Info.Img, and the
        /// null-conditional handles an image missing from SKImageLib before DrawImage is called.
        /// </summary>
        public override void Draw(SkiaSharp.SKCanvas canvas, DrawingFromEnum from)
        {
            if (Parent == null || !Parent.GetVisible()) return;

            SPos = DrawingAsset.ConvertPoint(Position, false);

            SSize = DrawingAsset.ConvertSize(Size, false);

            SBound = DrawingAsset.ConvertRectToWorld(Bound);

            var skimg = DrawingAsset.SKImageLib[Info.Img]?.SKImageSource;

            DrawingAsset.DrawImage(canvas, skimg, SPos, SSize);

            base.Draw(canvas, from);
        }

        /// <summary>
        /// Skipped while a project is loading or when there is no parent, leaving Position and
        /// Bound unchanged.
        /// </summary>
        public override void CalcBound()
        {
            if (Model.Global.Instance.LoadingProject) return;
            if (Parent == null) return;

            //通过父组件附加图元计算
            Position = Modules.Algorithm.GeometryHelper.GetPointOnCircle(Parent.KeyPoint, ParentDistance, ParentRadian) + new Vector(-Size.Width / 2, -Size.Height / 2);

            Bound = new Rect(Position, Size);

            base.CalcBound();
        }
    }

    /// <summary>
    /// Toy whose image follows the bound value through ToyCheck and Animation. It falls back to its
    /// class image when none has been chosen.
    /// </summary>
    public class Toy_BatteryStatus : AttachToy
    {
        /// <summary>
        /// Has no initializer, so it must be assigned before Draw falls back to Info.Img or before
        /// BindingInfo.Deserialize reads it.
        /// </summary>
        public new static ToyInfo Info { get; set; }

        public override void Draw(SkiaSharp.SKCanvas canvas, DrawingFromEnum from)
        {
            // Unlike Toy_AdditionAOFlag, this toy also respects Visible, which ToyCheck and
            // Animation set.
            if (!(Parent != null && Parent.GetVisible())
                || !Visible) return;

            SPos = DrawingAsset.ConvertPoint(Position, false);

            SSize = DrawingAsset.ConvertSize(Size, false);

            SBound = DrawingAsset.ConvertRectToWorld(Bound);

            // An empty CurrentImg means no state image has been chosen yet, so the class image is
            // shown and also stored in CurrentImg.
            if (CurrentImg == "")
                CurrentImg = Info.Img;

            var skimg = DrawingAsset.SKImageLib[CurrentImg]?.SKImageSource;

            // Nothing is drawn when the image is not found in SKImageLib.
            if (skimg != null)
            {
                DrawingAsset.DrawImage(canvas, skimg, SPos, SSize);
            }

            base.Draw(canvas, from);
        }

        public override void CalcBound()
        {
            if (Model.Global.Instance.LoadingProject) return;
            if (Parent == null) return;

            //通过父组件附加图元计算
            Position = Modules.Algorithm.GeometryHelper.GetPointOnCircle(Parent.KeyPoint, ParentDistance, ParentRadian) + new Vector(-Size.Width / 2, -Size.Height / 2);

            Bound = new Rect(Position, Size);

            base.CalcBound();
        }
    }
}
