/*
 * Lets a low-code graph react to an event, chosen by reflection, on whatever object reaches the
 * object input. Load subscribes one local function to both the object input and the event-index
 * input. A new object refills the combo box with the attributed events of its runtime type and
 * re-attaches the handler. A new selection caches the EventInfo, rebuilds the extra outputs from
 * the event-args properties through AddExIO, then attaches the handler. The handler is
 * Handler<TArgs> closed over the args type and bound to this node; the prev* fields let the old
 * subscription be removed before re-attaching and on Dispose.
 */
using BradeZo.Dispatch.LowCode.Editor;
using static BradeZo.Model.Global;
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using BradeZo.Items;
using System.Collections.Generic;

namespace BradeZo.Dispatch.LowCode.Nodes.Logic
{
    public class GetEventNode : LowCodeNode
    {
        public override string Name => NameDefine;


        /// <summary>
        /// 获取事件
        /// 返回类型中带有 LowCodeEventAttribute 标记的事件及其标记
        /// </summary>
        /// <param name="type"> UIElement类型 </param>
        /// <returns></returns>
        public static List<(EventInfo, LowCodeEventAttribute)> GetEvents(Type type)
        {
            List<(EventInfo, LowCodeEventAttribute)> list = new List<(EventInfo, LowCodeEventAttribute)>();
            // Takes public and non-public, static and instance events and keeps only those
            // carrying LowCodeEventAttribute, each paired with its attribute. A type with none
            // gives an empty list, not null, and the order is whatever reflection returns, so
            // callers sort by name.
            EventInfo[] info = type.GetEvents(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance);
            foreach (var ei in info)
            {
                var att = (LowCodeEventAttribute)Attribute.GetCustomAttribute(ei, typeof(LowCodeEventAttribute));
                if (att != null)
                {
                    list.Add((ei, att));
                }
            }

            return list;
        }
        private ValueNodeInput<object> Object = new ValueNodeInput<object>()
        {
            Name = "对象",
            Editor = null,
            Helper = Assist.Append(new Assist.HelperInfo(), "输入对象").ToString()
        };
        /// <summary>
        /// Holds an index into the name-sorted events list, which lines up with the combo items;
        /// null or -1 means nothing is selected.
        /// </summary>
        private ValueNodeInput<int?> EventName = new ValueNodeInput<int?>()
        {
            Name = "事件名称",
            Editor = new EditorComboBoxVM(),
            Helper = Assist.Append(new Assist.HelperInfo(), "选择事件名称").ToString()
        };
        /// <summary>
        /// Handler sets this to true and then back to false on every firing of the event.
        /// </summary>
        private ValueNodeOutput<bool?> TO = new ValueNodeOutput<bool?>()
        {
            Name = "信号输出",
            Helper = Assist.Append(new Assist.HelperInfo(), "信号输出").ToString(),
        };

        public GetEventNode()
        {
            Helper = Assist.Append(new Assist.HelperInfo(), "提供数据的逻辑与运算工具").ToString();
            InputsAdd(Object);
            InputsAdd(EventName);
            OutputsAdd(TO);
            // Registering both save infos lets Load rebuild the event list and reselect the event
            // before any object has arrived.
            SaveInfosAdd(ObjectType);
            SaveInfosAdd(EventSelectted);
        }

        #region 变长传递

        /// <summary>
        /// Extra outputs built by AddExIO: one named "发起者" for the sender plus one per event-args
        /// property. Handler finds them by name.
        /// </summary>
        public SafeList<Endpoint> IOEx { get; set; } = new SafeList<Endpoint>();
        NodeSaveInfo ObjectType = new NodeSaveInfo()
        {
            Name = "对象类型",
            Serialize = info =>
            {
                // The stored Data is a Type and is saved as its full name; no type saves as an
                // empty string.
                if (info.Data != null)
                {
                    Type type = info.Data as Type;
                    return type.FullName;
                }
                return "";
            },
            Deserialize = (info, serilizeData) =>
            {
                try
                {
                    // An empty string, a name Type.GetType cannot resolve, or an exception all
                    // give null, and Load then skips rebuilding the list.
                    if (string.IsNullOrEmpty(serilizeData))
                        return null;
                    else
                        return Type.GetType(serilizeData);
                }
                catch
                {
                    return null;
                }
            }
        };
        /// <summary>
        /// Data is the selected event's name, set when an index is chosen. Load matches it by
        /// prefix against the combo texts.
        /// </summary>
        NodeSaveInfo EventSelectted = new NodeSaveInfo()
        {
            Name = "事件选择",
        };
        /// <summary>
        /// The open generic Handler&lt;TArgs&gt;, looked up once for all instances; GetHandlerFor
        /// closes it per args type.
        /// </summary>
        static MethodInfo? genericHandlerMethod = typeof(GetEventNode).GetMethod(nameof(Handler), BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public);
        //缓存以上次添加的事件，当存在对象属性时
        EventInfo? prevEventInfo = null;
        /// <summary>
        /// Object the current handler was added to, kept so the same handler can be removed from
        /// the same target later.
        /// </summary>
        object? prevObject = null;
        //缓存以上次添加的事件，当存在对象属性时
        Delegate? prevHandler = null;


