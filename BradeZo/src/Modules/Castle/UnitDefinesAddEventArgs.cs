/*
 * Event data for action units: the add variant carries the unit and the index it went to, the
 * remove variant only the removed unit, each set once in its constructor.
 */
using System;

namespace BradeZo.Modules.Castle
{
    public class UnitDeinesAddEventArgs : EventArgs
    {
        public UnitDeinesAddEventArgs(IActionUnitDefine added, int idx)
        {
            Added = added;
            Idx = idx;
        }

        /// <summary>
        /// 添加到的位置的下标
        /// </summary>
        public int Idx { get; }
        public IActionUnitDefine Added { get; }
    }

    public class UnitDeinesRemovedEventArgs : EventArgs
    {
        public UnitDeinesRemovedEventArgs(IActionUnitDefine removed)
        {
            Removed = removed;
        }

        public IActionUnitDefine Removed { get; }
    }
}
