using static BradeZo.Model.Global;
using BradeZo.Model.Interface;
using System.Collections.ObjectModel;

namespace BradeZo.Modules.Castle
{
    /// <summary>
    /// 分类
    /// </summary>
    public class Classify:NotifyableBase,IClassify
    {
        /// <summary>
        /// 分类名称
        /// </summary>
        public string Name { get; set; } = "";

        /// <summary>
        /// 父级分类
        /// </summary>
        public IClassify? Parent { get; set; }

        /// <summary>
        /// 当前分类内包含的所有动作项
        /// </summary>
        public ObservableCollection<IFunctionDefine> Functions { get; } = new ObservableCollection<IFunctionDefine>();

        /// <summary>
        /// 存储子级分类元素
        /// </summary>
        public ObservableCollection<IClassify> Children { get; } = new ObservableCollection<IClassify>();
    }
}
