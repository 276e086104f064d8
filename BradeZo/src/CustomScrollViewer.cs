/*
 * Scroll viewer that drops key presses coming from a WebView2, so they never scroll it, and passes
 * every other key to the standard ScrollViewer handling.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using BradeZo;
using BradeZo.Model;
using BradeZo.Viewer.View;

namespace BradeZo
{
    public class CustomScrollViewer : ScrollViewer
    {
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // 如果Key事件来自WebView2，WebView2会触发ScrollViewer上下键滚动动作，直接屏蔽WebView2，但是滚动方向键有用，此处处理了WebView2的上下滚动时会触发ScrollViewer的滚动。
            if (e.OriginalSource is Microsoft.Web.WebView2.Wpf.WebView2)
            {
                return;
            }
            base.OnKeyDown(e);
        }

    }
}
