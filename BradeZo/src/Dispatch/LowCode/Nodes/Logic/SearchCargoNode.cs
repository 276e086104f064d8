/*
 * Declares a cargo name and a search area as inputs, with a TI signal and Cargo and TO outputs.
 * Load subscribes to all three inputs with one shared callback. In the callback's code the only
 * output assigned is TO, which copies each TI value, so Cargo keeps its initial value.
 */
using BradeZo.Dispatch.LowCode.Editor;
using BradeZo.Items;

namespace BradeZo.Dispatch.LowCode.Nodes.Logic
{
    public class SearchCargoNode : LowCodeNode
    {
        public override string Name { get => NameDefine; }

        private ValueNodeInput<string> CargoName { get; set; } = new ValueNodeInput<string>() { Name = "货物名称", Editor = new EditorTextBoxVM() };
        /// <summary>
        /// Typed as object, so any value can be connected here, and the callback only checks it for
        /// null.
        /// </summary>
        private ValueNodeInput<object> SearchArea { get; set; } = new ValueNodeInput<object>() { Name = "搜索范围(不填写则全局搜索，推荐子分类)" };
        private ValueNodeInput<bool?> TI { get; set; } = new ValueNodeInput<bool?>() { Name = "信号输入", Editor = new EditorCheckBoxVM() };
        private ValueNodeOutput<ICargo> Cargo { get; set; } = new ValueNodeOutput<ICargo>() { Name = "货物" };
        private ValueNodeOutput<bool?> TO { get; set; } = new ValueNodeOutput<bool?>() { Name = "信号输出" };

        //节点分类
        public static NodeSort MainType { get; set; } = new OperateNodeType();
        //节点名称
        public static string NameDefine { get; set; } = "查找货物";
        //4.1矢量库中unicode字符
        public static string FIcon { get; set; } = "\ue6b5";
        //排序指标
        public static int SortIndex { get; set; } = 4;

        //缓存类型对应端口
        public static List<System.Reflection.PropertyInfo> EndpointsProperties { get; set; } =
            GetAllEndpointsInfo(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        public SearchCargoNode()
        {
            InputsAdd(CargoName);
            InputsAdd(SearchArea);
            InputsAdd(TI);
            OutputsAdd(Cargo);
            OutputsAdd(TO);
        }

        public override void Load()
        {
            Action<object, object> assistAct = (obj, val) =>
            {
                if (obj == CargoName)
                {
                    if (val != null)
                    {
                    }
                }
                else if (obj == SearchArea)
                {
                    if (val != null)
                    {
                    }
                }
                else if (obj == TI)
                {
                    // A true TI and a false or null TI lead to the same result: only TO is
                    // assigned.
                    if (TI.Value == true)
                    {
                    }
                    // The cast with as passes false and null through as well as true, and a
                    // non-bool value would become null.
                    TO.Value = val as bool?;
                }
            };
            // The callback tells the three subscriptions apart by comparing obj with each
            // endpoint.
            Assist.Subscribe(Assist.WhenAnyValue(CargoName, x => x.Value), assistAct);
            Assist.Subscribe(Assist.WhenAnyValue(SearchArea, x => x.Value), assistAct);
            Assist.Subscribe(Assist.WhenAnyValue(TI, x => x.Value), assistAct);
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
