// Stand-in for ScintillaNET_FindReplaceDialog: the find/replace window, the incremental
// search box and the go-to-line dialog, as plain WinForms forms.
using System.Windows.Forms;
using ScintillaNET;

namespace ScintillaNET_FindReplaceDialog;

/// <summary>Find and replace window; F3 / Shift+F3 in the editor call <see cref="FindNext"/> / <see cref="FindPrevious"/>.</summary>
public class FindReplaceDialog : Form
{
    readonly FindReplace owner;
    readonly TextBox find = new() { Width = 260 }, replace = new() { Width = 260 };
    readonly CheckBox matchCase = new() { Text = "Match case", AutoSize = true }, wholeWord = new() { Text = "Whole word", AutoSize = true };

    internal FindReplaceDialog(FindReplace owner)
    {
        this.owner = owner;
        Text = "Find and Replace";
        FormBorderStyle = FormBorderStyle.FixedToolWindow;
        ShowInTaskbar = false;
        KeyPreview = true;
        AutoSize = true;
        AutoSizeMode = AutoSizeMode.GrowAndShrink;
        var next = new Button { Text = "Find Next", AutoSize = true };
        var previous = new Button { Text = "Find Previous", AutoSize = true };
        var replaceOne = new Button { Text = "Replace", AutoSize = true };
        var replaceAll = new Button { Text = "Replace All", AutoSize = true };
        next.Click += (s, e) => FindNext();
        previous.Click += (s, e) => FindPrevious();
        replaceOne.Click += (s, e) => owner.Select(owner.ReplaceNext(find.Text, replace.Text, Flags));
        replaceAll.Click += (s, e) => owner.ReplaceAll(find.Text, replace.Text, Flags);
        var layout = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, Dock = DockStyle.Fill };
        layout.Controls.AddRange(new Control[] { new Label { Text = "Find:", AutoSize = true }, find, new Label { Text = "Replace with:", AutoSize = true }, replace, matchCase, wholeWord });
        var buttons = new FlowLayoutPanel { AutoSize = true };
        buttons.Controls.AddRange(new Control[] { next, previous, replaceOne, replaceAll });
        layout.Controls.Add(buttons);
        Controls.Add(layout);
        AcceptButton = next;
        KeyDown += (s, e) =>
        {
            if (e.KeyCode == Keys.Escape) Hide();
            else owner.OnKeyPressed(e);
        };
        FormClosing += (s, e) =>
        {
            if (e.CloseReason != CloseReason.UserClosing) return;
            e.Cancel = true;
            Hide();
        };
    }

    SearchFlags Flags => (matchCase.Checked ? SearchFlags.MatchCase : SearchFlags.None) | (wholeWord.Checked ? SearchFlags.WholeWord : SearchFlags.None);

    /// <summary>Selects the next match of the search text; with no search text yet the window opens.</summary>
    public void FindNext()
    {
        if (find.Text.Length == 0) { ShowFor(); return; }
        owner.Select(owner.FindNext(find.Text, Flags));
    }

    public void FindPrevious()
    {
        if (find.Text.Length == 0) { ShowFor(); return; }
        owner.Select(owner.FindPrevious(find.Text, Flags));
    }

    void ShowFor()
    {
        if (owner.Scintilla?.SelectedText.Length > 0) find.Text = owner.Scintilla.SelectedText;
        if (!Visible) Show(owner.Scintilla?.FindForm());
        Activate();
        find.Focus();
    }
}

/// <summary>One-line search box: each change selects the first match from where the search began; Enter finds the next one, Escape closes.</summary>
class IncrementalSearcher : Form
{
    public IncrementalSearcher(FindReplace owner)
    {
        var editor = owner.Scintilla;
        int origin = editor.SelectionStart;
        var box = new TextBox { Dock = DockStyle.Fill, Width = 220 };
        Text = "Incremental Search";
        FormBorderStyle = FormBorderStyle.FixedToolWindow;
        ShowInTaskbar = false;
        ClientSize = new System.Drawing.Size(220, box.PreferredHeight);
        Controls.Add(box);
        box.TextChanged += (s, e) =>
        {
            editor.SetEmptySelection(origin);
            owner.Select(owner.FindNext(box.Text, SearchFlags.None));
        };
        box.KeyDown += (s, e) =>
        {
            if (e.KeyCode == Keys.Enter) owner.Select(owner.FindNext(box.Text, SearchFlags.None));
            else if (e.KeyCode == Keys.Escape) Close();
            else { owner.OnKeyPressed(e); return; }
            e.SuppressKeyPress = true;
        };
        Deactivate += (s, e) => Close();
    }
}

/// <summary>Asks for a line number and moves the caret to that line.</summary>
public class GoTo
{
    readonly Scintilla scintilla;

    public GoTo(Scintilla scintilla) { this.scintilla = scintilla; }

    public void ShowGoToDialog()
    {
        int count = scintilla.Lines.Count;
        using var form = new Form
        {
            Text = "Go To Line", FormBorderStyle = FormBorderStyle.FixedDialog, MinimizeBox = false, MaximizeBox = false,
            ShowInTaskbar = false, StartPosition = FormStartPosition.CenterParent, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink,
        };
        var number = new NumericUpDown { Minimum = 1, Maximum = count, Value = scintilla.CurrentLine + 1, Width = 120 };
        var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
        var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
        var layout = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true };
        layout.Controls.AddRange(new Control[] { new Label { Text = $"Line (1 - {count}):", AutoSize = true }, number, ok, cancel });
        form.Controls.Add(layout);
        form.AcceptButton = ok;
        form.CancelButton = cancel;
        if (form.ShowDialog(scintilla.FindForm()) != DialogResult.OK) return;
        scintilla.Lines[(int)number.Value - 1].Goto();
        scintilla.Focus();
    }
}
