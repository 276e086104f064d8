using System.Windows.Media;

namespace BradeZo.WindowsAddition
{
    /// <summary>
    /// 颜色选择对话框：系统颜色对话框，打开时选中给定的颜色。确定后 SelectedColor 为选中的颜色
    /// （系统对话框不选透明度，保留原颜色的透明度）
    /// </summary>
    public class ColorPickerFrm
    {
        public Color SelectedColor { get; private set; }

        public ColorPickerFrm(Color color)
        {
            SelectedColor = color;
        }

        /// <summary>
        /// true when the user confirmed a colour, false when cancelled.
        /// </summary>
        public bool? ShowDialog()
        {
            // ColorDialog has no alpha, so only RGB goes in; the dialog is disposed on return.
            using var dialog = new System.Windows.Forms.ColorDialog()
            {
                FullOpen = true,
                Color = System.Drawing.Color.FromArgb(SelectedColor.R, SelectedColor.G, SelectedColor.B)
            };
            if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return false;
            // Alpha comes from the colour given at construction; cancelling leaves SelectedColor
            // unchanged.
            SelectedColor = Color.FromArgb(SelectedColor.A, dialog.Color.R, dialog.Color.G, dialog.Color.B);
            return true;
        }
    }
}
