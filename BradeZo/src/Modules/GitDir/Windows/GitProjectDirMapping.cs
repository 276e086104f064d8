using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace BradeZo.Modules.GitDir.Windows
{
    /// <summary>
    /// 一个git项目与本地文件夹的映射
    /// </summary>
    public class GitProjectDir
    {
        public string ProjectName { get; set; }
        public string ID { get; set; }
        public string DirPath { get; set; }
    }

    /// <summary>
    /// git项目与本地文件夹的映射，保存在程序目录的dirs.mapping
    /// </summary>
    public class GitProjectDirMapping
    {
        public static GitProjectDirMapping Instance { get; } = new GitProjectDirMapping();

        public List<GitProjectDir> Dirs { get; set; } = new List<GitProjectDir>();

        string FilePath => Associate.GetApplicationDirectory() + "\\dirs.mapping";

        /// <summary>
        /// 先按项目ID找，找不到再按项目名找
        /// </summary>
        public GitProjectDir this[string id, string name]
        {
            get { return Dirs.FirstOrDefault(x => x.ID == id) ?? Dirs.FirstOrDefault(x => x.ProjectName == name); }
        }

        public void Init()
        {
            // A missing file keeps the current list. A file holding JSON null gives an empty list
            // instead of null.
            if (File.Exists(FilePath))
                Dirs = JsonConvert.DeserializeObject<List<GitProjectDir>>(File.ReadAllText(FilePath)) ?? new List<GitProjectDir>();
        }

        public void Save()
        {
            // Rewrites the whole file from the in-memory list.
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(Dirs, Formatting.Indented));
        }
    }
}
