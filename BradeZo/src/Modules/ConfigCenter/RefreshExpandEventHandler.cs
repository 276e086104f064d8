using BradeZo.Viewer.View;

namespace BradeZo.Modules.ConfigCenter
{
    /// <summary>
    /// Handler for expand refreshes. Its args type comes from BradeZo.Viewer.View.
    /// </summary>
    public delegate void RefreshExpandEventHandler(object sender, RefreshExpandEventArgs e);
}
