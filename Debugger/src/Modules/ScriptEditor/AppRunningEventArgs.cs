/*
 * An event argument type that adds nothing to EventArgs beyond its type.
 */
using System;
using System.Windows;

namespace Debugger.Modules.ScriptEditor
{
    public class AppRunningEventArgs : EventArgs
    {
        public AppRunningEventArgs()
        {

        }
    }
}
