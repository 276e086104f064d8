/*
 * Top node of a field tree, marked IsRoot so that RenderItem adds only its children.
 */
using System;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BradeZo.Modules.ConfigCenter
{
    public class ConfigRoot : ConfigItem
    {
        public ConfigRoot()
        {
            IsRoot = true;
            Name = "Root";
            Type = ConfigTypeEnum.Object;
            Parent = null;
        }
    }

}
