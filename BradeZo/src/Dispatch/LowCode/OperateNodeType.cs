/*
 * Gives a NodeSort subclass fixed starting values for its label, icon and brush color, each still
 * replaceable through its setter.
 */
using System.Windows.Media;

using BradeZo.Viewer.View;

namespace BradeZo.Dispatch.LowCode
{
    public class OperateNodeType : NodeSort
    {
        public override string Sort { get; set; } = CoreHelper.Map("操作");
        public override string Icon { get; set; } = "\ue6b5";
        /// <summary>
        /// The brush is built from a hex color string.
        /// </summary>
        public override Brush Color { get; set; } = CoreHelper.ToBrush("#3F9061");
    }
}
