/*
 * Event data for NewWarningOccurEvent, carrying the warning stored or updated in the list.
 */
using System;

namespace BradeZo.Modules.Warning
{
    public class NewWarningOccurEventArgs : EventArgs
    {
        public DWarning? Warning { get; set; } = null;


        public NewWarningOccurEventArgs(DWarning? warning)
        {
            this.Warning = warning;
        }
    }
}
