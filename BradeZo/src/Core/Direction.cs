/*
 * Two horizontal directions, Left and Right; Left is the default value.
 */
namespace BradeZo.Core
{
    public enum Direction
    {
        Left,
        Right
    }
}
