// Stand-in for the ScintillaNET editor control (Scintilla). A plain editor over a WinForms
// TextBox: it really keeps the text, lines, caret and selection, the search target, undo and
// redo, markers and annotations per line (moved with the lines on edits), and raises the
// events the shell handles (InsertCheck and CharAdded for typed text, UpdateUI, DwellStart,
// and the control's KeyDown/KeyUp/MouseDown from the text box). Syntax styling, folding,
// margins and indicators are a renderer's work: they are kept as plain state, and only the
// default style (font, size, colours) and the zoom reach the TextBox. Positions are
// character indices into Text.
using System.Drawing;
using System.Windows.Forms;

namespace ScintillaNET;

public class Scintilla : Control
{
    const int SCI_SETLINEINDENTATION = 2126, SCI_GETLINEINDENTATION = 2127;
    /// <summary>
    /// Tabs are a fixed 4 columns here, while in Scintilla the tab width is a setting that starts
    /// at 8.
    /// </summary>
    const int TabWidth = 4;
    const string Eol = "\r\n";

    readonly TextBox box;
    readonly System.Windows.Forms.Timer dwellTimer = new();
    readonly Stack<Edit> undo = new(), redo = new();
    readonly Dictionary<int, uint> markers = new();
    readonly HashSet<int> contracted = new();
    readonly Dictionary<int, List<(int Start, int End)>> indicatorRanges = new();
    readonly string[] keywords = new string[9];
    readonly Dictionary<string, string> properties = new();
    string text = "";
    List<int> lineStarts;
    int caret, anchor, zoom, firstVisibleLine, mouseDwellTime = 10000000;
    bool updating;
    Point dwellPoint;

    record Edit(int Position, string Removed, string Inserted);

    public Scintilla()
    {
        Lines = new LineCollection(this);
        Markers = new MarkerCollection(this);
        Styles = new StyleCollection(ApplyDefaultStyle);
        box = new TextBox
        {
            Multiline = true, MaxLength = int.MaxValue, AcceptsReturn = true, AcceptsTab = true, WordWrap = false, HideSelection = false,
            ScrollBars = ScrollBars.Both, BorderStyle = BorderStyle.None, Dock = DockStyle.Fill,
        };
        Controls.Add(box);
        box.KeyDown += Box_KeyDown;
        box.KeyPress += Box_KeyPress;
        box.KeyUp += (s, e) => { PullSelection(); OnKeyUp(e); };
        box.MouseDown += (s, e) => OnMouseDown(e);
        box.MouseUp += (s, e) => PullSelection();
        box.MouseMove += Box_MouseMove;
        box.MouseLeave += (s, e) => dwellTimer.Stop();
        box.TextChanged += Box_TextChanged;
        dwellTimer.Tick += DwellTimer_Tick;
        ApplyDefaultStyle();
    }

    #region Events
    public event EventHandler<CharAddedEventArgs> CharAdded;
    public event EventHandler<InsertCheckEventArgs> InsertCheck;
    public event EventHandler<UpdateUIEventArgs> UpdateUI;
    /// <summary>Declared for the callers; the stand-in draws no margins, so no click on one is reported.</summary>
    public event EventHandler<MarginClickEventArgs> MarginClick;
    public event EventHandler<DwellEventArgs> DwellStart;
    #endregion

    #region Text
    public override string Text
    {
        get => text;
        set => Replace(0, text.Length, value ?? "");
    }

    public int TextLength => text.Length;

    public string GetTextRange(int position, int length)
    {
        position = Math.Clamp(position, 0, text.Length);
        return text.Substring(position, Math.Clamp(length, 0, text.Length - position));
    }

    /// <summary>The character at <paramref name="position"/>, or 0 outside the text.</summary>
    public int GetCharAt(int position) => position >= 0 && position < text.Length ? text[position] : 0;

    /// <summary>Inserts at <paramref name="position"/> (-1: at the caret); the caret moves only when it lies after the insertion point.</summary>
    public void InsertText(int position, string text)
    {
        if (position < 0) position = caret;
        Replace(position, 0, Check(position, text));
    }

    public void DeleteRange(int position, int length) => Replace(position, length, "");

    public void SetKeywords(int set, string keywords) => this.keywords[set] = keywords;
    public void SetProperty(string name, string value) => properties[name] = value;

