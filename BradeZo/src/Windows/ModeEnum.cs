namespace BradeZo.Windows
{
    /// <summary>How a dock item is shown: docked in the main window, floating in its own window, or a window that never docks.</summary>
    public enum ModeEnum
    {
        Control,
        Windows,
        NotDock,
    }

    /// <summary>The side of the main window a docked item stands on; Other is docked nowhere.</summary>
    public enum EmbeddedModeEnum
    {
        LeftDock,
        RightDock,
        BottomDock,
        Other,
    }
}
