/*
 * Keeps one shared client for a remote git server and for a bundled portable git.exe that works on
 * local project folders. Remote lists (projects, branches, commits, users, members) are fetched
 * over HTTP and passed back through callbacks or stored in observable lists. Init loads
 * credentials from ThemeConfig, starts a user fetch, and starts a loop that reloads the project
 * list whenever it is empty. GitProcess unpacks PortableGit if needed, sets git identity, then
 * clones, initialises or fetches a folder, runs a diff, and passes the output to GetChangedFiles
 * to fill project.Diffs. The comparison-label and CommitFlag properties raise PropertyChanged so
 * bound views can follow each run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static BradeZo.Model.Global;
using BradeZo.Modules.GitDir.Windows;
using BradeZo.Modules.RegisterDir;
using BradeZo.Viewer.View;

namespace BradeZo.Modules.GitDir
{
    /// <summary>
    /// One object holds both the remote data lists and the state of one local git run at a time
    /// (processing, task2). Callbacks from network calls and from git runs happen on background
    /// threads.
    /// </summary>
    public class git : IDisposable, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the given name; when no name is passed, CallerMemberName
        /// supplies the calling member's name.
        /// </summary>
        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Created once, when the type is first used. Every caller that goes through Instance
        /// shares the same lists, credentials and background tasks.
        /// </summary>
        private static git instance = new git();
        public static git Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// Sent as the private_token query parameter on every API request. GetAllProjects,
        /// GetBranchs, GetComments, SetMember and GetMembers return at once, without invoking any
        /// callback, when it is empty.
        /// </summary>
        public string SelfToken { get; set; }//私钥
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Email { get; set; }

        //git用户
        public SafeListObserverable<GitUser> Users { get; set; } = new SafeListObserverable<GitUser>();
        //git项目
        public SafeListObserverable<GitProject> MyProjects { get; set; } = new SafeListObserverable<GitProject>();//我的git项目
        //提交
        public SafeListObserverable<Commit> Commits { get; set; } = new SafeListObserverable<Commit>();
        //分支
        public SafeListObserverable<GitBranch> Branchs { get; set; } = new SafeListObserverable<GitBranch>();
        //项目成员
        public SafeListObserverable<GitMember> Members { get; set; } = new SafeListObserverable<GitMember>();

        /// <summary>
        /// Backing fields for the two labels that GitProcess sets to describe the two sides of the
        /// diff currently shown.
        /// </summary>
        private string currentCommitName = "";
        private string compareCommitName = "";

        /// <summary>
        /// Label for the newer side of the diff, either a commit title or a fixed local-repository
        /// label.
        /// </summary>
        public string CurrentCommitName
        {
            get { return currentCommitName; }
            set
            {
                currentCommitName = value;
                this.OnPropertyChanged("CurrentCommitName");
            }
        }
        /// <summary>
        /// Label for the side the current state is compared against, either the next commit in
        /// Commits or a fixed text.
        /// </summary>
        public string CompareCommitName
        {
            get { return compareCommitName; }
            set
            {
                compareCommitName = value;
                this.OnPropertyChanged("CompareCommitName");
            }
        }

        /// <summary>
        /// Read by CommitFlag's getter. Nothing in this class raises a CommitFlag change when this
        /// list changes.
        /// </summary>
        public SafeListObserverable<DiffFile> ChangedFiles { get; set; } = new SafeListObserverable<DiffFile>();

        private bool commitFlag = false;
        public bool CommitFlag
        {
            // True only when the stored flag is set and ChangedFiles has at least one item. For
            // example, GitProcess sets the flag to true after a FETCH_HEAD diff, but with
            // ChangedFiles empty the getter still returns false. Discard and Commit do nothing
            // while this is false.
            get { return commitFlag && Instance.ChangedFiles?.Count > 0; }
            set
            {
                commitFlag = value;
                this.OnPropertyChanged("CommitFlag");
            }
        }
        /// <summary>
        /// Set by GitProcess from `status -s` output. It raises no PropertyChanged, so views must
        /// read it again themselves.
        /// </summary>
        public bool PullFlag { get; set; } = false;

        /// <summary>
        /// Copies credentials from ThemeConfig, makes sure the Projects folder exists, then starts
        /// the user fetch and the polling loop that keeps MyProjects filled.
        /// </summary>
        public void Init()
        {
            SelfToken = ThemeConfig.Instance.GitToken;
            UserName = ThemeConfig.Instance.GitUserName;
            Email = ThemeConfig.Instance.GitEmail;
            Password = ThemeConfig.Instance.GitPassword;
            string path = Associate.GetApplicationDirectory();
            if (!Directory.Exists(path + "\\GitDir\\Projects"))
                Directory.CreateDirectory(path + "\\GitDir\\Projects");

            // Cleared before the new loop starts; the loop exits only after it sees this flag set
            // to true.
            breakFlag = false;
            if (task != null)
            {
                cancellationTokenSource.Cancel();
            }
            // Starts the paged user download in the background alongside the loop; the empty
            // callback means nothing waits for it.
            GetAllUsers(() =>
            {

            });
            cancellationTokenSource = new CancellationTokenSource();
            // Every 300 ms, when a token is set and MyProjects is empty, reloads the project list.
            // Clearing MyProjects, as SetProjectPath does, therefore triggers a refetch within
            // about 300 ms.
            task = Task.Run(async () =>
            {
                while (true)
                {
                    if (!string.IsNullOrEmpty(SelfToken))
                    {
                        if(MyProjects.Count == 0)
                        {
                            GetAllProjects();
                        }
                    }

                    await Task.Delay(300);
                    if (breakFlag)
                    {
                        break;
                    }
                }
            }, cancellationTokenSource.Token).ContinueWith((task) =>
            {
            }, TaskContinuationOptions.NotOnCanceled);
        }

        /// <summary>
        /// Downloads the project list and merges it into MyProjects. An existing GitProject with a
        /// matching ID is updated in place instead of replaced, so references to it held elsewhere
        /// keep seeing current data.
        /// </summary>
        public void GetAllProjects()
        {
            if (string.IsNullOrEmpty(this.SelfToken))
                return;
            // The base URL comes from ThemeConfig.Server. The error and request callbacks are
            // empty, so a failed request leaves MyProjects as it is.
            BradeZo.Model.API.Ajax("GET", "", string.Format(ThemeConfig.Server("http://203.0.113.10:8099") + "/api/v3/projects?private_token={0}", this.SelfToken), "",
                (msg, response) =>
                {
                    List<GitProject> temp = new List<GitProject>();

                    JArray j = JArray.Parse(msg);
                    if (j != null)
                    {
                        foreach (JToken jitem in j)
                        {
                            try
                            {
                                // Matches server items to loaded projects by numeric id. Any key
                                // missing from the JSON makes ToObject run on a null token; the
                                // exception is swallowed, so that project is left out of the
                                // result.
                                var exist = MyProjects.Where(x => x.ID == jitem["id"].ToObject<int>()).FirstOrDefault();
                                if (exist != null)
                                {
                                    exist.ID = jitem["id"].ToObject<int>();
                                    exist.Name = jitem["name"].ToObject<string>();
                                    exist.Description = jitem["description"].ToObject<string>();
                                    exist.DefaultBranch = jitem["default_branch"].ToObject<string>();
                                    exist.ssh_url_to_repo = jitem["ssh_url_to_repo"].ToObject<string>();
                                    exist.http_url_to_repo = jitem["http_url_to_repo"].ToObject<string>();
                                    // When "owner" is absent, the null-conditional operator skips
                                    // the rest of the chain and yields null. When owner exists but
                                    // has no name or username, the call throws, and the item is
                                    // dropped.
                                    exist.ownerName = jitem["owner"]?["name"].ToObject<string>();
                                    exist.ownerUserName = jitem["owner"]?["username"].ToObject<string>();
                                    exist.path_with_namespace = jitem["path_with_namespace"].ToObject<string>();
                                    exist.created_at = jitem["created_at"].ToObject<DateTime>();
                                    exist.last_activity_at = jitem["last_activity_at"].ToObject<DateTime>();
                                    exist.creator_id = jitem["creator_id"].ToObject<string>();
                                    temp.Add(exist);
                                }
                                else
                                {
                                    temp.Add(
                                        new GitProject
                                        {
                                            ID = jitem["id"].ToObject<int>(),
                                            Name = jitem["name"].ToObject<string>(),
                                            Description = jitem["description"].ToObject<string>(),
                                            DefaultBranch = jitem["default_branch"].ToObject<string>(),
                                            ssh_url_to_repo = jitem["ssh_url_to_repo"].ToObject<string>(),
                                            http_url_to_repo = jitem["http_url_to_repo"].ToObject<string>(),
                                            ownerName = jitem["owner"]?["name"].ToObject<string>(),
                                            ownerUserName = jitem["owner"]?["username"].ToObject<string>(),
                                            path_with_namespace = jitem["path_with_namespace"].ToObject<string>(),
                                            created_at = jitem["created_at"].ToObject<DateTime>(),
                                            last_activity_at = jitem["last_activity_at"].ToObject<DateTime>(),
                                            creator_id = jitem["creator_id"].ToObject<string>()
                                        });
                                }
                            }
                            catch
                            {

                            }
                        }
                    }
                    // Removes the first project with this fixed name from the result before
                    // sorting.
                    if (temp.Where(x => x.Name == "ProfWMS").FirstOrDefault() != null)
                        temp.Remove(temp.Where(x => x.Name == "ProfWMS").FirstOrDefault());
                    // Sorts by latest activity, newest first. Among projects with the same
                    // timestamp, those with no mapped local folder (false) come before those with
                    // one (true), because false sorts first in ascending order.
                    temp = temp.OrderByDescending(x => x.last_activity_at).ThenBy(x => !string.IsNullOrEmpty(x.DirPath())).ToList();
                    // Replaces the whole list at once, so projects the server no longer returns
                    // drop out of MyProjects.
                    MyProjects.Replace(temp);
                },
      (msg, response) =>
      {
      },
        (requst) =>
        {
        }).ConfigureAwait(false);
        }

        /// <summary>
        /// Fetches one project's branches into a fresh list passed to the callback; the shared
        /// Branchs property is not touched. On an HTTP error the callback is never invoked.
        /// </summary>
        public void GetBranchs(string projectId, Action<SafeListObserverable<GitBranch>> action)
        {
            if (string.IsNullOrEmpty(this.SelfToken))
                return;
            SafeListObserverable<GitBranch> listTmp = new SafeListObserverable<GitBranch>();
            BradeZo.Model.API.Ajax("GET", "", string.Format(ThemeConfig.Server("http://203.0.113.10:8099") + "/api/v3/projects/{0}/repository/branches?private_token={1}",
                projectId, this.SelfToken), "",
                (msg, response) =>
                {
                    JArray j = JArray.Parse(msg);
                    if (j != null)
                    {
                        foreach (JToken jitem in j)
                        {
                            try
                            {
                                // A missing "commit" object throws and skips the branch. The ?.
                                // only protects a missing author_name or committer_name inside it.
                                listTmp.Add(new GitBranch
                                {
                                    name = jitem["name"].ToObject<string>(),
                                    author_name = jitem["commit"]["author_name"]?.ToObject<string>(),
                                    committed_date = jitem["commit"]["committed_date"].ToObject<DateTime>(),
                                    committer_name = jitem["commit"]["committer_name"]?.ToObject<string>(),
                                });
                                // Re-sorts after each add, so the finished list is ordered by
                                // committed_date, newest first.
                                listTmp.Replace(listTmp.OrderByDescending(x => x.committed_date));
                            }
                            catch
                            {

                            }
                        }
                        // Runs only when the body parsed as an array; the callback receives
                        // whatever branches parsed without error.
                        if (action != null)
                            action.Invoke(listTmp);
                    }
                },
      (msg, response) =>
      {
      },
        (requst) =>
        {
        }).ConfigureAwait(false);
        }

        /// <summary>
        /// Pages through a project's commits, 100 per request, on a background task, and passes the
        /// collected list to the callback. The callback runs once at the end, even after an error.
        /// </summary>
        public void GetComments(string projectId, string branch, Action<List<Commit>> action)
        {
            if (string.IsNullOrEmpty(this.SelfToken))
                return;
            List<Commit> listTmp = new List<Commit>();
            // Paging starts at page 0 and advances only after a successful response.
            int curpage = 0;
            Task.Run(async () =>
            {
                // ret marks a request in flight: it is set before each request and cleared in both
                // callbacks, so at most one page request runs at a time.
                bool ret = false;
                bool exitFlag = false;
                do
                {
                    if (!ret)
                    {
                        ret = true;
                        // When a branch is given, it is added as a ref_name filter; with an empty
                        // branch the server's default history is returned.
                        string url = string.Format(ThemeConfig.Server("http://203.0.113.10:8099") + "/api/v3/projects/{0}/repository/commits?{1}private_token={2}&per_page=100&page={3}",
                              projectId, string.IsNullOrEmpty(branch) ? "" : string.Format("ref_name={0}&", branch), this.SelfToken, curpage);
                        await BradeZo.Model.API.Ajax("GET", "", url, "",
                          (msg, response) =>
                          {
                              ret = false;
                              JArray j;
                              curpage++;
                              try
                              {
                                  j = JArray.Parse(msg);
                              }
                              catch
                              {
                                  // A body that is not a JSON array ends paging; commits already
                                  // collected are kept and still delivered.
                                  exitFlag = true;
                                  return;
                              }
                              if (j != null)
                              {
                                  // Only an empty page ends paging normally; a short final page
                                  // does not. For example, 150 commits still need one more request
                                  // that returns zero items.
                                  if (j.Count == 0)
                                      exitFlag = true;
                                  foreach (JToken jitem in j)
                                  {
                                      try
                                      {
                                          // Skips a commit whose id is already collected, so an
                                          // item returned on two pages is kept once.
                                          var exist = listTmp.Where(x => x.id == jitem["id"].ToObject<string>()).FirstOrDefault();
                                          if (exist == null)
                                          {
                                              string author_name = jitem["author_name"].ToObject<string>();
                                              // Replaces the author with the display name of a
                                              // Users entry whose username matches. If Users is
                                              // not yet loaded, the raw author_name from the
                                              // server is kept.
                                              var userTmp = Users.Where(x => x.username == author_name).FirstOrDefault();
                                              listTmp.Add(
                                              new Commit
                                              {
                                                  id = jitem["id"].ToObject<string>(),
                                                  short_id = jitem["short_id"].ToObject<string>(),
                                                  title = jitem["title"].ToObject<string>(),
                                                  author_name = userTmp == null ? author_name : userTmp.name,
                                                  created_at = jitem["created_at"].ToObject<DateTime>(),
                                                  message = jitem["message"].ToObject<string>()
                                              });
                                          }
                                      }
                                      catch
                                      {

                                      }
                                  }
                              }
                              else
                                  exitFlag = true;
                          },
                (msg, response) =>
                {
                    // Any HTTP error stops paging at once.
                    ret = false;
                    exitFlag = true;
                },
                  (requst) =>
                  {
                  });
                    }
                    if (exitFlag)
                        break;
                    // Short pause between iterations of the paging loop.
                    await Task.Delay(10);
                }
                while (!exitFlag);

                if (action != null)
                    action.Invoke(listTmp);
            }).ContinueWith((task) =>
            {
            }, TaskContinuationOptions.NotOnCanceled);
        }

        /// <summary>
        /// Pages through all server users, 100 per request, starting at page 1. Each page is
        /// appended to Users; nothing here removes earlier entries.
        /// </summary>
        public void GetAllUsers(Action action)
        {
            int curpage = 1;
            Task.Run(async () =>
            {
                bool ret = false;
                bool exitFlag = false;
                do
                {
                    if (!ret)
                    {
                        ret = true;
                        // This request is sent even when SelfToken is empty, unlike the other list
                        // methods.
                        string url = string.Format(ThemeConfig.Server("http://203.0.113.10:8099") + "/api/v3/users?private_token={0}&per_page=100&page={1}", this.SelfToken, curpage);
                        await BradeZo.Model.API.Ajax("GET", "", url, "",
                      (msg, response) =>
                      {
                          List<GitUser> ls = new List<GitUser>();
                          // The page number advances before parsing, so an unparseable page is not
                          // requested again; paging stops instead.
                          curpage++;
                          ret = false;
                          JArray j;
                          try
                          {
                              j = JArray.Parse(msg);
                          }
                          catch
                          {
                              exitFlag = true;
                              return;
                          }
                          if (j != null)
                          {
                              // An empty page ends paging after this pass.
                              if (j.Count == 0)
                                  exitFlag = true;
                              foreach (JToken jitem in j)
                              {
                                  try
                                  {
                                      ls.Add(new GitUser
                                      {
                                          name = jitem["name"].ToObject<string>(),
                                          username = jitem["username"].ToObject<string>(),
                                          id = jitem["id"].ToObject<int>(),
                                          state = jitem["state"].ToObject<string>(),
                                          avatar_url = jitem["avatar_url"].ToObject<string>(),
                                          web_url = jitem["web_url"].ToObject<string>()
                                      });
                                  }
                                  catch
                                  {

                                  }
                              }
                              // Appends this page's users and then calls the callback, so it runs
                              // once per page. For example, 150 users arrive as pages of 100, 50
                              // and 0, and the callback fires three times.
                              Users.AddRange(ls);
                              if (action != null)
                                  action.Invoke();
                          }
                          else
                              exitFlag = true;
                      },
            (msg, response) =>
            {
                // An HTTP error stops paging; users already added stay in Users.
                ret = false;
                exitFlag = true;
            },
              (requst) =>
              {
              });
                    }
                    if (exitFlag)
                        break;
                    await Task.Delay(10);
                }
                while (!exitFlag);
            }).ContinueWith((task) =>
            {
            }, TaskContinuationOptions.NotOnCanceled);
        }

        /// <summary>
        /// Links a local folder to a project by name, then runs GitProcess on it as a first
        /// creation. This depends on Init's polling loop to reload the list it clears here.
        /// </summary>
        public void SetProjectPath(string name, string path, Action action)
        {
            string id = "";
            int timeoutCnt = 0;
            // Clearing makes Init's loop fetch the project list again, so the wait below sees
            // current server data.
            MyProjects.Clear();
            Task.Run(async () =>
            {
                // Polls every 200 ms for a project with this name. timeoutCnt goes from 0 to 51
                // before the loop exits, so the wait gives up after 51 delays, about 10.2 seconds.
                do
                {
                    var tmp = MyProjects.Where(x => x.Name == name).FirstOrDefault();
                    if (tmp != null)
                    {
                        id = tmp.ID.ToString();
                        break;
                    }
                    await Task.Delay(200);
                    timeoutCnt++;
                    tmp = null;
                } while (timeoutCnt <= 50);
            }).ContinueWith((task) =>
            {
                // If the project never appeared, id stays empty, nothing is saved, and the
                // callback is not invoked.
                if (id != "")
                {
                    // Updates an existing mapping entry in memory, or adds a new one. Save is
                    // called only when a new entry is added.
                    var tmp = GitProjectDirMapping.Instance.Dirs.Where(x => x.ProjectName == name).FirstOrDefault();
                    if (tmp != null)
                    {
                        tmp.DirPath = path;
                        tmp.ID = id;
                    }
                    else
                    {
                        GitProjectDirMapping.Instance.Dirs.Add(new GitProjectDir
                        {
                            ProjectName = name,
                            ID = id,
                            DirPath = path
                        });

                        GitProjectDirMapping.Instance.Save();
                    }
                    var pro = this.MyProjects.Where(x => x.Name == name).FirstOrDefault();
                    // firstCreate is true, so GitProcess treats the folder as a new project and,
                    // where it applies, runs the first commit and push to master.
                    this.GitProcess(pro, () => { if (action != null) action(); }, true);
                }
            }, TaskContinuationOptions.NotOnCanceled);
        }

        /// <summary>
        /// Creates a remote project using the same value for name and path. The name is checked
        /// only against the currently loaded MyProjects list.
        /// </summary>
        public void CreateProject(string name, Action action, string description = "", bool initialize_with_readme = true, string visibility = "private")
        {
            GitProject existName = MyProjects.Where(x => x.Name == name).FirstOrDefault();
            if (existName != null)
            {
                // A duplicate name shows a warning and returns without calling the callback.
                System.Windows.MessageBox.Show(CoreHelper.Map("存在同名的Git项目"), CoreHelper.Map("警告"));
                return;
            }
            JObject jsonObject = new JObject();
            jsonObject.Add(new JProperty("name", name));
            jsonObject.Add(new JProperty("path", name));
            jsonObject.Add(new JProperty("description", description));
            jsonObject.Add(new JProperty("initialize_with_readme", initialize_with_readme));
            jsonObject.Add(new JProperty("visibility", visibility));

            string jsonValue = jsonObject.ToString();

            // The same callback runs on success and on failure, so callers cannot tell which
            // happened; they need to reload the project list to find out.
            BradeZo.Model.API.Ajax("POST", "application/json", string.Format(ThemeConfig.Server("http://203.0.113.10:8099") + "/api/v3/projects?private_token={0}", this.SelfToken), jsonValue,
                (msg, response) =>
                {
                    if (action != null)
                        action();
                },
                (msg, response) =>
                {
                    if (action != null)
                        action();
                },
                (requst) =>
                {
                }).ConfigureAwait(false);
        }

        /// <summary>
        /// Adds a server user to a project with an access level picked by its display text. Nothing
        /// is sent, and the callback is not invoked, when no user has that name.
        /// </summary>
        public void SetMember(string projectId, string name, string type,
            Action action)
        {
            if (string.IsNullOrEmpty(this.SelfToken))
                return;
            // Matches on the user's display name (name), not the login username.
            var member = Users.Where(x => x.name == name).FirstOrDefault();
            if (member != null)
            {
                // Reverse lookup: finds the mapping entry whose text equals type and takes its
                // enum key. The numeric enum value is what gets sent.
                var access_level = GitMember.AccessLevelMapping.Where(x => x.Value == type).FirstOrDefault().Key;

                // Sent as a form-encoded body, matching the content type given below.
                string urle = string.Format("user_id={0}&access_level={1}", member.id, (int)access_level);

                BradeZo.Model.API.Ajax("POST", "application/x-www-form-urlencoded",
                    string.Format(ThemeConfig.Server("http://203.0.113.10:8099") + "/api/v3/projects/{0}/members?private_token={1}",
                    projectId, this.SelfToken), urle,
                    (msg, response) =>
                    {
                        if (action != null)
                            action();
                    },
                    (msg, response) =>
                    {
                        if (action != null)
                            action();
                    },
                    (requst) =>
                    {
                    }).ConfigureAwait(false);
            }
        }


        /// <summary>
        /// Fetches a project's members into a fresh list for the callback; the shared Members list
        /// is not filled here.
        /// </summary>
        public void GetMembers(string projectId, Action<SafeListObserverable<GitMember>> action)
        {
            if (string.IsNullOrEmpty(this.SelfToken))
                return;
            SafeListObserverable<GitMember> listTmp = new SafeListObserverable<GitMember>();
            BradeZo.Model.API.Ajax("GET", "", string.Format(ThemeConfig.Server("http://203.0.113.10:8099") + "/api/v3/projects/{0}/members?private_token={1}",
                projectId, this.SelfToken), "",
                (msg, response) =>
                {
                    JArray j = JArray.Parse(msg);
                    if (j != null)
                    {
                        foreach (JToken jitem in j)
                        {
                            try
                            {
                                listTmp.Add(new GitMember
                                {
                                    name = jitem["name"].ToObject<string>(),
                                    username = jitem["username"].ToObject<string>(),
                                    id = jitem["id"].ToObject<int>(),
                                    state = jitem["state"].ToObject<string>(),
                                    access_level = (AccessLevelEnum)jitem["access_level"].ToObject<int>(),
                                    avatar_url = jitem["avatar_url"].ToObject<string>(),
                                    web_url = jitem["web_url"].ToObject<string>()
                                });
                            }
                            catch
                            {

                            }
                        }
                        // Runs only when the body parsed as an array; an HTTP error leaves the
                        // callback uninvoked.
                        if (action != null)
                            action.Invoke(listTmp);
                    }
                },
      (msg, response) =>
      {
      },
        (requst) =>
        {
        }).ConfigureAwait(false);
        }
        /// <summary>
        /// Recursively sets every file under dir to Normal attributes, clearing flags such as
        /// read-only; the attributes of the folders themselves are left as they are. Access errors
        /// propagate to the caller.
        /// </summary>
        public void SetAttributesNormal(DirectoryInfo dir)
        {
            foreach (DirectoryInfo subDir in dir.GetDirectories())
                SetAttributesNormal(subDir);
            foreach (FileInfo file in dir.GetFiles())
            {
                file.Attributes = FileAttributes.Normal;
            }
        }

        /// <summary>
        /// Prepares git and the project's folder, then either clones or initialises it, or fetches
        /// and diffs it. Each diff path ends by filling project.Diffs through GetChangedFiles and
        /// then calling success.
        /// </summary>
        public void GitProcess(GitProject project, Action success, bool firstCreate = false)
        {

            // Only one run at a time: a call made while another is in progress returns without
            // doing anything or calling success.
            if (processing) return;
            processing = true;
            //不存在.git目录，则进行初始化，并绑定git库，检查不通过也初始化
            string dirPath = project.DirPath();

            // Setting breakFlag2 tells an earlier run still waiting for PortableGit to leave its
            // wait loop.
            breakFlag2 = false;
            if (task2 != null)
            {
                breakFlag2 = true;
                cancellationTokenSource2.Cancel();
            }

            cancellationTokenSource2 = new CancellationTokenSource();
            task2 = Task.Run(async () =>
            {
                string path = Associate.GetApplicationDirectory();
                // When the PortableGit folder is missing, launches the bundled self-extracting
                // archive in its own window. Disposing the Process object right after Start does
                // not stop the extractor.
                if (!Directory.Exists(path + "\\GitDir\\PortableGit"))
                {
                    string gitpath = path + "\\GitDir\\PortableGit-2.44.0-64-bit.7z.exe";
                    if (File.Exists(gitpath))
                    {
                        // 创建一个新的Process组件的实例  
                        using (Process process = new Process())
                        {
                            // 设置要启动的进程的起始信息  
                            process.StartInfo.UseShellExecute = false;
                            process.StartInfo.RedirectStandardOutput = true;
                            process.StartInfo.FileName = gitpath;
                            process.StartInfo.Arguments = "";
                            process.StartInfo.CreateNoWindow = false;
                            process.Start();
                        }
                    }


                    // Checks once a second until the extracted folder exists or breakFlag2 is set.
                    // If the archive file is absent, this simply keeps waiting.
                    do
                    {

                        if (Directory.Exists(path + "\\GitDir\\PortableGit"))
                            break;
                        await Task.Delay(1000);
                        if (breakFlag2)
                            break;
                    } while (true);

                }
                if (!string.IsNullOrEmpty(this.UserName) && !string.IsNullOrEmpty(this.Email))
                {
                    try
                    {
                        // Writes a user section into a .gitconfig inside the PortableGit folder;
                        // write failures are ignored.
                        File.WriteAllText(path + "\\GitDir\\PortableGit\\.gitconfig", $"[user]\r\n\tname = {this.UserName}\r\n\temail = {this.Email}\r\n");
                    }
                    catch
                    {

                    }


                    string home = Environment.GetEnvironmentVariable("HOME");
                    // Points HOME at the PortableGit folder for this process only. git.exe runs
                    // started later inherit it, so their --global settings go to the file written
                    // above.
                    Environment.SetEnvironmentVariable("HOME", path + "\\GitDir\\PortableGit\\", EnvironmentVariableTarget.Process);
                    home = Environment.GetEnvironmentVariable("HOME");
                    // Writes an empty credential helper value into the portable install's system
                    // gitconfig.
                    var ini = new BradeZo.Modules.FrpClient.IniFileHelper.IniFile(path + "\\GitDir\\PortableGit\\etc\\gitconfig");
                    string key = "credential";
                    ini.WriteValue(key, "helper", "");
                }

                // The three config calls write global settings into the HOME-based .gitconfig;
                // their output is not checked.
                var ret = this.GitDo(dirPath, $"config --global user.name \"{this.UserName}\"");
                ret = this.GitDo(dirPath, $"config --global user.email \"{this.Email}\"");
                ret = this.GitDo(dirPath, $"config --global user.password  \"{this.Password}\"");
                if (!string.IsNullOrEmpty(dirPath))
                {
                    // The folder counts as unversioned when it has no .git folder, or when its
                    // last path segment, without any extension, differs from the project name. For
                    // example, C:\work\Demo with a .git folder and project "Demo" goes to the
                    // existing-repository branch.
                    if (!Directory.Exists(dirPath + "\\.git") || Path.GetFileNameWithoutExtension(dirPath) != project.Name)
                    {
                        // Answering Yes clones the remote (or, for firstCreate, initialises and
                        // pushes). Answering No keeps the local files: it backs them up,
                        // initialises a repository, links it to the remote and diffs.
                        if (System.Windows.MessageBox.Show(CoreHelper.Map("该文件夹内没有找到版本控制数据"), CoreHelper.Map("警告"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        {
                            if (!firstCreate)
                            {
                                // Only files at the top level are checked; a folder holding only
                                // subfolders counts as empty.
                                bool isEmpty = !Directory.EnumerateFiles(dirPath).Any();
                                if (!isEmpty)
                                {
                                    try
                                    {
                                        if (!Directory.Exists(path + "\\GitDir\\Backups"))
                                            Directory.CreateDirectory(path + "\\GitDir\\Backups");
                                        // The zip name has second precision; a failed backup, such
                                        // as a name clash, is ignored here.
                                        ZipFile.CreateFromDirectory(dirPath, path + "\\GitDir\\Backups\\bkp_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".zip");//备份要克隆的文件夹
                                    }
                                    catch
                                    {

                                    }

                                    MessageBox.Show(CoreHelper.Map("克隆文件夹必须为空"), CoreHelper.Map("信息"));
                                    // A non-empty folder is not cloned into directly. The clone
                                    // goes into a new subfolder named after the project, and an
                                    // existing mapping for this project ID is updated to point
                                    // there.
                                    dirPath = dirPath + "\\" + project.Name;
                                    var existdir = GitProjectDirMapping.Instance.Dirs.Where(x => x.ID == project.ID.ToString()).FirstOrDefault();
                                    if (existdir != null)
                                    {
                                        existdir.DirPath = dirPath;
                                        GitProjectDirMapping.Instance.Save();
                                    }
                                }
                                // CreateDirectory does nothing if the folder already exists.
                                Directory.CreateDirectory(dirPath);
                                string miaoshu = project.http_url_to_repo;
                                miaoshu = miaoshu.Insert(miaoshu.IndexOf("http://") + 7, UserName + ":" + Password + "@");
                                try
                                {
                                    // Clears file attributes before cloning; errors are ignored.
                                    SetAttributesNormal(new DirectoryInfo(dirPath));
                                }
                                catch
                                {

                                }
                                // The clone target is given explicitly and quoted with
                                // QuoteArgument. This path does not call success afterwards; only
                                // the diff paths below do.
                                this.GitDo(dirPath, $"clone --end-of-options {QuoteArgument(miaoshu)} {QuoteArgument(dirPath)}");
                                MessageBox.Show(CoreHelper.Map("克隆成功"), CoreHelper.Map("信息"));
                                // Tells the rest of the application to reload its scripts after
                                // the clone.
                                BradeZo.Model.Global.Instance.NeedRefreshScripts = true;
                            }
                            else
                            {
                                var tmp = this.GitDo(dirPath, $"init ");
                                tmp = this.GitDo(dirPath, $"add .");
                                string miaoshu = project.http_url_to_repo;
                                miaoshu = miaoshu.Insert(miaoshu.IndexOf("http://") + 7, UserName + ":" + Password + "@");
                                tmp = this.GitDo(dirPath, $"remote add --end-of-options origin {QuoteArgument(miaoshu)}");
                                tmp = this.GitDo(dirPath, $"commit -m {CoreHelper.Map("首次提交")} {""}");
                                // Pushes to master by name and sets it as upstream. Success is
                                // judged only by whether stderr contains the text "error".
                                tmp = this.GitDo(dirPath, $"push -u origin master");
                                if (!string.IsNullOrEmpty(tmp.Item1) && tmp.Item1.Contains("error"))
                                    System.Windows.MessageBox.Show(tmp.Item1);
                                else
                                    System.Windows.MessageBox.Show(CoreHelper.Map("首次提交成功"), CoreHelper.Map("信息"));
                            }
                        }
                        else
                        {
                            // In this branch the backup has no try/catch: a zip failure ends the
                            // task, and the continuation then resets processing.
                            if (!Directory.Exists(path + "\\GitDir\\Backups"))
                                Directory.CreateDirectory(path + "\\GitDir\\Backups");
                            ZipFile.CreateFromDirectory(dirPath, path + "\\GitDir\\Backups\\bkp_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".zip");//备份要克隆的文件夹
                            var tmp = this.GitDo(dirPath, $"init ");
                            tmp = this.GitDo(dirPath, $"add .");
                            tmp = this.GitDo(dirPath, $"commit -m \"提交_{DateTime.Now.ToString("yyyyMMddHHmmss")}\"");
                            string miaoshu1 = project.http_url_to_repo;
                            miaoshu1 = miaoshu1.Insert(miaoshu1.IndexOf("http://") + 7, UserName + ":" + Password + "@");
                            tmp = this.GitDo(dirPath, $"remote add --end-of-options origin {QuoteArgument(miaoshu1)}");

                            // Switches to the selected branch before fetching, when one is chosen.
                            if (project.CurrentBranch != null)
                                tmp = this.GitDo(dirPath, $"checkout --end-of-options {OptionalArgument(project.CurrentBranch?.name)}");

                            // Fetches directly from the URL, which records the fetched head in
                            // FETCH_HEAD for the diff below.
                            tmp = this.GitDo(dirPath, $"fetch --end-of-options {QuoteArgument(miaoshu1)}");
                            if (firstCreate)
                            {
                                tmp = this.GitDo(dirPath, $"init ");
                                tmp = this.GitDo(dirPath, $"add .");
                                string miaoshu = project.http_url_to_repo;
                                miaoshu = miaoshu.Insert(miaoshu.IndexOf("http://") + 7, UserName + ":" + Password + "@");
                                tmp = this.GitDo(dirPath, $"remote add --end-of-options origin {QuoteArgument(miaoshu)}");
                                tmp = this.GitDo(dirPath, $"commit -m {CoreHelper.Map("首次提交")} {""}");
                                tmp = this.GitDo(dirPath, $"push -u origin master");
                                if (!string.IsNullOrEmpty(tmp.Item1) && tmp.Item1.Contains("error"))
                                    System.Windows.MessageBox.Show(tmp.Item1);
                                else
                                    System.Windows.MessageBox.Show(CoreHelper.Map("首次提交成功"), CoreHelper.Map("信息"));
                            }
                            // With no commit selected, the working tree is diffed against
                            // FETCH_HEAD, and the stored commit flag is set because local changes
                            // can be committed.
                            if (project.CurrentCommit == null)
                            {
                                tmp = this.GitDo(dirPath, $"diff FETCH_HEAD");
                                CurrentCommitName = "本地仓库";
                                CompareCommitName = "远端最新提交";
                                CommitFlag = true;
                            }
                            else
                            if (project.CurrentCommit != null)
                            {
                                // The selected commit is compared with the next entry in Commits.
                                // If it is not in the list, IndexOf gives -1; with 5 commits, -1 <
                                // 4, so Commits[0] is used. With Commits empty, -1 < -1 is false,
                                // and the else branch runs.
                                int index = Commits.IndexOf(project.CurrentCommit);
                                if (index < Commits.Count - 1)
                                {
                                    var compareCommit = Commits[index + 1];
                                    tmp = this.GitDo(dirPath, $"diff --end-of-options {QuoteArgument(compareCommit.id)} {QuoteArgument(project.CurrentCommit.id)}");
                                    CurrentCommitName = project.CurrentCommit.title;
                                    CompareCommitName = compareCommit.title;
                                    CommitFlag = false;
                                }
                                else
                                {
                                    // When the selected commit is the last entry, it is diffed
                                    // against this fixed object id instead, and that side is
                                    // labelled as the first commit.
                                    tmp = this.GitDo(dirPath, $"diff --end-of-options {"4b825dc642cb6eb9a060e54bf8d69288fbee4904"} {QuoteArgument(project.CurrentCommit.id)}");
                                    CurrentCommitName = project.CurrentCommit.title;
                                    CompareCommitName = "第一次提交";
                                    CommitFlag = false;
                                }
                            }
                            // GitDo starts stdout as an empty string, so this check passes for any
                            // completed run, and GetChangedFiles runs even on empty output.
                            if (tmp.Item2 != null)
                            {
                                this.GetChangedFiles(project, tmp.Item2);
                                if (success != null)
                                    success();
                            }
                        }
                    }
                    else
                    {
                        // Any short-status output or any stderr text sets PullFlag.
                        var tmp = this.GitDo(dirPath, $"status -s");
                        if (!string.IsNullOrEmpty(tmp.Item1) || !string.IsNullOrEmpty(tmp.Item2))
                        {
                            PullFlag = true;
                        }
                        else
                        {
                            PullFlag = false;
                        }

                        // Commits only what is already staged; no add runs first.
                        tmp = this.GitDo(dirPath, $"commit -m \"提交_{DateTime.Now.ToString("yyyyMMddHHmmss")}\"");

                        project.Diffs.Clear();
                        string miaoshu = project.http_url_to_repo;
                        miaoshu = miaoshu.Insert(miaoshu.IndexOf("http://") + 7, UserName + ":" + Password + "@");
                        // When origin already exists, git reports an error here; that result is
                        // replaced by the fetch that follows.
                        tmp = this.GitDo(dirPath, $"remote add --end-of-options origin {QuoteArgument(miaoshu)}");
                        tmp = this.GitDo(dirPath, $"fetch --end-of-options {QuoteArgument(miaoshu)}");
                        if (firstCreate)
                        {
                            tmp = this.GitDo(dirPath, $"init ");
                            tmp = this.GitDo(dirPath, $"add .");
                            string miaoshu1 = project.http_url_to_repo;
                            miaoshu1 = miaoshu1.Insert(miaoshu1.IndexOf("http://") + 7, UserName + ":" + Password + "@");
                            tmp = this.GitDo(dirPath, $"remote add --end-of-options origin {QuoteArgument(miaoshu1)}");
                            tmp = this.GitDo(dirPath, $"commit -m {CoreHelper.Map("首次提交")} {""}");
                            tmp = this.GitDo(dirPath, $"push -u origin master");
                            if (!string.IsNullOrEmpty(tmp.Item1) && tmp.Item1.Contains("error"))
                                System.Windows.MessageBox.Show(tmp.Item1);
                        }
                        // Same diff choice as in the branch above: FETCH_HEAD when no commit is
                        // selected, otherwise the next commit in Commits or the fixed id.
                        if (project.CurrentCommit == null)
                        {
                            tmp = this.GitDo(dirPath, $"diff FETCH_HEAD");
                            CurrentCommitName = "本地仓库";
                            CompareCommitName = "远端最新提交";
                            CommitFlag = true;
                        }
                        else
                        if (project.CurrentCommit != null)
                        {
                            int index = Commits.IndexOf(project.CurrentCommit);
                            if (index < Commits.Count - 1)
                            {
                                var compareCommit = Commits[index + 1];
                                tmp = this.GitDo(dirPath, $"diff --end-of-options {QuoteArgument(compareCommit.id)} {QuoteArgument(project.CurrentCommit.id)}");
                                CurrentCommitName = project.CurrentCommit.title;
                                CompareCommitName = compareCommit.title;
                                CommitFlag = false;

                            }
                            else
                            {
                                tmp = this.GitDo(dirPath, $"diff --end-of-options {"4b825dc642cb6eb9a060e54bf8d69288fbee4904"} {QuoteArgument(project.CurrentCommit.id)}");
                                CurrentCommitName = project.CurrentCommit.title;
                                CompareCommitName = "第一次提交";
                                CommitFlag = false;
                            }
                        }
                        if (tmp.Item2 != null)
                        {
                            this.GetChangedFiles(project, tmp.Item2);
                            if (success != null)
                                success();
                        }
                    }
                }
                // Cleared here at the end of a normal run, and again in the continuation below, so
                // a task that throws still lets the next GitProcess call proceed.
                processing = false;
            }, cancellationTokenSource.Token).ContinueWith((task2) =>
            {
                processing = false;
            }, TaskContinuationOptions.NotOnCanceled);
        }

        /// <summary>
        /// Runs `restore .` in the project folder, but only while CommitFlag is true. The callback
        /// runs on a background thread, and exceptions are shown by the continuation.
        /// </summary>
        public void Discard(GitProject project, Action action)
        {
            if (CommitFlag)
            {
                string dirPath = project.DirPath();
                Task.Run(async () =>
                {
                    string miaoshu = project.http_url_to_repo;
                    miaoshu = miaoshu.Insert(miaoshu.IndexOf("http://") + 7, UserName + ":" + Password + "@");
                    // Resets tracked files in the working tree to their staged state; untracked
                    // files are left in place.
                    var ret = this.GitDo(dirPath, $"restore .");
                    if (action != null)
                        action();

                }).ContinueWith((task2) =>
                {
                    if (task2.Exception != null)
                        System.Windows.MessageBox.Show(task2.Exception.Message);

                }, TaskContinuationOptions.NotOnCanceled);
            }
        }

        /// <summary>
        /// Recursively copies sourceDir into targetDir, overwriting files and ignoring every
        /// per-file and per-folder error.
        /// </summary>
        public void Copy(string sourceDir, string targetDir)
        {
            // Skips any target path that contains ".git" anywhere. That includes the repository
            // folder itself and also names such as ".github", so their contents are never copied.
            if (targetDir.Contains(".git"))
                return;
            try
            {
                Directory.CreateDirectory(targetDir);
            }
            catch
            {

            }
            try
            {
                foreach (var file in Directory.GetFiles(sourceDir))
                {
                    try
                    {
                        File.Copy(file, Path.Combine(targetDir, Path.GetFileName(file)), true);
                    }
                    catch
                    {

                    }
                }
            }
            catch
            {

            }
            try
            {
                foreach (var dir in Directory.GetDirectories(sourceDir))
                {
                    Copy(dir, Path.Combine(targetDir, Path.GetFileName(dir)));
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Pulls the selected branch, then restores local file contents from a backup made just
        /// before. The background task calls the callback and shows any exception.
        /// </summary>
        public void Pull(GitProject project, Action action)
        {
            string dirPath = project.DirPath();
            Task.Run(async () =>
            {
                string miaoshu = project.http_url_to_repo;
                miaoshu = miaoshu.Insert(miaoshu.IndexOf("http://") + 7, UserName + ":" + Password + "@");
                string root = Associate.GetApplicationDirectory();
                // The backup is a plain folder named with a seconds timestamp under Backups, not a
                // zip file.
                string zipFilePath = root + "\\GitDir\\Backups\\bkp_" + DateTime.Now.ToString("yyyyMMddHHmmss");
                if (!string.IsNullOrEmpty(project.DirPath()))
                {
                    // Copy skips .git folders, so only working files are backed up.
                    Copy(project.DirPath(), zipFilePath);
                }
                (string, string) ret = (null, null);
                if (project.CurrentBranch != null)
                    ret = this.GitDo(dirPath, $"checkout --end-of-options {OptionalArgument(project.CurrentBranch?.name)}");
                ret = this.GitDo(dirPath, $"fetch --end-of-options {QuoteArgument(miaoshu)}");
                // With no branch selected, OptionalArgument adds nothing, and git pulls origin's
                // default merge target.
                ret = this.GitDo(dirPath, $"pull --end-of-options origin {OptionalArgument(project.CurrentBranch?.name)}");
                // GitDo starts stderr as an empty string, so this setting is written after every
                // completed pull.
                if (ret.Item1 != null)
                    ret = this.GitDo(dirPath, "config --global  pull.ff true");
                if (Directory.Exists(zipFilePath) && !string.IsNullOrEmpty(project.DirPath()))
                {
                    // Copies the backup back over the folder, so files that existed before the
                    // pull get their pre-pull contents again. Files added only by the pull remain.
                    Copy(zipFilePath, project.DirPath());
                }
                if (action != null)
                    action();

            }).ContinueWith((task2) =>
            {
                if (task2.Exception != null)
                    System.Windows.MessageBox.Show(task2.Exception.Message);

            }, TaskContinuationOptions.NotOnCanceled);
        }
        //重置
        public void Revert(GitProject project, Action action)
        {
            // Hard-resets the working folder to project.CurrentCommit. If no commit is selected,
            // the null access throws inside the task, and the continuation shows the message.
            string dirPath = project.DirPath();
            Task.Run(async () =>
            {
                string miaoshu = project.http_url_to_repo;
                miaoshu = miaoshu.Insert(miaoshu.IndexOf("http://") + 7, UserName + ":" + Password + "@");
                var ret = this.GitDo(dirPath, $"reset --hard --end-of-options {QuoteArgument(project.CurrentCommit.id)}");
                if (action != null)
                    action();

            }).ContinueWith((task2) =>
            {
                if (task2.Exception != null)
                    System.Windows.MessageBox.Show(task2.Exception.Message);

            }, TaskContinuationOptions.NotOnCanceled);
        }


        /// <summary>
        /// Stages everything, pulls from origin (allowing unrelated histories), commits with the
        /// summary and optional description, and pushes. It runs only while CommitFlag is true.
        /// </summary>
        public void Commit(GitProject project, string summary, string desp, Action action)
        {
            if (CommitFlag)
            {
                string dirPath = project.DirPath();
                Task.Run(async () =>
                {
                    var ret = this.GitDo(dirPath, $"add .");
                    if (!string.IsNullOrEmpty(ret.Item1))
                        MessageBox.Show(ret.Item1);
                    
                    string miaoshu = project.http_url_to_repo;
                    miaoshu = miaoshu.Insert(miaoshu.IndexOf("http://") + 7, UserName + ":" + Password + "@");
                    // The pull happens after staging and before the commit, so remote changes are
                    // merged first.
                    ret = this.GitDo(dirPath, $"pull --allow-unrelated-histories --end-of-options origin {OptionalArgument(project.CurrentBranch?.name)}");
                    // When a description is given, it is passed as a second -m, which git adds as
                    // a separate paragraph of the message.
                    ret = this.GitDo(dirPath, $"commit -m {QuoteArgument(summary)} {(string.IsNullOrEmpty(desp) ? "" : $"-m {QuoteArgument(desp)}")}");
                    if (!string.IsNullOrEmpty(ret.Item1))
                        MessageBox.Show(ret.Item1);
                    if (string.IsNullOrEmpty(ret.Item1) && ret.Item1.Contains("error"))
                        MessageBox.Show(ret.Item1);
                    ret = this.GitDo(dirPath, $"push --end-of-options origin {OptionalArgument(project.CurrentBranch?.name)}");
                    // Recognises a rejected push by this exact hint text in stderr and shows a
                    // short notice; otherwise shows stderr, or stdout when stderr is empty.
                    if(ret.Item1.Contains("use 'git pull' before pushing again."))
                    {
                        MessageBox.Show(CoreHelper.Map("有他人提交"),CoreHelper.Map("信息"));
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(ret.Item1))
                            MessageBox.Show(ret.Item1);
                        else if (!string.IsNullOrEmpty(ret.Item2))
                            MessageBox.Show(ret.Item2);
                    }

                    // The callback runs after all message boxes have been dismissed, on the
                    // background thread.
                    if (action != null)
                        action();
                }).ContinueWith((task2) =>
                {
                    if (task2.Exception != null)
                        System.Windows.MessageBox.Show(task2.Exception.Message);

                }, TaskContinuationOptions.NotOnCanceled);
            }
        }

        /// <summary>
        /// Quotes a value as one Windows command-line argument. Backslashes right before a quote
        /// are doubled and the quote is escaped; trailing backslashes are doubled so the closing
        /// quote stays a real quote. For example, a\"b becomes "a\\\"b" and C:\dir\ becomes
        /// "C:\dir\\"; null becomes "".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            if (value == null)
                return "\"\"";
            string escaped = Regex.Replace(value, @"(\\*)""", @"$1$1\""");
            escaped = Regex.Replace(escaped, @"(\\+)$", @"$1$1");
            return "\"" + escaped + "\"";
        }

        /// <summary>
        /// Returns nothing for null or empty, so the git command falls back to its own default
        /// instead of receiving an empty argument.
        /// </summary>
        private static string OptionalArgument(string value)
        {
            return string.IsNullOrEmpty(value) ? "" : QuoteArgument(value);
        }

        /// <summary>
        /// Turns git's octal-escaped path bytes back into text. The line is split on '/', '"' and
        /// spaces; each piece containing a backslash is split further; its three-digit numeric
        /// parts are read as octal bytes and decoded as UTF-8, replacing the whole piece. For
        /// example, \303\251 gives bytes 195 and 169, which decode to "é".
        /// </summary>
        public string ChangeUTF8(string _line)
        {
            if (_line == null)
                return _line;
            string ret = _line;
            string bak = ret;
            try
            {
                var splitters = ret.Split(new char[] { '/', '"', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var splitter in splitters)
                {
                    if (splitter.IndexOf("\\") != -1)
                    {
                        // Parts that are not three-digit numbers are dropped. A value such as 400
                        // (256) overflows a byte and 999 is not octal; either error restores the
                        // original line.
                        var number = splitter.Split(new char[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
                        if (number != null && number.Length > 0)
                        {
                            //八进制转二进制
                            byte[] bytes = number.Where(x => CoreHelper.isInteger(x) && x.Length == 3).
                                Select(x => Convert.ToByte(x, 8)).ToArray();

                            string str = Encoding.UTF8.GetString(bytes);

                            if (str.Length > 0)
                                ret = ret.Replace(splitter, str);

                        }
                    }
                }
            }
            catch
            {
                ret = bak;
            }
            return ret;
        }

        /// <summary>
        /// Performs the same scan as ChangeUTF8 but returns (escaped piece, decoded text) pairs
        /// without changing the line. If an exception occurs, the pairs found before it are still
        /// returned.
        /// </summary>
        public List<(string, string)> GetUTF8Mapping(string _line)
        {
            if (_line == null)
                return new List<(string, string)>();
            List<(string, string)> ret = new List<(string, string)>();
            string bak = _line;
            try
            {
                var splitters = bak.Split(new char[] { '/', '"', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var splitter in splitters)
                {
                    if (splitter.IndexOf("\\") != -1)
                    {
                        var number = splitter.Split(new char[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
                        if (number != null && number.Length > 0)
                        {
                            //八进制转二进制
                            byte[] bytes = number.Where(x => CoreHelper.isInteger(x) && x.Length == 3).
                                Select(x => Convert.ToByte(x, 8)).ToArray();

                            string str = Encoding.UTF8.GetString(bytes);

                            if (str.Length > 0)
                                ret.Add((splitter, str));
                        }
                    }
                }
            }
            catch
            {

            }
            return ret;
        }

        /// <summary>
        /// Splits full diff output into one DiffFile per "diff --git " section and replaces
        /// project.Diffs with the result. Null output leaves Diffs empty.
        /// </summary>
        public void GetChangedFiles(GitProject project, string output)
        {
            project.Diffs.Clear();
            if (output != null)
            {
                var lines = output.Split(new string[] { "diff --git " }, StringSplitOptions.RemoveEmptyEntries);

                List<DiffFile> tempe = new List<DiffFile>();
                if (lines != null && lines.Length > 0)
                {
                    foreach (var eachline in lines)
                    {
                        // Leading line breaks are trimmed for reading the header lines, but the
                        // untrimmed chunk is what gets stored as Diff.
                        var eachsinglerow = eachline.TrimStart('\r', '\n');
                        if (!string.IsNullOrEmpty(eachsinglerow))
                        {
                            using (var sr = new StringReader(eachsinglerow))
                            {
                                var tmp = eachline;
                                List<string> rowList = new List<string>();
                                List<(string, string)> mapping = new List<(string, string)>();
                                var firstline = sr.ReadLine();
                                firstline = ChangeUTF8(firstline);
                                mapping.AddRange(GetUTF8Mapping(firstline));
                                rowList.Add(firstline);

                                // Removes every "a/" and cuts at the first space. For example,
                                // "a/src/x.cs b/src/x.cs" becomes "src/x.cs b/src/x.cs" and then
                                // "src/x.cs".
                                string filename = firstline.Replace("a/", "");
                                filename = filename.Substring(0, filename.IndexOf(' '));

                                // Reads up to eight header lines; missing lines come back as null
                                // and are removed below. They feed both the octal mappings and the
                                // change-type check.
                                var secondline = sr.ReadLine();
                                mapping.AddRange(GetUTF8Mapping(secondline));
                                rowList.Add(secondline);

                                var thirdline = sr.ReadLine();
                                mapping.AddRange(GetUTF8Mapping(thirdline));
                                rowList.Add(thirdline);

                                var fourline = sr.ReadLine();
                                mapping.AddRange(GetUTF8Mapping(fourline));
                                rowList.Add(fourline);

                                var fiveline = sr.ReadLine();
                                mapping.AddRange(GetUTF8Mapping(fiveline));
                                rowList.Add(fiveline);

                                var sixline = sr.ReadLine();
                                mapping.AddRange(GetUTF8Mapping(sixline));
                                rowList.Add(sixline);

                                var sevenline = sr.ReadLine();
                                mapping.AddRange(GetUTF8Mapping(sevenline));
                                rowList.Add(sevenline);

                                var eightline = sr.ReadLine();
                                mapping.AddRange(GetUTF8Mapping(eightline));
                                rowList.Add(eightline);

                                // Applies each distinct decoded name to the stored chunk text, so
                                // escaped paths read as text in the view.
                                mapping = mapping.Distinct().ToList();
                                rowList = rowList.Where(x => x != null).ToList();
                                foreach (var each in mapping)
                                {
                                    tmp = tmp.Replace(each.Item1, each.Item2);
                                }

                                // Joins the header lines only so they can be searched. "---
                                // /dev/null" marks a new file, "+++ /dev/null" a deleted one;
                                // anything else counts as modified.
                                var diff = string.Join(',', rowList);
                                //判断单独修改还是新增文件
                                Brush color = Brushes.White;
                                string icon = "";
                                if (diff.IndexOf("--- /dev/null") != -1)
                                {
                                    icon = Icon_Add;
                                    color = Brush_Add;
                                }
                                else if (diff.IndexOf("+++ /dev/null") != -1)
                                {
                                    icon = Icon_Remove;
                                    color = Brush_Remove;
                                }
                                else
                                {
                                    icon = Icon_Modify;
                                    color = Brush_Modify;
                                }

                                tempe.Add(new DiffFile()
                                {
                                    FileName = filename,
                                    Diff = tmp,
                                    Icon = icon,
                                    Brush = color
                                });
                            }
                        }
                    }
                }
                // Sections with identical text are kept once, the first one winning.
                tempe = tempe.DistinctBy(x => x.Diff).ToList();//去除重复数据
                project.Diffs.AddRange(tempe);//更改内容
            }
        }



        /// <summary>
        /// Runs the bundled git.exe synchronously in workPath and returns (stderr, stdout); note
        /// that stderr comes first. It blocks the calling thread until git exits.
        /// </summary>
        public (string, string) GitDo(string workPath, string cmd)
        {
            string applDir = Associate.GetApplicationDirectory();
            string gitDir = applDir + "\\GitDir\\PortableGit\\";
            using (Process p = new Process())
            {
                p.StartInfo.UseShellExecute = false;      //不使用shell启动程序
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.RedirectStandardError = true;
                p.StartInfo.WorkingDirectory = workPath;
                p.StartInfo.FileName = gitDir + "bin\\git.exe";
                p.StartInfo.Arguments = cmd;
                // Only stdout is decoded as UTF-8; stderr uses the process default encoding.
                p.StartInfo.StandardOutputEncoding = Encoding.UTF8;
                p.StartInfo.CreateNoWindow = true;         //不创建窗口
                // Start throws if git.exe or workPath is missing; that exception propagates to the
                // caller's task.
                p.Start();
                string err = "";
                string str = "";
                try
                {
                    // Reading errors are ignored, leaving that stream's text empty.
                    str = p.StandardOutput.ReadToEnd();
                    err = p.StandardError.ReadToEnd();
                }
                catch (Exception ex)
                {
                }
                p.WaitForExit();
                return (err, str);
            }
        }

        /// <summary>
        /// State for Init's project-polling loop: its exit flag, task and token source.
        /// </summary>
        bool breakFlag = false;
        private Task task = null;
        private CancellationTokenSource cancellationTokenSource = null;

        /// <summary>
        /// State for GitProcess: the flag that ends its PortableGit wait, its task and token
        /// source, and processing, which blocks overlapping runs.
        /// </summary>
        bool breakFlag2 = false;
        private Task task2 = null;
        private CancellationTokenSource cancellationTokenSource2 = null;
        bool processing = false;

        public void Dispose()
        {

        }

        /// <summary>
        /// Icon glyph strings and brushes that GetChangedFiles attaches to each DiffFile for the
        /// modified, added and removed cases.
        /// </summary>
        static string Icon_Modify = "\ue6b1";
        static string Icon_Add = "\ue6e3";
        static string Icon_Remove = "\ue6e5";
        static Brush Brush_Modify = CoreHelper.ToBrush("#FAFF23");
        static Brush Brush_Add = CoreHelper.ToBrush("#FF74CB38");
        static Brush Brush_Remove = CoreHelper.ToBrush("#FF4000");
    }
}
