namespace BradeZo.Modules.ScriptEditor
{
    /// <summary>
    /// The sample script projects (folder "脚本样例"): application scripts kept apart from the
    /// project's own, so they are compiled, run and stopped the same way.
    /// </summary>
    public class SamplesScriptCollection : AppScriptCollection
    {
        private static SamplesScriptCollection instance = new SamplesScriptCollection();
        public static new SamplesScriptCollection Instance => instance;

        public new SamplesScriptEntity this[string path, string projName] => base[path, projName] as SamplesScriptEntity;
    }

    public class SamplesScriptEntity : AppScriptEntity
    {
    }

    public static class SamplesScriptHelper
    {
        public static string Compile(this SamplesScriptCollection collection, string projName, string path)
        {
            return AppScriptHelper.Compile(collection, projName, path);
        }
    }
}