        //泛型事件处理函数
        private void Handler<TArgs>(object sender, TArgs args)
        {
            // Runs on whatever thread raises the event. It uses the property list cached by
            // AddExIO, not one from AddHandler. The sender goes to the "发起者" output, and each
            // property with a same-named output endpoint is read from args and written there.
            Endpoint endpoint = IOEx.Where(x => x.Name == "发起者").FirstOrDefault();
            endpoint.SetValue(sender);
            foreach (var property in properties)
            {
                Endpoint motion = IOEx.Where(x => x.Name == property.Name).FirstOrDefault();
                if (motion is OutputEndpoint)
                {
                    object value = property.GetValue(args);
                    motion.SetValue(value);
                }
            }
            //信号输出
            TO.Value = true;
            // Dropping back to false right away leaves the output false between firings, so every
            // firing gives a new false-to-true change.
            TO.Value = false;
        }

        /// <summary>
        /// 动态获取监听事件
        /// </summary>
        /// <param name="sender"> 处理函数所属对象 </param>
        /// <param name="eventInfo"></param>
        private static (Delegate?, List<PropertyInfo>?) GetHandlerFor(object sender, EventInfo eventInfo)
        {

            // The second parameter of the delegate's Invoke is the args type: for
            // EventHandler<MouseEventArgs>, Invoke(object, MouseEventArgs) gives MouseEventArgs.
            // Without a handler type, null comes back for both parts.
            Type? type = eventInfo.EventHandlerType?.GetMethod("Invoke")?.GetParameters()[1]
                ?.ParameterType;
            if (type == null)
                return (null, null);
            // Static and non-public properties are included, so each of them also gets an output
            // endpoint.
            PropertyInfo[] properties = type.GetProperties(BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public);

            //API: 获取构造
            //* 参数参考：https://learn.microsoft.com/en-us/dotnet/api/system.delegate.createdelegate?view=net-7.0.
            //GetGenericMethod：获取泛型 函数： GetHandlerFor 表征的泛型方法 Handler ，可通过 type 构造出  

            MethodInfo? method = (genericHandlerMethod == null) ?
                null : genericHandlerMethod.MakeGenericMethod(type);
            //以 this 作为处理函数
            if (method == null)
                return (null, null);
            // MakeGenericMethod turns Handler into, say, Handler<MouseEventArgs>, whose (object,
            // MouseEventArgs) signature matches Invoke. CreateDelegate then binds it to sender as
            // the instance target.
            return (Delegate.CreateDelegate(eventInfo.EventHandlerType, sender, method), properties.ToList());
        }
        public bool IsKnownType(Type type)
        {
            // Only exact matches count: a derived type or something like Point is not in the list,
            // so AddExIO gives it an object endpoint.
            if (KnownTypes.Contains(type))
                return true;
            return false;
        }
        /// <summary>
        /// 基本类型以及可空类型
        /// </summary>
        static Type[] KnownTypes = new Type[]
        {
            typeof(byte),typeof(short),typeof(ushort),typeof(int),typeof(uint),typeof(long),typeof(bool),typeof(string),typeof(object),
            typeof(byte?),typeof(short?),typeof(ushort?),typeof(int?),typeof(uint?),typeof(long?),typeof(bool?)
        };

