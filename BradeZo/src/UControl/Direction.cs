/*
 * Two horizontal directions, left and right, for the user controls.
 */
using System.Windows;

namespace BradeZo.UControl
{
    /// <summary>
    /// 方向
    /// </summary>
    public enum Direction
    {
        Left,
        Right
    }
}
