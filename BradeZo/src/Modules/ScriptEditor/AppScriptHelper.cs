using System;
using System.IO;

namespace BradeZo.Modules.ScriptEditor
{
    /// <summary>
    /// Compiles an application script project (IAppScript) into Temp\&lt;project&gt;.dll and
    /// registers its entity; the caller then Loads, Inits and runs it.
    /// </summary>
    public static class AppScriptHelper
    {
        /// <summary>
        /// Returns "" on success, otherwise the error text. An entity is registered before
        /// compiling, so a failed compile keeps its entry.
        /// </summary>
        public static string Compile(this AppScriptCollection collection, string projName, string path)
        {
            AppScriptEntity entity = collection[path, projName];
            entity?.Loader.Dispose();
            if (entity == null)
            {
                entity = collection is SamplesScriptCollection ? new SamplesScriptEntity() : new AppScriptEntity();
                entity.Parent = collection;
                entity.ProjName = projName;
                entity.Path = path;
                entity.DllPath = Associate.GetApplicationDirectory() + $"\\Temp\\{projName}.dll";
                collection.Entitys.Add(entity);
            }
            return CompileToTemp(projName, path);
        }

        /// <summary>
        /// Deletes the project's earlier outputs in Temp (a loaded dll would lock them) and
        /// compiles into Temp\&lt;project&gt;.dll and .pdb.
        /// </summary>
        internal static string CompileToTemp(string projName, string path)
        {
            string tempDir = AppDomain.CurrentDomain.BaseDirectory + "Temp";
            if (!Directory.Exists(tempDir))
                Directory.CreateDirectory(tempDir);
            foreach (var file in Directory.GetFiles(tempDir, "*.*", SearchOption.TopDirectoryOnly))
            {
                if (System.IO.Path.GetFileNameWithoutExtension(file) == projName)
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch
                    {
                    }
                }
            }
            string outdll = tempDir + System.IO.Path.DirectorySeparatorChar + projName + ".dll";
            string pdb = tempDir + System.IO.Path.DirectorySeparatorChar + projName + ".pdb";
            return CodeCompiler.CreateCompiler(projName, path, true, true, outdll, pdb);
        }
    }
}
