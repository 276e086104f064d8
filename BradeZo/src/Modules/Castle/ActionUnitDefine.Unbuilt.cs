using static BradeZo.Model.Global;
using BradeZo.Model.Interface;
using System.Collections.ObjectModel;

namespace BradeZo.Modules.Castle
{
    /// <summary>
    /// 代表工作项
    /// </summary>
    public class ActionUnitDefine:NotifyableBase,IActionUnitDefine
    {
        /// <summary>
        /// 动作生成器名称
        /// </summary>
        public IFunctionDefine GenerateBy { get; set; }= new FunctionDefine();

        /// <summary>
        /// 当前工作项的参数设置
        /// </summary>
        public ObservableCollection<IParaDefine> ParasDefine { get; }
            = new ObservableCollection<IParaDefine>();

        /// <summary>
        /// 结果配置
        /// </summary>
        public IResultDefine? ResultDefine { get; set; }

        /// <summary>
        /// 上一个工作项动作
        /// </summary>
        public IActionUnitDefine? Prev { get; set; }

        /// <summary>
        /// 下一个工作项动作
        /// </summary>
        public IActionUnitDefine? Next { get; set; }

        /// <summary>
        /// 直接父级
        /// </summary>
        public IContainer? DirectParent { get; set; }

        /// <summary>
        /// 容器
        /// </summary>
        public ObservableCollection<IActionUnitDefine> UnitDefines { get; } = new ObservableCollection<IActionUnitDefine>();
    }
}
