using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Emit;

namespace BradeZo.Modules.ScriptEditor
{
    /// <summary>
    /// Compiles script projects with Roslyn, and keeps the assemblies a project can reference:
    /// the framework's (.NET), the application's (Lib) and the compiled scripts' (Local).
    /// </summary>
    public static class CompilerAsset
    {
        /// <summary>
        /// A loaded assembly and the file it came from.
        /// </summary>
        public class AssemblyInfo
        {
            public AssemblyInfo(string filePath, Assembly assembly)
            {
                Location = filePath;
                Assembly = assembly;
            }

            public string Location { get; }
            public Assembly Assembly { get; }

            private System.Xml.Linq.XDocument xmlDoc;
            private bool xmlDocSearched;

            /// <summary>
            /// The assembly's XML documentation: the .xml beside it, else the one of the same name
            /// in the reference assembly folders (where the framework's are); null when none.
            /// </summary>
            public System.Xml.Linq.XDocument XmlDoc
            {
                get
                {
                    if (!xmlDocSearched)
                    {
                        xmlDocSearched = true;
                        string name = Path.GetFileNameWithoutExtension(Location ?? "") + ".xml";
                        var candidates = new List<string>();
                        if (!string.IsNullOrEmpty(Location))
                            candidates.Add(Path.ChangeExtension(Location, ".xml"));
                        candidates.AddRange(new ProjectConfigClass().GenerateReferenceAssembliesFolderPath().Select(dir => dir + name));
                        string file = candidates.FirstOrDefault(File.Exists);
                        try
                        {
                            if (file != null)
                                xmlDoc = System.Xml.Linq.XDocument.Load(file);
                        }
                        catch
                        {
                        }
                    }
                    return xmlDoc;
                }
            }
        }

        private static AssemblyReferenceCollection dotNet;
        private static AssemblyReferenceCollection lib;
        private static AssemblyReferenceCollection local;

        /// <summary>
        /// The running framework's assemblies, WindowsDesktop before NETCore: NETCore.App's
        /// WindowsBase, System.Drawing and Microsoft.VisualBasic are older facades of the shell's own.
        /// </summary>
        public static AssemblyReferenceCollection AssemblyReferenceCollection_DotNet
        {
            get
            {
                if (dotNet == null)
                {
                    dotNet = new AssemblyReferenceCollection();
                    string coreDir = System.Runtime.InteropServices.RuntimeEnvironment.GetRuntimeDirectory();
                    string desktopDir = Path.GetDirectoryName(typeof(System.Windows.Window).Assembly.Location);
                    foreach (var dir in new[] { desktopDir, coreDir }.Distinct())
                        AddManaged(dotNet, dir, SearchOption.TopDirectoryOnly, AssemblyReference.ReferenceType.DotNetFolder);
                }
                return dotNet;
            }
        }

        /// <summary>
        /// The application's own assemblies: its folder and its lib folder.
        /// </summary>
        public static AssemblyReferenceCollection AssemblyReferenceCollection_Lib
        {
            get
            {
                if (lib == null)
                {
                    lib = new AssemblyReferenceCollection();
                    string appDir = Associate.GetApplicationDirectory();
                    AddManaged(lib, appDir, SearchOption.TopDirectoryOnly, AssemblyReference.ReferenceType.LibFolder);
                    AddManaged(lib, Path.Combine(appDir, "lib"), SearchOption.AllDirectories, AssemblyReference.ReferenceType.LibFolder);
                }
                return lib;
            }
        }

        /// <summary>
        /// The compiled scripts (Temp folder).
        /// </summary>
        public static AssemblyReferenceCollection AssemblyReferenceCollection_Local
        {
            get
            {
                if (local == null)
                {
                    local = new AssemblyReferenceCollection();
                    AddManaged(local, Path.Combine(Associate.GetApplicationDirectory(), "Temp"), SearchOption.TopDirectoryOnly, AssemblyReference.ReferenceType.ScriptFolder);
                }
                return local;
            }
        }