    public void Undo() => Step(undo, redo, true);
    public void Redo() => Step(redo, undo, false);

    public void Cut()
    {
        Copy();
        ReplaceSelection("");
    }

    public void Copy()
    {
        if (SelectedText.Length > 0) Clipboard.SetText(SelectedText);
    }

    public void Paste()
    {
        if (Clipboard.ContainsText()) ReplaceSelection(Clipboard.GetText());
    }

    /// <summary>Replaces the selection and puts the caret after the new text.</summary>
    public void ReplaceSelection(string text)
    {
        int start = SelectionStart;
        text = Check(start, text ?? "");
        Replace(start, SelectionEnd - start, text);
        SetEmptySelection(start + text.Length);
    }

    public void ExecuteCmd(Command command)
    {
        int a = anchor, c = caret;
        string selected = SelectedText;
        // Any command other than Uppercase lowercases the selection here, where ScintillaNET runs
        // the command it is given.
        string changed = command == Command.Uppercase ? selected.ToUpperInvariant() : selected.ToLowerInvariant();
        if (changed == selected) return;
        Replace(SelectionStart, selected.Length, changed);
        SetSelection(c, a);
    }

    /// <summary>The two line-indentation messages (2126 set, 2127 get, in columns); other messages are not supported.</summary>
    public IntPtr DirectMessage(int msg, IntPtr wParam, IntPtr lParam)
    {
        int line = Math.Clamp(wParam.ToInt32(), 0, LineCount - 1);
        string lineText = Lines[line].Text;
        int white = lineText.TakeWhile(ch => ch == ' ' || ch == '\t').Count();
        int columns = 0;
        foreach (char ch in lineText.AsSpan(0, white))
            columns = ch == '\t' ? (columns / TabWidth + 1) * TabWidth : columns + 1;
        if (msg == SCI_GETLINEINDENTATION)
            return new IntPtr(columns);
        if (msg != SCI_SETLINEINDENTATION)
            throw new NotSupportedException($"The ScintillaNET stand-in does not handle message {msg}.");
        int indent = Math.Max(0, lParam.ToInt32());
        string indentation = new string('\t', indent / TabWidth) + new string(' ', indent % TabWidth);
        int lineStart = LineStart(line), a = anchor, c = caret;
        Replace(lineStart, white, indentation);
        int shift = indentation.Length - white;
        SetSelection(Math.Max(lineStart, c + (c >= lineStart + white ? shift : 0)), Math.Max(lineStart, a + (a >= lineStart + white ? shift : 0)));
        return IntPtr.Zero;
    }
    #endregion

    #region Lines
    public LineCollection Lines { get; }

    internal int LineCount => Starts().Count;

    /// <summary>Start of line <paramref name="line"/>; the line after the last one starts at the end of the text.</summary>
    internal int LineStart(int line)
    {
        var starts = Starts();
        return line < 0 ? 0 : line < starts.Count ? starts[line] : text.Length;
    }

    public int LineFromPosition(int position)
    {
        var starts = Starts();
        int i = starts.BinarySearch(Math.Clamp(position, 0, text.Length));
        return i >= 0 ? i : ~i - 1;
    }

    public int CurrentLine => LineFromPosition(caret);

    List<int> Starts()
    {
        if (lineStarts != null) return lineStarts;
        var starts = new List<int> { 0 };
        for (int i = 0; i < text.Length; i++)
        {
            if (text[i] == '\r' && i + 1 < text.Length && text[i + 1] == '\n') i++;
            if (text[i] == '\n' || text[i] == '\r') starts.Add(i + 1);
        }
        return lineStarts = starts;
    }
    #endregion

    #region Caret, selection, words
    public int CurrentPosition
    {
        get => caret;
        set => SetSelection(value, anchor);
    }

    public int SelectionStart
    {
        get => Math.Min(caret, anchor);
        set => SetSelection(Math.Max(value, SelectionEnd), value);
    }

    public int SelectionEnd
    {
        get => Math.Max(caret, anchor);
        set => SetSelection(value, Math.Min(value, SelectionStart));
    }

    public string SelectedText => GetTextRange(SelectionStart, SelectionEnd - SelectionStart);

