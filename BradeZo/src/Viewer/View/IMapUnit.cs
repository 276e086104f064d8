/*
 * A map unit that can analyse itself, with the option to skip relation analysis.
 */
namespace BradeZo.Viewer.View
{
    public interface IMapUnit
    {
        void Analysis(bool skipRelation = false);
    }
}
