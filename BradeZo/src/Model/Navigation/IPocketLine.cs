/*
 * One link in a chain of pocket lines. It holds a path, its two read-only end stations, and
 * settable Prev and Next neighbours.
 */
using BradeZo.Model.Interface;
using BradeZo.Viewer.View;

namespace BradeZo.Model.Navigation
{
    public interface IPocketLine
    {
        IPath Path { get; set; }
        IStation Sta1 { get; }
        IStation Sta2 { get; }
        IPocketLine Prev { get; set; }
        IPocketLine Next { get; set; }
    }
}
