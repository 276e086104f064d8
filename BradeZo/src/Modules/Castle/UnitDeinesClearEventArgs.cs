/*
 * Carries no data; the event's type alone tells a handler what happened.
 */
using System;

namespace BradeZo.Modules.Castle
{
    public class UnitDeinesClearEventArgs : EventArgs
    {

    }
}
