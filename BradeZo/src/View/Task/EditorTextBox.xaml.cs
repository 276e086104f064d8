/*
 * Edits one task IO model through a text box. The constructor shows the model's initial value when
 * it has one and registers this control as the model's editor view. Losing focus hands the typed
 * text to the model, and unloading clears that registration.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace BradeZo.View.Task
{
	/// <summary>
	/// EditorTextBox.xaml 的交互逻辑
	/// </summary>
	public partial class EditorTextBox : TaskIOEditorView
	{
		public EditorTextBox(Model.TaskInfo.TaskIO taskIO)
		{
			InitializeComponent();
			Model = taskIO;
			Init();

		}

		public void ClearText() 
		{
			TB_Input.Text = "";
		}

        public void Init()
		{
			if (this.Model.InitValueMirror != null) TB_Input.Text = this.Model.InitValueMirror.ToString();
			this.Model.EditorView = this;
        }

        private void TB_Input_LostFocus(object sender, RoutedEventArgs e)
        {
			Model.EditorValueInput(TB_Input.Text);
        }


        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
			this.Model.EditorView = null;
        }
    }
}
