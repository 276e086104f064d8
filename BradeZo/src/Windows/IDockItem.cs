using System;
using System.Windows.Media;

namespace BradeZo.Windows
{
    /// <summary>
    /// A pane the main window can dock into its left, right or bottom panel, float in a
    /// DockWindow, or show as a window of its own (DockUserControl implements it).
    /// </summary>
    public interface IDockItem
    {
        delegate void DockItemCloseEventHandler(object sender, EventArgs e);

        event DockItemCloseEventHandler DockItemCloseEvent;

        ModeEnum Mode { get; set; }
        EmbeddedModeEnum EmbeddedMode { get; set; }
        DockWindow DockWin { get; set; }
        string Title { get; set; }
        string IconText { get; set; }
        DrawingImage Icon { get; set; }
        bool MaxFlag { get; set; }
        bool TopMost { get; set; }
        bool Transparent { get; set; }
        bool Fold { get; set; }
        double RestoreWidth { get; set; }
        double RestoreHeight { get; set; }

        void ClosingDock();
        void CloseDock();
    }
}
