/*
 * Holds a single shared Global instance that owns a NetWork and a list of built-in boolean trigger
 * logics, plus a process-wide integer ID allocator. The constructor runs InitTriggerLogic, so the
 * instance reached through Instance already carries six logic templates. Each template declares
 * named inputs and outputs through Add and supplies a Function that reads the inputs by those same
 * names through ToObject and writes its result into the output. GetID and RecordID share IDList
 * under one lock: GetID hands out one more than the largest recorded ID, and RecordID registers
 * IDs that arrive from elsewhere so later GetID calls move past them.
 */
using static BradeZo.Model.Global;
using BradeZo.Model.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using static BradeZo.Model.Rule.RuleTriggerValueIOHelper;

namespace BradeZo.Model.Rule
{
    public class Global
    {
        /// <summary>
        /// Raises PropertyChanged with the caller's member name filled in by the compiler, so a
        /// property setter can call it with no argument.
        /// </summary>
        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;
        public event PositionChangedEventHandler? PositionChanged;

        /// <summary>
        /// 本网络
        /// </summary>
        public NetWork NetWork { get; set; } = new NetWork();

        /// <summary>
        /// Catalogue of logic templates, filled by InitTriggerLogic in a fixed order: AND, OR, NOT,
        /// XNOR, XOR, then the single-input output sink.
        /// </summary>
        public SafeList<Interface.TriggerLogic> TriggerLogics { get; set; } = new SafeList<Interface.TriggerLogic>();
        /// <summary>
        /// 构造函数
        /// </summary>
        public Global()
        {
            // Runs on every construction, so each Global, including the static instance, builds
            // its own fresh set of templates.
            InitTriggerLogic();
        }
        /// <summary>
        /// 单例模式的 指向唯一的全局变量
        /// </summary>
        public static Global Instance => instance;
        /// <summary>
        /// Each block builds one template on its own; the string keys given to Add must match the
        /// keys its Function indexes, because the Function looks the values up by those keys.
        /// </summary>
        public void InitTriggerLogic()
        {
            //初始化触发逻辑
            // 与运算
            {
                Interface.TriggerLogic triggerLogic = new Interface.TriggerLogic()
                {
                    Name = "与"
                };
                // 添加输入
                Add<bool>(triggerLogic.Inputs, "I1", "", true);
                Add<bool>(triggerLogic.Inputs, "I2", "", true);
                // 添加输出
                Add<bool>(triggerLogic.Outputs, "O", "");
                // 定义逻辑
                triggerLogic.Function = (inputs, outputs) =>
                {
                    // Both inputs are read by name; the result goes into the output object rather
                    // than being returned, and the return value is always true.
                    bool I1 = ToObject<bool>(inputs["I1"]).Value;
                    bool I2 = ToObject<bool>(inputs["I2"]).Value;
                    // AND: O is true only when both inputs are true, e.g. true & false gives
                    // false.
                    ToObject<bool>(outputs["O"]).Value = I1 & I2;
                    return true;
                };
                TriggerLogics.Add(triggerLogic);
            }
            // 或运算
            {
                Interface.TriggerLogic triggerLogic = new Interface.TriggerLogic()
                {
                    Name = "或"
                };
                // 添加输入
                Add<bool>(triggerLogic.Inputs, "I1", "", true);
                Add<bool>(triggerLogic.Inputs, "I2", "", true);
                // 添加输出
                Add<bool>(triggerLogic.Outputs, "O", "");
                // 定义逻辑
                triggerLogic.Function = (inputs, outputs) =>
                {
                    bool I1 = ToObject<bool>(inputs["I1"]).Value;
                    bool I2 = ToObject<bool>(inputs["I2"]).Value;
                    // OR: O is true when either input is true, e.g. false | true gives true.
                    ToObject<bool>(outputs["O"]).Value = I1 | I2;
                    return true;
                };
                TriggerLogics.Add(triggerLogic);
            }
            // 非运算
            {

                Interface.TriggerLogic triggerLogic = new Interface.TriggerLogic()
                {
                    Name = "非"
                };
                // 添加输入
                Add<bool>(triggerLogic.Inputs, "I1", "", true);
                // 添加输出
                Add<bool>(triggerLogic.Outputs, "O", "");
                // 定义逻辑
                triggerLogic.Function = (inputs, outputs) =>
                {
                    bool I1 = ToObject<bool>(inputs["I1"]).Value;
                    // NOT: O is the inverse of the single input.
                    ToObject<bool>(outputs["O"]).Value = !I1;
                    return true;
                };
                TriggerLogics.Add(triggerLogic);
            }
            // 同或
            {

                Interface.TriggerLogic triggerLogic = new Interface.TriggerLogic()
                {
                    Name = "同或"
                };
                // 添加输入
                Add<bool>(triggerLogic.Inputs, "I1", "", true);
                Add<bool>(triggerLogic.Inputs, "I2", "", true);
                // 添加输出
                Add<bool>(triggerLogic.Outputs, "O", "");
                // 定义逻辑
                triggerLogic.Function = (inputs, outputs) =>
                {
                    bool I1 = ToObject<bool>(inputs["I1"]).Value;
                    bool I2 = ToObject<bool>(inputs["I2"]).Value;
                    // Comparing two bools for equality gives XNOR: true,true and false,false give
                    // true, while true,false gives false.
                    ToObject<bool>(outputs["O"]).Value = I1 == I2;
                    return true;
                };
                TriggerLogics.Add(triggerLogic);
            }
            // 异或
            {
                Interface.TriggerLogic triggerLogic = new Interface.TriggerLogic()
                {
                    Name = "异或"
                };
                // 添加输入
                Add<bool>(triggerLogic.Inputs, "I1", "", true);
                Add<bool>(triggerLogic.Inputs, "I2", "", true);
                // 添加输出
                Add<bool>(triggerLogic.Outputs, "O", "");
                // 定义逻辑
                triggerLogic.Function = (inputs, outputs) =>
                {
                    bool I1 = ToObject<bool>(inputs["I1"]).Value;
                    bool I2 = ToObject<bool>(inputs["I2"]).Value;
                    // XOR: true only when the inputs differ, e.g. true ^ false gives true.
                    ToObject<bool>(outputs["O"]).Value = I1 ^ I2;
                    return true;
                };
                TriggerLogics.Add(triggerLogic);
            }
            {
                // Sink template with one input named Input and no outputs; its Function reads the
                // input and returns true without writing anything.
                Interface.TriggerLogic triggerLogic = new Interface.TriggerLogic()
                {
                    Name = "输出"
                };
                // 添加输入
                Add<bool>(triggerLogic.Inputs, "Input", "", true);
                // 定义逻辑
                triggerLogic.Function = (inputs, outputs) =>
                {
                    bool Input = ToObject<bool>(inputs["Input"]).Value;

                    return true;
                };
                TriggerLogics.Add(triggerLogic);
            }
        }
        /// <summary>
        /// ID List
        /// </summary>
        public static int GetID()
        {
            // The lock makes the read-max-then-add sequence atomic, so two threads cannot receive
            // the same ID.
            lock (lockIDList)
            {
                int id = -1;
                // An empty list starts at 0; otherwise the next ID is max + 1, e.g. {0, 3, 5}
                // yields 6, so gaps below the maximum are never handed out.
                if (IDList.Count == 0)
                    id = 0;
                else
                    id = IDList.Max() + 1;

                IDList.Add(id);
                return id;
            }
        }
        public static void RecordID(int id)
        {
            lock (lockIDList)
            {
                // Adds only when absent, so this path never duplicates an ID; after recording 9,
                // the next GetID returns at least 10.
                if (IDList.IndexOf(id) == -1)
                    IDList.Add(id);
            }
        }

        public static List<int> IDList { get; set; } = new List<int>();
        private static readonly object lockIDList = new object();

        /// <summary>
        /// Static field initializers run in textual order, so IDList and its lock already exist
        /// when this instance is constructed.
        /// </summary>
        private static Global instance = new Global();
        public delegate void PendingConnectionEventHandler(object? sender, PendingConnectionEventArgs e);
        public delegate void PositionChangedEventHandler(object? sender, PositionChangedEventArgs e);
    }
}
