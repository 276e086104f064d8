using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace TreeViewFileExplorer.ShellClasses
{
    /// <summary>
    /// 文件树的一个节点。文件夹先放一个空的占位子节点，展开时才读入真正的子节点
    /// </summary>
    public class FileSystemObjectInfo : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        public event EventHandler BeforeExplore;
        public event EventHandler AfterExplore;

        public FileSystemObjectInfo(FileSystemInfo info)
        {
            FileSystemInfo = info;
            // A folder gets one placeholder child so the view shows an expander before anything is
            // read from disk. A file gets none. CreateChild(null) cannot recurse, because null is
            // never a DirectoryInfo.
            if (info is DirectoryInfo)
                Children.Add(CreateChild(null));
        }

        /// <summary>
        /// 扩展名在hiddenExtensions中的文件不显示（子文件夹同样）
        /// </summary>
        public FileSystemObjectInfo(DirectoryInfo dir, List<string> hiddenExtensions) : this(dir)
        {
            // The list is kept by reference and handed to every child on explore. Later edits to
            // it therefore affect folders that have not been expanded yet.
            HiddenExtensions = hiddenExtensions;
        }

        /// <summary>
        /// Null hides nothing. Only files are filtered; folders are always listed.
        /// </summary>
        List<string> HiddenExtensions { get; set; }

        /// <summary>
        /// 占位子节点为null
        /// </summary>
        public FileSystemInfo FileSystemInfo { get; }

        public ObservableCollection<FileSystemObjectInfo> Children { get; } = new ObservableCollection<FileSystemObjectInfo>();

        bool isExpanded = false;
        public bool IsExpanded
        {
            get { return isExpanded; }
            set
            {
                isExpanded = value;
                OnPropertyChanged(nameof(IsExpanded));
                // Only a node that still holds its placeholder is read, so collapsing and
                // expanding again does not reread the disk. A folder that came back empty or
                // unreadable has no placeholder left and is never read again.
                if (value && Children.Any(x => x.FileSystemInfo == null))
                    Explore();
            }
        }

        /// <summary>
        /// 子节点与本节点同类型
        /// </summary>
        protected virtual FileSystemObjectInfo CreateChild(FileSystemInfo info) => new FileSystemObjectInfo(info);

        void Explore()
        {
            BeforeExplore?.Invoke(this, EventArgs.Empty);
            // Clearing first removes the placeholder even when reading fails.
            Children.Clear();
            try
            {
                // The cast holds because only folder nodes ever carry a placeholder.
                var dir = (DirectoryInfo)FileSystemInfo;
                // Both listings are taken before the loop starts, so folders come first and files
                // after them. An access error leaves the node with no children.
                foreach (var info in dir.GetDirectories().Cast<FileSystemInfo>().Concat(dir.GetFiles()))
                {
                    // Extension includes the leading dot and is compared ignoring case, so entries
                    // look like ".tmp". A file without an extension has "" here.
                    if (info is FileInfo && HiddenExtensions?.Contains(info.Extension, StringComparer.OrdinalIgnoreCase) == true) continue;
                    var child = CreateChild(info);
                    child.HiddenExtensions = HiddenExtensions;
                    // Children re-raise their events through the parent, so one handler on the
                    // root hears every nested explore, and the sender is the node actually read.
                    // Each explore builds new children, so handlers do not pile up.
                    child.BeforeExplore += (s, e) => BeforeExplore?.Invoke(s, e);
                    child.AfterExplore += (s, e) => AfterExplore?.Invoke(s, e);
                    Children.Add(child);
                }
            }
            catch (UnauthorizedAccessException)
            {
            }
            // Also raised after an access error. Any other exception leaves through the IsExpanded
            // setter without it.
            AfterExplore?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The placeholder shows as an empty name.
        /// </summary>
        public override string ToString() => FileSystemInfo?.Name ?? "";
    }

    /// <summary>
    /// 脚本文件树的节点，带运行标记
    /// </summary>
    public class ScriptFileSystemObjectInfo : FileSystemObjectInfo
    {
        public ScriptFileSystemObjectInfo(FileSystemInfo info) : base(info)
        {
        }

        /// <summary>
        /// Keeps the whole tree, placeholders included, of the script node type.
        /// </summary>
        protected override FileSystemObjectInfo CreateChild(FileSystemInfo info) => new ScriptFileSystemObjectInfo(info);

        string isRunning = "";
        /// <summary>
        /// Text marker, empty by default. Every set raises a change, even when the value is the
        /// same.
        /// </summary>
        public string IsRunning
        {
            get { return isRunning; }
            set { isRunning = value; OnPropertyChanged(nameof(IsRunning)); }
        }
    }
}
