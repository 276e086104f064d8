/*
 * An application script with a Main entry point and a Kill call.
 */
using Newtonsoft.Json.Linq;
using static BradeZo.Model.Global;

namespace BradeZo.Modules.ScriptEditor
{
    public interface IAppScript : IPCScript
    {
        void Main();
        void Kill();
    }
}
