// Stand-in for ScintillaNET.WPF (ScintillaWPF): hosts the ScintillaNET stand-in's WinForms
// Scintilla control in WPF and forwards the members the shell calls to it. Events of the
// editor are the control's (their sender is the WinForms Scintilla); KeyDown and MouseDown
// carry WinForms arguments, while KeyUp is raised as the host's WPF KeyUp.
using System.Windows;
using System.Windows.Forms.Integration;
using System.Windows.Input;
using MediaColor = System.Windows.Media.Color;

namespace ScintillaNET.WPF;

public class ScintillaWPF : WindowsFormsHost
{
    public ScintillaWPF()
    {
        Scintilla = new Scintilla();
        Child = Scintilla;
        Scintilla.KeyUp += (s, e) =>
        {
            var source = PresentationSource.FromVisual(this);
            if (source != null)
                RaiseEvent(new KeyEventArgs(Keyboard.PrimaryDevice, source, Environment.TickCount, KeyInterop.KeyFromVirtualKey((int)e.KeyCode)) { RoutedEvent = KeyUpEvent });
        };
    }

    /// <summary>The hosted WinForms editor.</summary>
    public Scintilla Scintilla { get; }

    public string Text { get => Scintilla.Text; set => Scintilla.Text = value; }
    public int TextLength => Scintilla.TextLength;
    public LineCollection Lines => Scintilla.Lines;
    public int CurrentLine => Scintilla.CurrentLine;
    public int CurrentPosition { get => Scintilla.CurrentPosition; set => Scintilla.CurrentPosition = value; }
    public string SelectedText => Scintilla.SelectedText;
    public int SelectionStart { get => Scintilla.SelectionStart; set => Scintilla.SelectionStart = value; }
    public int SelectionEnd { get => Scintilla.SelectionEnd; set => Scintilla.SelectionEnd = value; }
    public int FirstVisibleLine { get => Scintilla.FirstVisibleLine; set => Scintilla.FirstVisibleLine = value; }
    public int LinesOnScreen => Scintilla.LinesOnScreen;

    public string GetWordFromPosition(int position) => Scintilla.GetWordFromPosition(position);
    public int LineFromPosition(int position) => Scintilla.LineFromPosition(position);
    public int PointXFromPosition(int position) => Scintilla.PointXFromPosition(position);
    public void ScrollRange(int secondary, int primary) => Scintilla.ScrollRange(secondary, primary);

    public void SetSelection(int caret, int anchor) => Scintilla.SetSelection(caret, anchor);
    public void SetEmptySelection(int position) => Scintilla.SetEmptySelection(position);
    public void SelectAll() => Scintilla.SelectAll();
    public void Undo() => Scintilla.Undo();
    public void Redo() => Scintilla.Redo();
    public void Cut() => Scintilla.Cut();
    public void Copy() => Scintilla.Copy();
    public void Paste() => Scintilla.Paste();
    public void ExecuteCmd(Command command) => Scintilla.ExecuteCmd(command);

    public void SetKeywords(int set, string keywords) => Scintilla.SetKeywords(set, keywords);
    public void SetProperty(string name, string value) => Scintilla.SetProperty(name, value);

    public MarginCollection Margins => Scintilla.Margins;
    public MarkerCollection Markers => Scintilla.Markers;
    public void MarkerDeleteAll(int marker) => Scintilla.MarkerDeleteAll(marker);
    public StyleCollection Styles => Scintilla.Styles;
    public void StyleResetDefault() => Scintilla.StyleResetDefault();
    public void StyleClearAll() => Scintilla.StyleClearAll();
    public Lexer Lexer { get => Scintilla.Lexer; set => Scintilla.Lexer = value; }
    public IndicatorCollection Indicators => Scintilla.Indicators;
    public int IndicatorCurrent { get => Scintilla.IndicatorCurrent; set => Scintilla.IndicatorCurrent = value; }
    public void IndicatorFillRange(int position, int length) => Scintilla.IndicatorFillRange(position, length);
    public void IndicatorClearRange(int position, int length) => Scintilla.IndicatorClearRange(position, length);
    public Annotation AnnotationVisible { get => Scintilla.AnnotationVisible; set => Scintilla.AnnotationVisible = value; }
    public void AnnotationClearAll() => Scintilla.AnnotationClearAll();
    public AutomaticFold AutomaticFold { get => Scintilla.AutomaticFold; set => Scintilla.AutomaticFold = value; }
    public void FoldAll(FoldAction action) => Scintilla.FoldAll(action);

    public WrapMode WrapMode { get => Scintilla.WrapMode; set => Scintilla.WrapMode = value; }
    public IndentView IndentationGuides { get => Scintilla.IndentationGuides; set => Scintilla.IndentationGuides = value; }
    public WhitespaceMode ViewWhitespace { get => Scintilla.ViewWhitespace; set => Scintilla.ViewWhitespace = value; }
    public bool ViewEol { get => Scintilla.ViewEol; set => Scintilla.ViewEol = value; }
    public int Zoom { get => Scintilla.Zoom; set => Scintilla.Zoom = value; }
    public int MouseDwellTime { get => Scintilla.MouseDwellTime; set => Scintilla.MouseDwellTime = value; }

    public MediaColor CaretForeColor
    {
        get => ToMedia(Scintilla.CaretForeColor);
        set => Scintilla.CaretForeColor = ToDrawing(value);
    }

    public void SetSelectionBackColor(bool use, MediaColor color) => Scintilla.SetSelectionBackColor(use, ToDrawing(color));
    public void SetFoldMarginColor(bool use, MediaColor color) => Scintilla.SetFoldMarginColor(use, ToDrawing(color));
    public void SetFoldMarginHighlightColor(bool use, MediaColor color) => Scintilla.SetFoldMarginHighlightColor(use, ToDrawing(color));

    public event EventHandler<CharAddedEventArgs> CharAdded { add => Scintilla.CharAdded += value; remove => Scintilla.CharAdded -= value; }
    public event EventHandler<InsertCheckEventArgs> InsertCheck { add => Scintilla.InsertCheck += value; remove => Scintilla.InsertCheck -= value; }
    public event EventHandler<UpdateUIEventArgs> UpdateUI { add => Scintilla.UpdateUI += value; remove => Scintilla.UpdateUI -= value; }
    public event EventHandler<MarginClickEventArgs> MarginClick { add => Scintilla.MarginClick += value; remove => Scintilla.MarginClick -= value; }
    public event EventHandler<DwellEventArgs> DwellStart { add => Scintilla.DwellStart += value; remove => Scintilla.DwellStart -= value; }
    public new event System.Windows.Forms.KeyEventHandler KeyDown { add => Scintilla.KeyDown += value; remove => Scintilla.KeyDown -= value; }
    public new event System.Windows.Forms.MouseEventHandler MouseDown { add => Scintilla.MouseDown += value; remove => Scintilla.MouseDown -= value; }

    static System.Drawing.Color ToDrawing(MediaColor c) => System.Drawing.Color.FromArgb(c.A, c.R, c.G, c.B);
    static MediaColor ToMedia(System.Drawing.Color c) => MediaColor.FromArgb(c.A, c.R, c.G, c.B);
}
