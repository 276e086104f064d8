/*
 * Serves as the base for the editor's side panels: a user control that raises PropertyChanged for
 * bindings and offers an empty, overridable Dispose.
 */
using System;
using System.Threading.Tasks;

namespace BradeZo.View.Task
{
    public class TaskEditorContainerChild: System.Windows.Controls.UserControl, System.ComponentModel.INotifyPropertyChanged, IDisposable
    {
        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = "")
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

        public virtual void Dispose()
        {
            
        }
    }
}
