using BradeZo.Viewer.View;

namespace BradeZo.Modules.ConfigCenter
{
    /// <summary>
    /// Handler for highlight changes. Its args type comes from BradeZo.Viewer.View.
    /// </summary>
    public delegate void HighLightChangedEventHandler(object sender, HighLightChangedEventArgs e);
}