        /// <summary>
        /// Marks an event as listable. Comments is shown in brackets after the event name in the
        /// combo box.
        /// </summary>
        [AttributeUsage(AttributeTargets.Event)]
        public class LowCodeEventAttribute : Attribute
        {
            public string Comments { get; set; } = "";
            public List<string> ParaComments { get; set; } = new List<string>();
            public LowCodeEventAttribute(string comments, params string[] paraComments)
            {
                Comments = comments;
                ParaComments.AddRange(paraComments);
            }

        }
        /// <summary>
        /// Kept sorted by name in the same order as the combo items, so EventName.Value indexes it
        /// directly.
        /// </summary>
        List<EventInfo> events { get; set; } = new List<EventInfo>();
        List<PropertyInfo> properties = new List<PropertyInfo>();
        /// <summary>
        /// Last value seen on the object input, so the same object arriving again does not reload
        /// the event list.
        /// </summary>
        object _prevObject = null;
        /// <summary>
        /// cacheEvent is the current selection; cacheEvent_Prev lets endpoints be rebuilt only when
        /// the selection actually changes.
        /// </summary>
        EventInfo cacheEvent = null,cacheEvent_Prev=null;

        /// <summary>
        /// 添加额外终端，用于传递原始数据UIelement以及原始数据的其他属性
        /// </summary>
        public void AddExIO(object val)
        {
            // Despite the object parameter, callers pass a Type, which is cast below.
            if (val is null)
                return;
            if (cacheEvent == null)
                return;
            var listTmp = GetEvents((Type)val);

            ThreadInvoker.Instance.RunByUiThread(() =>
            {
                // Removes every earlier extra endpoint from the node before IOEx is cleared, so
                // outputs from a former event do not linger.
                foreach (var item in IOEx)
                {
                    if (item is InputEndpoint)
                        InputsRemove(item as InputEndpoint);
                    else if (item is OutputEndpoint)
                        OutputsRemove(item as OutputEndpoint);
                }
                IOEx.Clear();
                // Builds ValueNodeOutput<object> by reflection so the sender output matches the
                // per-property ones made below.
                OutputEndpoint endpoint_ = Activator.CreateInstance(typeof(ValueNodeOutput<>).MakeGenericType(typeof(object))) as OutputEndpoint;
                endpoint_.Name = "发起者";
                IOEx.Add(endpoint_);
                OutputsAdd(endpoint_);
            }
            );

            // Only the property list is used here; AddHandler makes the delegate that actually
            // gets subscribed.
            var (handler, properties)
                = GetHandlerFor(this, cacheEvent);
            this.properties = properties;
            ThreadInvoker.Instance.RunByUiThread(() =>
            {
                int i = 0;
                foreach (var item in properties)
                {
                    // Known types give typed endpoints, e.g. an int property gives
                    // ValueNodeOutput<int>; any other type gives ValueNodeOutput<object>.
                    OutputEndpoint endpoint_ = Activator.CreateInstance(typeof(ValueNodeOutput<>).MakeGenericType(IsKnownType(item.PropertyType) ? item.PropertyType : typeof(object))) as OutputEndpoint;
                    endpoint_.Name = item.Name;
                    IOEx.Add(endpoint_);
                    OutputsAdd(endpoint_);
                    i++;
                }
            }
            );
        }
        public void AddHandler()
        {
            // Detaching first means switching the object or the event, or re-running this on the
            // same pair, does not stack another handler on the previous target.
            if (prevEventInfo != null && prevHandler != null && prevObject != null)
                //移除
                prevEventInfo.RemoveEventHandler(prevObject, prevHandler);
            // Attaches only for a static event or when the object is an instance of the event's
            // declaring type. With a null object and an instance event the test fails, so after
            // the removal above nothing is attached.
            if (cacheEvent != null && (cacheEvent.AddMethod?.IsStatic == true
                || cacheEvent.DeclaringType?.IsInstanceOfType(Object.Value) == true))
            {
                var (handler, properties)
                    = GetHandlerFor(this, cacheEvent);
                if (handler != null)
                {
                    //记忆
                    prevHandler = handler;
                    prevObject = Object.Value;
                    prevEventInfo = cacheEvent;
                    //添加
                    cacheEvent.AddEventHandler(Object.Value, handler);
                }
            }
        }

