/*
 * Endpoint view for one task output: the constructor hands its XAML parts and the TaskIO model to
 * TaskIOView, then Init shows the name and links the model back to this view.
 */
using BradeZo.Core;
using BradeZo.Model.TaskInfo;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;


namespace BradeZo.View.Task;
public partial class TaskOutputView : TaskIOView
{
    public TaskOutputView(TaskIO output)
    {
        InitializeComponent();
        
        FIconElement = FIcon;
        MainBorderElement = mainBorder;
        MainGridElement = MainGrid;
        RequiredElement = Required;
        TB_ValuePreviewElement = TB_ValuePreview;
        Model = output;
        Init();
    }
    /// <summary>
    /// Hides rather than overrides the base Init, so a call through a TaskIOView reference runs
    /// only base.Init.
    /// </summary>
    public new void Init()
    {
        base.Init();
        TB_Name.Text = Model.Name;
        Model.View = this;
    }
}
