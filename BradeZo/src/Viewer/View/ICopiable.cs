/*
 * Copy contract. IClone takes an optional source object, which is null by default.
 */
namespace BradeZo.Viewer.View
{
    public interface ICopiable
    {
        ICopiable IClone(object src = null);
    }
}
