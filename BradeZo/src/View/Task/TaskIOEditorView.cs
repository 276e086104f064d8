/*
 * A user control base that carries a TaskIO model and raises PropertyChanged, named after the
 * calling member, for data binding.
 */
using System.Threading.Tasks;

namespace BradeZo.View.Task
{
    public class TaskIOEditorView : System.Windows.Controls.UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        public Model.TaskInfo.TaskIO Model { get; set; }
        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = "")
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;
    }
}
