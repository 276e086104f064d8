// Stand-in for ScintillaNET_FindReplaceDialog (FindReplace, CharacterRange): finds and
// replaces in the text of a ScintillaNET stand-in editor through its search target.
using System.Windows.Forms;
using ScintillaNET;

namespace ScintillaNET_FindReplaceDialog;

/// <summary>A range of the text: [cpMin, cpMax).</summary>
public struct CharacterRange
{
    public int cpMin;
    public int cpMax;

    public CharacterRange(int cpMin, int cpMax)
    {
        this.cpMin = cpMin;
        this.cpMax = cpMax;
    }
}

public class FindReplace
{
    /// <summary>Marker set on lines by FindAll(…, mark: true), indicator used by FindAll(…, highlight: true).</summary>
    const int MarkMarker = 10, HighlightIndicator = 16;

    public delegate void KeyPressedHandler(object sender, KeyEventArgs e);

    /// <summary>Keys pressed in the find windows, handed on so the editor's shortcuts keep working there.</summary>
    public event KeyPressedHandler KeyPressed;

    public FindReplace()
    {
        Window = new FindReplaceDialog(this);
    }

    /// <summary>The editor searched.</summary>
    public Scintilla Scintilla { get; set; }

    /// <summary>The find and replace window.</summary>
    public FindReplaceDialog Window { get; }

    /// <summary>Every match in the text, in order.</summary>
    public List<CharacterRange> FindAll(string searchString, SearchFlags flags) => FindAll(searchString, flags, false, false);

    /// <summary>Every match in the text; <paramref name="mark"/> sets a marker on their lines, <paramref name="highlight"/> an indicator on them.</summary>
    public List<CharacterRange> FindAll(string searchString, SearchFlags flags, bool mark, bool highlight)
    {
        var found = new List<CharacterRange>();
        if (Scintilla == null || string.IsNullOrEmpty(searchString)) return found;
        for (int from = 0; ;)
        {
            var range = Find(from, Scintilla.TextLength, searchString, flags);
            if (range.cpMax == range.cpMin) break;
            found.Add(range);
            from = range.cpMax;
        }
        if (highlight)
        {
            Scintilla.IndicatorCurrent = HighlightIndicator;
            foreach (var r in found) Scintilla.IndicatorFillRange(r.cpMin, r.cpMax - r.cpMin);
        }
        if (mark)
            foreach (var r in found) Scintilla.Lines[Scintilla.LineFromPosition(r.cpMin)].MarkerAdd(MarkMarker);
        return found;
    }

    /// <summary>The first match after the selection, wrapping to the start; an empty range when there is none.</summary>
    public CharacterRange FindNext(string searchString, SearchFlags flags)
    {
        if (Scintilla == null || string.IsNullOrEmpty(searchString)) return default;
        var range = Find(Scintilla.SelectionEnd, Scintilla.TextLength, searchString, flags);
        if (range.cpMax == range.cpMin) range = Find(0, Scintilla.SelectionEnd, searchString, flags);
        return range;
    }

    /// <summary>The last match before the selection, wrapping to the end; an empty range when there is none.</summary>
    public CharacterRange FindPrevious(string searchString, SearchFlags flags)
    {
        if (Scintilla == null || string.IsNullOrEmpty(searchString)) return default;
        var range = Find(Scintilla.SelectionStart, 0, searchString, flags);
        if (range.cpMax == range.cpMin) range = Find(Scintilla.TextLength, Scintilla.SelectionStart, searchString, flags);
        return range;
    }

    /// <summary>Replaces the next match (see <see cref="FindNext"/>) and selects the new text; returns its range, empty when nothing matched.</summary>
    public CharacterRange ReplaceNext(string searchString, string replaceString, SearchFlags flags)
    {
        var range = FindNext(searchString, flags);
        if (range.cpMax == range.cpMin) return range;
        Scintilla.TargetStart = range.cpMin;
        Scintilla.TargetEnd = range.cpMax;
        int length = Scintilla.ReplaceTarget(replaceString ?? "");
        Scintilla.SetSelection(range.cpMin + length, range.cpMin);
        return new CharacterRange(range.cpMin, range.cpMin + length);
    }

    /// <summary>Replaces every match and returns how many were replaced.</summary>
    public int ReplaceAll(string searchString, string replaceString, SearchFlags flags) => ReplaceAll(searchString, replaceString, flags, false, false);

    /// <summary>Replaces every match; <paramref name="mark"/> and <paramref name="highlight"/> act on the new text as in <see cref="FindAll(string, SearchFlags, bool, bool)"/>.</summary>
    public int ReplaceAll(string searchString, string replaceString, SearchFlags flags, bool mark, bool highlight)
    {
        if (Scintilla == null || string.IsNullOrEmpty(searchString)) return 0;
        int count = 0;
        for (int from = 0; ;)
        {
            var range = Find(from, Scintilla.TextLength, searchString, flags);
            if (range.cpMax == range.cpMin) break;
            Scintilla.TargetStart = range.cpMin;
            Scintilla.TargetEnd = range.cpMax;
            int length = Scintilla.ReplaceTarget(replaceString ?? "");
            if (highlight)
            {
                Scintilla.IndicatorCurrent = HighlightIndicator;
                Scintilla.IndicatorFillRange(range.cpMin, length);
            }
            if (mark) Scintilla.Lines[Scintilla.LineFromPosition(range.cpMin)].MarkerAdd(MarkMarker);
            from = range.cpMin + length;
            count++;
        }
        return count;
    }

    /// <summary>Opens the small search box that selects the first match from the caret while typing.</summary>
    public void ShowIncrementalSearch()
    {
        if (Scintilla == null) return;
        new IncrementalSearcher(this).Show(Scintilla.FindForm());
    }

    /// <summary>Searches from <paramref name="start"/> towards <paramref name="end"/> (backwards when end is smaller).</summary>
    CharacterRange Find(int start, int end, string searchString, SearchFlags flags)
    {
        Scintilla.SearchFlags = flags;
        Scintilla.TargetStart = start;
        Scintilla.TargetEnd = end;
        return Scintilla.SearchInTarget(searchString) < 0 ? default : new CharacterRange(Scintilla.TargetStart, Scintilla.TargetEnd);
    }

    internal void Select(CharacterRange range)
    {
        if (range.cpMax == range.cpMin) return;
        Scintilla.SetSelection(range.cpMax, range.cpMin);
        Scintilla.ScrollRange(range.cpMin, range.cpMax);
    }

    internal void OnKeyPressed(KeyEventArgs e) => KeyPressed?.Invoke(Scintilla, e);
}
