/*
 * Compares the application's files with a hash table fetched over FTP and downloads new or changed
 * files into a staging folder. Process starts a background task that hashes every file not
 * excluded by the skip lists, saves that list as JSON, fetches the remote list, and turns the
 * differences into Add, Update and Delete entries. Files that are to be added or updated are sized
 * first, then downloaded with retries until their hash matches the remote one. Status and progress
 * reach the UI through the notifying properties of the shared singleton. When the task ends
 * without cancellation and UpdateVerify is set, the UI thread starts the update tool and shuts the
 * application down.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Newtonsoft.Json;
using BradeZo.Modules;
using BradeZo.Modules.RegisterDir;
using BradeZo.Viewer.View;

namespace BradeZo.Modules.Update;

public class UpdateProcess : INotifyPropertyChanged
{
    /// <summary>
    /// Pairs a path relative to the application root with its file hash, and is serialized as JSON
    /// for both the local and remote tables. Equality needs both name and hash to match, so a file
    /// whose content changed no longer equals its old entry.
    /// </summary>
    [DataContract]
    public class FileHashTable : IEquatable<FileHashTable>
    {
        public FileHashTable(string filename, string hash)
        {
            this.FileName = filename;
            this.Hash = hash;
        }

        [DataMember] public string FileName { get; set; }
        [DataMember] public string Hash { get; set; }

        public bool Equals(FileHashTable? other)
        {
            return (this.FileName == other?.FileName) && (this.Hash == other?.Hash);
        }

        /// <summary>
        /// Uses only Hash, which keeps equal entries on equal codes because Equals also compares
        /// Hash.
        /// </summary>
        public override int GetHashCode()
        {
            return Hash.GetHashCode();
        }
    }

    /// <summary>
    /// Tells how a file must be handled; this code assigns only Add, Update and Delete.
    /// </summary>
    public enum UpdateMethod
    {
        None,
        Add,
        Delete,
        Update
    }

    /// <summary>
    /// One planned action for one file; Delete entries are built with a null RemoteHash.
    /// </summary>
    public class UpdateResult
    {
        public UpdateResult(string remoteFileName, string localFileName, UpdateMethod method, FileHashTable hash)
        {
            this.RemoteFileName = remoteFileName;
            this.LocalFileName = localFileName;
            this.Method = method;
            this.RemoteHash = hash;
        }

        public string RemoteFileName { get; set; }
        public string LocalFileName { get; set; }
        public UpdateMethod Method { get; set; }
        public FileHashTable RemoteHash { get; set; }
    }

    /// <summary>
    /// Created eagerly, so every caller of Instance shares the same progress state and running
    /// task.
    /// </summary>
    private static UpdateProcess instance = new UpdateProcess();
    /// <summary>
    /// Exact, case-sensitive file names compared with Path.GetFileName, so these files are left out
    /// of the local hash table.
    /// </summary>
    public string[] skipFileName = new string[]
    {
        "desktop.ini",
        "local.cfg",
        "hashTable.ht",
        "UpdateTools.dll",
        "UpdateTools.exe",
        "UpdateTools.deps.json",
        "UpdateTools.runtimeconfig.json",
        "config.json",
        "System.IO.Console.Print.dll",
        "DarkTheme.xaml",
        "Localization.xaml",
        "Logo.jpg",
        "Logo.png",
        "themesConfig.ini",
        "log4net.config",
        "frpc.exe",
        "dirs.mapping",
        "ismanager",
        "DataLocker.db",
        "DataLocker.db-shm",
        "DataLocker.db-wal",
        ".netcoredbg_hist",
    };

    /// <summary>
    /// Matched as substrings anywhere in the full directory path, so children of a skipped folder
    /// are skipped too. An entry such as "Themes" also matches any longer folder name that contains
    /// it, and @"\log" matches "\logs" but not "\Logs".
    /// </summary>
    public string[] skipDirectory = new string[]
    {
        "arm64",
        ".idea",
        ".git",
        @"\Temp",
        @"\log",
        @"update_info",
        @"\DataBase",
        @"\Resources\QAFiles",
        "imageTemporary",
        "CommuScript",
        "InitScript",
        @"Task\UserDefine",
        @"frp\tmp",
        @"frp\runtime",
        @"\script",
        @"\Records",
        "API_Documents",
        @"Resources\UserImgs",
        "AppTask",
        "LikeRedis",
        "Themes",
        "ScriptDataBase",
        @"views\PagesDictionary",
        @"views\OldFiles",
        @"views\Resources\Plugins\ace",
        @"views\.git",
        @"views\.vscode",
        @"views\.idea",
        @"LowCode\",
        @"\Logs\",
        @"BradeZo.exe.WebView2\",
        @"Microsoft.Extensions.DependencyModel.pdb\",
        @"Newtonsoft.Json.pdb\",
        @"System.Linq.pdb\",
        @"ProjectTemp",
        @"System.Private.CoreLib.pdb\",
        @"GitDir\PortableGit",
        @"GitDir\Backups",
        @"GitDir\Projects"
    };

    /// <summary>
    /// Compared exactly with Path.GetExtension, including the dot and the case, so ".LOG" is not
    /// skipped.
    /// </summary>
    public string[] skipFileExtension = new string[]
    {
        ".log"
    };

    private string newUpdateString = "";
    private string updateString = "";
    private double downloadPercent = 0;
    private bool breakFlag = false;
    /// <summary>
    /// Together with cancellationTokenSource, tracks the running check so that a later Process call
    /// can cancel it.
    /// </summary>
    private Task? updateTask = null;
    private CancellationTokenSource? cancellationTokenSource = null;
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Raises PropertyChanged on whichever thread sets the property, which here is the background
    /// task.
    /// </summary>
    public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
    {
        if (PropertyChanged != null)
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }

    public static UpdateProcess Instance => instance;

    /// <summary>
    /// TotalSize and FileSum are filled in by the sizing pass, which counts only files whose staged
    /// copy is missing or stale.
    /// </summary>
    public long DownloadSize { get; set; }
    public long TotalSize { get; set; }
    public int FileSum { get; set; }
    public bool DownloadFlag { get; set; }
    public int CurrentDownloadIdx { get; set; }
    public bool ErrorFlag { get; set; }
    public bool UpdateVerify { get; set; }
    public bool NeedUpdate { get; set; }
    public List<UpdateResult>? Results { get; set; }

    public string NewUpdateString
    {
        get => newUpdateString;
        set
        {
            this.newUpdateString = value;
            this.OnPropertyChanged("NewUpdateString");
        }
    }

    public string UpdateString
    {
        get => updateString;
        set
        {
            this.updateString = value;
            this.OnPropertyChanged("UpdateString");
        }
    }


    public double DownloadPercent
    {
        get => downloadPercent;
        set
        {
            this.downloadPercent = value;
            this.OnPropertyChanged("DownloadPercent");
        }
    }

    public bool InSkipFileName(string filename)
    {
        foreach (var file in skipFileName)
        {
            if (filename == file)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Returns true as soon as any skip entry occurs in the path; an empty path matches nothing
    /// unless a skip entry is empty.
    /// </summary>
    public bool InSkipDir(string dir)
    {
        foreach (var file in skipDirectory)
        {
            if (dir.IndexOf(file) != -1)
                return true;
        }

        return false;
    }

    private static bool IsInsideDirectory(string baseDir, string relativeName)
    {
        if (string.IsNullOrEmpty(relativeName))
            return false;
        string basePath = Path.GetFullPath(baseDir);
        if (!basePath.EndsWith(Path.DirectorySeparatorChar))
            basePath += Path.DirectorySeparatorChar;
        string fullPath = Path.GetFullPath(Path.Combine(basePath, relativeName));
        return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
    }

    public bool InSkipExt(string ext)
    {
        foreach (var e in skipFileExtension)
        {
            if (ext == e)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Starts a new check in the background and returns at once; results appear later through the
    /// properties.
    /// </summary>
    public void Process()
    {
        // Requests cancellation of the previous task without waiting for it, so both may briefly
        // run at the same time.
        if (updateTask != null)
            cancellationTokenSource!.Cancel();

        // Returns after any previous task has already been told to cancel, so turning updates off
        // also stops a check that is running.
        if (ThemeConfig.Instance.DisableUpdate)
            return;

        cancellationTokenSource = new CancellationTokenSource();
        CancellationToken token = cancellationTokenSource.Token;
        // The token only stops the task from starting if it is already cancelled; inside the task
        // it is checked only in the hash-table retry loop.
        updateTask = Task.Run(
                async () =>
                {
                    // Creates the staging folders, with Local holding this machine's table and
                    // Remote holding downloads.
                    string root = Associate.GetApplicationDirectory();
                    if (!Directory.Exists(root + @"\update_info"))
                        Directory.CreateDirectory(root + @"\update_info");
                    if (!Directory.Exists(root + @"\update_info\Local"))
                        Directory.CreateDirectory(root + @"\update_info\Local");
                    if (!Directory.Exists(root + @"\update_info\Remote"))
                        Directory.CreateDirectory(root + @"\update_info\Remote");


                    // Top-level files are collected separately because GetDirectories lists only
                    // descendants, and the skip-directory check is not applied to them.
                    List<string> filesLocal = new List<string>();

                    foreach (var filename in Directory.GetFiles(root, "", SearchOption.TopDirectoryOnly))
                    {
                        if (InSkipFileName(Path.GetFileName(filename)))
                            continue;

                        string ext = Path.GetExtension(filename);
                        if (InSkipExt(ext))
                            continue;
                        filesLocal.Add(filename);
                    }

                    foreach (var dir in Directory.GetDirectories(root, "", SearchOption.AllDirectories))
                    {
                        if (InSkipDir(dir))
                            continue;
                        foreach (var filename in Directory.GetFiles(dir, "", SearchOption.TopDirectoryOnly))
                        {
                            if (InSkipFileName(Path.GetFileName(filename)))
                                continue;
                            string ext = Path.GetExtension(filename);
                            if (InSkipExt(ext))
                                continue;

                            filesLocal.Add(filename);
                        }
                    }

                    // Removes any path that was added twice.
                    filesLocal = filesLocal.Distinct().ToList();

                    List<FileHashTable> localHashs = new List<FileHashTable>();
                    foreach (var file in filesLocal)
                    {
                        string localFilename = file;
                        // Removes the root and one separator to get the relative name; for root
                        // C:\App, C:\App\bin\a.dll becomes bin\a.dll, the form that later lines
                        // join back onto the root.
                        localFilename = localFilename.Remove(0, root.Length + 1);
                        localHashs.Add(new FileHashTable(localFilename, HashHelper.GetFileHash(file)));
                    }


                    string json = "";
                    json += JsonConvert.SerializeObject(localHashs, Formatting.Indented);
                    // The table's own name is in skipFileName, so it is not hashed on the next
                    // scan.
                    File.WriteAllText(root + @"\update_info\Local\hashTable.ht", json);

                    // Removes the old remote table so the existence check below only succeeds
                    // after a new download.
                    if (File.Exists(root + @"\update_info\Remote\hashTable.ht"))
                        File.Delete(root + @"\update_info\Remote\hashTable.ht");

                    FTPOperater ftpOperater = new FTPOperater();
                    // An empty UpdateSource is treated like the first named source; any other
                    // unknown value ends the task without setting ErrorFlag.
                    if (ThemeConfig.Instance.UpdateSource == "尝鲜版" || ThemeConfig.Instance.UpdateSource == "")
                    {
                        ftpOperater.Server = ThemeConfig.Server("203.0.113.10");
                        ftpOperater.Port = 50000;
                        ftpOperater.User = "<PREVIEW_UPDATE_FTP_USER>";
                        ftpOperater.Pass = "<PREVIEW_UPDATE_FTP_PASSWORD>";
                    }
                    else if (ThemeConfig.Instance.UpdateSource == "稳定版")
                    {
                        ftpOperater.Server = ThemeConfig.Server("203.0.113.10");
                        ftpOperater.Port = 50000;
                        ftpOperater.User = "<STABLE_UPDATE_FTP_USER>";
                        ftpOperater.Pass = "<STABLE_UPDATE_FTP_PASSWORD>";
                    }
                    else
                    {
                        return;
                    }

                    // With the first fetch and 49 more in the loop, there are 50 attempts one
                    // second apart before ErrorFlag is set.
                    ftpOperater.GetFile(@"/update_info/Local/", "hashTable.ht", root + @"\update_info\Remote\",
                        "hashTable.ht");
                    int hashRetryCnt = 50;
                    while (true)
                    {
                        if (File.Exists(root + @"\update_info\Remote\hashTable.ht"))
                            break;
                        if (--hashRetryCnt <= 0)
                        {
                            ErrorFlag = true;
                            return;
                        }

                        // Cancelling here, or during the delay, leaves the task Canceled, so the
                        // NotOnCanceled continuation does not run.
                        token.ThrowIfCancellationRequested();
                        ftpOperater.GetFile(@"/update_info/Local/", "hashTable.ht", root + @"\update_info\Remote\",
                            "hashTable.ht");
                        await Task.Delay(1000, token);
                    }

                    FileInfo fi = new FileInfo(root + @"\update_info\Remote\hashTable.ht");
                    // An empty remote table skips the whole comparison and leaves NeedUpdate and
                    // Results as they were.
                    if (fi.Length != 0)
                    {
                        List<UpdateResult> results = new List<UpdateResult>();
                        json = File.ReadAllText(root + @"\update_info\Remote\hashTable.ht");
                        List<FileHashTable>? remoteHashs = JsonConvert.DeserializeObject<List<FileHashTable>>(json);
                        // Drops null entries and names that resolve outside the staging folder,
                        // such as "..\x" or rooted paths.
                        remoteHashs = remoteHashs?.Where(x =>
                                x != null && IsInsideDirectory(root + @"\update_info\Remote", x.FileName))
                            .ToList();
                        List<FileHashTable> diffs = remoteHashs.Except(localHashs).ToList();

                        // A remote file that exists on disk but is not in the local table, because
                        // the skip lists left it out, is marked Update. A remote file missing
                        // locally is marked Add, and one with the same hash on both sides gets no
                        // entry.
                        foreach (var remote in remoteHashs)
                        {
                            string filename = root + Path.DirectorySeparatorChar + remote.FileName;
                            if (File.Exists(filename))
                            {
                                FileHashTable? local = localHashs.Where(x => x.FileName == remote.FileName)
                                    .FirstOrDefault();
                                if (local == null)
                                    results.Add(new UpdateResult(remote.FileName, remote.FileName, UpdateMethod.Update,
                                        remote));
                                else
                                {
                                    if (local.Hash != remote.Hash)
                                        results.Add(new UpdateResult(remote.FileName, local.FileName, UpdateMethod.Update,
                                            remote));
                                }
                            }
                            else
                                results.Add(new UpdateResult(remote.FileName, remote.FileName, UpdateMethod.Add, remote));
                        }

                        // A scanned file that has no remote entry of the same name is marked for
                        // deletion.
                        foreach (var local in localHashs)
                        {
                            string filename = root + Path.DirectorySeparatorChar + local.FileName;
                            if (File.Exists(filename))
                            {
                                FileHashTable? remote = remoteHashs.Where(x => x.FileName == local.FileName)
                                    .FirstOrDefault();
                                if (remote == null)
                                    results.Add(new UpdateResult(local.FileName, local.FileName, UpdateMethod.Delete,
                                        null));
                            }
                        }

                        List<(string, long)> filesInfo = new List<(string, long)>();
                        List<UpdateResult> addOrUpdateList = results.Where(x =>
                            (x.Method == UpdateMethod.Add || x.Method == UpdateMethod.Update)).ToList();

                        // Only additions and updates count, so differences that are deletions only
                        // leave NeedUpdate false.
                        if (addOrUpdateList.Count > 0)
                            NeedUpdate = true;
                        else
                            NeedUpdate = false;

                        // Sizing pass: a staged copy whose hash already matches is reused and not
                        // counted, and a stale copy is deleted and counted.
                        foreach (var result in addOrUpdateList)
                        {
                            if (result.Method == UpdateMethod.Add || result.Method == UpdateMethod.Update)
                            {
                                string remoteSavePath = root + @"\update_info\Remote" + @"\" + result.RemoteFileName;
                                // Turns the relative directory into an FTP path, for example
                                // bin\a.dll gives "/bin"; a top-level file gives an empty
                                // directory name and so "/".
                                string remotePath = @"/" +
                                                    Path.GetDirectoryName(result.RemoteFileName).Replace(@"\", @"/");
                                string remoteFileName = Path.GetFileName(result.RemoteFileName);
                                if (File.Exists(remoteSavePath))
                                {
                                    string hashTmp = HashHelper.GetFileHash(remoteSavePath);
                                    if (hashTmp != result.RemoteHash.Hash)
                                    {
                                        filesInfo.Add((result.RemoteFileName,
                                            ftpOperater.GetFileSize(remotePath, remoteFileName)));
                                        File.Delete(remoteSavePath);
                                    }
                                }
                                else
                                    filesInfo.Add((result.RemoteFileName,
                                        ftpOperater.GetFileSize(remotePath, remoteFileName)));
                            }
                        }

                        long totalSize = 0;
                        int totalFileSum = 0;
                        foreach (var info in filesInfo)
                        {
                            totalSize += info.Item2;
                            totalFileSum++;
                        }

                        TotalSize = totalSize;
                        FileSum = totalFileSum;

                        DownloadFlag = true;
                        DownloadSize = 0;

                        // With nothing to download, the staging folder is emptied, including the
                        // remote hash table just fetched.
                        if (NeedUpdate)
                            UpdateString = CoreHelper.Map("M有新的更新正在从服务器下载文件");
                        else
                        {
                            DirectoryInfo di = new DirectoryInfo(root + @"\update_info\Remote\");
                            foreach (var fileRemove in di.GetFiles())
                            {
                                fileRemove.Delete();
                            }

                            foreach (var dirRemove in di.GetDirectories())
                            {
                                dirRemove.Delete(true);
                            }
                        }

                        int downloadIdx = 0;
                        // A staged copy that matches is skipped before the index advances, so
                        // CurrentDownloadIdx counts only real downloads, in line with FileSum.
                        foreach (var result in results)
                        {
                            if (result.Method == UpdateMethod.Add || result.Method == UpdateMethod.Update)
                            {
                                string remoteSavePath = root + @"\update_info\Remote" + @"\" + result.RemoteFileName;
                                string remotePath = @"/" +
                                                    Path.GetDirectoryName(result.RemoteFileName).Replace(@"\", @"/");
                                string remoteFileName = Path.GetFileName(result.RemoteFileName);
                                if (File.Exists(remoteSavePath))
                                {
                                    string hashTmp = HashHelper.GetFileHash(remoteSavePath);
                                    if (hashTmp != result.RemoteHash.Hash)
                                    {
                                        File.Delete(remoteSavePath);
                                    }
                                    else
                                        continue;
                                }


                                bool downloadFailed = false;
                                int retryCnt = 50;
                                CurrentDownloadIdx = ++downloadIdx;
                                // Shows message, file name, index out of FileSum, DownloadSize in
                                // megabytes (3145728 bytes gives 3) and DownloadPercent, each
                                // rounded to two places.
                                UpdateString = string.Format(
                                    "{5}:{0} , {1}/{2} , {3}M , {6}:{4}",
                                    remoteFileName, CurrentDownloadIdx, FileSum,
                                    Math.Round(DownloadSize / 1024.0 / 1024.0, 2), Math.Round(DownloadPercent, 2),
                                    CoreHelper.Map("M有新的更新正在从服务器下载文件"), CoreHelper.Map("进度"));
                                // Makes up to 50 attempts with no pause between them; an attempt
                                // succeeds only if GetFile returns true and the saved file's hash
                                // matches the remote hash.
                                while (true)
                                {
                                    if (retryCnt <= 0)
                                    {
                                        // On giving up, ErrorFlag is set and the loop moves on to
                                        // the next file, so the other downloads still run.
                                        ErrorFlag = true;
                                        downloadFailed = true;
                                        break;
                                    }

                                    if (ftpOperater.GetFile(remotePath, remoteFileName, Path.GetDirectoryName(remoteSavePath), Path.GetFileName(remoteSavePath)) == true)
                                    {
                                        if (File.Exists(remoteSavePath))
                                        {
                                            string hashTmp = HashHelper.GetFileHash(remoteSavePath);
                                            if (hashTmp == result.RemoteHash.Hash)
                                            {
                                                break;
                                            }
                                        }
                                    }

                                    retryCnt--;
                                }
                            }
                        }

                        // Results is published only when something was downloaded, so a run that
                        // finds only deletions keeps the earlier Results.
                        if (NeedUpdate)
                        {
                            UpdateString = CoreHelper.Map("文件下载完成!");
                            NewUpdateString = CoreHelper.Map("有新的更新!");
                            Results = results;
                        }
                    }
                }, cancellationTokenSource.Token)
            .ContinueWith(
                t =>
                {
                    // Runs after success or a fault but not after cancellation, on a worker
                    // thread, so Invoke moves the start and shutdown onto the UI thread.
                    if (UpdateVerify)
                    {
                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, () =>
                        {
                            //创建启动对象
                            System.Diagnostics.Process p = new System.Diagnostics.Process();
                            // The update tool is expected in the application directory and is
                            // itself in skipFileName, so it is never hashed or compared.
                            p.StartInfo.FileName = Associate.GetApplicationDirectory() + @"\UpdateTools.exe";
                            p.Start(); //启动程序
                            Application.Current.Shutdown();
                        });
                    }
                }, TaskContinuationOptions.NotOnCanceled);
    }
}
