/*
 * Three marquee behaviours: Scroll, Slide and Alternate, with Scroll as default.
 */
namespace BradeZo.Core
{
    public enum MarqueeBehavior
    {
        Scroll,
        Slide,
        Alternate
    }
}
