// Stand-in for ScintillaNET: the arguments of the editor events the shell handles.
namespace ScintillaNET;

/// <summary>A character was typed; <see cref="Char"/> is its code.</summary>
public class CharAddedEventArgs : EventArgs
{
    public CharAddedEventArgs(int ch) { Char = ch; }
    public int Char { get; }
}

/// <summary>Text is about to be inserted at <see cref="Position"/>; a handler may change <see cref="Text"/>.</summary>
public class InsertCheckEventArgs : EventArgs
{
    public InsertCheckEventArgs(int position, string text)
    {
        Position = position;
        Text = text;
    }

    public int Position { get; }
    public string Text { get; set; }
}

/// <summary>The text or the selection changed.</summary>
public class UpdateUIEventArgs : EventArgs
{
    public UpdateUIEventArgs(UpdateChange change) { Change = change; }
    public UpdateChange Change { get; }
}

/// <summary>A sensitive margin was clicked beside the line holding <see cref="Position"/>.</summary>
public class MarginClickEventArgs : EventArgs
{
    public MarginClickEventArgs(int margin, int position)
    {
        Margin = margin;
        Position = position;
    }

    public int Margin { get; }
    public int Position { get; }
}

/// <summary>The mouse rested over <see cref="Position"/> (-1 when not over text).</summary>
public class DwellEventArgs : EventArgs
{
    public DwellEventArgs(int position, int x, int y)
    {
        Position = position;
        X = x;
        Y = y;
    }

    public int Position { get; }
    public int X { get; }
    public int Y { get; }
}
