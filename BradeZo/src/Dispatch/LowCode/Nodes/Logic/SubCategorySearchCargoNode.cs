/*
 * Searches a named subcategory for cargo matching a name each time the signal input turns true,
 * and publishes the result through an untyped output. The constructor registers two text inputs,
 * the signal input and two outputs. Load watches only the signal, so both names are read as they
 * stand when it rises. The signal is passed on to the signal output on every change, true or not.
 */
using BradeZo.Dispatch.LowCode.Editor;
using BradeZo.Items;
using BradeZo.Model;
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace BradeZo.Dispatch.LowCode.Nodes.Logic
{
    /// <summary>
    /// 子分类中搜索货物
    /// </summary>

    public class SubCategorySearchCargoNode : LowCodeNode
    {
        public static NodeSort MainType { get; set; } = new OperateNodeType();
        public static string NameDefine { get; set; } = "子分类中查找货物";//节点类型名称,全局唯一!
        public static string FIcon { get; set; } = "\ue6b5";
        public static int SortIndex { get; set; } = 4;
        //程序集中的所有引脚
        public static List<System.Reflection.PropertyInfo> EndpointsProperties { get; set; } = LowCodeNode.GetAllEndpointsInfo(MethodBase.GetCurrentMethod().DeclaringType);

        public override string Name => NameDefine;

        //输入端点

        private ValueNodeInput<string> SubCategoryName { get; set; } = new ValueNodeInput<string>() { Name = "子分类名称", Editor = new EditorTextBoxVM() };
        private ValueNodeInput<string> CargoName { get; set; } = new ValueNodeInput<string>() { Name = "货物名称", Editor = new EditorTextBoxVM() };
        //输入信号端点
        private ValueNodeInput<bool?> TI { get; set; } = new ValueNodeInput<bool?>() { Name = "信号输入", Editor = new EditorCheckBoxVM() };
        //输出端点

        private ValueNodeOutput<object> CargosInfo { get; set; } = new ValueNodeOutput<object>() { Name = "货物信息输出" };

        //输出信号端点

        private ValueNodeOutput<bool?> TO { get; set; } = new ValueNodeOutput<bool?>() { Name = "信号输出" };


        public SubCategorySearchCargoNode()
        {

            InputsAdd(SubCategoryName);
            InputsAdd(CargoName);
            InputsAdd(TI);

            OutputsAdd(CargosInfo);
            OutputsAdd(TO);

        }


        public override void Load()
        {

            var action = new Action<object, object>((obj, val) =>
            {

                if (obj == TI)
                {
                    // False or null skips the search and only forwards the signal.
                    if ((bool?)val == true)
                    {
                        // Both names must be non-empty; otherwise no lookup happens and the cargo
                        // output keeps its old value.
                        if (!string.IsNullOrEmpty(SubCategoryName.Value) && !string.IsNullOrEmpty(CargoName.Value))
                        {
                            // The subcategory is fetched by name and then handed, with the cargo
                            // name, to API.GetCargoFromSubCategory.
                            var sc = SubCategoryCollection.Instance[SubCategoryName.Value];
                            var cargoInfo = API.GetCargoFromSubCategory(sc, CargoName.Value);
                            // With the null-conditional, a null result compares as false, so null
                            // and empty results both leave the output unchanged; only a result
                            // with one or more items replaces it.
                            if (cargoInfo?.Count > 0)
                            {
                                CargosInfo.Value = cargoInfo;
                            }
                        }
                    }
                    // Written after the cargo output, so a found result is already in place when
                    // the signal output changes.
                    TO.Value = (bool?)val;
                }
            });

            // Only the signal input is watched; edits to the two names alone never trigger a
            // search.
            Assist.Subscribe(Assist.WhenAnyValue(TI, x => x.Value), action, true);

        }

        public override void Dispose()
        {
            base.Dispose();
        }

    }
}