    public void SetSelection(int caret, int anchor)
    {
        this.caret = Math.Clamp(caret, 0, text.Length);
        this.anchor = Math.Clamp(anchor, 0, text.Length);
        PushSelection();
        OnUpdateUI(UpdateChange.Selection);
    }

    public void SetEmptySelection(int position) => SetSelection(position, position);
    public void SelectAll() => SetSelection(text.Length, 0);

    public void GotoPosition(int position)
    {
        SetEmptySelection(position);
        ScrollRange(caret, caret);
    }

    public string GetWordFromPosition(int position)
    {
        int start = WordStartPosition(position, true);
        return GetTextRange(start, WordEndPosition(position, true) - start);
    }

    /// <summary>Start of the run of characters of one kind before <paramref name="position"/>; with <paramref name="onlyWordCharacters"/> only word characters count.</summary>
    public int WordStartPosition(int position, bool onlyWordCharacters)
    {
        position = Math.Clamp(position, 0, text.Length);
        if (position == 0 || onlyWordCharacters && !IsWordChar(text[position - 1])) return position;
        bool word = IsWordChar(text[position - 1]);
        while (position > 0 && IsWordChar(text[position - 1]) == word)
            position--;
        return position;
    }

    public int WordEndPosition(int position, bool onlyWordCharacters)
    {
        position = Math.Clamp(position, 0, text.Length);
        if (position == text.Length || onlyWordCharacters && !IsWordChar(text[position])) return position;
        bool word = IsWordChar(text[position]);
        while (position < text.Length && IsWordChar(text[position]) == word)
            position++;
        return position;
    }

    static bool IsWordChar(char ch) => char.IsLetterOrDigit(ch) || ch == '_' || ch >= 0x80;
    #endregion

    #region Target and search
    public int TargetStart { get; set; }
    public int TargetEnd { get; set; }
    public SearchFlags SearchFlags { get; set; }

    /// <summary>Replaces the target range; the target then covers the new text. Returns its length.</summary>
    public int ReplaceTarget(string text)
    {
        int start = Math.Min(TargetStart, TargetEnd);
        text = Check(start, text ?? "");
        Replace(start, Math.Abs(TargetEnd - TargetStart), text);
        TargetStart = start;
        TargetEnd = start + text.Length;
        return text.Length;
    }

    /// <summary>
    /// Searches <paramref name="text"/> in the target range (backwards when TargetStart is after
    /// TargetEnd) with <see cref="SearchFlags"/>. A match becomes the target and its start is
    /// returned; -1 when there is none.
    /// </summary>
    public int SearchInTarget(string text)
    {
        if (string.IsNullOrEmpty(text)) return -1;
        // Only MatchCase and WholeWord take effect here. Regex, Posix and WordStart, which
        // Scintilla applies, are ignored.
        var comparison = SearchFlags.HasFlag(SearchFlags.MatchCase) ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
        bool backwards = TargetStart > TargetEnd;
        int low = Math.Clamp(Math.Min(TargetStart, TargetEnd), 0, this.text.Length);
        int high = Math.Clamp(Math.Max(TargetStart, TargetEnd), 0, this.text.Length);
        for (int at = backwards ? high - text.Length : low; at >= low && at + text.Length <= high; at += backwards ? -1 : 1)
        {
            if (string.Compare(this.text, at, text, 0, text.Length, comparison) != 0) continue;
            if (SearchFlags.HasFlag(SearchFlags.WholeWord) &&
                (at > 0 && IsWordChar(this.text[at - 1]) || at + text.Length < this.text.Length && IsWordChar(this.text[at + text.Length])))
                continue;
            TargetStart = at;
            TargetEnd = at + text.Length;
            return at;
        }
        return -1;
    }
    #endregion

    #region Markers, annotations, folding, indicators
    public MarkerCollection Markers { get; }

    internal uint MarkerMask(int line) => markers.TryGetValue(line, out var mask) ? mask : 0;

    internal void SetMarkerMask(int line, uint mask)
    {
        if (mask == 0) markers.Remove(line);
        else markers[line] = mask;
        box.Invalidate();
    }

    internal int FindMarker(int from, uint mask, int step)
    {
        for (int line = from; line >= 0 && line < LineCount; line += step)
            if ((MarkerMask(line) & mask) != 0) return line;
        return -1;
    }

