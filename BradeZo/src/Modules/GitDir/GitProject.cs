using System;
using System.Collections.Generic;
using System.Windows.Media;
using BradeZo.Modules.GitDir.Windows;
using static BradeZo.Model.Global;

namespace BradeZo.Modules.GitDir
{
    /// <summary>
    /// 服务器上的git项目，字段名同服务器接口
    /// </summary>
    public class GitProject
    {
        /// <summary>
        /// This is the server's project ID. As a string, it is also the key of the local folder
        /// mapping.
        /// </summary>
        public int ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string DefaultBranch { get; set; }
        public string ssh_url_to_repo { get; set; }
        public string http_url_to_repo { get; set; }
        public string ownerName { get; set; }
        public string ownerUserName { get; set; }
        public string path_with_namespace { get; set; }
        public DateTime created_at { get; set; }
        public DateTime last_activity_at { get; set; }
        public string creator_id { get; set; }
        /// <summary>
        /// This is the branch used for checkout, pull and push. When null, checkout is skipped and
        /// the branch argument is left out.
        /// </summary>
        public GitBranch CurrentBranch { get; set; }
        /// <summary>
        /// 为null时比较本地仓库与远端
        /// </summary>
        public Commit CurrentCommit { get; set; }
        /// <summary>
        /// Filled by git.GetChangedFiles with one entry per changed file.
        /// </summary>
        public SafeListObserverable<DiffFile> Diffs { get; set; } = new SafeListObserverable<DiffFile>();

        /// <summary>
        /// 本地映射的文件夹，没有映射时为null
        /// </summary>
        public string DirPath()
        {
            // A mapping matched by ID wins over one matched by project name.
            return GitProjectDirMapping.Instance[ID.ToString(), Name]?.DirPath;
        }
    }

    public class Commit
    {
        public string id { get; set; }
        public string short_id { get; set; }
        public string title { get; set; }
        public string author_name { get; set; }
        public DateTime created_at { get; set; }
        public string message { get; set; }
    }

    public class GitBranch
    {
        public string name { get; set; }
        public string author_name { get; set; }
        public DateTime committed_date { get; set; }
        public string committer_name { get; set; }
    }

    public class GitUser
    {
        public int id { get; set; }
        public string name { get; set; }
        public string username { get; set; }
        public string state { get; set; }
        public string avatar_url { get; set; }
        public string web_url { get; set; }
    }

    public class GitMember : GitUser
    {
        /// <summary>
        /// 访问级别与添加成员时可选的类型名
        /// </summary>
        public static Dictionary<AccessLevelEnum, string> AccessLevelMapping { get; } = new Dictionary<AccessLevelEnum, string>
        {
            { AccessLevelEnum.Guest, "Guest" },
            { AccessLevelEnum.Reporter, "Reporter" },
            { AccessLevelEnum.Developer, "Developer" },
            { AccessLevelEnum.Maintainer, "Maintainer" },
            { AccessLevelEnum.Owner, "Owner" },
        };
        /// <summary>
        /// Cast from the server's integer access level. AccessLevelMapping gives the names offered
        /// in AddUserWin, and SetMember maps a chosen name back to its level.
        /// </summary>
        public AccessLevelEnum access_level { get; set; }
    }

    /// <summary>
    /// 一个文件的差异
    /// </summary>
    public class DiffFile
    {
        public string FileName { get; set; }
        /// <summary>
        /// The whole diff text of one file, with octal-escaped names replaced by decoded text.
        /// </summary>
        public string Diff { get; set; }
        public string Icon { get; set; }
        public Brush Brush { get; set; }
    }
}
