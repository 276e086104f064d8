/*
 * Backs a window for working with hosted git projects through the git singleton. Choosing a
 * project fills its detail fields and its local folder from GitProjectDirMapping, then reloads its
 * members, branches and commits. Picking a branch loads that branch's commits, and picking or
 * clearing a commit reruns GitProcess to refresh the changed-file list. Picking a file renders its
 * unified diff into RichBox with colours and new-file line numbers. Commit, discard, revert and
 * pull all end by clearing the commit inputs and the diff and calling RefreshBranchsAndCommits.
 * Credentials are saved through ThemeConfig, and the window handles its own dragging, minimise,
 * maximise/restore and close.
 */
using BradeZo.Dispatch;
using BradeZo.Items;
using BradeZo.Modules.RegisterDir;
using BradeZo.Modules.ScriptEditor;
using BradeZo.Viewer.View;
using BradeZo.Viewer.View.CargoDir;
using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace BradeZo.Modules.GitDir.Windows
{
    /// <summary>
    /// GitConfig.xaml 的交互逻辑
    /// </summary>
    public partial class GitConfig : Window
    {
        /// <summary>
        /// The project whose details and history are on screen. Only LV_Projects_SelectionChanged
        /// assigns it, and most handlers return early while it is still null, before any project
        /// has been picked.
        /// </summary>
        GitProject selecttedProject = null;
        /// <summary>
        /// When set before the window loads, Window_Loaded selects the first loaded project whose
        /// Name matches this exactly; an unmatched name leaves nothing selected.
        /// </summary>
        public string SpecialProjectName { get; set; }
        /// <summary>
        /// Lets the custom title border drag the window.
        /// </summary>
        private void Border_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Marks the press handled so it is not routed further while the drag runs.
            e.Handled = true;
            // DragMove captures the mouse and returns only once the left button is released.
            this.DragMove();
            // DragMove takes the button release itself, so a synthetic MouseLeftButtonUp is raised
            // on the window afterwards for handlers that expect a press/release pair.
            RaiseEvent(new System.Windows.Input.MouseButtonEventArgs(e.MouseDevice, e.Timestamp, System.Windows.Input.MouseButton.Left)
            {
                RoutedEvent = MouseLeftButtonUpEvent
            });
        }

        /// <summary>
        /// Fills the form from git.Instance, optionally preselects a project, then stretches the
        /// window over the work area.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ScriptEditor.EditorEntity.AddFont(Associate.GetApplicationDirectory() + "\\Resources\\Fonts\\Souce Code Pro Semibold Yahei.ttf", "Default");
            // One-way binding keeps the project list in step with the MyProjects collection
            // whenever git.Instance changes it.
            LV_Projects.SetBinding(ListView.ItemsSourceProperty, new Binding("MyProjects") { Source = git.Instance, Mode = BindingMode.OneWay });
            // The named elements wrap the real input controls, which are reached with FindChild;
            // the same pattern is used for every field in this window.
            TB_Token.FindChild<PasswordBox>(null).Password = git.Instance.SelfToken;
            TB_UserName.FindChild<TextBox>(null).Text = git.Instance.UserName;
            TB_Email.FindChild<TextBox>(null).Text = git.Instance.Email;
            TB_Password.FindChild<PasswordBox>(null).Password = git.Instance.Password;

            if (!string.IsNullOrEmpty(SpecialProjectName))
            {
                // Only the first project whose Name matches is selected; selecting it raises
                // LV_Projects_SelectionChanged, which loads its details.
                var item = git.Instance.MyProjects.Where(x => x.Name == SpecialProjectName).FirstOrDefault();
                if (item != null)
                {
                    LV_Projects.SelectedItem = item;
                }
            }

            // The bounds from before the window is stretched are kept so the first Max click can
            // restore them.
            leftPrev = this.Left;
            topPrev = this.Top;
            widthPrev = this.ActualWidth;
            heightPrev = this.ActualHeight;
            // Emptying the list makes git reload it; a preselected project keeps the loaded list
            // so its selection is not dropped.
            if (LV_Projects.SelectedItem == null) git.Instance.MyProjects.Clear();
            // The window starts filling the work area, so MaxFlag is set to match and the next Max
            // click restores.
            this.Left = SystemParameters.WorkArea.Left;
            this.Top = SystemParameters.WorkArea.Top;
            this.Height = SystemParameters.WorkArea.Height;
            this.Width = SystemParameters.WorkArea.Width;
            MaxFlag = true;

        }
        /// <summary>
        /// Shows the chosen project's details and local folder, then reloads its members, branches
        /// and commits.
        /// </summary>
        private void LV_Projects_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Deselection, including the null step of the reselect trick used after a folder
            // change, returns here without touching the shown details.
            if (LV_Projects.SelectedItem == null) return;
            selecttedProject = LV_Projects.SelectedItem as GitProject;
            // The changed-file list binds to the shared ChangedFiles collection, so later
            // Clear/Replace calls on it update this list.
            LV_ChangedFiles.ItemsSource = git.Instance.ChangedFiles;
            TBK_Name.FindChild<TextBox>(null).Text = selecttedProject.Name;
            TBK_ID.FindChild<TextBox>(null).Text = selecttedProject.ID.ToString();
            TBK_Description.FindChild<TextBox>(null).Text = selecttedProject.Description;
            TBK_DefaultBranch.FindChild<TextBox>(null).Text = selecttedProject.DefaultBranch;
            TBK_SSHURL.FindChild<TextBox>(null).Text = selecttedProject.ssh_url_to_repo;
            TBK_HTTPURL.FindChild<TextBox>(null).Text = selecttedProject.http_url_to_repo;
            TBK_OwnerName.FindChild<TextBox>(null).Text = selecttedProject.ownerName;
            TBK_OwnerUserName.FindChild<TextBox>(null).Text = selecttedProject.ownerUserName;
            // Timestamps are shown in a fixed 24-hour form, for example 2021-03-05 14:07:09.
            TBK_CreateTime.FindChild<TextBox>(null).Text = selecttedProject.created_at.ToString("yyyy-MM-dd HH:mm:ss");
            TBK_LastModifyTime.FindChild<TextBox>(null).Text = selecttedProject.last_activity_at.ToString("yyyy-MM-dd HH:mm:ss");
            // Looks up the folder mapped to this project by ID and name; with no mapping the
            // null-conditional gives null and the box is left empty.
            TBK_LocalPath.FindChild<TextBox>(null).Text = GitProjectDirMapping.Instance[selecttedProject.ID.ToString(), selecttedProject.Name]?.DirPath;
            RefreshBranchsAndCommits();
        }
        /// <summary>
        /// Requires selecttedProject to be set, because its ID is read at once; every caller checks
        /// that first. It clears members, branches and commits, then fills them again from git
        /// callbacks.
        /// </summary>
        public void RefreshBranchsAndCommits()
        {
            git.Instance.Commits.Clear();
            git.Instance.Branchs.Clear();
            git.Instance.Members.Clear();
            LV_Branchs.SelectedItem = null;
            LV_Comments.SelectedItem = null;
            // Each callback wraps its work in RunByUiThread, because it updates
            // ObservableCollection-style lists and list views that belong to the UI thread.
            git.Instance.GetMembers(selecttedProject.ID.ToString(), (members) =>
            {
                ThreadInvoker.Instance.RunByUiThread(() =>
                {
                    foreach (var member in members)
                    {
                        git.Instance.Members.Add(member);
                    }

                    // The first member, or null for an empty list, is selected.
                    LV_Members.SelectedItem = git.Instance.Members?.FirstOrDefault();
                    LV_Members.ItemsSource = git.Instance.Members;
                });
            });
            // The branch callback decides what comes next. With no branches it reruns GitProcess
            // to show changed files; otherwise it loads commits for the first branch.
            git.Instance.GetBranchs(selecttedProject.ID.ToString(), (branchs) =>
            {
                ThreadInvoker.Instance.RunByUiThread(() =>
                {
                    foreach (var branch in branchs)
                    {
                        git.Instance.Branchs.Add(branch);
                    }

                    LV_Branchs.SelectedItem = git.Instance.Branchs?.FirstOrDefault();
                    LV_Branchs.ItemsSource = git.Instance.Branchs;
                    if (git.Instance.Branchs?.Count == 0)
                    {
                        // With no branches there are no commits to list, so only the changed-file
                        // list is refreshed from the project's Diffs.
                        git.Instance.GitProcess(selecttedProject, () =>
                        {
                            ThreadInvoker.Instance.RunByUiThread(() =>
                            {
                                git.Instance.ChangedFiles.Clear();
                                git.Instance.ChangedFiles.Replace(selecttedProject.Diffs);
                            });
                        });
                    }
                    else
                    {

                        // Commits are fetched for the first branch's name, matching the branch
                        // just selected above.
                        git.Instance.GetComments(selecttedProject.ID.ToString(), git.Instance.Branchs?.FirstOrDefault()?.name, (commits) =>
                        {
                            ThreadInvoker.Instance.RunByUiThread(() =>
                            {
                                git.Instance.Commits.Clear();
                                foreach (var c in commits)
                                {
                                    git.Instance.Commits.Add(c);
                                }

                                LV_Comments.ItemsSource = git.Instance.Commits;
                                // Selecting index 0 and then -1 ensures SelectionChanged fires
                                // even when nothing was selected before.
                                // LV_Comments_SelectionChanged then runs with no commit and
                                // refreshes the changed files. With an empty list the index stays
                                // -1 and no event fires.
                                if (LV_Comments.Items?.Count > 0) LV_Comments.SelectedIndex = 0;
                                LV_Comments.SelectedIndex = -1;
                                // Null CurrentCommit marks that no commit is chosen on the
                                // project.
                                selecttedProject.CurrentCommit = null;

                            });
                        });
                    }
                });
            });
        }
        /// <summary>
        /// Records the chosen branch on the project and reloads the commit list for that branch.
        /// </summary>
        private void LV_Branchs_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (LV_Branchs.SelectedItem == null || selecttedProject == null) return;
            GitBranch selectedBranch = LV_Branchs.SelectedItem as GitBranch;
            selecttedProject.CurrentBranch = selectedBranch;
            git.Instance.GetComments(selecttedProject.ID.ToString(), selectedBranch?.name, (commits) =>
            {
                ThreadInvoker.Instance.RunByUiThread(() =>
                {
                    git.Instance.Commits.Clear();
                    foreach (var c in commits)
                    {
                        git.Instance.Commits.Add(c);
                    }
                    // Same 0 then -1 toggle as in RefreshBranchsAndCommits, so the diff view ends
                    // with no commit selected.
                    if (LV_Comments.Items?.Count>0) LV_Comments.SelectedIndex = 0;
                    LV_Comments.SelectedIndex = -1;
                    selecttedProject.CurrentCommit = null;
                });
            });
        }
        /// <summary>
        /// Runs for a chosen commit and also for a cleared selection, when selectCommit is null. It
        /// stores that value as CurrentCommit, empties the diff view and reruns GitProcess to
        /// replace the changed-file list with the project's Diffs.
        /// </summary>
        private void LV_Comments_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (selecttedProject == null) return;
            Commit selectCommit = LV_Comments.SelectedItem as Commit;
            selecttedProject.CurrentCommit = selectCommit;
            RichBox.Document = new System.Windows.Documents.FlowDocument();
            git.Instance.GitProcess(selecttedProject, () =>
            {
                ThreadInvoker.Instance.RunByUiThread(() =>
                {
                    git.Instance.ChangedFiles.Clear();
                    git.Instance.ChangedFiles.Replace(selecttedProject.Diffs);
                });
            }, false);
        }

        private void LV_Projects_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Copies the four credential fields into git.Instance and also into ThemeConfig, then
        /// saves ThemeConfig so they are restored by Window_Loaded next time.
        /// </summary>
        private void Verify_Click(object sender, RoutedEventArgs e)
        {

            git.Instance.SelfToken = TB_Token.FindChild<PasswordBox>(null).Password;
            git.Instance.UserName = TB_UserName.FindChild<TextBox>(null).Text;
            git.Instance.Email = TB_Email.FindChild<TextBox>(null).Text;
            git.Instance.Password = TB_Password.FindChild<PasswordBox>(null).Password;
            ThemeConfig.Instance.GitToken = git.Instance.SelfToken;
            ThemeConfig.Instance.GitUserName = git.Instance.UserName;
            ThemeConfig.Instance.GitEmail = git.Instance.Email;
            ThemeConfig.Instance.GitPassword = git.Instance.Password;
            ThemeConfig.Instance.Save();
        }
        /// <summary>
        /// Maps the chosen project to a folder picked by the user, updating the mapping with the
        /// same ID or adding one, then saves it.
        /// </summary>
        private void ConfigDir_Click(object sender, RoutedEventArgs e)
        {
            if (selecttedProject == null) return;
            FolderPicker folderPicker = new FolderPicker();
            if (folderPicker.ShowDialog() == true)
            {
                string path = folderPicker.ResultPath;
                // Mappings are matched on the project ID as a string; the name is stored too, but
                // only the ID is compared here.
                var item = GitProjectDirMapping.Instance.Dirs.Where(x => x.ID == selecttedProject.ID.ToString()).FirstOrDefault();
                if (item != null)
                {
                    item.ProjectName = selecttedProject.Name;
                    item.ID = selecttedProject.ID.ToString();
                    item.DirPath = path;
                }
                else
                {
                    GitProjectDirMapping.Instance.Dirs.Add(new GitProjectDir()
                    {
                        ProjectName = selecttedProject.Name,
                        ID = selecttedProject.ID.ToString(),
                        DirPath = path
                    });
                }
                TBK_LocalPath.FindChild<TextBox>(null).Text = path;

                GitProjectDirMapping.Instance.Save();
                // Setting the selection to null and back raises SelectionChanged twice. The null
                // pass returns early and the second reloads the project with the new folder.
                var temp = LV_Projects.SelectedItem;
                LV_Projects.SelectedItem = null;
                LV_Projects.SelectedItem = temp;
            }

            // Activate runs even when the picker is cancelled, bringing this window back to the
            // front after the dialog.
            Activate();
        }

        /// <summary>
        /// Renders the chosen file's unified diff line by line into a new FlowDocument, adding line
        /// numbers inside each hunk.
        /// </summary>
        private void LV_ChangedFiles_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (LV_ChangedFiles.SelectedItem == null) return;
            DiffFile selectedFile = LV_ChangedFiles.SelectedItem as DiffFile;
            string message = selectedFile.Diff;
            System.Windows.Documents.FlowDocument fd = new System.Windows.Documents.FlowDocument();
            fd.LineHeight = 2;
            using (StringReader sr = new StringReader(message))
            {
                // number is the next line number of the current hunk, or -1 outside one, and
                // subCount is how many of its lines remain to be numbered.
                int number = -1;
                int subCount = 0;
                while (true)
                {
                    string s = sr.ReadLine();
                    if (s == null)
                    {
                        break;
                    }

                    try
                    {
                        // ReadLine removes line endings, so one is added back before the text is
                        // appended to the document.
                        s += "\n";
                        // Inside a hunk, every line not starting with '-' gets a number and
                        // consumes one count. Removed lines get only a tab, so numbering follows
                        // the new file.
                        if (number != -1 && subCount > 0 && !s.StartsWith('-'))
                        {
                            var numberTR = new System.Windows.Documents.TextRange(fd.ContentEnd, fd.ContentEnd);
                            numberTR.Text = number.ToString() + "\t";
                            numberTR.ApplyPropertyValue(System.Windows.Documents.TextElement.FontFamilyProperty, "Souce Code Pro Semibold Yahei");
                            numberTR.ApplyPropertyValue(System.Windows.Documents.TextElement.ForegroundProperty, linenumberColor);
                            numberTR.ApplyPropertyValue(System.Windows.Documents.TextElement.FontWeightProperty, System.Windows.FontWeights.Normal);
                            numberTR.ApplyPropertyValue(System.Windows.Documents.TextElement.FontStyleProperty, System.Windows.FontStyles.Normal);
                            number++;
                            subCount--;
                        }
                        else if (s.StartsWith('-') || s.StartsWith("+++"))
                        {
                            var subTR = new System.Windows.Documents.TextRange(fd.ContentEnd, fd.ContentEnd);
                            subTR.Text =  "\t";
                            subTR.ApplyPropertyValue(System.Windows.Documents.TextElement.FontFamilyProperty, "Souce Code Pro Semibold Yahei");
                            subTR.ApplyPropertyValue(System.Windows.Documents.TextElement.ForegroundProperty, linenumberColor);
                            subTR.ApplyPropertyValue(System.Windows.Documents.TextElement.FontWeightProperty, System.Windows.FontWeights.Normal);
                            subTR.ApplyPropertyValue(System.Windows.Documents.TextElement.FontStyleProperty, System.Windows.FontStyles.Normal);
                        }
                        // After the last counted line the hunk ends; this check runs before any
                        // new header on the same line is parsed.
                        if (subCount == 0) number = -1;
                        // For a header such as "@@ -10,4 +12,5 @@", the text between '+' and the
                        // next comma gives 12 and the text up to the next space gives 5. Lines
                        // that follow are then numbered 12 to 16.
                        if (s.StartsWith("@@"))
                        {
                            int offsetStart = s.IndexOf("+");
                            int offsetEnd = s.IndexOf(",", offsetStart);
                            string no = s.Substring(offsetStart + 1, offsetEnd - offsetStart - 1);

                            int countStart = offsetEnd;
                            int countEnd = s.IndexOf(" ", countStart);
                            string co = s.Substring(offsetEnd + 1, countEnd - offsetEnd - 1);
                            // Both parts must be integers before they replace the current hunk
                            // state; otherwise the header is still shown but numbering is not
                            // started.
                            if (CoreHelper.isInteger(no)&&CoreHelper.isInteger(co))
                            {
                                number = Convert.ToInt32(no);
                                subCount = Convert.ToInt32(co);
                            }
                            // Headers are shown grey and italic; the '+' branch also catches "+++"
                            // and the '-' branch catches "---".
                            SetText(commentColor, "Italic", s, fd);
                        }
                        else if (s.StartsWith("+"))
                        {
                            
                            SetText(addColor, "Bold", s, fd);
                        }
                        else if (s.StartsWith("-"))
                        {
                            
                            SetText(removeColor, "Bold", s, fd);
                        }
                        else
                        {
                            
                            // Context and other lines use the plain grey brush with normal weight.
                            SetText(normalColor, "", s, fd);
                        }


                    }
                    catch
                    {
                    }
                }
            }
            // The whole document is built first and then set on RichBox once. A line that throws
            // is skipped by the empty catch, for example a header with no comma after '+'.
            RichBox.Document = fd;
        }
        /// <summary>
        /// Appends text at the end of the document in the given brush. "Italic" gives normal-weight
        /// italic, "Bold" gives bold upright, and any other type string gives normal upright text.
        /// Each style uses the font family that Window_Loaded registers.
        /// </summary>
        void SetText(System.Windows.Media.Brush color, string type, string text, System.Windows.Documents.FlowDocument fd)
        {
            switch (type)
            {
                case "Italic":
                    System.Windows.Documents.TextRange cmTextRange = new System.Windows.Documents.TextRange(fd.ContentEnd, fd.ContentEnd);
                    cmTextRange.Text = text;
                    cmTextRange.ApplyPropertyValue(System.Windows.Documents.TextElement.ForegroundProperty, color);
                    cmTextRange.ApplyPropertyValue(System.Windows.Documents.TextElement.FontWeightProperty, System.Windows.FontWeights.Normal);
                    cmTextRange.ApplyPropertyValue(System.Windows.Documents.TextElement.FontStyleProperty, System.Windows.FontStyles.Italic);
                    cmTextRange.ApplyPropertyValue(System.Windows.Documents.TextElement.FontFamilyProperty, "Souce Code Pro Semibold Yahei");
                    break;
                case "Bold":
                    System.Windows.Documents.TextRange cmTextRange2 = new System.Windows.Documents.TextRange(fd.ContentEnd, fd.ContentEnd);
                    cmTextRange2.Text = text;
                    cmTextRange2.ApplyPropertyValue(System.Windows.Documents.TextElement.ForegroundProperty, color);
                    cmTextRange2.ApplyPropertyValue(System.Windows.Documents.TextElement.FontStyleProperty, System.Windows.FontStyles.Normal);
                    cmTextRange2.ApplyPropertyValue(System.Windows.Documents.TextElement.FontWeightProperty, System.Windows.FontWeights.Bold);
                    cmTextRange2.ApplyPropertyValue(System.Windows.Documents.TextElement.FontFamilyProperty, "Souce Code Pro Semibold Yahei");
                    break;
                default:
                    System.Windows.Documents.TextRange cmTextRange3 = new System.Windows.Documents.TextRange(fd.ContentEnd, fd.ContentEnd);
                    cmTextRange3.Text = text;
                    cmTextRange3.ApplyPropertyValue(System.Windows.Documents.TextElement.FontStyleProperty, System.Windows.FontStyles.Normal);
                    cmTextRange3.ApplyPropertyValue(System.Windows.Documents.TextElement.FontWeightProperty, System.Windows.FontWeights.Normal);
                    cmTextRange3.ApplyPropertyValue(System.Windows.Documents.TextElement.ForegroundProperty, color);
                    cmTextRange3.ApplyPropertyValue(System.Windows.Documents.TextElement.FontFamilyProperty, "Souce Code Pro Semibold Yahei");
                    break;
            }

        }

        public GitConfig()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Brushes used by the diff view: grey for hunk headers, then removed, added and context
        /// lines.
        /// </summary>
        private System.Windows.Media.Brush commentColor = CoreHelper.ToBrush("#808080");
        private System.Windows.Media.Brush removeColor = CoreHelper.ToBrush("#FFFF4000");
        private System.Windows.Media.Brush addColor = CoreHelper.ToBrush("#FF74CB38");
        private System.Windows.Media.Brush normalColor = CoreHelper.ToBrush("#C0C0C0");
        private System.Windows.Media.Brush backgroundColor = CoreHelper.ToBrush("#303030");
        /// <summary>
        /// Colour of the number gutter and of the tab written before removed lines.
        /// </summary>
        private System.Windows.Media.Brush linenumberColor = CoreHelper.ToBrush("#FFFFFF");
        /// <summary>
        /// Window bounds saved before the window is stretched over the work area; Max uses them to
        /// restore.
        /// </summary>
        private double leftPrev = 0;
        private double topPrev = 0;
        private double widthPrev = 0;
        private double heightPrev = 0;
        /// <summary>
        /// True while the window has been stretched over the work area by Window_Loaded or Max; Max
        /// toggles on it.
        /// </summary>
        public bool MaxFlag { get; set; }
        private void Min(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Toggles between filling the work area and the saved bounds; the window is positioned by
        /// hand rather than through WindowState.Maximized.
        /// </summary>
        private void Max(object sender, RoutedEventArgs e)
        {
            // Resetting to Normal first clears any system-set state so that the Left, Top, Width
            // and Height below take effect.
            this.WindowState = WindowState.Normal;
            if (!MaxFlag)
            {
                leftPrev = this.Left;
                topPrev = this.Top;
                widthPrev = this.ActualWidth;
                heightPrev = this.ActualHeight;
                this.Left = SystemParameters.WorkArea.Left;
                this.Top = SystemParameters.WorkArea.Top;
                this.Height = SystemParameters.WorkArea.Height;
                this.Width = SystemParameters.WorkArea.Width;
                MaxFlag = true;
            }
            else
            {
                // If the saved bounds already fill the work area, restoring them would change
                // nothing. It falls back to 800×600 centred instead: on a 1920×1040 work area that
                // is Left 560 and Top 220.
                if (leftPrev == SystemParameters.WorkArea.Left && topPrev == SystemParameters.WorkArea.Top && heightPrev == SystemParameters.WorkArea.Height && widthPrev == SystemParameters.WorkArea.Width)
                {
                    // Centring uses only the work area's width and height, not its Left and Top.
                    this.Width = 800;
                    this.Height = 600;
                    this.Left = (SystemParameters.WorkArea.Width) / 2 - this.Width / 2;
                    this.Top = (SystemParameters.WorkArea.Height) / 2 - this.Height / 2;
                }
                else
                {
                    this.Left = leftPrev;
                    this.Top = topPrev;
                    this.Height = heightPrev;
                    this.Width = widthPrev;
                }
                MaxFlag = false;
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void LV_Members_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Commits the changed files with the typed summary and description, then clears the inputs
        /// and reloads history.
        /// </summary>
        private void Commit_Click(object sender, RoutedEventArgs e)
        {
            string summary = TBK_CommitSummary.FindChild<TextBox>(null).Text;
            string description = TBK_CommitDescription.FindChild<TextBox>(null).Text;
            // Returns silently when ChangedFiles is empty. If ChangedFiles is null the comparison
            // is false and the method goes on.
            if (git.Instance.ChangedFiles?.Count == 0) return;
            if (string.IsNullOrEmpty(summary))
            {
                // An empty summary stops the commit with a warning; the description may be empty.
                MessageBox.Show(CoreHelper.Map("备注不能为空请填写备注"), CoreHelper.Map("警告"));
                return;
            }
            else
            {
                git.Instance.Commit(selecttedProject, summary, description, () =>
                {
                    ThreadInvoker.Instance.RunByUiThread(() =>
                    {
                        TBK_CommitSummary.FindChild<TextBox>(null).Text = "";
                        TBK_CommitDescription.FindChild<TextBox>(null).Text = "";
                        RichBox.Document = new System.Windows.Documents.FlowDocument();
                        RefreshBranchsAndCommits();
                    });
                });
            }
        }

        /// <summary>
        /// After a Yes confirmation, discards through git.Instance and then clears the inputs and
        /// the diff and reloads history.
        /// </summary>
        private void Discard_Click(object sender, RoutedEventArgs e)
        {
            if (selecttedProject == null) return;
            // Only an explicit No cancels; closing the box any other way still goes on.
            if (MessageBox.Show(CoreHelper.Map("确定舍弃"), CoreHelper.Map("警告"), MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.No) return;
            git.Instance.Discard(selecttedProject, () =>
            {
                ThreadInvoker.Instance.RunByUiThread(() =>
                {
                    TBK_CommitSummary.FindChild<TextBox>(null).Text = "";
                    TBK_CommitDescription.FindChild<TextBox>(null).Text = "";
                    RichBox.Document = new System.Windows.Documents.FlowDocument();
                    RefreshBranchsAndCommits();
                });
            });
        }

        /// <summary>
        /// Same confirm-then-refresh pattern as Discard_Click, but calling git.Instance.Revert.
        /// </summary>
        private void RevertCommit_Click(object sender, RoutedEventArgs e)
        {
            if (selecttedProject == null) return;
            if (MessageBox.Show(CoreHelper.Map("确定恢复"), CoreHelper.Map("警告"), MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.No) return;
            git.Instance.Revert(selecttedProject, () =>
            {
                ThreadInvoker.Instance.RunByUiThread(() =>
                {
                    TBK_CommitSummary.FindChild<TextBox>(null).Text = "";
                    TBK_CommitDescription.FindChild<TextBox>(null).Text = "";
                    RichBox.Document = new System.Windows.Documents.FlowDocument();
                    RefreshBranchsAndCommits();
                });
            });
        }

        /// <summary>
        /// Shows the add-user dialog and, if both a user name and a type were entered, sets that
        /// membership and then reloads the member list.
        /// </summary>
        private void Btn_AddMember_Click(object sender, RoutedEventArgs e)
        {
            if (selecttedProject == null) return;
            var addUserWin = new AddUserWin();
            addUserWin.ShowDialog() ;
            if (!string.IsNullOrEmpty(addUserWin.UserName) && !string.IsNullOrEmpty(addUserWin.UserType))
            {

                git.Instance.SetMember(selecttedProject.ID.ToString(), addUserWin.UserName, addUserWin.UserType,()=>
                {
                    // Members are fetched again only after SetMember reports back, so the list
                    // includes the new member.
                    git.Instance.GetMembers(selecttedProject.ID.ToString(), (members) =>
                    {
                        ThreadInvoker.Instance.RunByUiThread(() =>
                        {
                            // The list is cleared inside the UI-thread callback, so the old
                            // members stay visible until the new list arrives.
                            git.Instance.Members.Clear();
                            foreach (var member in members)
                            {
                                git.Instance.Members.Add(member);
                            }

                            LV_Members.SelectedItem = git.Instance.Members?.FirstOrDefault();
                            LV_Members.ItemsSource = git.Instance.Members;
                        });
                    });
                });
            }
            else
            {
                MessageBox.Show(CoreHelper.Map("信息不全"), CoreHelper.Map("警告"));
            }
        }

        /// <summary>
        /// Creates a project from the dialog's name and description, then rebuilds the project list
        /// binding.
        /// </summary>
        private void Btn_AddProject_Click(object sender, RoutedEventArgs e)
        {
            var win = new AddProjectWin();
            win.ShowDialog();
            // An empty name means the dialog was cancelled or left blank, and nothing is created.
            if (!string.IsNullOrEmpty(win.Name))
            {
                // Dialog Visibility 0 maps to "private", 1 to "internal" and any other value, such
                // as 2, to "public".
                string visibility = win.Visibility == 0 ? "private" : win.Visibility == 1 ? "internal" : "public";
                git.Instance.CreateProject(win.Name, () =>
                   {
                       ThreadInvoker.Instance.RunByUiThread(() =>
                       {
                           // The binding is removed before MyProjects is cleared and then set
                           // again on the same source.
                           BindingOperations.ClearAllBindings(LV_Projects);
                           git.Instance.MyProjects.Clear();
                           LV_Projects.SetBinding(ListView.ItemsSourceProperty, new Binding("MyProjects") { Source = git.Instance, Mode = BindingMode.OneWay });
                          
                       });
                   }, win.Description, true, visibility);
            }
        }


        private void Btn_DeleteMember_Click(object sender, RoutedEventArgs e)
        {

        }

        private void Btn_AddBranch_Click(object sender, RoutedEventArgs e)
        {

        }

        private void Btn_DeleteBranch_Click(object sender, RoutedEventArgs e)
        {

        }

        private void Btn_RemoveProject_Click(object sender, RoutedEventArgs e)
        {

        }


        /// <summary>
        /// Clears the commit selection with the same 0 then -1 toggle, so
        /// LV_Comments_SelectionChanged reruns GitProcess with no commit chosen.
        /// </summary>
        private void Local_Click(object sender, RoutedEventArgs e)
        {
            if (selecttedProject == null) return;
            if (LV_Comments.Items?.Count > 0) LV_Comments.SelectedIndex = 0;
            LV_Comments.SelectedIndex = -1;
            selecttedProject.CurrentCommit = null;
        }

        /// <summary>
        /// Empties MyProjects, which the list view is bound to, in the same way as Window_Loaded.
        /// </summary>
        private void Btn_RefreshProject_Click(object sender, RoutedEventArgs e)
        {
            git.Instance.MyProjects.Clear();
        }

        private void Btn_RefreshCommit_Click(object sender, RoutedEventArgs e)
        {
            if (selecttedProject == null) return;
            RefreshBranchsAndCommits();
        }

        /// <summary>
        /// Pulls the selected project, then clears the inputs and the diff and reloads branches and
        /// commits.
        /// </summary>
        private void Pull_Click(object sender, RoutedEventArgs e)
        {
            if (selecttedProject == null) return;
            git.Instance.Pull(selecttedProject, () =>
            {
                ThreadInvoker.Instance.RunByUiThread(() =>
                {
                    TBK_CommitSummary.FindChild<TextBox>(null).Text = "";
                    TBK_CommitDescription.FindChild<TextBox>(null).Text = "";
                    RichBox.Document = new System.Windows.Documents.FlowDocument();
                    RefreshBranchsAndCommits();
                });
            });
        }

        /// <summary>
        /// Maps the project to the fixed "script" folder under the application directory, using the
        /// same update-or-add, save and reselect steps as ConfigDir_Click.
        /// </summary>
        private void ConfigScriptDir_Click(object sender, RoutedEventArgs e)
        {
            if (selecttedProject == null) return;
            string path = Associate.GetApplicationDirectory() + "\\script";
            var item = GitProjectDirMapping.Instance.Dirs.Where(x => x.ID == selecttedProject.ID.ToString()).FirstOrDefault();
            if (item != null)
            {
                item.ProjectName = selecttedProject.Name;
                item.ID = selecttedProject.ID.ToString();
                item.DirPath = path;
            }
            else
            {
                GitProjectDirMapping.Instance.Dirs.Add(new GitProjectDir()
                {
                    ProjectName = selecttedProject.Name,
                    ID = selecttedProject.ID.ToString(),
                    DirPath = path
                });
            }
            TBK_LocalPath.FindChild<TextBox>(null).Text = path;

            GitProjectDirMapping.Instance.Save();
            var temp = LV_Projects.SelectedItem;
            LV_Projects.SelectedItem = null;
            LV_Projects.SelectedItem = temp;
        }

        /// <summary>
        /// Same as ConfigScriptDir_Click, but mapping the project to the "CommuScript" folder under
        /// the application directory.
        /// </summary>
        private void ConfigCommuDir_Click(object sender, RoutedEventArgs e)
        {
            if (selecttedProject == null) return;
            string path = Associate.GetApplicationDirectory() + "\\CommuScript";
            var item = GitProjectDirMapping.Instance.Dirs.Where(x => x.ID == selecttedProject.ID.ToString()).FirstOrDefault();
            if (item != null)
            {
                item.ProjectName = selecttedProject.Name;
                item.ID = selecttedProject.ID.ToString();
                item.DirPath = path;
            }
            else
            {
                GitProjectDirMapping.Instance.Dirs.Add(new GitProjectDir()
                {
                    ProjectName = selecttedProject.Name,
                    ID = selecttedProject.ID.ToString(),
                    DirPath = path
                });
            }
            TBK_LocalPath.FindChild<TextBox>(null).Text = path;

            GitProjectDirMapping.Instance.Save();
            var temp = LV_Projects.SelectedItem;
            LV_Projects.SelectedItem = null;
            LV_Projects.SelectedItem = temp;
        }

        /// <summary>
        /// Walks the tree depth-first and sets every file to Normal attributes.
        /// DirectoryInfo.Delete(true) fails on read-only files, so this must run first.
        /// </summary>
        public  void SetAttributesNormal(DirectoryInfo dir)
        {
            foreach (DirectoryInfo subDir in dir.GetDirectories())
                SetAttributesNormal(subDir);

            foreach (FileInfo subFile in dir.GetFiles())
            {
                subFile.Attributes = FileAttributes.Normal;
            }
        }
        /// <summary>
        /// Deletes the ".git" folder under the project's local path, then reselects the project so
        /// its branches, commits and changed files are reloaded.
        /// </summary>
        private void ConfigResetGitDir_Click(object sender, RoutedEventArgs e)
        {
            if (selecttedProject == null) return;

            // Projects without a local path skip the delete but are still reselected below.
            if (!string.IsNullOrEmpty(selecttedProject.DirPath()))
            {
                // Any error while clearing attributes or deleting is swallowed; the folder may
                // then be left partly removed.
                try
                {
                    DirectoryInfo direc = new DirectoryInfo(selecttedProject.DirPath()+"\\.git");
                    if (direc.Exists)
                    {                      
                        SetAttributesNormal(direc);
                        direc.Delete(true);
                    }
                }
                catch
                {

                }
            }
            var temp = LV_Projects.SelectedItem;
            LV_Projects.SelectedItem = null;
            LV_Projects.SelectedItem = temp;
        }
    }
}
