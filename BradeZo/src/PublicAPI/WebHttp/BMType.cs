/*
 * Keeps a registry of UI components (labels, text boxes, check boxes, sliders, progress bars,
 * combo boxes, buttons, LED arrays, charts and tables), each of which turns itself into JSON for
 * an external client and takes client input back through SetJson. Most builder methods come in two
 * forms: one takes a literal value, the other takes an expression that names a field or property
 * to bind to. Add files each component twice: in the AllBItem dictionary keyed by group name,
 * which all lookups use, and in the matching BGroup of GroupList, which gives the display order. A
 * background thread calls BindingProcess about every 250 ms; it resolves each bound member by
 * reflection once and then copies the member's current value into the component through Refresh,
 * and several components write values back to that member. lockAllBItem guards the registry, and
 * the chart, table and LED components each guard their own data with a private lock.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;

namespace BradeZo.PublicAPI.WebHttp
{
    public partial class BSFrameModule
    {

        /// <summary>
        /// 动态化数据存储类
        /// </summary>
        public class BMType
        {
            /// <summary>
            /// Runs BMRefreshThreadFunc for as long as the process lives. It is a background
            /// thread, so it does not keep the process alive on exit, and nothing in this class
            /// ever stops it.
            /// </summary>
            Thread BMRefreshThread = null;
            /// <summary>
            /// Lets BindingProcess find private as well as public instance members of the bound
            /// object. Static members are not searched, so a binding to a static member never
            /// resolves.
            /// </summary>
            BindingFlags bindingFlags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic;
            /// <summary>
            /// Groups in the order they were first created; it is used to list group names and the
            /// components of a group. The constructor of every component also calls CreateNewGroup
            /// on the shared BM instance, so a group can appear here before any component of it is
            /// in AllBItem.
            /// </summary>
            internal List<BGroup> GroupList = new();//采用列表

            /// <summary>
            /// 自动对象化动态数据
            /// </summary>
            public BMType()
            {
                // The thread is started in the constructor, so every BMType instance runs its own
                // refresh loop from the moment it exists. The static BM is one such instance.
                BMRefreshThread = new Thread(BMRefreshThreadFunc);
                BMRefreshThread.IsBackground = true;
                BMRefreshThread.Priority = ThreadPriority.BelowNormal;
                BMRefreshThread.Start();
            }

            /// <summary>
            /// 自动刷新线程
            /// （2022-11-14）使用线程刷新动态化数据存储类，而不是依赖于Web线程
            /// 将会简化Web设计
            /// </summary>
            internal void BMRefreshThreadFunc()
            {
                // dtBegin marks the last tick. The loop wakes every 10 ms and runs BindingProcess
                // once at least 250 ms have passed, so the period is 250 ms plus up to about one
                // 10 ms poll, as long as BindingProcess finishes within that time.
                DateTime dtBegin = DateTime.Now;
                DateTime dtEnd = DateTime.Now;
                while (true)
                {
                    Thread.Sleep(10);
                    //以下代码实现线程周期为250ms
                    dtEnd = DateTime.Now;
                    TimeSpan ts = dtEnd.Subtract(dtBegin);
                    // Duration takes the absolute value, so a large backwards jump of the wall
                    // clock still counts as elapsed time and triggers a tick instead of holding
                    // the loop back until the clock catches up.
                    ts = ts.Duration();
                    if (ts.TotalMilliseconds >= 250)
                    {
                        // The mark is reset before the call, so time spent inside BindingProcess
                        // counts toward the next 250 ms rather than being added on top of it.
                        dtBegin = DateTime.Now;

                        //开启自动刷新动作
                        BindingProcess();
                    }
                }
            }

            /// <summary>
            /// 存储数据及组件类，用于调用需要使用的对象，而不需要再索要对象的所有权
            /// </summary>
            internal Dictionary<string, List<BItem>> AllBItem = new();//采用字典和列表

            /// <summary>
            /// 存储数据及组件类，用于调用需要使用的对象 的互斥访问锁
            /// 防止多线程导致访问异常
            /// </summary>
            internal readonly object lockAllBItem = new object();

            /// <summary>
            /// 绑定类的自动刷新处理过程
            /// </summary>
            internal void BindingProcess()
            {
                // The whole pass runs under lockAllBItem, so Add, Remove, ChangeName and every
                // lookup from other threads wait until all bound components have been refreshed.
                // The nested Refresh call takes the same lock again, which Monitor allows on the
                // thread that already holds it.
                lock (lockAllBItem)
                {
                    foreach (var grp in AllBItem)
                    {
                        // The list is enumerated directly, so it must not change during the loop.
                        // The lock keeps other threads out, and the Refresh methods called below
                        // do not touch the registry.
                        var items = grp.Value;

                        foreach (var item in items)
                        {
                            //如果对象列表中的BindingName不为空，并且存储了类对象
                            if (item.BindingObj != null && item.BindingName != null && item.BindingName != "")
                            {
                                // A member is looked up once per component. On the tick that
                                // resolves BindingMemberInfo no value is read, and the first value
                                // is read on the next tick. A bound component therefore shows its
                                // starting state (empty text, zero, false or a null collection)
                                // for up to about 500 ms after it is created.
                                if (item.BindingMemberInfo == null)
                                {
                                    //尝试获取类对象的BindingName成员
                                    item.BindingType = item.BindingObj.GetType();
                                    // A field with the exact name wins over a property with the
                                    // same name. The comparison is case-sensitive, and
                                    // GetFieldOrProperty always supplies the member name exactly
                                    // as it was declared.
                                    FieldInfo[] fieldInfos = item.BindingType.GetFields(bindingFlags);
                                    FieldInfo FirstField = null;
                                    //尝试匹配字段
                                    FirstField = fieldInfos.Where(x => x.Name == item.BindingName).FirstOrDefault();

                                    //如果匹配了字段
                                    if (FirstField != null)
                                        //整个字段赋值
                                        item.BindingMemberInfo = FirstField;

                                    // If neither a field nor a property matches, BindingMemberInfo
                                    // stays null and the lookup is repeated on every tick for as
                                    // long as the component exists.
                                    if (item.BindingMemberInfo == null)
                                    {

                                        //如果没有匹配字段，尝试匹配属性
                                        PropertyInfo[] propertyInfos = item.BindingType.GetProperties(bindingFlags);
                                        PropertyInfo FirstProperty = null;
                                        //尝试匹配属性
                                        FirstProperty = propertyInfos.Where(x => x.Name == item.BindingName).FirstOrDefault();

                                        //如果匹配了属性
                                        if (FirstProperty != null)
                                            //整个属性赋值
                                            item.BindingMemberInfo = FirstProperty;
                                    }
                                }
                                else
                                {
                                    //是否是字段
                                    var fInfo = item.BindingMemberInfo as FieldInfo;
                                    // The member is read on every tick, whether or not its value
                                    // has changed. The value is passed on by group and name rather
                                    // than straight to item, and BMType.Refresh drops a null
                                    // value, so a member set to null leaves the component showing
                                    // its previous value.
                                    if (fInfo != null)
                                    {
                                        var val = fInfo.GetValue(item.BindingObj);
                                        Refresh(item.GroupName, item.Name, val);
                                        // Once the field branch has run, continue skips the
                                        // property test. A resolved member is a FieldInfo or a
                                        // PropertyInfo, never both.
                                        continue;
                                    }

                                    //是否是属性
                                    var pInfo = item.BindingMemberInfo as PropertyInfo;
                                    if (pInfo != null)
                                    {
                                        var val = pInfo.GetValue(item.BindingObj);
                                        Refresh(item.GroupName, item.Name, val);
                                        continue;
                                    }

                                }

                            }

                        }
                    }
                }
            }

            #region Helper

            /// <summary>
            /// Returns the existing group of that name, or creates one and appends it, so GroupList
            /// holds each name at most once as long as groups are made only here. It takes no lock
            /// itself: Add and ChangeName call it while holding lockAllBItem, but the BBase
            /// constructor calls it without the lock.
            /// </summary>
            internal BGroup CreateNewGroup(string name)
            {
                var group = GetGroupFromName(name);
                if (group == null)
                {
                    BGroup gg = new BGroup(name);
                    GroupList.Add(gg);
                    return gg;
                }
                else
                {
                    return group;
                }
            }

            /// <summary>
            /// 获取一个组
            /// </summary>
            public BGroup GetGroupFromName(string name)
            {
                // Linear search by exact name that returns null for an unknown name. Unlike
                // GetItemFromGroupNameAndName, it does not map a null or empty name to 全局.
                return GroupList.Where(x => x.GroupName == name).FirstOrDefault();
            }

            /// <summary>
            /// 清空属性类
            /// </summary>
            public void Clear()
            {
                // Both structures are emptied together under one lock. The refresh thread keeps
                // running and finds nothing to refresh. Components held elsewhere still keep their
                // Group reference to the old BGroup.
                lock (lockAllBItem)
                {
                    AllBItem.Clear();
                    GroupList.Clear();
                }
            }

            /// <summary>
            /// 获取指定对象的指定属性
            /// </summary>
            internal Tuple<string, dynamic> GetFieldOrProperty<T>(Expression<Func<T>> expression)
            {
                // Only an expression of the form () => x.Member yields a result; () => this.Field
                // is the usual case. A constant x is used as it is, and any other x, such as the
                // local in () => local.Member, is evaluated once here. A static member has no
                // instance expression, evaluating it throws, and null comes back.
                try
                {
                    string name = "";
                    dynamic obj = null;
                    MemberExpression mbExpression = expression.Body as MemberExpression;
                    //System.Linq.Expressions.PropertyExpression ==> System.Reflection.PropertyInfo
                    if ((expression.Body as MemberExpression).Member is PropertyInfo pInfo)
                    {
                        name = pInfo.Name;
                        // For () => local alone, the instance is the closure object capturing the
                        // variable, so later refreshes read and write the captured variable. For
                        // () => local.Member, it is the object the local held at this call.
                        obj = mbExpression.Expression is ConstantExpression prop ? prop.Value : Expression.Lambda(mbExpression.Expression).Compile().DynamicInvoke();
                    }

                    //System.Linq.Expressions.FieldExpression ==> System.Reflection.FieldInfo
                    if ((expression.Body as MemberExpression).Member is FieldInfo fInfo)
                    {
                        name = fInfo.Name;
                        obj = mbExpression.Expression is ConstantExpression prop ? prop.Value : Expression.Lambda(mbExpression.Expression).Compile().DynamicInvoke();
                    }

                    // The name is the member's declared name and obj is the object that owns it.
                    // Together they become BindingName and BindingObj of the component, which
                    // BindingProcess uses to resolve and read the member.
                    return new Tuple<string, dynamic>(name, obj);
                }
                catch
                {
                    // A null result makes every expression-based builder below return this without
                    // adding anything, so an expression of the wrong form is dropped without any
                    // error.
                    return null;
                }

            }

            /// <summary>
            /// 添加一个只读 标签
            /// </summary>
            public BMType Label<T>(string name, Expression<Func<T>> property, string groupName = "", double height = 0)
            {
                // The component stores the owner object and member name. BindingProcess resolves
                // the member on a later tick, and from then on the label text follows the member's
                // value, converted to a string.
                var task = GetFieldOrProperty(property);
                if (task == null) return this;
                var prop = task.Item1;
                object obj = task.Item2;
                BLabel label = new BLabel(name, obj, prop, groupName, height);
                // Add returns this, so builder calls can be chained. A component whose name
                // already exists in the same group replaces the earlier one.
                return Add(label);
            }

            /// <summary>
            /// 添加一个只读 标签
            /// </summary>
            public BMType Label(string name, string text, string groupName = "", double height = 0)
            {
                // An unbound label has no member to follow. Its text changes only when Refresh is
                // called for it or when Text is set on the component itself.
                BLabel label = new BLabel(name, text, groupName, height);
                return Add(label);
            }

            /// <summary>
            /// 添加一个文本框
            /// </summary>
            public BMType TextBox<T>(string name, bool writable, Expression<Func<T>> property, Action<BTextBox> textChanged, string groupName = "", double height = 0)
            {
                var task = GetFieldOrProperty(property);
                if (task == null) return this;
                var prop = task.Item1;
                object obj = task.Item2;
                // writable decides what GetJson reports to the client. textChanged runs after each
                // value the client sends through SetJson, and never after the periodic refresh
                // from the bound member.
                BTextBox tb = new BTextBox(name, obj, prop, textChanged, writable, groupName, height);
                return Add(tb);
            }

            /// <summary>
            /// 添加一个文本框
            /// </summary>
            public BMType TextBox(string name, bool writable, string text, Action<BTextBox> textChanged, string groupName = "", double height = 0)
            {
                // The unbound form has nothing to write back to, so a value from the client
                // changes only Text before textChanged runs.
                BTextBox tb = new BTextBox(name, text, textChanged, writable, groupName, height);
                return Add(tb);
            }

            /// <summary>
            /// 添加一个按钮
            /// </summary>
            public BMType Button(string name, string content, Action<BButton> click, string groupName = "")
            {
                // A button has no value and no binding. Its click callback runs whenever the
                // client sends any value for it, and the payload itself is ignored.
                BButton bt = new BButton(name, content, click, groupName);
                return Add(bt);
            }

            /// <summary>
            /// 进度条 - 默认不可写
            /// </summary>
            public BMType Progress(string name, double min, double max, double now, string groupName = "")
            {
                // The BProgress constructor puts min and max in order and clamps now into that
                // range, so the arguments may be given in either order.
                BProgress pg = new BProgress(name, min, max, now, groupName);
                return Add(pg);
            }

            /// <summary>
            /// 进度条 - 默认不可写
            /// </summary>
            public BMType Progress<T>(string name, double min, double max, Expression<Func<T>> property, string groupName = "")
            {
                var task = GetFieldOrProperty(property);
                if (task == null) return this;
                var prop = task.Item1;
                object obj = task.Item2;
                // Each value read from the bound member is clamped to the range, but the clamped
                // value is kept only in the component and is not written back to the member.
                BProgress pg = new BProgress(name, min, max, obj, prop, groupName);
                return Add(pg);
            }

            /// <summary>
            /// 复选框 - 默认可写
            /// </summary>
            public BMType CheckBox(string name, bool writable, bool enable, Action<BCheckBox> statusChanged, string groupName = "")
            {
                // enable is the starting checked state. writable goes to the base class and is
                // what GetJson reports to the client.
                BCheckBox cb = new BCheckBox(name, writable, enable, statusChanged, groupName);
                return Add(cb);
            }


            /// <summary>
            /// 复选框 - 默认可写
            /// </summary>
            public BMType CheckBox<T>(string name, bool writable, Expression<Func<T>> property, Action<BCheckBox> statusChanged, string groupName = "")
            {
                var task = GetFieldOrProperty(property);
                if (task == null) return this;
                var prop = task.Item1;
                object obj = task.Item2;
                // The bound form sets no starting state, so the check box reports false until the
                // first refresh after its member has been resolved.
                BCheckBox cb = new BCheckBox(name, writable, obj, prop, statusChanged, groupName);
                return Add(cb);
            }


            /// <summary>
            /// 组合框
            /// </summary>
            public BMType ComboBox(string name, bool multi, List<string> items, Action<BComboBox> selecttedChanged, string groupName = "")
            {
                // The selection starts out null, so GetJson leaves out the selecttedItems key
                // until a selection arrives from the client or from Refresh.
                BComboBox cb = new BComboBox(name, multi, items, selecttedChanged, groupName);
                return Add(cb);
            }

            /// <summary>
            /// 组合框
            /// </summary>
            public BMType ComboBox(string name, bool multi, List<string> items, List<string> selecttedItems, Action<BComboBox> selecttedChanged, string groupName = "")
            {
                // selecttedItems is stored as given and is not checked against items, so it may
                // name entries that are not among the choices.
                BComboBox cb = new BComboBox(name, multi, items, selecttedItems, selecttedChanged, groupName);
                return Add(cb);
            }

            /// <summary>
            /// LED阵列，<名称，是否有效> -  默认不可写
            /// </summary>
            public BMType LEDArray(string name, Dictionary<string, bool> ledStatus, string groupName = "")
            {
                // The dictionary is stored by reference, so changes the caller later makes to it
                // show up in the next GetJson.
                BLEDArray led = new BLEDArray(name, ledStatus, groupName);
                return Add(led);
            }

            /// <summary>
            /// LED阵列，<名称，是否有效> -  默认不可写
            /// </summary>
            public BMType LEDArray<T>(string name, Expression<Func<T>> property, string groupName = "")
            {
                var task = GetFieldOrProperty(property);
                if (task == null) return this;
                var prop = task.Item1;
                object obj = task.Item2;
                // A refresh from the bound member replaces the whole dictionary and does not write
                // it back. Only the component's indexer setter writes to the bound member.
                BLEDArray led = new BLEDArray(name, obj, prop, groupName);
                return Add(led);
            }


            /// <summary>
            /// 表格 - 不可写
            /// </summary>
            public BMType Table(string name, List<string> header, Dictionary<TableIdx, string> tableInfo, Action<BTable> selecttedChanged = null, string groupName = "")
            {
                // A table built from a literal dictionary accepts all the cells given. The
                // MaxInfoLength cap applies only to new cells set through the component's indexer.
                BTable dg = new BTable(name, header, tableInfo, selecttedChanged, groupName);
                return Add(dg);
            }


            /// <summary>
            /// 表格 - 不可写
            /// </summary>
            public BMType Table<T>(string name, List<string> header, Expression<Func<T>> property, Action<BTable> selecttedChanged = null, string groupName = "")
            {
                var task = GetFieldOrProperty(property);
                if (task == null) return this;
                var prop = task.Item1;
                object obj = task.Item2;
                // Refresh accepts the bound member's value only when it is a Dictionary<TableIdx,
                // string>. A member of any other type is ignored without an error, and the table
                // keeps whatever it had.
                BTable dg = new BTable(name, header, obj, prop, selecttedChanged, groupName);
                return Add(dg);
            }

            /// <summary>
            /// 滑动栏
            /// </summary>
            public BMType Slider(string name, double min, double max, double value, Action<BSlider> valueChanged, string groupName = "")
            {
                // The slider's value is not clamped to min and max, unlike the progress bar's.
                BSlider st = new BSlider(name, min, max, value, valueChanged, groupName);
                return Add(st);
            }

            /// <summary>
            /// 滑动栏
            /// </summary>
            public BMType Slider<T>(string name, double min, double max, Expression<Func<T>> property, Action<BSlider> valueChanged, string groupName = "")
            {
                var task = GetFieldOrProperty(property);
                if (task == null) return this;
                var prop = task.Item1;
                object obj = task.Item2;
                BSlider st = new BSlider(name, min, max, obj, prop, valueChanged, groupName);
                return Add(st);
            }

            /// <summary>
            /// 数据图
            /// </summary>
            public BMType DataChart(string name, List<string> xAxis, Dictionary<string, List<double>> value, string groupName = "")
            {
                // Each series in value is a list lined up by position with xAxis. GetJson sends
                // the lists as they are, without checking that their lengths match the axis.
                BDataChart sc = new BDataChart(name, xAxis, value, groupName);
                return Add(sc);
            }

            /// <summary>
            /// 数据图
            /// </summary>
            public BMType DataChart<T>(string name, List<string> xAxis, Expression<Func<T>> property, string groupName = "")
            {
                var task = GetFieldOrProperty(property);
                if (task == null) return this;
                var prop = task.Item1;
                object obj = task.Item2;
                // The bound member must hold a Dictionary<string, List<double>>. A member of any
                // other type leaves Value null, and GetJson then sends an empty detail array.
                BDataChart sc = new BDataChart(name, xAxis, obj, prop, groupName);
                return Add(sc);
            }

            /// <summary>
            /// 数据时间图
            /// </summary>
            public BMType TimeChart(string name, List<string> keys, SortedDictionary<DateTime, Dictionary<string, double>> value, string groupName = "")
            {
                BTimeChart sc = new BTimeChart(name, keys, value, groupName);
                return Add(sc);
            }

            /// <summary>
            /// 数据时间图
            /// </summary>
            public BMType TimeChart<T>(string name, List<string> keys, Expression<Func<T>> property, string groupName = "")
            {
                var task = GetFieldOrProperty(property);
                if (task == null) return this;
                var prop = task.Item1;
                object obj = task.Item2;
                // Refresh accepts the bound member only when it holds a SortedDictionary<DateTime,
                // List<double>>. Points pushed later through the component's Push are written back
                // to that member as the whole series.
                BTimeChart sc = new BTimeChart(name, keys, obj, prop, groupName);
                return Add(sc);
            }

            /// <summary>
            /// 饼图，只读属性
            /// </summary>
            public BMType PieChart(string name, Dictionary<string, double> value, string groupName = "")
            {
                // The component's own note expects each value between 0 and 1. Nothing here or in
                // BPieChart normalizes or checks the values.
                BPieChart sc = new BPieChart(name, value, groupName);
                return Add(sc);
            }

            /// <summary>
            /// 饼图，只读属性
            /// </summary>
            public BMType PieChart<T>(string name, Expression<Func<T>> property, string groupName = "")
            {
                var task = GetFieldOrProperty(property);
                if (task == null) return this;
                var prop = task.Item1;
                object obj = task.Item2;
                // The component's indexer setter adds or changes one slice and then writes the
                // whole dictionary back to the bound member.
                BPieChart sc = new BPieChart(name, obj, prop, groupName);
                return Add(sc);
            }

            /// <summary>
            /// 添加组件
            /// </summary>
            public BMType Add(BItem item)
            {
                // GroupName was already normalized by the BBase constructor, so an empty group
                // given to any builder arrives here as 全局.
                var groupName = item.GroupName;
                lock (lockAllBItem)
                {
                    // The dictionary entry and the BGroup are made together, so both structures
                    // know every group that holds an added component.
                    if (!AllBItem.ContainsKey(groupName))
                    {
                        AllBItem.Add(groupName, new List<BItem>());
                    }

                    // Usually this returns the group the component's constructor already created.
                    // The item is appended to its listing before the duplicate-name check, and the
                    // replace branch then removes the old instance from it.
                    BGroup bgp = CreateNewGroup(groupName);
                    bgp.Items.Add(item);

                    var items = AllBItem[groupName];
                    //获取第一个相匹配名称的BItem对象
                    var fisrtBItem = items.Where(x => x.Name == item.Name).FirstOrDefault();
                    //存在
                    if (fisrtBItem != null)
                    {
                        // Replacing at the same index keeps the component's place in AllBItem,
                        // while its place in the group listing moves to the end. For example, with
                        // A, B and C in a group, re-adding B gives A, B', C in the dictionary and
                        // A, C, B' in the listing sent to the client.
                        int Idx = items.IndexOf(fisrtBItem);
                        items[Idx] = item;
                        // The group listing drops the old instance as well, so the widget is
                        // listed once, at the end where the new instance was added.
                        bgp.Items.Remove(fisrtBItem);
                    }
                    // 不存在
                    else
                    {
                        // Names stay unique within a group only through this replace rule.
                        // ChangeName does not apply it.
                        items.Add(item);
                    }
                }
                return this;
            }

            /// <summary>
            /// 更改组件可写状态
            /// </summary>
            public void ChangedWritable(BItem item, bool writable)
            {
                // Only the group and name of item are used. The component stored under them is the
                // one changed, and it may be a different instance from item.
                var groupName = item.GroupName;
                lock (lockAllBItem)
                {
                    if (!AllBItem.ContainsKey(groupName))
                    {
                        return;
                    }

                    var items = AllBItem[groupName];
                    //获取第一个相匹配名称的BItem对象
                    var fisrtBItem = items.Where(x => x.Name == item.Name).FirstOrDefault();
                    //存在
                    if (fisrtBItem != null)
                    {
                        // Labels, buttons and combo boxes send a fixed writable value in GetJson,
                        // so this setting reaches the client only for the other component types.
                        fisrtBItem.Writable = writable;
                    }
                }
            }

            /// <summary>
            /// 更改组件高度
            /// </summary>
            public void ChangedHeight(BItem item, double height)
            {
                var groupName = item.GroupName;
                lock (lockAllBItem)
                {
                    if (!AllBItem.ContainsKey(groupName))
                    {
                        return;
                    }

                    var items = AllBItem[groupName];
                    //获取第一个相匹配名称的BItem对象
                    var fisrtBItem = items.Where(x => x.Name == item.Name).FirstOrDefault();
                    //存在
                    if (fisrtBItem != null)
                    {
                        // Only labels and text boxes implement HeightChangedable, so for other
                        // components the call does nothing. A height of 0 removes the height key
                        // from their GetJson output.
                        if (fisrtBItem is HeightChangedable hcbItem)
                        {
                            hcbItem.Height = height;
                        }
                    }
                }
            }

            /// <summary>
            /// 改变组件的名称和组名
            /// </summary>
            public void ChangeName(string oldName, string oldGroupName, string newName, string newGroupName)
            {
                // The equality test runs before empty group names are mapped to 全局. Moving a
                // component from group "" to group 全局 under the same name therefore gets past it,
                // and the component is removed and appended again at the end of the same group.
                if (oldName == newName && oldGroupName == newGroupName) return;
                if (oldGroupName == null || oldGroupName == "") oldGroupName = "全局";
                if (newGroupName == null || newGroupName == "") newGroupName = "全局";
                lock (lockAllBItem)
                {
                    if (!AllBItem.ContainsKey(oldGroupName))
                    {
                        return;
                    }

                    var items = AllBItem[oldGroupName];
                    //获取第一个相匹配名称的BItem对象
                    var fisrtBItem = items.Where(x => x.Name == oldName).FirstOrDefault();
                    // An unknown old group or old name leaves the registry unchanged.
                    if (fisrtBItem == null) return;

                    //去除原有的BItem
                    BGroup bgp = GetGroupFromName(oldGroupName);
                    if (bgp != null) bgp.Items.Remove(fisrtBItem);
                    items.Remove(fisrtBItem);
                    // Name and GroupName change on the existing instance, so references the caller
                    // holds still work. The component's Group property is not touched here and
                    // still refers to the BGroup it was built with.
                    fisrtBItem.Name = newName;
                    fisrtBItem.GroupName = newGroupName;
                    //存在
                    if (AllBItem.ContainsKey(newGroupName))
                    {
                        // No check is made for a component that already has newName in the target
                        // group. If one exists, both are kept, and lookups by name return
                        // whichever of the two comes first.
                        BGroup bgp2 = GetGroupFromName(newGroupName);
                        if (bgp2 != null) bgp2.Items.Add(fisrtBItem);
                        var items2 = AllBItem[newGroupName];
                        items2.Add(fisrtBItem);
                    }
                    else
                    {
                        // The group may already be in GroupList without a dictionary entry,
                        // because component constructors create groups. In that case
                        // CreateNewGroup returns the existing group.
                        BGroup bgp2 = CreateNewGroup(newGroupName);
                        if (bgp2 != null) bgp2.Items.Add(fisrtBItem);
                        AllBItem.Add(newGroupName, new List<BItem>());
                        var items2 = AllBItem[newGroupName];
                        items2.Add(fisrtBItem);
                    }

                }
            }

            /// <summary>
            /// 去掉一个组件
            /// </summary>
            public void Remove(BItem item)
            {
                // Removes this exact instance, since BBase does not override Equals. If another
                // instance with the same name has replaced it, that one stays.
                var groupName = item.GroupName;
                lock (lockAllBItem)
                {
                    if (!AllBItem.ContainsKey(groupName))
                    {
                        return;
                    }

                    var items = AllBItem[groupName];
                    items.Remove(item);

                    BGroup bgp = GetGroupFromName(groupName);
                    // The group itself stays in GroupList and in AllBItem even when it becomes
                    // empty, so GetGroupArray still lists it.
                    if (bgp != null) bgp.Items.Remove(item);
                }
            }

            /// <summary>
            /// 通过名字去掉一个组件
            /// </summary>
            public void Remove(string name, string groupName = "")
            {
                // Unlike Remove(BItem), this overload maps an empty group name to the default
                // group.
                if (groupName == null || groupName == "") groupName = "全局";
                lock (lockAllBItem)
                {
                    if (!AllBItem.ContainsKey(groupName))
                    {
                        return;
                    }

                    var items = AllBItem[groupName];
                    //获取第一个相匹配名称的BItem对象
                    var fisrtBItem = items.Where(x => x.Name == name).FirstOrDefault();
                    //存在
                    if (fisrtBItem != null) items.Remove(fisrtBItem);

                    BGroup bgp = GetGroupFromName(groupName);
                    // When no component matched, fisrtBItem is null and this removal finds
                    // nothing, because Add never stores null.
                    if (bgp != null) bgp.Items.Remove(fisrtBItem);
                }
            }

            /// <summary>
            /// 通过组名和名称获取组件
            /// </summary>
            public dynamic this[string groupName, string name]
            {
                get
                {
                    // Returns the component itself as dynamic, so callers can reach type-specific
                    // members, such as the chart and table indexers, without a cast.
                    if (groupName == null || groupName == "") groupName = "全局";
                    if (name == null) return null;
                    BItem item = GetItemFromGroupNameAndName(groupName, name);
                    if (item == null) return null;
                    return item;
                }
            }

            /// <summary>
            /// 获取组件的值
            /// </summary>
            public dynamic GetValue(string groupName, string name)
            {
                // The lookup maps a null or empty group name to the default group.
                BItem item = GetItemFromGroupNameAndName(groupName, name);
                if (item == null) return null;
                // Each component returns its own kind of value: a string for labels and text
                // boxes, a bool for check boxes, a double for sliders and progress bars, the
                // collection for charts, LED arrays, tables and combo boxes, and null for buttons.
                return item.GetValue();
            }

            /// <summary>
            /// 刷新组件的值
            /// </summary>
            internal void Refresh(string groupName, string name, dynamic val)
            {
                // A null value is dropped here, so a bound member that becomes null leaves the
                // component showing its last value.
                if (val == null) return;
                BItem item = GetItemFromGroupNameAndName(groupName, name);
                if (item == null) return;
                item.Refresh(val);
            }

            /// <summary>
            /// 通过组名和名称获取组件
            /// </summary>
            internal BItem GetItemFromGroupNameAndName(string groupName, string name)
            {
                // A null or empty group maps to the default group, as BBase stores "" as 全局.
                if (groupName == null || groupName == "") groupName = "全局";
                // The lookup waits while BindingProcess holds the lock. The component it returns
                // is then used by the caller outside the lock.
                lock (lockAllBItem)
                {
                    if (AllBItem.ContainsKey(groupName))
                    {
                        var items = AllBItem[groupName];
                        //获取第一个相匹配名称的BItem对象
                        var fisrtBItem = items.Where(x => x.Name == name).FirstOrDefault();
                        // The first match wins. Names are unique within a group after Add, but
                        // ChangeName can leave two components with the same name.
                        if (fisrtBItem != null) return fisrtBItem;
                    }
                }
                return null;
            }
            #endregion

            #region Json
            /// <summary>
            /// 动态数据库项
            /// </summary>
            public class BGroup
            {
                /// <summary>
                /// Matches the key of the group's entry in AllBItem and is the name GetGroupArray
                /// sends to the client.
                /// </summary>
                public string GroupName { get; set; }
                /// <summary>
                /// Components in the order the client shows them. Add, ChangeName and both Remove
                /// methods keep this list in step with AllBItem.
                /// </summary>
                public List<BItem> Items { get; set; }
                public BGroup(string name)
                {
                    GroupName = name;
                    Items = new();
                }
            }
            /// <summary>
            /// 组件基类
            /// </summary>
            public class BBase : BItem
            {
                /// <summary>
                /// Each subclass declares its own Type with the same name, and that subclass's
                /// GetJson writes its own value as the "type" number.
                /// </summary>
                public BType Type => BType.Label;
                /// <summary>
                /// Set once by the constructor to the group of that name in the shared BM instance.
                /// Only ChangeName moves a component to another group, and it does not update this
                /// property.
                /// </summary>
                public BGroup Group { get; set; }
                public string GroupName { get; set; }
                public string Name { get; set; }
                public bool Writable { get; set; }
                /// <summary>
                /// The object that owns the bound member. It is null for components built from
                /// literal values, and BindingProcess skips those.
                /// </summary>
                public object BindingObj { get; set; }
                public string BindingName { get; set; }
                /// <summary>
                /// BindingProcess fills this in from BindingObj.GetType() when it resolves the
                /// member.
                /// </summary>
                public Type BindingType { get; set; }
                /// <summary>
                /// Once resolved, this is a FieldInfo or a PropertyInfo. The Refresh overrides and
                /// indexer setters test it with as to choose which SetValue to call, and they leave
                /// the member alone while it is still null.
                /// </summary>
                public MemberInfo BindingMemberInfo { get; set; }

                public BBase(string name, bool writable, string groupName)
                {
                    // A null or empty group becomes 全局, the same default that the lookups in
                    // BMType use.
                    if (groupName == null || groupName == "")
                    {
                        groupName = "全局";
                    }
                    GroupName = groupName;
                    // Every component registers its group in the static BM as soon as it is
                    // constructed, even if it is never passed to Add, so GroupList can list a
                    // group that has no components.
                    Group = BM.CreateNewGroup(groupName);
                    Name = name;
                    Writable = writable;
                }

                /// <summary>
                /// These are the defaults for components that do not override them: no JSON, no
                /// value, and refreshes and client input that are silently ignored.
                /// </summary>
                public virtual JObject GetJson() { return null; }
                public virtual void Refresh(dynamic val) { }
                public virtual dynamic GetValue() { return null; }
                /// <summary>
                /// 使用JSon格式设置（外部API通信时的接口方法 - 稳定接口版，不可改变）  
                /// Json数据格式：Object("type","val");  
                /// 如果若要拓展，修改组件进行规范化设计，切记不建议使用拓展方法。  
                /// </summary>
                public virtual void SetJson(dynamic val) { }
                /// <summary>
                /// 获取Json格式 - 当需要发送部分数据时
                /// </summary>
                public virtual JObject GetNewPartData() { return null; }
                /// <summary>
                /// 获取Json格式 - 当需要发送部分数据时
                /// </summary>
                public virtual JObject GetPartJson(int pageIdx, int onePageSum) { return null; }
            }

            public class BLabel : BBase, ILabel, HeightChangedable
            {
                /// <summary>
                /// Label is 1 in BType, the number GetJson sends as "type".
                /// </summary>
                public BType Type => BType.Label;
                public string Text { get; set; }
                /// <summary>
                /// 滚动区域的高度，适用于文本块，为0则不设置滚动区域，具有滚动区域。
                /// </summary>
                public double Height { get; set; }

                /// <summary>
                /// Both branches store the value's string form, formatted by Convert.ToString with
                /// the current culture. A bound number therefore shows as its text, and a bound
                /// collection shows as its type name.
                /// </summary>
                public override void Refresh(dynamic val)
                {
                    if (val is string)
                    {
                        Text = Convert.ToString(val);
                    }
                    else
                    {
                        var val2 = Convert.ToString(val);
                        Text = Convert.ToString(val2);
                    }
                }

                public override dynamic GetValue()
                {
                    return Text;
                }

                /// <summary>
                /// 一般标签
                /// </summary>
                public BLabel(string name, string text, string groupName = "", double height = 0) : base(name, false, groupName)
                {
                    Text = text;
                    Height = height;
                }

                /// <summary>
                /// 一般标签
                /// </summary>
                public BLabel(string name, object bindingObj, string bindingName, string groupName = "", double height = 0) : base(name, false, groupName)
                {
                    Text = "";
                    Height = height;
                    BindingObj = bindingObj;
                    BindingName = bindingName;
                }

                /// <summary>
                /// 获取Json格式
                /// </summary>
                public override JObject GetJson()
                {
                    JObject jo = new();
                    jo.Add(new JProperty("name", Name));
                    jo.Add(new JProperty("type", (int)Type));
                    // A label always reports itself as not writable, whatever its Writable
                    // property holds. When Height is 0, the height key is left out of the output.
                    jo.Add(new JProperty("writable", false));
                    jo.Add(new JProperty("detail", Text));
                    if (Height != 0)
                    {
                        jo.Add(new JProperty("height", Height));
                    }
                    return jo;
                }
            }

            public class BTextBox : BBase, ITextBox, HeightChangedable
            {
                /// <summary>
                /// TextBox is 6 in BType, the number GetJson sends as "type".
                /// </summary>
                public BType Type => BType.TextBox;
                public string Text { get; set; }
                /// <summary>
                /// 滚动区域的高度，适用于文本块，为0则不设置滚动区域，具有滚动区域。
                /// </summary>
                public double Height { get; set; }

                /// <summary>
                /// Invoked by SetJson after a client value has been stored. The periodic refresh
                /// from the bound member does not call it.
                /// </summary>
                public Action<BTextBox> TextChanged { get; set; }

                /// <summary>
                /// The text is written back to the bound member before it is stored. A non-string
                /// value, as the periodic refresh reads from a numeric member, is written back as it
                /// came, and only Text takes its string form.
                /// </summary>
                public override void Refresh(dynamic val)
                {
                    if (val is string)
                    {
                        if (BindingObj != null)
                        {
                            var fInfo = BindingMemberInfo as FieldInfo;
                            if (fInfo != null)
                            {
                                fInfo.SetValue(BindingObj, val);
                            }
                            else
                            {
                                var pInfo = BindingMemberInfo as PropertyInfo;
                                if (pInfo != null)
                                {
                                    pInfo.SetValue(BindingObj, val);
                                }
                            }
                        }
                        Text = Convert.ToString(val);
                    }
                    else
                    {
                        var val2 = Convert.ToString(val);
                        if (BindingObj != null)
                        {
                            var fInfo = BindingMemberInfo as FieldInfo;
                            if (fInfo != null)
                            {
                                fInfo.SetValue(BindingObj, val);
                            }
                            else
                            {
                                var pInfo = BindingMemberInfo as PropertyInfo;
                                if (pInfo != null)
                                {
                                    pInfo.SetValue(BindingObj, val);
                                }
                            }
                        }
                        Text = Convert.ToString(val2);
                    }
                }

                public override dynamic GetValue()
                {
                    return Text;
                }

                /// <summary>
                /// 使用JSon格式设置（外部API通信时的接口方法 - 稳定接口版，不可改变）  
                /// Json数据格式：Object("type","val");  
                /// 如果若要拓展，修改组件进行规范化设计，切记不建议使用拓展方法。  
                /// </summary>
                public override void SetJson(dynamic val)
                {
                    // val is the raw JSON text from the client, for example {"value":"abc"}. A
                    // missing value key makes jo["value"] null, and ToString then throws, so
                    // nothing is stored and TextChanged does not run.
                    JObject jo = JObject.Parse(val);
                    string str = jo["value"].ToString();
                    // Refresh writes the string back to the bound member as it is, so a text box
                    // meant to take client input should be bound to a string member.
                    Refresh(str);
                    TextChanged ?.Invoke(this);
                }

                /// <summary>
                /// 文本框 - 默认可写
                /// </summary>
                public BTextBox(string name, string text, Action<BTextBox> textChanged, bool writable = true, string groupName = "", double height = 0) : base(name, true, groupName)
                {
                    // The base class receives true, and Writable is then overwritten with the
                    // writable argument, so the argument is what decides.
                    Text = text;
                    Writable = writable;
                    Height = height;
                    TextChanged = textChanged;
                }

                /// <summary>
                /// 文本框 - 默认可写
                /// </summary>
                public BTextBox(string name, object bindingObj, string bindingName, Action<BTextBox> textChanged, bool writable = true, string groupName = "", double height = 0) : base(name, true, groupName)
                {
                    // Text starts empty and is filled by the first refresh after the binding has
                    // been resolved.
                    Text = "";
                    Writable = writable;
                    BindingObj = bindingObj;
                    BindingName = bindingName;
                    Height = height;
                    TextChanged = textChanged;
                }

                /// <summary>
                /// 获取Json格式
                /// </summary>
                public override JObject GetJson()
                {
                    JObject jo = new();
                    jo.Add(new JProperty("name", Name));
                    jo.Add(new JProperty("type", (int)Type));
                    jo.Add(new JProperty("detail", Text));
                    jo.Add(new JProperty("writable", Writable));
                    if (Height != 0)
                    {
                        jo.Add(new JProperty("height", Height));
                    }
                    return jo;
                }
            }

            public class BCheckBox : BBase, ICheckBox
            {
                /// <summary>
                /// CheckBox is 3 in BType, the number GetJson sends as "type".
                /// </summary>
                public BType Type => BType.CheckBox;
                /// <summary>
                /// 使能开关
                /// </summary>
                public bool Enable { get; set; }

                /// <summary>
                /// Runs after each client value in SetJson and never on the periodic refresh.
                /// </summary>
                public Action<BCheckBox> StatusChanged { get; set; }

                /// <summary>
                /// bool values pass straight through. Other values go through Convert.ToBoolean:
                /// "True" and the integer 1 convert, while the string "1" throws FormatException,
                /// which is swallowed and leaves Enable and the bound member unchanged. A value that
                /// converts is written back to the bound member unconverted.
                /// </summary>
                public override void Refresh(dynamic val)
                {
                    if (val is bool)
                    {
                        if (BindingObj != null)
                        {
                            var fInfo = BindingMemberInfo as FieldInfo;
                            if (fInfo != null)
                            {
                                fInfo.SetValue(BindingObj, val);
                            }
                            else
                            {
                                var pInfo = BindingMemberInfo as PropertyInfo;
                                if (pInfo != null)
                                {
                                    pInfo.SetValue(BindingObj, val);
                                }
                            }
                        }
                        Enable = val;
                    }
                    else
                    {
                        try
                        {
                            var val2 = Convert.ToBoolean(val);
                            if (BindingObj != null)
                            {
                                var fInfo = BindingMemberInfo as FieldInfo;
                                if (fInfo != null)
                                {
                                    fInfo.SetValue(BindingObj, val);
                                }
                                else
                                {
                                    var pInfo = BindingMemberInfo as PropertyInfo;
                                    if (pInfo != null)
                                    {
                                        pInfo.SetValue(BindingObj, val);
                                    }
                                }
                            }
                            Enable = val2;
                        }
                        catch
                        {
                        }
                    }
                }
                public override dynamic GetValue()
                {
                    return Enable;
                }

                /// <summary>
                /// 使用JSon格式设置（外部API通信时的接口方法 - 稳定接口版，不可改变）  
                /// Json数据格式：Object("type","val");  
                /// 如果若要拓展，修改组件进行规范化设计，切记不建议使用拓展方法。  
                /// </summary>
                public override void SetJson(dynamic val)
                {
                    JObject jo = JObject.Parse(val);
                    // Convert.ToBoolean on the token accepts JSON true and false. A missing value
                    // key passes null, which converts to false, and that false is then stored,
                    // written back and reported to StatusChanged.
                    bool en = Convert.ToBoolean(jo["value"]);
                    Refresh(en);
                    StatusChanged ?.Invoke(this);
                }

                /// <summary>
                /// 复选框 - 默认可写
                /// </summary>
                public BCheckBox(string name, bool writable, bool enable, Action<BCheckBox> statusChanged, string groupName = "") : base(name, writable, groupName)
                {
                    // Both constructors set Writable from the argument. The bound form leaves
                    // Enable false until the first refresh.
                    Writable = writable;
                    Enable = enable;
                    StatusChanged = statusChanged;
                }

                /// <summary>
                /// 复选框 - 默认可写
                /// </summary>
                public BCheckBox(string name, bool writable, object bindingObj, string bindingName, Action<BCheckBox> statusChanged, string groupName = "") : base(name, writable, groupName)
                {
                    Writable = writable;
                    BindingObj = bindingObj;
                    BindingName = bindingName;
                    StatusChanged = statusChanged;
                }

                /// <summary>
                /// 获取Json格式
                /// </summary>
                public override JObject GetJson()
                {
                    JObject jo = new();
                    jo.Add(new JProperty("name", Name));
                    jo.Add(new JProperty("type", (int)Type));
                    jo.Add(new JProperty("writable", Writable));
                    jo.Add(new JProperty("detail", Enable));
                    return jo;
                }
            }

            public class BSlider : BBase, ISlider
            {
                /// <summary>
                /// Slider is 7 in BType, the number GetJson sends as "type".
                /// </summary>
                public BType Type => BType.Slider;
                public double Min { get; set; }
                public double Max { get; set; }
                public double Value { get; set; }
                public Action<BSlider> ValueChanged { get; set; }

                /// <summary>
                /// A double is written back and stored as it is. Any other value is converted for
                /// Value and written back unconverted, and a value that does not convert is
                /// ignored, because the exception is swallowed.
                /// </summary>
                public override void Refresh(dynamic val)
                {
                    if (val is double)
                    {
                        if (BindingObj != null)
                        {
                            var fInfo = BindingMemberInfo as FieldInfo;
                            if (fInfo != null)
                            {
                                fInfo.SetValue(BindingObj, val);
                            }
                            else
                            {
                                var pInfo = BindingMemberInfo as PropertyInfo;
                                if (pInfo != null)
                                {
                                    pInfo.SetValue(BindingObj, val);
                                }
                            }
                        }
                        Value = val;
                    }
                    else
                    {
                        try
                        {
                            var val2 = Convert.ToDouble(val);
                            if (BindingObj != null)
                            {
                                var fInfo = BindingMemberInfo as FieldInfo;
                                if (fInfo != null)
                                {
                                    fInfo.SetValue(BindingObj, val);
                                }
                                else
                                {
                                    var pInfo = BindingMemberInfo as PropertyInfo;
                                    if (pInfo != null)
                                    {
                                        pInfo.SetValue(BindingObj, val);
                                    }
                                }
                            }
                            Value = val2;
                        }
                        catch
                        {
                        }
                    }
                }

                public override dynamic GetValue()
                {
                    return Value;
                }

                /// <summary>
                /// 使用JSon格式设置（外部API通信时的接口方法 - 稳定接口版，不可改变）  
                /// Json数据格式：Object("type","val");  
                /// 如果若要拓展，修改组件进行规范化设计，切记不建议使用拓展方法。  
                /// </summary>
                public override void SetJson(dynamic val)
                {
                    JObject jo = JObject.Parse(val);
                    double v = Convert.ToDouble(jo["value"]);
                    Refresh(v);
                    ValueChanged ?.Invoke(this);
                }

                /// <summary>
                /// 滑动栏 - 默认可写
                /// </summary>
                public BSlider(string name, double min, double max, double value, Action<BSlider> valueChanged, string groupName = "") : base(name, true, groupName)
                {
                    // Min and Max are stored as given, without ordering them, and Value is not
                    // clamped into the range.
                    Min = min;
                    Max = max;
                    Value = value;
                    ValueChanged = valueChanged;
                }

                /// <summary>
                /// 滑动栏 - 默认可写
                /// </summary>
                public BSlider(string name, double min, double max, object bindingObj, string bindingName, Action<BSlider> valueChanged, string groupName = "") : base(name, true, groupName)
                {
                    Min = min;
                    Max = max;
                    BindingObj = bindingObj;
                    BindingName = bindingName;
                    ValueChanged = valueChanged;
                }

                /// <summary>
                /// 获取Json格式
                /// </summary>
                public override JObject GetJson()
                {
                    JObject jo = new();
                    jo.Add(new JProperty("name", Name));
                    jo.Add(new JProperty("type", (int)Type));
                    jo.Add(new JProperty("writable", Writable));
                    // The client receives the range and the current value as one detail object
                    // with min, max and now, the same shape that BProgress sends.
                    JObject bg = new();
                    bg.Add(new JProperty("min", Min));
                    bg.Add(new JProperty("max", Max));
                    bg.Add(new JProperty("now", Value));
                    jo.Add(new JProperty("detail", bg));
                    return jo;
                }
            }

            public class BDataChart : BBase, IDataChart
            {
                public BType Type => BType.DataChart;
                public List<string> XAxis { get; set; }
                /// <summary>
                /// Maps a series name to its values, one for each entry of XAxis, matched by
                /// position.
                /// </summary>
                public Dictionary<string, List<double>> Value { get; set; }

                /// <summary>
                /// Only a Dictionary&lt;string, List&lt;double&gt;&gt; is accepted. Any other value
                /// is ignored, so a bound member of another type never updates the chart.
                /// </summary>
                public override void Refresh(dynamic val)
                {
                    if (val is Dictionary<string, List<double>>)
                    {
                        if (BindingObj != null)
                        {
                            var fInfo = BindingMemberInfo as FieldInfo;
                            if (fInfo != null)
                            {
                                fInfo.SetValue(BindingObj, val);
                            }
                            else
                            {
                                var pInfo = BindingMemberInfo as PropertyInfo;
                                if (pInfo != null)
                                {
                                    pInfo.SetValue(BindingObj, val);
                                }
                            }
                        }
                        lock (lockValue)
                        {
                            Value = val;
                        }

                    }
                }
                public override dynamic GetValue()
                {
                    return Value;
                }

                /// <summary>
                /// Position of x in XAxis, found with a linear search, or -1 when x is absent or
                /// XAxis is null.
                /// </summary>
                internal int GetIdxFromX(string x)
                {
                    if (XAxis == null) return -1;
                    return XAxis.IndexOf(x);
                }

                /// <summary>
                /// Guards Value for the indexer, Refresh and GetJson. XAxis is read without it.
                /// </summary>
                private readonly object lockValue = new();
                public double this[string x, string obj]
                {
                    get
                    {
                        // The getter returns 0 for an unknown x, a null Value, an unknown series,
                        // or a series too short to reach that position.
                        var xIdx = GetIdxFromX(x);
                        //不存在
                        if (xIdx == -1) return 0;
                        lock (lockValue)
                        {
                            if (Value == null) return 0;
                            if (!Value.ContainsKey(obj))
                            {
                                return 0;
                            }
                            var vs = Value[obj];
                            if (xIdx >= 0 && xIdx < vs.Count)
                            {
                                return vs[xIdx];
                            }
                            return 0;
                        }
                    }
                    set
                    {
                        // An x that is not in XAxis is ignored. A new series is filled with one
                        // zero per axis entry before the write: with XAxis a, b, c, setting
                        // this["b", "s"] = 5 gives s = 0, 5, 0.
                        var xIdx = GetIdxFromX(x);
                        //不存在
                        if (xIdx == -1) return;
                        lock (lockValue)
                        {
                            if (Value == null) Value = new();
                            if (!Value.ContainsKey(obj))
                            {
                                Value.Add(obj, new());
                                var vs = Value[obj];
                                //把所有值设置为0
                                for (int i = 0; i < XAxis.Count; i++)
                                {
                                    vs.Add(0);
                                }
                                if (xIdx >= 0 && xIdx < vs.Count)
                                {
                                    vs[xIdx] = value;
                                }
                            }
                            else
                            {
                                var vs = Value[obj];
                                // An existing series shorter than XAxis does not grow, so a write
                                // past its end is skipped, but the write-back below still runs.
                                if (xIdx >= 0 && xIdx < vs.Count)
                                {
                                    vs[xIdx] = value;
                                }
                            }
                            // The whole dictionary is written back, so the bound member ends up
                            // holding the same Value object. A failed write is ignored, and the
                            // chart keeps the change either way.
                            try
                            {
                                if (BindingObj != null)
                                {
                                    var fInfo = BindingMemberInfo as FieldInfo;
                                    if (fInfo != null)
                                    {
                                        fInfo.SetValue(BindingObj, Value);
                                    }
                                    else
                                    {
                                        var pInfo = BindingMemberInfo as PropertyInfo;
                                        if (pInfo != null)
                                        {
                                            pInfo.SetValue(BindingObj, Value);
                                        }
                                    }
                                }
                            }
                            catch { }
                        }
                    }
                }

                /// <summary>
                /// 数据图
                /// </summary>
                public BDataChart(string name, List<string> xAxis, Dictionary<string, List<double>> value, string groupName = "") : base(name, false, groupName)
                {
                    XAxis = xAxis;
                    Value = value;
                }

                public BDataChart(string name, List<string> xAxis, object bindingObj, string bindingName, string groupName = "") : base(name, false, groupName)
                {
                    XAxis = xAxis;
                    BindingObj = bindingObj;
                    BindingName = bindingName;
                }

                /// <summary>
                /// 获取Json格式
                /// </summary>
                public override JObject GetJson()
                {
                    JObject jo = new();
                    jo.Add(new JProperty("name", Name));
                    jo.Add(new JProperty("type", (int)Type));
                    jo.Add(new JProperty("writable", Writable));
                    // The xaxis key is sent only when XAxis is set. Each series in detail is an
                    // array that starts with its name, for example ["s", 0, 5, 0].
                    if (XAxis != null)
                    {
                        JArray jaAxis = new();
                        foreach (var item in XAxis)
                        {
                            jaAxis.Add(item);
                        }
                        jo.Add(new JProperty("xaxis", jaAxis));
                    }
                    lock (lockValue)
                    {
                        if (Value != null)
                        {
                            JArray ja = new();
                            foreach (var item in Value)
                            {
                                var key = item.Key;
                                var val = item.Value;
                                JArray ja2 = new();
                                ja2.Add(key);
                                if (val != null)
                                {
                                    foreach (var val2 in val)
                                    {
                                        ja2.Add(val2);
                                    }
                                }
                                ja.Add(ja2);
                            }
                            jo.Add(new JProperty("detail", ja));
                        }
                        else jo.Add(new JProperty("detail", new JArray()));
                        return jo;
                    }
                }
            }

            public class BTimeChart : BBase, ITimeChart
            {
                /// <summary>
                /// TimeChart is 8 in BType, the number GetJson sends as "type".
                /// </summary>
                public BType Type => BType.TimeChart;
                /// <summary>
                /// （2023-11-15 19：51）修改为【string：属性】【DateTime：时间】【double：值】
                /// （2024-05-12 21：09）修改为【DateTime：时间】【double：值】
                /// 时间自动管理列表会在读取或者发送数据过程中自动按照时间顺序排序（2023-11-15 19：51）
                /// 从这里可以看到编写易读性更强的代码的重要性！？（2024-05-12 21：06）
                /// </summary>
                public SortedDictionary<DateTime, List<double>> Value { get; set; }//时间自动排序（2023-11-15 19：51）
                /// <summary>
                /// Names of the series. The values in each entry of Value line up with Keys by
                /// position.
                /// </summary>
                public List<string> Keys { get; set; }
                /// <summary>
                /// Cap on the number of points used by Push. A value of 0 or less turns trimming
                /// off.
                /// </summary>
                public int MaxValueLength { get; set; }

                /// <summary>
                /// Only a SortedDictionary&lt;DateTime, List&lt;double&gt;&gt; is accepted. Any
                /// other value is ignored.
                /// </summary>
                public override void Refresh(dynamic val)
                {
                    if (val is SortedDictionary<DateTime, List<double>>)
                    {
                        if (BindingObj != null)
                        {
                            var fInfo = BindingMemberInfo as FieldInfo;
                            if (fInfo != null)
                            {
                                fInfo.SetValue(BindingObj, val);
                            }
                            else
                            {
                                var pInfo = BindingMemberInfo as PropertyInfo;
                                if (pInfo != null)
                                {
                                    pInfo.SetValue(BindingObj, val);
                                }
                            }
                        }
                        lock (lockValue)
                        {
                            Value = val;
                        }
                    }
                }
                public override dynamic GetValue()
                {
                    return Value;
                }

                /// <summary>
                /// Guards Value during Push, Refresh and GetJson.
                /// </summary>
                private readonly object lockValue = new();

                /// <summary>
                /// 时间图
                /// </summary>
                public BTimeChart(string name, List<string> keys, SortedDictionary<DateTime, List<double>> value, string groupName = "") : base(name, false, groupName)
                {
                    Keys = keys;
                    Value = value;
                    // Both constructors start the cap at 256 points.
                    MaxValueLength = 256;
                }

                public BTimeChart(string name, List<string> keys, object bindingObj, string bindingName, string groupName = "") : base(name, false, groupName)
                {
                    Keys = keys;
                    BindingObj = bindingObj;
                    BindingName = bindingName;
                    MaxValueLength = 256;
                }

                /// <summary>
                /// 获取一个新数据图的数据块
                /// </summary>
                public override JObject GetNewPartData()
                {
                    // Time charts supply no incremental data, so callers always get null.
                    return null;
                }

                /// <summary>
                /// Adds one time point. The callback gets the latest values keyed by series name,
                /// changes the ones it wants, and the result becomes a new entry at date, or at the
                /// current time. Keys the callback adds are dropped, because the new entry is built
                /// only from Keys.
                /// </summary>
                public void Push(Action<Dictionary<string, double>> func, DateTime? date = null)
                {
                    if (Value == null) Value = new();          //（2024-05-12 21：07）创建一个SortedDictionary版本的Value

                    //内存数据块
                    if (Keys == null || Value == null || func == null) return;
                    lock (lockValue)
                    {
                        //获取最后一组时间数据
                        var lastPair = Value.LastOrDefault();
                        //获取内存时间列表
                        //取出内存时间数据块
                        Dictionary<string,double> ds = new();
                        int idx = 0;
                        foreach (var key in Keys)
                        {
                            // On an empty chart every key starts at 0. Otherwise values are taken
                            // by position, so the latest entry must hold at least as many values
                            // as there are Keys; a shorter list throws ArgumentOutOfRangeException
                            // out of Push.
                            if (Value.Count == 0)
                            {
                                ds.Add(key, 0);
                                continue;
                            }
                            var val = lastPair.Value;
                            ds.Add(key, val[idx]);
                            idx += 1;
                        }
                        try
                        {
                            // Exceptions from the callback are swallowed, and whatever values it
                            // set before throwing are kept.
                            func(ds);
                        }
                        catch { }

                        // A null date means the current time. Two pushes with the same timestamp
                        // make Value.Add below throw ArgumentException.
                        if (date == null) date = DateTime.Now;
                        if(date is not DateTime) date = DateTime.Now;

                        List<double> val1 = new();
                        // A key the callback removed from ds makes this lookup throw
                        // KeyNotFoundException.
                        foreach (var key in Keys)
                        {
                            val1.Add(ds[key]);
                        }
                        // Trimming removes one entry per push, and only once Count is above the
                        // cap. With a cap of 256 the series settles at 257 entries: at 257 a push
                        // removes the earliest, leaving 256, and then adds one.
                        if(Value.Count > MaxValueLength && MaxValueLength>0) 
                        {   
                            //小于边界则什么都不干
                            //超过边界则把最前面的key上移，目的是保证点不会太多，导致绘图卡顿
                            var firstKey = Value.Keys.OrderBy(x => x).FirstOrDefault();
                            // The earliest time is removed, so the chart shows a sliding window of
                            // the latest points.
                            Value.Remove(firstKey);
                        }
                        Value.Add(date.Value, val1);
                        try
                        {
                            // The updated series is written back as a whole. A failed write is
                            // ignored.
                            if (BindingObj != null)
                            {
                                var fInfo = BindingMemberInfo as FieldInfo;
                                if (fInfo != null)
                                {
                                    fInfo.SetValue(BindingObj, Value);
                                }
                                else
                                {
                                    var pInfo = BindingMemberInfo as PropertyInfo;
                                    if (pInfo != null)
                                    {
                                        pInfo.SetValue(BindingObj, Value);
                                    }
                                }
                            }
                        }
                        catch { }
                    }
                }
                

                /// <summary>
                /// 获取Json格式
                /// </summary>
                public override JObject GetJson()
                {
                    JObject jo = new();
                    jo.Add(new JProperty("name", Name));
                    jo.Add(new JProperty("type", (int)Type));
                    jo.Add(new JProperty("writable", Writable));
                    // keys lists the series names. detail is a list of rows: first "x" followed by
                    // the time labels, then one row per key, made of the key followed by its
                    // values.
                    if (Keys != null)
                    {
                        JArray jaKeys = new();
                        foreach (var item in Keys)
                        {
                            jaKeys.Add(item);
                        }
                        jo.Add(new JProperty("keys", jaKeys));
                    }
                    lock (lockValue)
                    {
                        if (Value!= null)
                        {
                            JArray jav = new();//jArray1(1层)
                            JArray jax = new();//jArray2(2层)


                            jax.Add("x");//这里存储了横坐标
                            //创建一个代表y坐标的list
                            List<JArray> ys = new();
                            foreach (var item in Keys)
                            {
                                JArray jay = new();
                                jay.Add(item);
                                ys.Add(jay);
                            }

                            //遍历Value，写入时间列表 与 对齐值
                            foreach (var pair in Value)
                            {
                                //存储了每一个数据组的时间（2024-05-12 22：16）
                                var t = pair.Key;
                                // Times are formatted as day of month and clock time, so points a
                                // month apart show the same day number. The order of the labels
                                // comes from the sorted dictionary.
                                jax.Add(t.ToString(@"dd HH:mm:ss"));
                                //遍历Value的每一对keyValuePair，格式化数量固定的、名称有序的数据块
                                
                                //首先是时间
                                //获取每一对keyValuePair的值列表
                                //固定值
                                var val = pair.Value;   
                                // An entry whose value count differs from Keys adds its time label
                                // but no values, so each value row then has fewer entries than the
                                // x row.
                                if (val != null && val.Count>0 && val.Count == Keys.Count)
                                {   //加入值
                                    for(int i=0; i<val.Count; i++)
                                    {
                                        var val2 = val[i];
                                        ys[i].Add(val2);
                                    }
                                }
                            }

                            //加入横坐标
                            jav.Add(jax);
                            //加入y坐标
                            foreach (var ja in ys)
                            {
                                jav.Add(ja);
                            }
                            jo.Add(new JProperty("detail", jav));
                        }
                        else jo.Add(new JProperty("detail", new JArray()));
                    }
                    return jo;
                }

            }

            public class BPieChart : BBase, IPieChart
            {
                /// <summary>
                /// Guards Value in Refresh and the indexer. GetJson reads Value without it.
                /// </summary>
                private readonly object lockValue = new();
                public BType Type => BType.PieChart;
                /// <summary>
                /// 只适用于0-1之间，使用前，需要标准化
                /// </summary>
                public Dictionary<string, double> Value { get; set; }

                /// <summary>
                /// Only a Dictionary&lt;string, double&gt; is accepted. It is written back to the
                /// bound member and then replaces Value.
                /// </summary>
                public override void Refresh(dynamic val)
                {
                    if (val is Dictionary<string, double>)
                    {
                        if (BindingObj != null)
                        {
                            var fInfo = BindingMemberInfo as FieldInfo;
                            if (fInfo != null)
                            {
                                fInfo.SetValue(BindingObj, val);
                            }
                            else
                            {
                                var pInfo = BindingMemberInfo as PropertyInfo;
                                if (pInfo != null)
                                {
                                    pInfo.SetValue(BindingObj, val);
                                }
                            }
                        }
                        lock (lockValue)
                        {
                            Value = val;
                        }
                    }
                }
                public override dynamic GetValue()
                {
                    return Value;
                }

                public double this[string obj]
                {
                    get
                    {
                        // Returns 0 when Value is null or the slice name is unknown.
                        if (Value == null) return 0;
                        lock (lockValue)
                        {
                            if (!Value.ContainsKey(obj))
                            {
                                return 0;
                            }
                            return Value[obj];
                        }
                    }
                    set
                    {
                        lock (lockValue)
                        {
                            // Setting a slice adds it when it is missing, then writes the whole
                            // dictionary back to the bound member. A failed write is ignored.
                            if (Value == null) Value = new();
                            if (!Value.ContainsKey(obj))
                            {
                                Value.Add(obj, 0);
                            }
                            Value[obj] = value;
                            try
                            {
                                if (BindingObj != null)
                                {
                                    var fInfo = BindingMemberInfo as FieldInfo;
                                    if (fInfo != null)
                                    {
                                        fInfo.SetValue(BindingObj, Value);
                                    }
                                    else
                                    {
                                        var pInfo = BindingMemberInfo as PropertyInfo;
                                        if (pInfo != null)
                                        {
                                            pInfo.SetValue(BindingObj, Value);
                                        }
                                    }
                                }
                            }
                            catch { }
                        }
                    }
                }

                /// <summary>
                /// 饼图
                /// </summary>
                public BPieChart(string name, Dictionary<string, double> value, string groupName = "") : base(name, false, groupName)
                {
                    Value = value;
                }

                public BPieChart(string name, object bindingObj, string bindingName, string groupName = "") : base(name, false, groupName)
                {
                    BindingObj = bindingObj;
                    BindingName = bindingName;
                }

                /// <summary>
                /// 获取Json格式
                /// </summary>
                public override JObject GetJson()
                {
                    JObject jo = new();
                    jo.Add(new JProperty("name", Name));
                    jo.Add(new JProperty("type", (int)Type));
                    jo.Add(new JProperty("writable", Writable));
                    // detail lists the slices as [name, value] pairs. A null Value sends an empty
                    // array.
                    if (Value != null)
                    {
                        JArray ja = new();
                        JArray ja2 = new();
                        foreach (var item in Value)
                        {
                            var key = item.Key;
                            var val = item.Value;

                            ja2 = new();
                            ja2.Add(key);
                            ja2.Add(val);
                            ja.Add(ja2);

                        }
                        jo.Add(new JProperty("detail", ja));
                    }
                    else jo.Add(new JProperty("detail", new JArray()));
                    return jo;
                }
            }

            public class BButton : BBase, IButton
            {
                public BType Type => BType.Button;

                /// <summary>
                /// 按钮显示文字
                /// </summary>
                public string Content { get; set; }
                public Action<BButton> Click { get; set; }

                /// <summary>
                /// 使用JSon格式设置（外部API通信时的接口方法 - 稳定接口版，不可改变）  
                /// </summary>
                public override void SetJson(dynamic val)
                {
                    // The payload is not read, so any value the client sends for a button counts
                    // as a click.
                    Click?.Invoke(this);
                }

                /// <summary>
                /// 按钮
                /// </summary>
                public BButton(string name, string content, Action<BButton> click, string groupName = "") : base(name, true, groupName)
                {
                    Content = content;
                    Click = click;
                }

                /// <summary>
                /// 获取Json格式
                /// </summary>
                public override JObject GetJson()
                {
                    JObject jo = new();
                    jo.Add(new JProperty("name", Name));
                    jo.Add(new JProperty("type", (int)Type));
                    // A button is always reported as writable so the client lets the user press
                    // it.
                    jo.Add(new JProperty("writable", true));
                    jo.Add(new JProperty("detail", Content));
                    return jo;
                }
            }

            public class BComboBox : BBase, IComboBox
            {
                public BType Type => BType.ComboBox;

                /// <summary>
                /// 是否为复合选择列表
                /// </summary>
                public bool MultipleSelect { get; set; }

                /// <summary>
                /// 选择列表
                /// </summary>
                public List<string> Items { get; set; }

                /// <summary>
                /// 被选中的列表
                /// </summary>
                public List<string> SelecttedItems { get; set; }

                /// <summary>
                /// 被选中项被改变
                /// </summary>
                public Action<BComboBox> SelecttedChanged { get; set; }

                /// <summary>
                /// A List&lt;string&gt; is stored by reference. A JArray, as SetJson passes, is
                /// turned into strings using each token's ToString. Anything else, including null,
                /// leaves the selection unchanged. Nothing is written to a bound member.
                /// </summary>
                public override void Refresh(dynamic val)
                {
                    if (val is List<string>)
                    {
                        SelecttedItems = val;
                    }
                    else if (val is JArray)
                    {
                        List<string> strs = new();
                        foreach (JToken item in val)
                        {
                            strs.Add(item.ToString());
                        }
                        SelecttedItems = strs;
                    }
                }

                public override dynamic GetValue()
                {
                    return SelecttedItems;
                }

                /// <summary>
                /// 使用JSon格式设置
                /// </summary>
                public override void SetJson(dynamic val)
                {
                    JObject jo = JObject.Parse(val);
                    // A value that is not a JSON array gives null, so the selection stays as it
                    // was while SelecttedChanged still runs.
                    JArray arr = jo["value"] as JArray;
                    Refresh(arr);
                    SelecttedChanged?.Invoke(this);
                }

                public BComboBox(string name, bool multi, List<string> items, Action<BComboBox> selecttedChanged, string groupName = "") : base(name, true, groupName)
                {
                    MultipleSelect = multi;
                    Items = items;
                    SelecttedChanged = selecttedChanged;
                }

                public BComboBox(string name, bool multi, List<string> items, List<string> selecttedItems, Action<BComboBox> selecttedChanged, string groupName = "") : base(name, true, groupName)
                {
                    MultipleSelect = multi;
                    Items = items;
                    SelecttedItems = selecttedItems;
                    SelecttedChanged = selecttedChanged;
                }

                /// <summary>
                /// 获取Json格式
                /// </summary>
                public override JObject GetJson()
                {
                    JObject jo = new();
                    jo.Add(new JProperty("name", Name));
                    jo.Add(new JProperty("type", (int)Type));
                    jo.Add(new JProperty("multiple", MultipleSelect));
                    // Reported as not writable whatever Writable holds.
                    jo.Add(new JProperty("writable", false));

                    if (Items != null)
                    {
                        JArray ja = new();
                        foreach (var item in Items)
                        {
                            ja.Add(item);
                        }
                        // detail carries the choices and selecttedItems carries the current
                        // selection. Each key is left out while its list is null.
                        jo.Add(new JProperty("detail", ja));
                    }
                    if (SelecttedItems != null)
                    {
                        JArray ja = new();
                        foreach (var item in SelecttedItems)
                        {
                            ja.Add(item);
                        }
                        jo.Add(new JProperty("selecttedItems", ja));
                    }
                    return jo;
                }
            }

            public class BProgress : BBase, IProgress
            {
                public BType Type => BType.Progress;
                public double Min { get; set; }
                public double Now { get; set; }
                public double Max { get; set; }

                /// <summary>
                /// 放大或者缩小
                /// </summary>
                public Action<BProgress> ScaleChanged { get; set; }

                /// <summary>
                /// Values outside the range are clamped: with Min 0 and Max 100, 120 becomes 100
                /// and -5 becomes 0. A value that does not convert to double is ignored.
                /// </summary>
                public override void Refresh(dynamic val)
                {
                    if (val is double)
                    {
                        if (val < Min) Now = Min;
                        else if (val > Max) Now = Max;
                        else Now = val;
                    }
                    else
                    {
                        try
                        {
                            var val2 = Convert.ToDouble(val);
                            if (val2 < Min) Now = Min;
                            else if (val2 > Max) Now = Max;
                            else Now = val2;
                        }
                        catch
                        {
                        }
                    }
                }

                public override dynamic GetValue()
                {
                    return Now;
                }

                /// <summary>
                /// 使用JSon格式设置
                /// </summary>
                public override void SetJson(dynamic val)
                {
                }

                /// <summary>
                /// 进度条 - 默认不可写
                /// </summary>
                public BProgress(string name, double min, double max, double now, string groupName = "") : base(name, false, groupName)
                {
                    // Reversed bounds are swapped, so min 10 and max 0 give Min 0 and Max 10. The
                    // starting value is then clamped into that range.
                    Min = min < max ? min : max;
                    Max = max > min ? max : min;
                    if (now < Min) Now = Min;
                    else if (now > Max) Now = Max;
                    else Now = now;
                    Writable = false;
                }

                /// <summary>
                /// 进度条 - 默认不可写
                /// </summary>
                public BProgress(string name, double min, double max, object bindingObj, string bindingName, string groupName = "") : base(name, false, groupName)
                {
                    // The bound form starts with Now at 0 even when 0 is outside the range, until
                    // the first refresh clamps it.
                    Min = min < max ? min : max;
                    Max = max > min ? max : min;
                    BindingObj = bindingObj;
                    BindingName = bindingName;
                    // Both constructors force Writable to false, and SetJson ignores client input,
                    // so the bar changes only through Refresh.
                    Writable = false;
                }

                /// <summary>
                /// 获取Json格式
                /// </summary>
                public override JObject GetJson()
                {
                    JObject jo = new();
                    jo.Add(new JProperty("name", Name));
                    jo.Add(new JProperty("type", (int)Type));
                    JObject bg = new();
                    bg.Add(new JProperty("min", Min));
                    bg.Add(new JProperty("max", Max));
                    bg.Add(new JProperty("now", Now));
                    jo.Add(new JProperty("detail", bg));
                    jo.Add(new JProperty("writable", Writable));
                    return jo;
                }
            }

            public class BLEDArray : BBase, ILEDArray
            {
                public BType Type => BType.LEDArray;

                /// <summary>
                /// LED是否有效
                /// </summary>
                public Dictionary<string, bool> LEDStatus { get; set; }

                /// <summary>
                /// LED状态改变
                /// </summary>
                public Action<BLEDArray> LEDStatusChanged { get; set; }

                /// <summary>
                /// Only a Dictionary&lt;string, bool&gt; is accepted, and it is stored by
                /// reference. Unlike the indexer setter, this does not write it back to the bound
                /// member.
                /// </summary>
                public override void Refresh(dynamic val)
                {
                    if (val is Dictionary<string, bool>)
                    {
                        lock (lockValue)
                        {
                            LEDStatus = val;
                        }
                    }
                }

                private readonly object lockValue = new();
                public bool this[string obj]
                {
                    get
                    {
                        // An unset array or an unknown LED name reads as false.
                        if (LEDStatus == null) return false;
                        lock (lockValue)
                        {
                            if (!LEDStatus.ContainsKey(obj))
                            {
                                return false;
                            }
                            return LEDStatus[obj];
                        }
                    }
                    set
                    {
                        // Setting an LED adds it when it is missing and then writes the whole
                        // dictionary back to the bound member. A failed write is ignored.
                        lock (lockValue)
                        {
                            if (LEDStatus == null) LEDStatus = new();
                            if (!LEDStatus.ContainsKey(obj))
                            {
                                LEDStatus.Add(obj, false);
                            }
                            LEDStatus[obj] = value;
                            try
                            {
                                if (BindingObj != null)
                                {
                                    var fInfo = BindingMemberInfo as FieldInfo;
                                    if (fInfo != null)
                                    {
                                        fInfo.SetValue(BindingObj, LEDStatus);
                                    }
                                    else
                                    {
                                        var pInfo = BindingMemberInfo as PropertyInfo;
                                        if (pInfo != null)
                                        {
                                            pInfo.SetValue(BindingObj, LEDStatus);
                                        }
                                    }
                                }
                            }
                            catch { }
                        }
                    }
                }

                public override dynamic GetValue()
                {
                    return LEDStatus;
                }

                /// <summary>
                /// LED阵列组 - 默认不可写
                /// </summary>
                public BLEDArray(string name, Dictionary<string, bool> ledStatus, string groupName = "") : base(name, false, groupName)
                {
                    LEDStatus = ledStatus;
                }

                /// <summary>
                /// LED阵列组 - 默认不可写
                /// </summary>
                public BLEDArray(string name, object bindingObj, string bindingName, string groupName = "") : base(name, false, groupName)
                {
                    BindingObj = bindingObj;
                    BindingName = bindingName;
                }

                /// <summary>
                /// 获取Json格式
                /// </summary>
                public override JObject GetJson()
                {
                    JObject jo = new();
                    jo.Add(new JProperty("name", Name));
                    jo.Add(new JProperty("type", (int)Type));
                    jo.Add(new JProperty("writable", Writable));
                    lock (lockValue)
                    {
                        // detail is a list of objects with name and value. While LEDStatus is null
                        // the key is left out entirely, whereas the charts send an empty array.
                        if (LEDStatus != null)
                        {
                            JArray ja = new();
                            JObject jo2 = new JObject();
                            foreach (var item in LEDStatus)
                            {
                                var name = item.Key;
                                var val = item.Value;
                                jo2 = new JObject();
                                jo2.Add(new JProperty("name", name));
                                jo2.Add(new JProperty("value", val));
                                ja.Add(jo2);
                            }
                            jo.Add(new JProperty("detail", ja));
                        }
                    }
                    return jo;
                }
            }

            /// <summary>
            /// Cell key for BTable, made of a row and a column and compared by value, so two keys
            /// with the same indexes find the same dictionary entry.
            /// </summary>
            public struct TableIdx
            {
                /// <summary>
                /// 行索引
                /// </summary>
                public int RowIdx { get; set; }
                /// <summary>
                /// 列索引
                /// </summary>
                public int ColumnIdx { get; set; }

                /// <summary>
                /// TableIdx 的构造函数
                /// </summary>
                public TableIdx(int rowIdx, int columnIdx)
                {
                    RowIdx = rowIdx;
                    ColumnIdx = columnIdx;
                }
                #region 重写

                //对象相等
                public override bool Equals(object obj)
                {
                    if (obj is not TableIdx) return false;
                    var to = (TableIdx)obj;
                    if (to.RowIdx == RowIdx && to.ColumnIdx == ColumnIdx)
                        return true;

                    return false;
                }

                // 对象哈希
                public override int GetHashCode()
                {
                    // XOR of the two indexes, since Int32.GetHashCode returns the value itself.
                    // (1, 2) and (2, 1) both hash to 3, and every cell with equal row and column
                    // hashes to 0; Equals tells these keys apart.
                    return RowIdx.GetHashCode() ^ ColumnIdx.GetHashCode();
                }

                //重载==
                public static bool operator ==(TableIdx x, TableIdx y)
                {
                    // Uses the same test as Equals, so == and Equals always agree.
                    return x.RowIdx == y.RowIdx && x.ColumnIdx == y.ColumnIdx;
                }

                //重载！=
                public static bool operator !=(TableIdx x, TableIdx y)
                {
                    return !(x == y);
                }
                #endregion

            }

            public class BTable : BBase, ITable
            {
                public BType Type => BType.Table;

                /// <summary>
                /// 表格表头 --> 列数
                /// </summary>
                public List<string> Header { get; set; }

                /// <summary>
                /// 表格内容 --> <(行,列)，内容>()
                /// </summary>
                public Dictionary<TableIdx, string> TableInfo { get; set; }

                /// <summary>
                /// 表格显示的最大行数
                /// </summary>
                public int MaxInfoLength { get; set; }

                /// <summary>
                /// 表格被选中的行的索引
                /// </summary>
                public int SelecttedRow { get; set; }

                /// <summary>
                /// 表格被选中的行的内容
                /// </summary>
                public List<string> SelecttedRowInfo { get; set; }

                /// <summary>
                /// 被选中行的内容发生改变
                /// </summary>
                public Action<BTable> SelecttedChanged { get; set; }

                /// <summary>
                /// Highest row index present, or -1 for an empty table. TableInfo must not be null
                /// here.
                /// </summary>
                public int GetMaxIdx()
                {
                    if (TableInfo.Count == 0) return -1;
                    return TableInfo.Max(x => x.Key.RowIdx);
                }

                /// <summary>
                /// Only a Dictionary&lt;TableIdx, string&gt; is accepted. It is written back to the
                /// bound member and then replaces TableInfo.
                /// </summary>
                public override void Refresh(dynamic val)
                {
                    if (val is Dictionary<TableIdx, string>)
                    {
                        if (BindingObj != null)
                        {
                            var fInfo = BindingMemberInfo as FieldInfo;
                            if (fInfo != null)
                            {
                                fInfo.SetValue(BindingObj, val);
                            }
                            else
                            {
                                var pInfo = BindingMemberInfo as PropertyInfo;
                                if (pInfo != null)
                                {
                                    pInfo.SetValue(BindingObj, val);
                                }
                            }
                        }
                        lock (lockValue)
                        {
                            TableInfo = val;
                        }
                    }
                }

                public override dynamic GetValue()
                {
                    return TableInfo;
                }

                /// <summary>
                /// 使用JSon格式设置
                /// </summary>
                public override void SetJson(dynamic val)
                {
                    // Expects {"value":{"selecttedRow":..., "selecttedRowInfo":[...]}}. A row that
                    // is empty or not an integer gives -1. A missing selecttedRow, or a
                    // selecttedRowInfo that is not an array, throws; SelecttedRow may already be
                    // set by then, and SelecttedChanged does not run.
                    JObject jo = JObject.Parse(val);
                    JObject jvalue = jo["value"] as JObject;
                    List<string> strs = new();
                    string str = jvalue["selecttedRow"].ToString();
                    if (str != null && str != "")
                    {
                        //选择行转换
                        try
                        {
                            var idx = Convert.ToInt32(str);
                            SelecttedRow = idx;
                        }
                        catch
                        {
                            SelecttedRow = -1;
                        }
                    }
                    else
                    {
                        SelecttedRow = -1;
                    }

                    //选择行值转换
                    JArray jarr = jvalue["selecttedRowInfo"] as JArray;
                    foreach (JToken item in jarr)
                    {
                        strs.Add(item.ToString());
                    }
                    SelecttedRowInfo = strs;
                    SelecttedChanged?.Invoke(this);
                }

                /// <summary>
                /// Guards TableInfo in Refresh, the indexer, GetSum and both JSON methods.
                /// GetMaxIdx and the empty check in GetSum read TableInfo without it.
                /// </summary>
                private readonly object lockValue = new();

                /// <summary>
                /// 表格
                /// </summary>
                public BTable(string name, List<string> header, Dictionary<TableIdx, string> tableInfo, Action<BTable> selecttedChanged = null, string groupName = "") : base(name, false, groupName)
                {
                    MaxInfoLength = 512;
                    Header = header;
                    TableInfo = tableInfo;
                    SelecttedChanged = selecttedChanged;
                }

                /// <summary>
                /// 表格
                /// </summary>
                public BTable(string name, List<string> header, object bindingObj, string bindingName, Action<BTable> selecttedChanged = null, string groupName = "") : base(name, false, groupName)
                {
                    MaxInfoLength = 512;
                    Header = header;
                    BindingObj = bindingObj;
                    BindingName = bindingName;
                    SelecttedChanged = selecttedChanged;
                }

                public string this[int rowIdx, int columnIdx]
                {
                    get
                    {
                        // Reading creates an empty TableInfo when there is none, and an unknown
                        // cell reads as an empty string.
                        TableIdx ti = new TableIdx(rowIdx, columnIdx);
                        lock (lockValue)
                        {
                            if (TableInfo == null) TableInfo = new();
                            if (!TableInfo.ContainsKey(ti))
                            {
                                return "";
                            }
                            return TableInfo[ti];
                        }
                    }
                    set
                    {
                        TableIdx ti = new TableIdx(rowIdx, columnIdx);
                        lock (lockValue)
                        {
                            if (TableInfo == null) TableInfo = new();
                            if (Header == null) Header = new();
                            if (!TableInfo.ContainsKey(ti))
                            {
                                // The check counts cells, not rows. With MaxInfoLength 512 and 4
                                // header columns, the threshold is 2048 cells; an empty Header
                                // gives 0. A new cell past the threshold is not written.
                                if (TableInfo.Count < MaxInfoLength*Header.Count)
                                    TableInfo.Add(ti, "");
                                else
                                    return;
                            }
                            // An existing cell is always overwritten, even when the table has
                            // reached its cap.
                            TableInfo[ti] = value;
                            try
                            {
                                if (BindingObj != null)
                                {
                                    var fInfo = BindingMemberInfo as FieldInfo;
                                    if (fInfo != null)
                                    {
                                        // The write-back happens only when the member's declared
                                        // type is exactly Dictionary<TableIdx, string>. A member
                                        // of any other type keeps its value.
                                        if(fInfo.FieldType == typeof(Dictionary<TableIdx, string>))
                                        {
                                            fInfo.SetValue(BindingObj, TableInfo);
                                        }
                                    }
                                    else
                                    {
                                        var pInfo = BindingMemberInfo as PropertyInfo;
                                        if (pInfo != null)
                                        {
                                            if(pInfo.PropertyType == typeof(Dictionary<TableIdx, string>))
                                            {
                                                pInfo.SetValue(BindingObj, TableInfo);
                                            }
                                        }
                                    }
                                }
                            }
                            catch { }
                        }
                    }
                }

                /// <summary>
                /// Counts distinct row indexes, not the highest index plus one: cells (0,0), (0,1)
                /// and (5,0) give 2.
                /// </summary>
                public int GetSum()
                {
                    int sum;
                    if (TableInfo == null || TableInfo.Count == 0) sum = 0;
                    else
                    {
                        lock (lockValue)
                        {
                            var tInfo = TableInfo.DistinctBy(x => x.Key.RowIdx);
                            sum = tInfo.Count();
                        }
                    }
                    return sum;
                }

                /// <summary>
                /// 获取Json格式
                /// </summary>
                public override JObject GetPartJson(int pageIdx, int onePageSum)
                {
                    JObject jo = new();
                    jo.Add(new JProperty("name", Name));
                    jo.Add(new JProperty("type", (int)Type));
                    jo.Add(new JProperty("writable", Writable));
                    int sum = GetSum();
                    jo.Add(new JProperty("sum", sum));
                    // The page count is the number of full pages plus one: sum 200 with 97 per
                    // page gives 3 pages, and sum 194 also gives 3, with an empty third page. An
                    // onePageSum of 0 throws DivideByZeroException. The requested page is clamped
                    // between 1 and that count.
                    int pageSum = sum / onePageSum + 1;
                    if (pageIdx < 1) pageIdx = 1;
                    if (pageIdx > pageSum) pageIdx = pageSum;
                    pageIdx--;
                    // Rows are picked by their index value, not by their position among the rows
                    // present. Page 2 of 97 covers row indexes 97 to 193, so a sparse table can
                    // have empty or short pages.
                    int beginIdx = pageIdx * onePageSum;//0-97-194
                    int endIdx = (pageIdx + 1) * onePageSum;//97-194-291
                    lock (lockValue)
                    {
                        // With a null TableInfo the detail key is left out.
                        if (TableInfo != null)
                        {
                            JArray ja = new();
                            foreach (var item in TableInfo)
                            {
                                var key = item.Key;
                                var val = item.Value;

                                var r = key.RowIdx;
                                var c = key.ColumnIdx;
                                if (r >= beginIdx && r < endIdx)
                                {
                                    JObject jo2 = new JObject();
                                    jo2.Add(new JProperty("r", r));
                                    jo2.Add(new JProperty("c", c));
                                    jo2.Add(new JProperty("v", val));
                                    ja.Add(jo2);
                                }
                            }
                            jo.Add(new JProperty("detail", ja));

                        }
                        return jo;
                    }
                }

                public override JObject GetJson()
                {
                    JObject jo = new();
                    jo.Add(new JProperty("name", Name));
                    jo.Add(new JProperty("type", (int)Type));
                    jo.Add(new JProperty("writable", Writable));
                    // sum is the distinct row count from GetSum, taken before the lock below is
                    // entered.
                    jo.Add(new JProperty("sum", GetSum()));

                    if (Header != null)
                    {
                        JArray ja = new();
                        foreach (var item in Header)
                        {
                            ja.Add(item);
                        }
                        jo.Add(new JProperty("header", ja));
                    }
                    lock (lockValue)
                    {
                        if (TableInfo != null)
                        {
                            JArray ja = new();
                            // The full JSON sends every cell as an object with r, c and v.
                            // GetPartJson sends the same shape for one page of rows.
                            foreach (var item in TableInfo)
                            {
                                var key = item.Key;
                                var val = item.Value;

                                var r = key.RowIdx;
                                var c = key.ColumnIdx;
                                JObject jo2 = new JObject();
                                jo2.Add(new JProperty("r", r));
                                jo2.Add(new JProperty("c", c));
                                jo2.Add(new JProperty("v", val));
                                ja.Add(jo2);
                            }
                            jo.Add(new JProperty("detail", ja));
                        }
                        return jo;
                    }
                }
            }

            /// <summary>
            /// 基类
            /// </summary>
            public interface BItem
            {
                BType Type { get; }
                /// <summary>
                /// BMType finds components by GroupName and Name. Group is the BGroup set when the
                /// component was constructed.
                /// </summary>
                BGroup Group { get; set; }
                string GroupName { get; set; }
                string Name { get; set; }
                bool Writable { get; set; }
                /// <summary>
                /// BindingObj and BindingName come from the builder's expression. BindingType and
                /// BindingMemberInfo are filled in by BindingProcess once the member has been
                /// found.
                /// </summary>
                object BindingObj { get; set; }
                Type BindingType { get; set; }
                MemberInfo BindingMemberInfo { get; set; }
                string BindingName { get; set; }
                /// <summary>
                /// 动态生成数据 - 使用Json数据序列化传输数据
                /// </summary>
                JObject GetJson();
                /// <summary>
                /// 获取Json格式 - 当需要发送部分数据时
                /// 当知道接受者对象处于峰值时需要把表格发送给它的数据时，需要分段发送
                /// （2024-05-07 18：43）本质是分页发送
                /// </summary>
                JObject GetPartJson(int pageIdx, int onePageSum);
                /// <summary>
                /// 获取Json格式 - 当需要发送部分数据时
                /// 当知道接受者对象处于峰值时需要把表格发送给它的数据时，需要分段发送
                /// （2024-05-07 18：53）本质是发送增长数据
                /// </summary>
                JObject GetNewPartData();
                /// <summary>
                /// 使用JSon格式设置（外部API通信时的接口方法 -  稳定接口版，不可改变）  
                /// Json数据格式：Object("type","val");  
                /// 如果若要拓展，修改组件进行规范化设计，切记不建议使用拓展方法。  
                /// </summary>
                void SetJson(dynamic val);
                /// <summary>
                /// 刷新组件的值
                /// </summary>
                void Refresh(dynamic val);
                /// <summary>
                /// 获取组件的值
                /// </summary>
                dynamic GetValue();
            }

            /// <summary>
            /// 输入组件类型
            /// </summary>
            public enum BType
            {
                /// <summary>
                /// These numbers are the "type" codes in the components' JSON, so changing them
                /// changes what clients receive.
                /// </summary>
                LEDArray = 0,
                Label = 1,
                Progress = 2,
                CheckBox = 3,
                Button = 4,
                ComboBox = 5,
                TextBox = 6,
                Slider = 7,
                TimeChart = 8,
                DataChart = 9,
                PieChart = 10,
                Table = 11
            }

            /// <summary>
            /// 可控制高度界面
            /// </summary>
            public interface HeightChangedable
            {
                /// <summary>
                /// 滚动区域的高度，适用于文本块，为0则不设置滚动区域，具有滚动区域。
                /// </summary>
                public double Height { get; set; }
            }


            /// <summary>
            /// 标签接口
            /// </summary>
            public interface ILabel : HeightChangedable
            {
                string Text { get; set; }
            }

            /// <summary>
            /// 文本框接口
            /// </summary>
            public interface ITextBox : HeightChangedable
            {
                string Text { get; set; }
                Action<BTextBox> TextChanged { get; set; }
            }

            /// <summary>
            /// 复选框接口
            /// </summary>
            public interface ICheckBox
            {
                /// <summary>
                /// 使能开关
                /// </summary>
                bool Enable { get; set; }
                /// <summary>
                /// 当使能状态改变时执行的操作
                /// </summary>
                Action<BCheckBox> StatusChanged { get; set; }
            }

            /// <summary>
            /// 滑动杆组件接口
            /// </summary>
            public interface ISlider
            {
                double Min { get; set; }
                double Max { get; set; }
                double Value { get; set; }
                Action<BSlider> ValueChanged { get; set; }
            }

            /// <summary>
            /// 数据图表
            /// </summary>
            public interface IDataChart
            {
                List<string> XAxis { get; set; }
                double this[string x, string obj] { get; set; }
            }

            /// <summary>
            /// 时间图表
            /// </summary>
            public interface ITimeChart
            {
                void Push(Action<Dictionary<string, double>> func, DateTime? date = null);
                List<string> Keys { get; set; }
                //最大数据点数量
                int MaxValueLength { get; set; }
            }

            /// <summary>
            /// 饼图
            /// </summary>
            public interface IPieChart
            {
                Dictionary<string, double> Value { get; set; }
                double this[string obj] { get; set; }
            }

            /// <summary>
            /// 按钮
            /// </summary>
            public interface IButton
            {
                string Content { get; set; }
                Action<BButton> Click { get; set; }
            }

            /// <summary>
            /// 组合框
            /// </summary>
            public interface IComboBox
            {
                /// <summary>
                /// 复合选择列表
                /// </summary>
                bool MultipleSelect { get; set; }
                /// <summary>
                /// 元素
                /// </summary>
                List<string> Items { get; set; }
                /// <summary>
                /// 被选中的元素 - （多选或者单选）
                /// </summary>
                List<string> SelecttedItems { get; set; }
                /// <summary>
                /// 更改索引后的执行项
                /// </summary>
                Action<BComboBox> SelecttedChanged { get; set; }
            }

            /// <summary>
            /// 进度条复合控件接口
            /// </summary>
            public interface IProgress
            {
                double Min { get; set; }
                double Now { get; set; }
                double Max { get; set; }
                Action<BProgress> ScaleChanged { get; set; }
            }

            /// <summary>
            /// LED阵列接口
            /// </summary>
            public interface ILEDArray
            {
                bool this[string obj] { get; set; }
            }

            /// <summary>
            /// 数据表格接口
            /// </summary>
            public interface ITable
            {
                string this[int rowIdx, int columnIdx] { get; set; }
                /// <summary>
                /// 表格显示的最大行数
                /// </summary>
                int MaxInfoLength { get; set; }
                /// <summary>
                /// 表格被选中的行的索引
                /// </summary>
                int SelecttedRow { get; set; }
                /// <summary>
                /// 表格被选中的行的内容
                /// </summary>
                List<string> SelecttedRowInfo { get; set; }
                /// <summary>
                /// 被选中行的内容发生改变
                /// </summary>
                Action<BTable> SelecttedChanged { get; set; }

                /// <summary>
                /// 表格内容 --> <(行,列)，内容>()
                /// </summary>
                Dictionary<TableIdx, string> TableInfo { get; set; }
                /// <summary>
                /// 表格表头 --> 列数
                /// </summary>
                List<string> Header { set; get; }
                /// <summary>
                /// 输出最大的行索引
                /// </summary>
                int GetMaxIdx();
            }

        }
        #endregion
    }
}
