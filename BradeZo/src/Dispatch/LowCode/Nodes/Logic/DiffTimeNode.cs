/*
 * Measures, in seconds, the time between the latest true on signal 1 and the latest true on signal
 * 2. Each input's handler records DateTime.Now when it sees true and then writes the gap to
 * DiffTime, while false and null are ignored. The sign tells which signal came last: the value is
 * positive when signal 2 set it and negative when signal 1 did.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using BradeZo.Dispatch.LowCode.Editor;
using BradeZo.Viewer;

namespace BradeZo.Dispatch.LowCode.Nodes.Logic
{
    public class DiffTimeNode:LowCodeNode
    {
        public override string Name { get => NameDefine; }
        private ValueNodeInput<bool?> T1 = new() { Name = "信号1", Editor = new EditorCheckBoxVM() };
        private ValueNodeInput<bool?> T2 = new() { Name = "信号2", Editor = new EditorCheckBoxVM() };
        private ValueNodeOutput<double> DiffTime = new() { Name = "时间差(秒)", Editor = null };

        /// <summary>
        /// Both records start when the node is constructed, so the first true on either input
        /// measures from roughly the node's creation.
        /// </summary>
        private DateTime t1Record = DateTime.Now;   //T1时间记录
        private DateTime t2Record = DateTime.Now;   //T2时间记录
        public DiffTimeNode():base()
        {
            InputsAdd(T1);
            InputsAdd(T2);
            OutputsAdd(DiffTime);
        }
        public override void Load()
        {

            Action<object,object> action = (obj, val) =>
            {
                if (obj == T1)
                {
                    if(((bool?)val).GetValueOrDefault())
                    {
                        t1Record = DateTime.Now;
                        // Duration() makes the gap absolute before it is negated. With signal 2 at
                        // 10.0 s and signal 1 at 12.5 s the output is -2.5, and a later signal 2
                        // at 13.0 s then gives 0.5.
                        DiffTime.Value = -1 * t2Record.Subtract(t1Record).Duration().TotalSeconds;
                    }
                }
                else if (obj == T2)
                {
                    if (((bool?)val).GetValueOrDefault())
                    {
                        t2Record = DateTime.Now;
                        DiffTime.Value = t2Record.Subtract(t1Record).Duration().TotalSeconds;
                    }
                }
            };
            Assist.Subscribe(Assist.WhenAnyValue(T1,x=>x.Value),action, true);
            Assist.Subscribe(Assist.WhenAnyValue(T2, x => x.Value), action, true);
        }
        public override void Dispose()
        {
            
            base.Dispose();
        }

        public static new NodeSort MainType { get; set; } = new TimeNodeType();
        public static new string NameDefine { get; set; } = "信号时间差";
        public static new string FIcon { get; set; } = "\ue682";
        public static new int SortIndex { get; set; } = 2;
        public static new List<PropertyInfo> EndpointsProperties { get; set; } = LowCodeNode.GetAllEndpointsInfo(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
