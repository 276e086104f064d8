/*
 * Scroll viewer that skips its own key handling when the key event came from an embedded WebView2,
 * so those keys don't scroll the viewer.
 */
namespace Debugger
{
    using System.Net.NetworkInformation;
    using System.Runtime.CompilerServices;
    using System.Runtime.Versioning;
    using System.Windows.Threading;

    public class CustomScrollViewer : System.Windows.Controls.ScrollViewer
    {
        protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            if (!(e.OriginalSource is Microsoft.Web.WebView2.Wpf.WebView2))
            {
                base.OnKeyDown(e);
            }
        }
    }
}
