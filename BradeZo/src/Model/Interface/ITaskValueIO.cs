/*
 * A typed task IO with a current Value and an InitValue, change notification and
 * DalmeTo.ISerialize.
 */
using BradeZo.Viewer.View;
using System.ComponentModel;

namespace BradeZo.Model.Interface
{
    public interface ITaskValueIO<T> : ITaskIO, INotifyPropertyChanged, DalmeTo.ISerialize
    {
        T Value { get; set; }
        T InitValue { get; set; }
    }
}
