/*
 * Choices for where drawing starts: Bottom is 0, Middle is 1 and Normal is 2.
 */
namespace BradeZo.Viewer.View
{
    public enum DrawingFromEnum
    {
        Bottom = 0,
        Middle = 1,
        Normal = 2,
    }
}
