/*
 * Holds one warning: its kind, level, name, source, detail, owning task id and time, plus a repeat
 * count that the collection raises instead of storing a duplicate. Only OccurCount raises
 * PropertyChanged, so a bound view can refresh the repeat count while other fields are read when
 * the item is shown.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BradeZo.Modules.Warning
{
    public class DWarning : IDWarning, IDisposable, INotifyPropertyChanged
    {
        public WarningTypeEnum WarningType { get; set; } = WarningTypeEnum.Info;

        public int Level { get; set; } = 1;

        public string TypeString { get; set; }

        public DateTime OccurTime { get; set; }

        public string Name { get; set; }

        private int occurCount = 1;

        public int OccurCount 
        { 
            get => occurCount; 
            // Every assignment, including the ++ done for a repeated warning, notifies listeners
            // under the name OccurCount through CallerMemberName.
            set
            {
                occurCount = value;
                OnPropertyChanged();
            }
        }

        public string? Source { get; set; }

        public string? SourceType { get; set; }

        public object? Obj { get; set; }

        public string Detail { get; set; }

        public int BelongTaskId { get; set; }

        public bool Filter { get; set; }

        public event PropertyChangedEventHandler? PropertyChanged;
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Maps the three known kinds to display labels and any other value to an empty string;
        /// filters of reason WarningType compare against this text.
        /// </summary>
        public string WarningTypeString()
        {
            if (WarningType == WarningTypeEnum.Info) return "信息";
            else if (WarningType == WarningTypeEnum.Warning) return "告警";
            else if (WarningType == WarningTypeEnum.Error) return "错误";

            return "";
        }

        public override string ToString()
        {
            return $"[{WarningTypeString()}] {TypeString} {Name} - {Detail} \r\n Level:{Level} \r\n Source:{Source} \r\n TaskId:{BelongTaskId} \r\n Time:{OccurTime.ToString("yyyy-MM-dd HH:mm:ss:fff")}"; 
        }
    }
}
