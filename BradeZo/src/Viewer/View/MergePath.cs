/*
 * Holds a settable list of paths; the empty constructor leaves Paths null until assigned.
 */
using System.Collections.Generic;
using BradeZo.Model.Interface;

namespace BradeZo.Viewer.View
{
    public class MergePath : IMergePath, IAgvOn
    {
        public List<IPath> Paths { get; set; }

        public MergePath()
        {
        }
    }
}
