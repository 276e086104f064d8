/*
 * Event data holding a path, an agv and an item as three settable properties.
 */
using System;
using BradeZo.Model.Interface;
using BradeZo.Items;

namespace BradeZo.Viewer.View
{
    public class EnterPathEventArgs : EventArgs
    {
        public IPath Path { get; set; }

        public IAgv MaybeAgv { get; set; }

        public IItem MaybeItem { get; set; }

    }

}
