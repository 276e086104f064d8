/*
 * Holds throughput figures for one AGV, for data binding. Setting TasksPerHour or Sum stores the
 * value and raises PropertyChanged with that property's name, so bound views refresh. Agv is a
 * plain property and raises no notification.
 */
using System.ComponentModel;
using System.IO.Ports;
using System.Runtime.CompilerServices;
using BradeZo.Model.Interface;

namespace BradeZo.Model
{
    public class DevInfo : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public IAgv Agv { get; set; }


        private double tasksPerHour = 0;

        public double TasksPerHour
        {
            get => tasksPerHour; set
            {
                tasksPerHour = value;
                OnPropertyChanged("TasksPerHour");
            }
        }

        private int sum = 0;

        public int Sum
        {
            get => sum; set
            {
                sum = value;
                OnPropertyChanged("Sum");
            }
        }



    }
}
