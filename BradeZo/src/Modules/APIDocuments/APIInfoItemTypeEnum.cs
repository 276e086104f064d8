/*
 * Kinds of entry an API document holds: namespace, type, event, property, function, enum and
 * interface.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static BradeZo.Core.Enum_Untity;
using BradeZo.Model;
using System;

namespace BradeZo.Modules.APIDocuments
{
    public enum APIInfoItemTypeEnum
    {
        NameSpace,
        Type,
        Event,
        Property,
        Function,
        Enum,
        Interface
    }

}
