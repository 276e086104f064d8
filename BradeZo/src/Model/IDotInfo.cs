/*
 * Declares IDotInfo, a serializable, change-notifying record that names a dot. It ties the dot to
 * an owner by Guid (BelongId) and to a CircleDot object, and stores its position as a WPF Point.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BradeZo.Items;
using static BradeZo.Model.Global;
using System;
using System.ComponentModel;
using System.Windows;

namespace BradeZo.Model
{
    public interface IDotInfo : ISerialize, INotifyPropertyChanged
    {
        string Name { get; set; }
        Guid BelongId { get; set; }
        CircleDot BelongDot { get; set; }
        Point DotPosition { get; set; }
    }

}