        private static void AddManaged(AssemblyReferenceCollection collection, string dir, SearchOption option, AssemblyReference.ReferenceType type)
        {
            if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir))
                return;
            foreach (var file in Directory.GetFiles(dir, "*.dll", option))
            {
                try
                {
                    // Native libraries have no assembly name and cannot be referenced.
                    AssemblyName.GetAssemblyName(file);
                }
                catch
                {
                    continue;
                }
                collection.Add(new AssemblyReference(file, Path.GetFileNameWithoutExtension(file), type));
            }
        }

        /// <summary>
        /// A new project's references: the framework and the shell with the assemblies it
        /// references from the application folder.
        /// </summary>
        public static AssemblyReferenceCollection GetDefaultAssembliesInfo()
        {
            AssemblyReferenceCollection collection = new AssemblyReferenceCollection();
            foreach (var item in AssemblyReferenceCollection_DotNet.ReferenceAssCollection)
                collection.Add(item);
            Assembly shell = typeof(CompilerAsset).Assembly;
            List<string> names = shell.GetReferencedAssemblies().Select(x => x.Name).ToList();
            names.Add(shell.GetName().Name);
            foreach (var item in AssemblyReferenceCollection_Lib.ReferenceAssCollection)
            {
                if (names.Contains(item.Name))
                    collection.Add(item);
            }
            return collection;
        }

        /// <summary>
        /// Compiles the project's C# files into dllPath and pdbPath. The diagnostics (errors and
        /// warnings) go to diagnosticsAction and, as text, to resList. Returns whether it
        /// succeeded, the compilation, the emit result and the references used.
        /// </summary>
        public static (bool, CSharpCompilation, EmitResult, List<AssemblyInfo>) Compile(string assemblyName, List<CodeFileType> files, out List<string> resList, string dllPath, string pdbPath, List<AssemblyInfo> references, string[] preprocessorSymbols, Action<IEnumerable<Diagnostic>> diagnosticsAction)
        {
            resList = new List<string>();
            var parseOptions = new CSharpParseOptions(LanguageVersion.Latest, DocumentationMode.Parse, SourceCodeKind.Regular, preprocessorSymbols);
            var trees = files
                .Where(f => f.FilePath == null || f.FilePath.EndsWith(".cs", StringComparison.OrdinalIgnoreCase))
                .Select(f => CSharpSyntaxTree.ParseText(f.Data ?? "", parseOptions, f.FilePath ?? "", Encoding.UTF8))
                .ToList();

            List<AssemblyInfo> used = new List<AssemblyInfo>();
            List<MetadataReference> metadataReferences = new List<MetadataReference>();
            HashSet<string> names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // The desktop framework's files go first, also for projects saved with NETCore.App first.
            string desktopDir = Path.GetDirectoryName(typeof(System.Windows.Window).Assembly.Location);
            foreach (var info in (references ?? new List<AssemblyInfo>()).OrderBy(x => Path.GetDirectoryName(x.Location ?? "") != desktopDir))
            {
                string location = info.Location;
                if (string.IsNullOrEmpty(location) || !File.Exists(location))
                    location = info.Assembly?.Location;
                if (string.IsNullOrEmpty(location) || !File.Exists(location))
                    continue;
                // The same assembly from two folders would be imported twice.
                if (!names.Add(Path.GetFileName(location)))
                    continue;
                metadataReferences.Add(MetadataReference.CreateFromFile(location));
                used.Add(info);
            }

            var options = new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary,
                optimizationLevel: OptimizationLevel.Debug, allowUnsafe: true, platform: Platform.AnyCpu);
            CSharpCompilation compilation = CSharpCompilation.Create(assemblyName, trees, metadataReferences, options);

            EmitResult result;
            string dir = Path.GetDirectoryName(dllPath);
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                Directory.CreateDirectory(dir);
            using (var dllStream = new MemoryStream())
            using (var pdbStream = new MemoryStream())
            {
                result = compilation.Emit(dllStream, pdbStream, options: new EmitOptions(debugInformationFormat: DebugInformationFormat.PortablePdb, pdbFilePath: pdbPath));
                // Nothing is written for a failed compile, so the last good build stays.
                if (result.Success)
                {
                    File.WriteAllBytes(dllPath, dllStream.ToArray());
                    if (!string.IsNullOrEmpty(pdbPath))
                        File.WriteAllBytes(pdbPath, pdbStream.ToArray());
                    if (File.Exists(dllPath) && !AssemblyReferenceCollection_Local.ReferenceAssCollection.Any(x => x.FilePath == dllPath))
                        AssemblyReferenceCollection_Local.Add(new AssemblyReference(dllPath, Path.GetFileNameWithoutExtension(dllPath), AssemblyReference.ReferenceType.ScriptFolder));
                }
            }

            var diagnostics = result.Diagnostics
                .Where(d => d.Severity == DiagnosticSeverity.Error || d.Severity == DiagnosticSeverity.Warning)
                .ToList();
            foreach (var d in diagnostics)
                resList.Add(d.ToString());
            diagnosticsAction?.Invoke(diagnostics);
            return (result.Success, compilation, result, used);
        }

        /// <summary>
        /// True when the path names a file whose folder exists or can be created.
        /// </summary>
        public static bool CheckFileName(string path)
        {
            if (string.IsNullOrWhiteSpace(path) || path.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
                return false;
            string name = Path.GetFileName(path);
            if (string.IsNullOrEmpty(name) || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                return false;
            try
            {
                string dir = Path.GetDirectoryName(Path.GetFullPath(path));
                if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                    Directory.CreateDirectory(dir);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static Assembly CreateAssembly(byte[] assemblyBytes)
        {
            return Assembly.Load(assemblyBytes);
        }

        /// <summary>
        /// Renames the folder at path to newName beside it and returns the new path.
        /// </summary>
        public static string RenameTo(string path, string newName)
        {
            DirectoryInfo dirInfo = new DirectoryInfo(path);
            string newPath = Path.Combine(dirInfo.Parent.FullName, newName);
            dirInfo.MoveTo(newPath);
            return newPath;
        }
    }
}
