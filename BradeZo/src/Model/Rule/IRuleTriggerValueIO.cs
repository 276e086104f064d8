/*
 * A rule trigger port that adds a typed Value and InitValue to IRuleTriggerIO.
 */
using BradeZo.Viewer.View;
using System.ComponentModel;

namespace BradeZo.Model.Rule
{
    public interface IRuleTriggerValueIO<T> : IRuleTriggerIO, INotifyPropertyChanged, ISerialize
    {
        T Value { get; set; }
        T InitValue { get; set; }
    }
}
