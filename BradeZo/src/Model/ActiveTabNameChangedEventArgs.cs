/*
 * Event data that carries the name of the tab that has just become active.
 */
using System;

namespace BradeZo.Model
{
    public class ActiveTabNameChangedEventArgs : EventArgs
    {
        public string ActiveTabName { get; set; }
    }
}
