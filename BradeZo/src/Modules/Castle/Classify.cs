/*
 * Holds one node of the category tree: a name, a parent link, child categories and the function
 * definitions filed under it, plus an icon and an icon colour that defaults to white.
 */
using Newtonsoft.Json.Linq;
using static BradeZo.Model.Global;
using BradeZo.Viewer.View;

namespace BradeZo.Modules.Castle
{
    public class Classify : IClassify, IInfo
    {
        public string Name { get; set; }
        public IClassify Parent { get; set; }
        public SafeList<IClassify> Children { get; set; } = new SafeList<IClassify>();
        public SafeList<IFunctionDefine> Functions { get; set; } = new SafeList<IFunctionDefine>();

        public string Icon { get; set; } = "";
        public string IconColor { get; set; } = "#FFFFFF";
    }
}
