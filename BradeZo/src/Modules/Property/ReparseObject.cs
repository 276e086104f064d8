/*
 * Keeps a JSON token that has not been parsed yet, for a later Reparse call.
 */
using Newtonsoft.Json.Linq;

namespace BradeZo.Modules.Property
{
    public interface ReparseObject
    {
        JToken UnparsedJObj { get; set; }
        void Reparse();
    }
}