    /// <summary>Removes marker <paramref name="marker"/> from every line, or all markers when it is -1.</summary>
    public void MarkerDeleteAll(int marker)
    {
        foreach (int line in markers.Keys.ToList())
            SetMarkerMask(line, marker < 0 ? 0 : MarkerMask(line) & ~(1u << marker));
    }

    internal Dictionary<int, (string Text, int Style)> Annotations { get; } = new();

    internal void SetAnnotation(int line, string text, int style)
    {
        if (string.IsNullOrEmpty(text)) Annotations.Remove(line);
        else Annotations[line] = (text, style);
    }

    public Annotation AnnotationVisible { get; set; }
    public void AnnotationClearAll() => Annotations.Clear();

    public AutomaticFold AutomaticFold { get; set; }

    internal void Fold(int line, FoldAction action)
    {
        // Toggle expands the line here, where Scintilla flips its fold state.
        if (action == FoldAction.Contract) contracted.Add(line);
        else contracted.Remove(line);
    }

    public void FoldAll(FoldAction action)
    {
        contracted.Clear();
        // Contract marks every line here, not only fold headers as in Scintilla, and Toggle clears
        // all folds like Expand, where Scintilla toggles by the first fold header.
        if (action == FoldAction.Contract)
            for (int line = 0; line < LineCount; line++) contracted.Add(line);
    }

    public IndicatorCollection Indicators { get; } = new();
    public int IndicatorCurrent { get; set; }

    /// <summary>Marks [position, position + length) with the current indicator.</summary>
    public void IndicatorFillRange(int position, int length)
    {
        IndicatorClearRange(position, length);
        Ranges().Add((position, position + length));
    }

    /// <summary>Removes the current indicator from [position, position + length).</summary>
    public void IndicatorClearRange(int position, int length)
    {
        var ranges = Ranges();
        int end = position + length;
        var kept = new List<(int Start, int End)>();
        foreach (var r in ranges)
        {
            if (r.Start < position) kept.Add((r.Start, Math.Min(r.End, position)));
            if (r.End > end) kept.Add((Math.Max(r.Start, end), r.End));
        }
        ranges.Clear();
        ranges.AddRange(kept.Where(r => r.End > r.Start));
    }

    List<(int Start, int End)> Ranges()
        => indicatorRanges.TryGetValue(IndicatorCurrent, out var list) ? list : indicatorRanges[IndicatorCurrent] = new();
    #endregion

    #region View
    public MarginCollection Margins { get; } = new();
    public StyleCollection Styles { get; }
    public Lexer Lexer { get; set; }
    public IndentView IndentationGuides { get; set; }
    public WhitespaceMode ViewWhitespace { get; set; }
    public bool ViewEol { get; set; }
    public Color CaretForeColor { get; set; }
    public Color SelectionBackColor { get; private set; }
    public Color FoldMarginColor { get; private set; }
    public Color FoldMarginHighlightColor { get; private set; }

    public void SetSelectionBackColor(bool use, Color color) => SelectionBackColor = use ? color : Color.Empty;
    public void SetFoldMarginColor(bool use, Color color) => FoldMarginColor = use ? color : Color.Empty;
    public void SetFoldMarginHighlightColor(bool use, Color color) => FoldMarginHighlightColor = use ? color : Color.Empty;

    public WrapMode WrapMode
    {
        // Any mode other than None reads back as Word here, where ScintillaNET returns the mode
        // that was set.
        get => box.WordWrap ? WrapMode.Word : WrapMode.None;
        set => box.WordWrap = value != WrapMode.None;
    }

    /// <summary>Points added to the font size of the text.</summary>
    public int Zoom
    {
        get => zoom;
        set { zoom = value; ApplyDefaultStyle(); }
    }

    public void StyleResetDefault() => Styles.ResetDefault();
    public void StyleClearAll() => Styles.ClearAll();

    void ApplyDefaultStyle()
    {
        var style = Styles[Style.Default];
        Font = new Font(string.IsNullOrEmpty(style.Font) ? "Consolas" : style.Font, Math.Max(2, style.Size + zoom));
        box.Font = Font;
        box.ForeColor = style.ForeColor;
        box.BackColor = style.BackColor;
    }

    /// <summary>Time in milliseconds the mouse must rest before <see cref="DwellStart"/>.</summary>
    public int MouseDwellTime
    {
        get => mouseDwellTime;
        set => mouseDwellTime = value;
    }

