using System.Windows;

namespace BradeZo.Viewer.View
{
    /// <summary>
    /// 系统剪贴板
    /// </summary>
    public static class WindowsClipboard
    {
        /// <summary>
        /// Puts the text on the clipboard; null puts an empty text.
        /// </summary>
        public static void SetText(string text)
        {
            Clipboard.SetText(text ?? "");
        }
    }
}
