// Stand-in for ScintillaNET: lines, markers, margins, styles and indicators of the editor.
// Lines, markers (as sets of lines) and annotations are real state of the text; margins,
// styles and indicators are kept as plain state (only the default style reaches the
// TextBox: its font, size and colours).
using System.Drawing;

namespace ScintillaNET;

/// <summary>One line of the text, its end of line included.</summary>
public class Line
{
    readonly Scintilla owner;

    internal Line(Scintilla owner, int index)
    {
        this.owner = owner;
        Index = index;
    }

    public int Index { get; }
    /// <summary>Position of the line's first character.</summary>
    public int Position => owner.LineStart(Index);
    /// <summary>Position just past the line's end of line, i.e. the next line's start.</summary>
    public int EndPosition => owner.LineStart(Index + 1);
    public int Length => EndPosition - Position;
    public string Text => owner.GetTextRange(Position, Length);

    public void Goto() => owner.GotoPosition(Position);

    public void FoldLine(FoldAction action) => owner.Fold(Index, action);

    /// <summary>Bit n is set when marker n is on this line.</summary>
    public uint MarkerGet() => owner.MarkerMask(Index);
    public void MarkerAdd(int marker) => owner.SetMarkerMask(Index, MarkerGet() | 1u << marker);
    /// <summary>Removes marker <paramref name="marker"/>, or every marker when it is -1.</summary>
    public void MarkerDelete(int marker) => owner.SetMarkerMask(Index, marker < 0 ? 0 : MarkerGet() & ~(1u << marker));
    /// <summary>The first line from this one on that holds a marker of <paramref name="markerMask"/>, or -1.</summary>
    public int MarkerNext(uint markerMask) => owner.FindMarker(Index, markerMask, 1);
    /// <summary>The last line up to this one that holds a marker of <paramref name="markerMask"/>, or -1.</summary>
    public int MarkerPrevious(uint markerMask) => owner.FindMarker(Index, markerMask, -1);

    public string AnnotationText
    {
        get => owner.Annotations.TryGetValue(Index, out var a) ? a.Text : "";
        set => owner.SetAnnotation(Index, value, AnnotationStyle);
    }

    public int AnnotationStyle
    {
        get => owner.Annotations.TryGetValue(Index, out var a) ? a.Style : 0;
        set => owner.SetAnnotation(Index, AnnotationText, value);
    }
}

public class LineCollection
{
    readonly Scintilla owner;
    internal LineCollection(Scintilla owner) { this.owner = owner; }

    public int Count => owner.LineCount;

    /// <summary>An index outside the text is moved to the first or last line.</summary>
    public Line this[int index] => new(owner, Math.Clamp(index, 0, Count - 1));
}

public class Marker
{
    readonly Scintilla owner;

    internal Marker(Scintilla owner, int index)
    {
        this.owner = owner;
        Index = index;
    }

    public const int FolderEnd = 25;
    public const int FolderOpenMid = 26;
    public const int FolderMidTail = 27;
    public const int FolderTail = 28;
    public const int FolderSub = 29;
    public const int Folder = 30;
    public const int FolderOpen = 31;
    /// <summary>The markers 25-31 used for folding.</summary>
    public const uint MaskFolders = 0xFE000000;

    public int Index { get; }
    public MarkerSymbol Symbol { get; set; }
    public Color ForeColor { get; private set; } = Color.Black;
    public Color BackColor { get; private set; } = Color.White;
    public int Alpha { get; private set; } = 256;

    public void SetForeColor(Color color) => ForeColor = color;
    public void SetBackColor(Color color) => BackColor = color;
    public void SetAlpha(int alpha) => Alpha = alpha;

    /// <summary>Removes this marker from every line.</summary>
    public void DeleteAll() => owner.MarkerDeleteAll(Index);
}

public class MarkerCollection
{
    readonly Scintilla owner;
    readonly Marker[] markers = new Marker[32];
    internal MarkerCollection(Scintilla owner) { this.owner = owner; }

    public Marker this[int index] => markers[index] ??= new Marker(owner, index);
}

public class Margin
{
    public int Width { get; set; }
    public MarginType Type { get; set; }
    public bool Sensitive { get; set; }
    /// <summary>Bit n set: marker n is shown in this margin.</summary>
    public uint Mask { get; set; }
}

public class MarginCollection
{
    readonly Margin[] margins = new Margin[5];

    public Margin this[int index] => margins[index] ??= new Margin();
}

public class Style
{
    public const int Default = 32;
    public const int LineNumber = 33;
    public const int IndentGuide = 37;

    /// <summary>Style numbers of the C/C++ lexer.</summary>
    public static class Cpp
    {
        public const int Comment = 1;
        public const int CommentLine = 2;
        public const int CommentDoc = 3;
        public const int Number = 4;
        public const int Word = 5;
        public const int String = 6;
        public const int Character = 7;
        public const int Preprocessor = 9;
        public const int Operator = 10;
        public const int Identifier = 11;
        public const int Regex = 14;
        public const int CommentLineDoc = 15;
        public const int Word2 = 16;
        public const int CommentDocKeyword = 17;
        public const int CommentDocKeywordError = 18;
        public const int GlobalClass = 19;
        public const int TaskMarker = 26;
    }

    readonly Action changed;
    string font = "Consolas";
    int size = 10;
    Color foreColor = Color.Black, backColor = Color.White;

    internal Style(Action changed) { this.changed = changed; }

    public string Font { get => font; set { font = value; changed?.Invoke(); } }
    public int Size { get => size; set { size = value; changed?.Invoke(); } }
    public Color ForeColor { get => foreColor; set { foreColor = value; changed?.Invoke(); } }
    public Color BackColor { get => backColor; set { backColor = value; changed?.Invoke(); } }
    public bool Visible { get; set; } = true;
    public bool Hotspot { get; set; }

    internal void CopyFrom(Style other)
    {
        font = other.font;
        size = other.size;
        foreColor = other.foreColor;
        backColor = other.backColor;
        Visible = other.Visible;
        Hotspot = other.Hotspot;
    }
}

public class StyleCollection
{
    readonly Style[] styles = new Style[256];
    readonly Action defaultChanged;
    internal StyleCollection(Action defaultChanged) { this.defaultChanged = defaultChanged; }

    public Style this[int index] => styles[index] ??= new Style(index == Style.Default ? defaultChanged : null);

    internal void ResetDefault()
    {
        this[Style.Default].CopyFrom(new Style(null));
        defaultChanged();
    }

    internal void ClearAll()
    {
        for (int i = 0; i < styles.Length; i++)
            if (i != Style.Default) this[i].CopyFrom(this[Style.Default]);
    }
}

public class Indicator
{
    public IndicatorStyle Style { get; set; }
    public Color ForeColor { get; set; }
}

public class IndicatorCollection
{
    readonly Indicator[] indicators = new Indicator[36];

    public Indicator this[int index] => indicators[index] ??= new Indicator();
}