    public int LinesOnScreen => Math.Max(1, box.ClientSize.Height / Math.Max(1, Font.Height));

    public int FirstVisibleLine
    {
        get => box.IsHandleCreated ? box.GetLineFromCharIndex(box.GetCharIndexFromPosition(new Point(1, 1))) : firstVisibleLine;
        set
        {
            firstVisibleLine = Math.Clamp(value, 0, LineCount - 1);
            if (!box.IsHandleCreated) return;
            // Scrolling to the end and then back up to the line leaves that line at the top.
            box.Select(text.Length, 0);
            box.ScrollToCaret();
            box.Select(LineStart(firstVisibleLine), 0);
            box.ScrollToCaret();
            PushSelection();
        }
    }

    /// <summary>Scrolls as little as needed to show <paramref name="primary"/>.</summary>
    public void ScrollRange(int secondary, int primary)
    {
        // The secondary position is ignored here; Scintilla also tries to bring it into view.
        int line = LineFromPosition(primary), first = FirstVisibleLine;
        if (line < first) FirstVisibleLine = line;
        else if (line >= first + LinesOnScreen) FirstVisibleLine = line - LinesOnScreen + 1;
    }

    public int PointXFromPosition(int position) => box.Left + box.GetPositionFromCharIndex(Math.Clamp(position, 0, text.Length)).X;
    public int PointYFromPosition(int position) => box.Top + box.GetPositionFromCharIndex(Math.Clamp(position, 0, text.Length)).Y;

    public new bool Focused => box.Focused;

    protected override void OnGotFocus(EventArgs e)
    {
        base.OnGotFocus(e);
        box.Focus();
    }
    #endregion

    #region Editing core
    /// <summary>Lets InsertCheck handlers change text about to be inserted.</summary>
    string Check(int position, string text)
    {
        if (text.Length == 0) return text;
        var args = new InsertCheckEventArgs(position, text);
        InsertCheck?.Invoke(this, args);
        return args.Text ?? "";
    }

    /// <summary>The one place the text changes: moves caret, anchor, markers and annotations, records undo, updates the box.</summary>
    void Replace(int position, int length, string inserted)
    {
        position = Math.Clamp(position, 0, text.Length);
        length = Math.Clamp(length, 0, text.Length - position);
        string removed = text.Substring(position, length);
        if (removed.Length == 0 && inserted.Length == 0) return;
        Apply(position, removed, inserted);
        // Each edit is its own undo step, so each typed character is undone alone, where Scintilla
        // merges consecutive typing into one step.
        undo.Push(new Edit(position, removed, inserted));
        redo.Clear();
    }

    void Apply(int position, string removed, string inserted)
    {
        var oldStarts = Starts();
        int firstLine = LineFromPosition(position);
        int removedLines = oldStarts.Count(start => start > position && start <= position + removed.Length);
        text = text.Substring(0, position) + inserted + text.Substring(position + removed.Length);
        lineStarts = null;
        int delta = LineCount - oldStarts.Count;
        // Markers and annotations move with their lines, but indicator ranges keep their old
        // positions, where Scintilla moves them with the text.
        ShiftLines(markers, firstLine, removedLines, delta, (a, b) => a | b);
        ShiftLines(Annotations, firstLine, removedLines, delta, (a, b) => a);
        caret = Moved(caret, position, removed.Length, inserted.Length);
        anchor = Moved(anchor, position, removed.Length, inserted.Length);
        if (!updating)
        {
            updating = true;
            try
            {
                if (box.IsHandleCreated && removed.Length + inserted.Length < text.Length)
                {
                    box.Select(position, removed.Length);
                    box.SelectedText = inserted;
                }
                else box.Text = text;
                PushSelection();
            }
            finally { updating = false; }
        }
        OnTextChanged(EventArgs.Empty);
        OnUpdateUI(UpdateChange.Content | UpdateChange.Selection);
    }

    static int Moved(int pos, int at, int removed, int inserted)
        => pos <= at ? pos : pos >= at + removed ? pos - removed + inserted : at + inserted;

