/*
 * Display information shared by named items: a name, an icon and the icon's colour.
 */
namespace BradeZo.Modules.Castle
{
    /// <summary>
    /// 展示信息
    /// </summary>
    public interface IInfo
    {
        string Name { get; set; }
        string Icon { get; set; }
        string IconColor { get; set; }
    }
}
