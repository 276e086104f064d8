using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace BradeZo.Modules.ScriptEditor
{
    /// <summary>
    /// A script project's settings, stored as JSON in "project.config" in the project folder
    /// (CodeCompiler.LoadConfig reads it and sets ProjectPath).
    /// </summary>
    public class ProjectConfigClass
    {
        /// <summary>
        /// 项目名称
        /// </summary>
        public string Name { get; set; } = "";

        /// <summary>
        /// Disabled projects are only compiled when the compile is forced.
        /// </summary>
        public bool IsEnable { get; set; } = true;

        /// <summary>
        /// Target framework moniker of the reference assemblies, e.g. "net6.0".
        /// </summary>
        public string LibVersion { get; set; } = "net6.0";

        /// <summary>
        /// 编译过滤: file name patterns ("*" and "?" wildcards, separated by ';', ',' or spaces) of
        /// files left out of the compile.
        /// </summary>
        public string CompileFilter { get; set; } = "";

        /// <summary>
        /// 引用的组件
        /// </summary>
        public AssemblyReferenceCollection Collections { get; set; } = new AssemblyReferenceCollection();

        /// <summary>
        /// 项目文件夹
        /// </summary>
        [JsonIgnore]
        public string ProjectPath { get; set; } = "";

        /// <summary>
        /// Where each file's text starts and ends in the text GetAllDirFilesText joins.
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, (int StartPos, int EndPos)> EachFilePosition { get; set; } = new Dictionary<string, (int StartPos, int EndPos)>();

        /// <summary>
        /// The project's source files.
        /// </summary>
        [JsonIgnore]
        public string[] Files => GetFiles() ?? new string[0];

        /// <summary>
        /// Only C# sources take part in the compile, less those matching CompileFilter.
        /// </summary>
        public bool IsFilterFile(string file)
        {
            if (!file.EndsWith(".cs", StringComparison.OrdinalIgnoreCase))
                return true;
            string name = Path.GetFileName(file);
            foreach (var pattern in (CompileFilter ?? "").Split(new[] { ';', ',', ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string regex = "^" + Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$";
                if (Regex.IsMatch(name, regex, RegexOptions.IgnoreCase))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// ProjectPath is the project folder, or (as CodeCompiler.LoadConfig sets it from a
        /// CompilerInfo) the config file itself.
        /// </summary>
        private string ProjectFolder => (ProjectPath ?? "").EndsWith("\\project.config") ? Path.GetDirectoryName(ProjectPath) : ProjectPath;

        /// <summary>
        /// The source files under the project folder, or null when it does not exist.
        /// </summary>
        public string[] GetFiles()
        {
            string folder = ProjectFolder;
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                return null;
            return CodeCompiler.GetFilesOnConfigRule(this, folder);
        }

        /// <summary>
        /// The text of every project file (an open document's text where there is one), one after
        /// another, recording in EachFilePosition where each file lies.
        /// </summary>
        public string GetAllDirFilesText()
        {
            EachFilePosition.Clear();
            var files = GetFiles();
            if (files == null)
                return "";
            var editor = Model.Global.Instance.ScriptEditor?.ScriptEditorCtrl;
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            foreach (var file in files)
            {
                string text = "";
                if (editor != null)
                    text = editor.GetFileText(file);
                else
                {
                    try { text = File.ReadAllText(file); } catch { }
                }
                int start = sb.Length;
                sb.Append(text);
                EachFilePosition[file] = (start, sb.Length);
                sb.Append(Environment.NewLine);
            }
            return sb.ToString();
        }

        /// <summary>
        /// The folders holding the reference assemblies (and their XML documentation) of
        /// LibVersion: the targeting packs of the installed dotnet, else the running framework's
        /// folders. Each path ends with a separator.
        /// </summary>
        public List<string> GenerateReferenceAssembliesFolderPath()
        {
            List<string> paths = new List<string>();
            string runtimeDir = System.Runtime.InteropServices.RuntimeEnvironment.GetRuntimeDirectory();
            // <dotnet>\shared\Microsoft.NETCore.App\<version>\ gives <dotnet>\packs
            string dotnetRoot = Path.GetFullPath(Path.Combine(runtimeDir, "..", "..", ".."));
            foreach (var pack in new[] { "Microsoft.NETCore.App.Ref", "Microsoft.WindowsDesktop.App.Ref" })
            {
                string packDir = Path.Combine(dotnetRoot, "packs", pack);
                if (!Directory.Exists(packDir))
                    continue;
                var refDir = Directory.GetDirectories(packDir)
                    .Select(v => Path.Combine(v, "ref", LibVersion ?? ""))
                    .Where(Directory.Exists)
                    .OrderByDescending(v => v)
                    .FirstOrDefault();
                if (refDir != null)
                    paths.Add(refDir + Path.DirectorySeparatorChar);
            }
            if (paths.Count == 0)
            {
                paths.Add(runtimeDir.EndsWith(Path.DirectorySeparatorChar.ToString()) ? runtimeDir : runtimeDir + Path.DirectorySeparatorChar);
                string desktopDir = Path.GetDirectoryName(typeof(System.Windows.Window).Assembly.Location);
                if (!string.IsNullOrEmpty(desktopDir) && !paths.Contains(desktopDir + Path.DirectorySeparatorChar))
                    paths.Add(desktopDir + Path.DirectorySeparatorChar);
            }
            return paths;
        }

        /// <summary>
        /// Writes the settings to ProjectPath\project.config.
        /// </summary>
        public void Save()
        {
            string folder = ProjectFolder;
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                return;
            File.WriteAllText(Path.Combine(folder, "project.config"), JsonConvert.SerializeObject(this, Formatting.Indented));
        }
    }
}
