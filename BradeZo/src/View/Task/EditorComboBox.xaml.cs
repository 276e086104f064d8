namespace BradeZo.View.Task;

/// <summary>
/// 编辑组合框
/// </summary>
public partial class EditorComboBox : TaskIOEditorView
{
    /// <summary>
    /// 编辑组合框构造函数
    /// </summary>
    /// <param name="taskIO">任务数据通道</param>
    public EditorComboBox(BradeZo.Model.TaskInfo.TaskIO taskIO)
    {
        InitializeComponent();
        Model = taskIO;
        Init();
    }
    /// <summary>
    /// 组合框下选项
    /// </summary>
    public System.Collections.ObjectModel.ObservableCollection<string> Items { get => items; set { items = value; OnPropertyChanged(); } }
    /// <summary>
    /// 加载所有选项的字节流
    /// </summary>
    System.Collections.ObjectModel.ObservableCollection<string> items = new System.Collections.ObjectModel.ObservableCollection<string>();
    /// <summary>
    /// 编辑组合框初始化
    /// </summary>
    public void Init()
    {
        // No initial selection is applied here, so the ComboBox starts at index -1.
        Model.EditorView = this;
    }
    /// <summary>
    ///  组合框改变时
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        // Sends the index, not the text. It is -1 when nothing is selected, for example after
        // Items is replaced.
        Model.EditorValueInput(ComboBox.SelectedIndex);
    }

    private void UserControl_Unloaded(object sender, System.Windows.RoutedEventArgs e)
    {
        // Clears the back-reference when the editor leaves the tree.
        this.Model.EditorView = null;
    }
}
