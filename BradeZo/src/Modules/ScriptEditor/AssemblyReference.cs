/*
 * Records referenced assembly files and caches loaded assemblies by file path. AssemblyReference
 * is a serializable record of one reference: its path, name and folder kind. It raises
 * PropertyChanged on every setter and has a Miss flag that is not persisted. AssemblyCacheAsset
 * keeps one shared list of AssemblyInfo entries, and all reads and writes through its members are
 * guarded by one lock. Add resolves a path by trying, in order, an entry already cached, an
 * assembly already loaded in the current AppDomain, the loader lookups, and finally
 * Assembly.LoadFile.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using static BradeZo.Modules.ScriptEditor.CompilerAsset;

namespace BradeZo.Modules.ScriptEditor
{
    /// <summary>
    /// Only the three DataMember properties are serialized, so Miss always comes back false after
    /// deserialization until LoadConfig sets it.
    /// </summary>
    [DataContract]
    public class AssemblyReference : INotifyPropertyChanged
    {
        private string filePath;
        private string name;
        private ReferenceType type;
        private bool miss;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The setters pass the property name explicitly, so the CallerMemberName default only
        /// applies to direct calls without an argument.
        /// </summary>
        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {

            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        public AssemblyReference(string filePath, string name, ReferenceType type)
        {
            this.filePath = filePath;
            this.name = name;
            this.type = type;
        }


        [DataMember]
        public string FilePath { get => filePath; set { filePath = value; OnPropertyChanged("FilePath"); } }
        [DataMember]
        public string Name { get => name; set { name = value; OnPropertyChanged("Name"); } }
        [DataMember]
        public ReferenceType Type { get => type; set { type = value; OnPropertyChanged("Type"); } }

        /// <summary>
        /// Runtime-only flag, set by LoadConfig for references whose file is missing and that could
        /// not be remapped by name.
        /// </summary>
        public bool Miss { get => miss; set { miss = value; OnPropertyChanged("Miss"); } }
        public enum ReferenceType
        {
            DotNetFolder = 0,
            LibFolder = 1,
            ScriptFolder = 2,
            ProjectFolder = 3

        }


    }

    /// <summary>
    /// A single shared instance is exposed through Cache, and every member except Infos takes
    /// lockInfos before touching the list.
    /// </summary>
    public class AssemblyCacheAsset
    {
        // system.runtime
        public AssemblyInfo RunTime
        {
            get
            {
                lock (lockInfos)
                {
                    // The match uses Contains, so any assembly whose name includes System.Runtime
                    // qualifies, for example System.Runtime.Extensions; the earliest such entry in
                    // Infos wins.
                    return Infos.Where(x => x.Assembly.GetName().Name.Contains("System.Runtime")).FirstOrDefault();
                }
            }
        }
        /// <summary>
        /// The list is publicly settable and readable, and access through this property bypasses
        /// lockInfos.
        /// </summary>
        public List<AssemblyInfo> Infos { get; set; } = new List<AssemblyInfo>();
        readonly object lockInfos = new object();

        public static AssemblyCacheAsset Cache { get => cache; }

        static AssemblyCacheAsset cache = new AssemblyCacheAsset();

        public int Count
        {
            get
            {
                lock (lockInfos)
                {
                    return Infos.Count;
                }
            }
        }
        /// <summary>
        /// The indexer is not a pure lookup: it calls Add, so reading an uncached path may load the
        /// file and cache it.
        /// </summary>
        public AssemblyInfo this[string filePath]
        {
            get
            {
                return Add(filePath);
            }
        }

        public AssemblyInfo GetByName(string name)
        {
            lock (lockInfos)
            {
                // The name must match exactly; when nothing matches, the result is null.
                var get = this.Infos.Where(x => x.Assembly.GetName().Name == name).FirstOrDefault();
                if (get != null) return get;
                else return null;
            }
        }

        public AssemblyInfo Add(string filePath)
        {
            // A missing file returns null before the lock is taken, and nothing is cached.
            if (!File.Exists(filePath))
                return null;
            lock (lockInfos)
            {
                // Location is compared as an exact string, so the same file reached through a
                // differently spelled path gets a second entry.
                var find = this.Infos.Where(x => x.Location == filePath).FirstOrDefault();
                if (find != null) return find;
                // Dynamic assemblies have no file location, so they are excluded before Location
                // is compared.
                var existAssemblys = AppDomain.CurrentDomain.GetAssemblies().Where(x => !x.IsDynamic && x.Location == filePath).FirstOrDefault();
                if (existAssemblys != null)
                {
                    var ca = new AssemblyInfo(filePath, existAssemblys);
                    this.Infos.Add(ca);
                    return ca;
                }
                try
                {
                    var ass = BradeZo.Model.Global.Instance.PCLoaderGlobal.SearchAssembly(filePath);
                    if (ass == null)
                    {
                        var aqs = Path.GetDirectoryName(filePath);
                        // CreateCompiler writes compiled script DLLs into the Temp folder under
                        // the base directory, so paths in a folder ending with Temp are first
                        // looked up through FindScriptRef.
                        if (aqs.EndsWith("Temp"))
                            ass = BradeZo.Model.Global.PCLoaderCollectionHelper.FindScriptRef(filePath);
                        if(ass == null)
                            ass = System.Reflection.Assembly.LoadFile(filePath);
                    }
                    if (ass != null)
                    {
                        var ca = new AssemblyInfo(filePath, ass);
                        this.Infos.Add(ca);
                        return ca;
                    }
                }
                catch { }
                return null;
            }
        }
    }
}
