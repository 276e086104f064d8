/*
 * Base class for controls that edit one property of a restriction object. PropertyInfo picks the
 * property, Restriction is the object that holds it, and Device is the related device. Subclasses
 * override RefreshValue to load the value, SetValue to write it back, and GetValue to report what
 * the UI shows.
 */
using System.Runtime.CompilerServices;
using static System.Net.Mime.MediaTypeNames;
using System.Windows.Controls;
using BradeZo.Items.RestrictionType;
using System.Reflection;
using System.ComponentModel;

namespace BradeZo.View.Configs
{
    public class RestrictionControlType : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Subclass setters call this with no argument, and the compiler then supplies the calling
        /// property's name.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        

        public System.Reflection.PropertyInfo PropertyInfo
        {
            get;set;
        }

        public IRestriction Restriction { get; set; }

        public ICanRestrictionDevive Device { get; set; }

        public virtual void RefreshValue()
        {
            if (Restriction == null || PropertyInfo == null)
                return;

            object value = PropertyInfo.GetValue(Restriction);
        }

        public virtual void SetValue()
        {
        }

        public virtual object GetValue()
        {
            //UI上的显示值
            return null;
        }
    }
}
