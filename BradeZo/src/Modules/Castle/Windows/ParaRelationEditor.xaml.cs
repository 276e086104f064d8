/*
 * Edits a parameter relation in a modal dialog: a name plus either simple data typed into
 * TB_Expression or an expression typed into the editable CB_Expression, with CB_Mode choosing
 * between them. Window_Loaded fills the mode list, then either creates a new ParaRelation when
 * Edit is false or loads the existing one into the fields. It also hooks a text-changed handler on
 * CB_Expression that runs a cancellable background search and applies the results to the drop-down
 * on the UI thread. Ok_Click validates the fields and writes them back to ParaRelation before
 * closing with DialogResult true. Edit, CanChangeName and, in edit mode, ParaRelation must be set
 * before the window loads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace BradeZo.Modules.Castle.Windows
{
    /// <summary>
    /// ParaRelationEditor.xaml 的交互逻辑
    /// </summary>
    public partial class ParaRelationEditor : System.Windows.Window, INotifyPropertyChanged
    {
        /// <summary>
        //通知属性变更
        /// </summary>
        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            // CallerMemberName supplies the calling member's name when the argument is omitted.
            // Nothing is raised when there are no subscribers.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// 值变更事件
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public ParaRelationEditor()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The relation this dialog edits. In add mode Window_Loaded replaces it with a new one; in
        /// edit mode it must be set before the window loads.
        /// </summary>
        public IParaRelation ParaRelation { get; set; }

        /// <summary>
        /// False means add mode and true means edit mode; Window_Loaded reads it once.
        /// </summary>
        public bool Edit { get; set; } = false;

        /// <summary>
        /// When false, the name box is made read-only in edit mode, and Ok_Click leaves
        /// GenerateBy.Name unchanged while still updating ShowName.
        /// </summary>
        public bool CanChangeName { get; set; } = true;

        private UIElement focusControl = null;
        /// <summary>
        /// 焦点控件
        /// </summary>
        public UIElement FocusControl
        {
            get => focusControl;
            set
            {
                // Raises PropertyChanged with the property's name, so listeners see the new focus
                // target.
                focusControl = value;
                OnPropertyChanged("FocusControl");
            }
        }

        /// <summary>
        /// 取消按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            // Reports cancellation to the ShowDialog caller as false.
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// 确认按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // The checks run in order and stop at the first failure, leaving the dialog open. The
            // name is required first, then the text of whichever editor the current mode shows.
            if (string.IsNullOrEmpty(TB_Name.Text))
            {
                MessageBox.Show("必须填写参数名称", "错误");
            }
            else if (CB_Mode.SelectedIndex == 0 && string.IsNullOrEmpty(TB_Expression.Text))
            {
                MessageBox.Show("必须填写简单数据", "错误");
            }
            else if (CB_Mode.SelectedIndex == 1 && string.IsNullOrEmpty(CB_Expression.Text))
            {
                MessageBox.Show("必须填写表达式", "错误");
            }
            else
            {
                if (ParaRelation != null)
                {
                    if (CanChangeName)
                        ParaRelation.GenerateBy.Name = TB_Name.Text;
                    ParaRelation.GenerateBy.ShowName = TB_Name.Text;
                    // The cast relies on ParaTypeEnum values lining up with the item order added
                    // in Window_Loaded (0 simple data, 1 expression). Window_Loaded uses the same
                    // mapping when it reads ParaType back.
                    ParaRelation.ParaType = (ParaTypeEnum)CB_Mode.SelectedIndex;
                    if (CB_Mode.SelectedIndex == 0)
                        ParaRelation.RelationExpression = TB_Expression.Text;
                    else if(CB_Mode.SelectedIndex == 1)
                        ParaRelation.RelationExpression = CB_Expression.Text;
                }
                // Reaching this point means validation passed, so ShowDialog returns true.
                DialogResult = true;
                Close();
            }
        }

        /// <summary>
        /// State for the single in-flight search: the token source and task of the latest text
        /// change, the handler (kept in a field so it can be detached and reattached) and the brush
        /// given to the expression box's caret.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource = null;
        private Task<List<SearchItem>> SrearhTask = null;
        private RoutedEventHandler textChanged = null;
        private Brush caretBrush = new SolidColorBrush(Colors.Black);

        /// <summary>
        /// 加载事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // SelectionChanged is hooked before SelectedIndex is set, so CB_Mode_SelectionChanged
            // runs here, and again in edit mode, copying text between the two editors each time.
            CB_Mode.Items.Add("简单数据");
            CB_Mode.Items.Add("表达式");
            CB_Mode.SelectionChanged += CB_Mode_SelectionChanged;
            CB_Mode.SelectedIndex = 0;
            //新增需要创建
            if (Edit == false)
            {
                // Add mode builds a fresh relation and definition, so Ok_Click has a target to
                // write into, and puts focus in the name box.
                ParaDefine paraDefine = new ParaDefine();
                this.ParaRelation = new ParaRelation();
                this.ParaRelation.GenerateBy = paraDefine;
                FocusControl = this.TB_Name;
                System.Windows.Input.FocusManager.SetFocusedElement(MainGrid, FocusControl);
            }
            //编辑需绑定
            else
            {
                if (CanChangeName == false)
                    TB_Name.IsReadOnly = true;
                TB_Name.Text = this.ParaRelation.GenerateBy.ShowName;
                // The mode is set before the expression text is filled in. Setting SelectedIndex
                // runs CB_Mode_SelectionChanged, which copies one editor's text into the other and
                // would otherwise overwrite the loaded value.
                CB_Mode.SelectedIndex = (int)ParaRelation.ParaType;
                if (this.ParaRelation.ParaType == ParaTypeEnum.Constant)
                {
                    TB_Expression.Text = this.ParaRelation.RelationExpression;
                    FocusControl = this.TB_Expression;
                }
                else if (this.ParaRelation.ParaType == ParaTypeEnum.Expression)
                {
                    CB_Expression.Text = this.ParaRelation.RelationExpression;
                    FocusControl = this.CB_Expression;
                }
                System.Windows.Input.FocusManager.SetFocusedElement(MainGrid, FocusControl);
            }

            textChanged = new RoutedEventHandler((a, c) =>
            {
                var e = c as TextChangedEventArgs;
                // Changes that insert more than one character at offset 0 are ignored, such as the
                // whole text being written in one go. Replacing the text with 'abc' gives
                // AddedLength 3 and returns, while typing one character at the start continues.
                foreach (TextChange tc in e.Changes)
                {
                    if (tc.Offset == 0 && tc.AddedLength > 1)
                        return;
                }

                ComboBox controlSearch = a as ComboBox;
                var text = controlSearch.Text;
                // A new change supersedes any earlier search: its token is cancelled and both
                // references are dropped before a new token source is created.
                if (SrearhTask != null)
                {
                    cancellationTokenSource?.Cancel();
                    SrearhTask = null;
                    cancellationTokenSource = null;
                }
                cancellationTokenSource = new CancellationTokenSource();
                // PART_EditableTextBox is the text box inside the editable ComboBox template. The
                // caret brush is set and focus is moved into it, so typing continues there.
                TextBox cmbTextBox = (TextBox)CB_Expression.Template.FindName("PART_EditableTextBox", CB_Expression);
                cmbTextBox.CaretBrush = caretBrush;
                //编辑后将焦点转移到文本框
                cmbTextBox.Focus();
                if (!string.IsNullOrEmpty(text))
                {
                    // The caret position is read on the UI thread before the task starts, because
                    // the worker must not touch the TextBox.
                    int caretIndex = cmbTextBox.CaretIndex;
                    SrearhTask = Task<List<SearchItem>>.Factory.StartNew(() =>
                    {
                        var result = new List<SearchItem>();
                        int caret = caretIndex;
                        if (text != "")
                        {
                            // The text is split into segments at commas, equals signs and spaces,
                            // and each segment is split into path parts at dots.
                            var segments = text.Split(new char[] { ',', '=', ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                            var first = "";
                            var middle = "";
                            var last = "";
                            int scaret = 0;//分割
                            foreach (var seg in segments)
                            {
                                var paths = seg.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                                if (segments.IndexOf(seg) > 0)
                                {
                                    first = first + text.Substring(0, seg.Length + 1);
                                }
                                int count2 = scaret;
                                string firsti = "";
                                string middlei = "";
                                string lasti = "";
                                foreach (var o in paths)
                                {
                                    if (paths.IndexOf(o) > 0)
                                        firsti += seg.Substring(0, o.Length + 1);
                                    if (o == "blocks")
                                    {
                                        int start = count2;
                                        int end = count2 + seg.Length;
                                        if (caret >= start && caret < end)
                                        {
                                            lasti += seg.Substring(seg.IndexOf(o) + o.Length + 1);
                                        }
                                    }
                                    else if (o == "paras")
                                    {
                                    }
                                    // count2 advances by each path part's length plus one, so
                                    // within 'b.c' starting at offset 2, part 'c' starts at 4.
                                    count2 += o.Length + 1;
                                }
                                // scaret advances by each segment's length plus one separator, so
                                // for 'a=b.c' the segment 'b.c' is taken to start at offset 2.
                                scaret += seg.Length + 1;
                            }
                        }
                        return result;
                    }, cancellationTokenSource.Token);
                    // The continuation is scheduled on the synchronization context captured here.
                    // That is the UI thread running this handler, so the continuation can touch
                    // controls.
                    SrearhTask.ContinueWith(t =>
                    {
                        try
                        {
                            // A cancelled or faulted search falls to the else branch, which clears
                            // and closes the drop-down.
                            if (t.IsCompletedSuccessfully)
                            {
                                var list = t.Result;
                                if (list.Count > 0)
                                {
                                    // The handler is detached while results are applied and the
                                    // text is restored, because writing textBox.Text would
                                    // otherwise raise TextChanged and start another search. The
                                    // caret then moves to the end of the text.
                                    controlSearch.RemoveHandler(TextBoxBase.TextChangedEvent, textChanged);
                                    controlSearch.ItemsSource = list;
                                    controlSearch.IsDropDownOpen = true;
                                    var textBox = (controlSearch.Template.FindName("PART_EditableTextBox", controlSearch) as TextBox);
                                    if (textBox != null)
                                    {
                                        textBox.Text = text;
                                        textBox.CaretIndex = textBox.Text.Length;
                                    }

                                    controlSearch.AddHandler(TextBoxBase.TextChangedEvent, textChanged);
                                }
                                else
                                {
                                    controlSearch.ItemsSource = null;
                                    controlSearch.IsDropDownOpen = false;
                                }
                            }
                            else
                            {
                                controlSearch.ItemsSource = null;
                                controlSearch.IsDropDownOpen = false;
                            }
                        }
                        catch { }
                    }, TaskScheduler.FromCurrentSynchronizationContext());
                }
                else
                {
                    // Empty text closes the drop-down without starting a search.
                    controlSearch.ItemsSource = null;
                    controlSearch.IsDropDownOpen = false;
                }

            });
            // TextChanged bubbles up from the ComboBox's inner text box, so the handler is
            // attached to CB_Expression as a routed event.
            CB_Expression.AddHandler(TextBoxBase.TextChangedEvent, textChanged);
        }

        /// <summary>
        /// ToString returns Name, so a ComboBox given these items as its ItemsSource displays the
        /// name.
        /// </summary>
        public class SearchItem
        {
            public string Name { get; set; }
            public object Object { get; set; }
            public override string ToString()
            {
                return Name;
            }
        }

        /// <summary>
        /// Switching modes shows one editor, hides the other and carries the current text across,
        /// so a typed value survives the switch.
        /// </summary>
        private void CB_Mode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CB_Mode.SelectedIndex == 0)
            {
                TB_Expression.Visibility = System.Windows.Visibility.Visible;
                CB_Expression.Visibility = System.Windows.Visibility.Hidden;
                TB_Expression.Text = CB_Expression.Text;
            }
            else if (CB_Mode.SelectedIndex == 1)
            {
                TB_Expression.Visibility = System.Windows.Visibility.Hidden;
                CB_Expression.Visibility = System.Windows.Visibility.Visible;
                CB_Expression.Text = TB_Expression.Text;
            }
        }

        private void TB_Expression_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Marking the event handled stops the text box's selection changes from reaching
            // ancestor handlers as it bubbles.
            e.Handled = true;
        }
        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            // Detaches the search handler added in Window_Loaded.
            CB_Expression.RemoveHandler(TextBoxBase.TextChangedEvent, textChanged);
        }

        private void MainGrid_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Enter closes the window without Ok_Click's checks or write-back. DialogResult is
            // left unset, which ShowDialog reports as false.
            if (e.Key == Key.Enter)
            {
                Close();
            }
        }

        private void CB_Mode_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {

        }
    }
}