        /// <summary>
        /// 1.当在对象节点，获得对象与对象类型 
        /// 2.当获得对象将为其注册事件
        /// </summary>
        public override void Load()
        {
            //更新索引
            if (ObjectType.Data != null)
            {
                // Rebuilds from the saved type, e.g. right after a graph is loaded and before any
                // object has reached the input.
                var listOld = GetEvents(ObjectType.Data as Type);
                List<(EventInfo, LowCodeEventAttribute)> listTmp = listOld.OrderBy(x => x.Item1.Name).ToList();
                List<EventInfo> infosTmp = listTmp.Select(x => x.Item1).ToList();
                // The combo is cleared and refilled only when the sorted list differs, so an
                // unchanged list keeps its current selection.
                if (!Common.ListEquals(infosTmp, events))
                {
                    events = infosTmp;
                    ThreadInvoker.Instance.RunByUiThread(() =>
                    {
                        var editor = EventName.Editor as EditorComboBoxVM;
                        editor.Items.Clear();
                        foreach (var item in listTmp)
                        {
                            string name = item.Item1.Name;
                            string comments = item.Item2.Comments;
                            // An event "Click" with comments "点击" shows as "Click [点击]"; with
                            // empty comments it shows as just "Click".
                            string showString = string.Format(comments == "" ? "{0}" : "{0}" + " [{1}]", name, comments);
                            editor.Items.Add(showString);

                        }
                        if (EventSelectted.Data != null)
                        {
                            string? showItem= editor.Items.Where(x => x.StartsWith(EventSelectted.Data.ToString())).FirstOrDefault();
                            // Picks the first item that starts with the saved name; if none
                            // matches, IndexOf gives -1, which the index guard below treats as no
                            // selection.
                            EventName.Value = editor.Items.IndexOf(showItem);
                        }
                    });
                }
            }

            // One callback serves both inputs; it compares references to tell which input changed.
            void Function(object obj, object val)
            {
                if (obj == Object)
                {
                    // A null value or a repeat of the same object skips the list reload, but
                    // AddHandler below still runs.
                    if (val != null && _prevObject != val) //若对象已被改变
                    {
                        ObjectType.Data = val.GetType();
                        var listOld = GetEvents(val.GetType());
                        List<(EventInfo, LowCodeEventAttribute)> listTmp = listOld.OrderBy(x => x.Item1.Name).ToList();
                        List<EventInfo> infosTmp = listTmp.Select(x => x.Item1).ToList();
                        if (!Common.ListEquals(infosTmp, events))
                        {
                            events = infosTmp;
                            ThreadInvoker.Instance.RunByUiThread(() =>
                            {
                                var editor = EventName.Editor as EditorComboBoxVM;
                                editor.Items.Clear();
                                //显示列表中应显示事件
                                foreach (var item in listTmp)
                                {
                                    string name = item.Item1.Name;
                                    string comments = item.Item2.Comments;
                                    string showString = string.Format(comments == "" ? "{0}" : "{0}" + " [{1}]", name, comments);
                                    editor.Items.Add(showString);
                                }
                            });
                        }

                    }
                    AddHandler();
                    _prevObject = val;


                }
                else if (obj == EventName)
                {
                    // Out-of-range, -1 or null indexes leave cacheEvent unchanged, though the
                    // handler may still be re-attached below.
                    if (EventName.Value.HasValue && EventName.Value != -1
                        && EventName.Value < events.Count && events.Count > 0)
                    {
                        cacheEvent = events[(int)EventName.Value];
                        EventSelectted.Data = cacheEvent.Name;//保存事件名称方便赋值时选择
                        // Uses the saved type when no object is present yet, so endpoints exist
                        // even before an object arrives.
                        if (cacheEvent != null && cacheEvent_Prev != cacheEvent)
                        {
                            if (Object.Value == null && ObjectType.Data != null)
                                AddExIO(ObjectType.Data);
                            else if (Object.Value != null)
                                AddExIO(Object.Value.GetType());
                        }
                        cacheEvent_Prev = cacheEvent;

                    }
                    // Attaching needs an object; the selection alone only builds endpoints.
                    if (Object.Value != null)
                    {
                        AddHandler();
                    }
                }
            }; 
            Assist.Subscribe(Assist.WhenAnyValue(Object, x => x.Value), Function, true);
            Assist.Subscribe(Assist.WhenAnyValue(EventName, x => x.Value), Function, true);

        }
        public override void Dispose()
        {
            // Detaches the last handler so the event source no longer calls into this disposed
            // node.
            if (prevEventInfo != null && prevHandler != null && prevObject != null)
                //移除
                prevEventInfo.RemoveEventHandler(prevObject, prevHandler);
            base.Dispose();
        }
        #endregion

        public static NodeSort MainType { get; set; } = new OperateNodeType();
        public static string NameDefine { get; set; } = "获取事件";
        public static string FIcon { get; set; } = "\uE6B5";
        public static int SortIndex { get; set; } = 4;
        /// <summary>
        /// Inside a static initializer the current method belongs to GetEventNode, so this collects
        /// the endpoint info of this node type.
        /// </summary>
        public static List<System.Reflection.PropertyInfo> EndpointsProperties { get; set; } = LowCodeNode.GetAllEndpointsInfo(MethodInfo.GetCurrentMethod().DeclaringType);
    }
}
