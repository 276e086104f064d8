/*
 * Displays one task input. The constructor hands its XAML elements to the TaskIOView base, sets
 * the model and runs Init, which fills in the name and links the model back to this view.
 */
using System.Windows.Controls;

namespace BradeZo.View.Task
{
    /// <summary>
    /// TaskInputView.xaml 的交互逻辑
    /// </summary>
    public partial class TaskInputView : TaskIOView
    {
        public TaskInputView(Model.TaskInfo.TaskIO input)
        {
            InitializeComponent();
            FIconElement = FIcon;
            MainBorderElement = mainBorder;
            MainGridElement = MainGrid;
            RequiredElement = Required;
            TB_ValuePreviewElement = TB_ValuePreview;
            Model = input;
            Init();
        }
        /// <summary>
        /// Because this uses new, calling Init through a TaskIOView reference runs only the base
        /// version and skips the name and back-link.
        /// </summary>
        public new void Init()
        {
            base.Init();
            TB_Name.Text = Model.Name;
            Model.View = this;
        }
    }
}
