/*
 * Edits a TaskIO's value with a check box: Init shows InitValueMirror converted to bool when
 * present and registers itself as the model's EditorView. The checked handler passes the nullable
 * IsChecked to EditorValueInput, and unloading clears the registration.
 */
using BradeZo.Model.TaskInfo;

namespace BradeZo.View.Task;

/// <summary>
/// 编辑复选框
/// </summary>
public partial class EditorCheckBox : TaskIOEditorView
{
    /// <summary>
    /// 编辑复选框构造函数
    /// </summary>
    /// <param name="taskIO">任务数据通道</param>
    public EditorCheckBox(BradeZo.Model.TaskInfo.TaskIO taskIO)
    {
        InitializeComponent();
        Model = taskIO;
        Init();
    }
    /// <summary>
    /// 编辑复选框初始化
    /// </summary>
    public void Init()
    {
        // With no mirror value the box keeps the state set in markup.
        if (Model.InitValueMirror != null)
            CKB_Input.IsChecked = Model.InitValueMirror.To<bool>();
        Model.EditorView = this;
    }
    /// <summary>
    /// 复选框勾选状态改变
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void CKB_Input_Checked(object sender, System.Windows.RoutedEventArgs e)
    {
        Model.EditorValueInput(CKB_Input.IsChecked);
    }

    private void UserControl_Unloaded(object sender, System.Windows.RoutedEventArgs e)
    {
        // Clearing EditorView stops the model from referring to an unloaded editor.
        this.Model.EditorView = null;
    }
}
