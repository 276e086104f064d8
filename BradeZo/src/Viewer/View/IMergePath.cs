using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using BradeZo.Items;
using System.Collections.Generic;
using BradeZo.Model.Interface;

namespace BradeZo.Viewer.View
{
    /// <summary>
    /// 合并路径
    /// </summary>
    public interface IMergePath : IAgvOn
    {
        /// <summary>
        /// 路径
        /// </summary>
        List<IPath> Paths { get; set; }
    }
}