    /// <summary>Lines after the edited one move by <paramref name="delta"/>; lines removed by the edit fold into it.</summary>
    static void ShiftLines<T>(Dictionary<int, T> byLine, int firstLine, int removedLines, int delta, Func<T, T, T> merge)
    {
        if (delta == 0 && removedLines == 0) return;
        var moved = byLine.ToList();
        byLine.Clear();
        foreach (var (line, value) in moved)
        {
            int to = line <= firstLine ? line : line <= firstLine + removedLines ? firstLine : line + delta;
            byLine[to] = byLine.TryGetValue(to, out var old) ? merge(old, value) : value;
        }
    }

    void Step(Stack<Edit> from, Stack<Edit> to, bool back)
    {
        if (from.Count == 0) return;
        var edit = from.Pop();
        string removed = back ? edit.Inserted : edit.Removed, inserted = back ? edit.Removed : edit.Inserted;
        Apply(edit.Position, removed, inserted);
        to.Push(edit);
        SetEmptySelection(edit.Position + inserted.Length);
    }

    void PushSelection()
    {
        bool was = updating;
        updating = true;
        try { box.Select(SelectionStart, SelectionEnd - SelectionStart); }
        finally { updating = was; }
    }

    /// <summary>Takes over a selection the user made in the box; the caret is at its end unless the box shows the selection already held.</summary>
    void PullSelection()
    {
        int start = box.SelectionStart, end = start + box.SelectionLength;
        if (start == SelectionStart && end == SelectionEnd) return;
        caret = end;
        anchor = start;
        OnUpdateUI(UpdateChange.Selection);
    }

    void OnUpdateUI(UpdateChange change) => UpdateUI?.Invoke(this, new UpdateUIEventArgs(change));
    #endregion

    #region Box events
    void Box_KeyDown(object sender, KeyEventArgs e)
    {
        PullSelection();
        OnKeyDown(e);
        if (e.Handled || e.SuppressKeyPress) return;
        if (e.Control && (e.KeyCode == Keys.Z || e.KeyCode == Keys.Y))
        {
            if (e.KeyCode == Keys.Z) Undo(); else Redo();
            e.SuppressKeyPress = true;
        }
    }

    /// <summary>Typed characters go through InsertCheck, replace the selection, then raise CharAdded.</summary>
    void Box_KeyPress(object sender, KeyPressEventArgs e)
    {
        char ch = e.KeyChar;
        if (char.IsControl(ch) && ch != '\r' && ch != '\t') return;
        e.Handled = true;
        PullSelection();
        ReplaceSelection(ch == '\r' ? Eol : ch.ToString());
        CharAdded?.Invoke(this, new CharAddedEventArgs(ch == '\r' ? '\n' : ch));
    }

    /// <summary>Edits the box made on its own (delete, backspace, its paste or cut) are taken over as one edit.</summary>
    void Box_TextChanged(object sender, EventArgs e)
    {
        if (updating) return;
        string now = box.Text;
        int prefix = 0, max = Math.Min(now.Length, text.Length);
        while (prefix < max && now[prefix] == text[prefix]) prefix++;
        int suffix = 0;
        while (suffix < max - prefix && now[now.Length - 1 - suffix] == text[text.Length - 1 - suffix]) suffix++;
        updating = true;
        try { Replace(prefix, text.Length - prefix - suffix, now.Substring(prefix, now.Length - prefix - suffix)); }
        finally { updating = false; }
        PullSelection();
    }

    void Box_MouseMove(object sender, MouseEventArgs e)
    {
        dwellTimer.Stop();
        if (mouseDwellTime <= 0 || mouseDwellTime >= 10000000 || DwellStart == null) return;
        dwellPoint = e.Location;
        dwellTimer.Interval = mouseDwellTime;
        dwellTimer.Start();
    }

    void DwellTimer_Tick(object sender, EventArgs e)
    {
        dwellTimer.Stop();
        int position = box.GetCharIndexFromPosition(dwellPoint);
        var at = box.GetPositionFromCharIndex(position);
        if (Math.Abs(at.Y - dwellPoint.Y) > Font.Height) position = -1;
        DwellStart?.Invoke(this, new DwellEventArgs(position, dwellPoint.X, dwellPoint.Y));
    }
    #endregion

    protected override void Dispose(bool disposing)
    {
        if (disposing) dwellTimer.Dispose();
        base.Dispose(disposing);
    }
}
