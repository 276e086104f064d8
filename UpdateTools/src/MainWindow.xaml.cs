using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.RightsManagement;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.IO;
using System.Threading.Tasks;
using System.Threading;
using System.Windows.Threading;
using System.Diagnostics;

namespace UpdateTools
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));

            }
        }
        private double ratio = 0;

        public double Ratio
        {
            get { return ratio; }
            set { ratio = value; OnPropertyChanged(nameof(Ratio)); }
        }

        private string displayText = "";

        public string DisplayText
        {
            get { return displayText; }
            set { displayText = value; OnPropertyChanged(nameof(DisplayText)); }
        }

        private string srcDir = "";
        private string destDir = "";

        private bool breakFlag = false;

        private Task? updateTask;
        private CancellationTokenSource? cancellationTokenSource;
        public MainWindow()
        {
            InitializeComponent();
        }

        private double OriginWidth = 0.0;
        private double percentWidth = 0.0;

        public double PercentWidth
        {
            get { return percentWidth; }
            set { percentWidth = value; OnPropertyChanged(nameof(PercentWidth)); }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // ActualWidth is zero until layout has run, so the full bar width is read here in
            // Loaded and every later bar width is scaled from it.
            OriginWidth = Border_ProgressBorder.ActualWidth;
            if (updateTask != null)
            {
                cancellationTokenSource?.Cancel();
            }
            cancellationTokenSource = new CancellationTokenSource();

            updateTask = Task.Run(async () =>
            {
                await Task.Delay(500);
                while (true)
                {
                    // Polls every 500 ms until no process named "BradeZo" is left, so the
                    // target files are no longer held by the running application.
                    if (Process.GetProcessesByName("BradeZo").Length == 0)
                    {
                        break;
                    }
                    await Task.Delay(500);
                }
                var work = Associate.GetApplicationDirectory();
                srcDir = work + "\\update_info\\Remote";
                // Counted once before copying and used as the fixed denominator. For example, with
                // 40 files, after file 10 the ratio is 25 and the bar is 0.25 of OriginWidth.
                total = FileOrDirectory(srcDir);
                rest = total;
                DisplayText = string.Format("更新第{0}个文件，剩余{1}文件...", 0, rest);
                destDir = work;
                PercentWidth = 0 * OriginWidth/100;
                if(rest == 0)
                {
                    MessageBox.Show("没有要更新的文件");
                    finish = true;
                }
                 CopyFolder(srcDir, destDir);
                 // Polls every 100 ms until rest reaches zero or finish is set, then restarts the
                 // application after one second.
                 while (true)
                {
                    if (rest == 0)
                    {
                        finish = true;
                    }
                    if(finish)
                    {
                        await Task.Delay(1000);
                        try
                        {
                            Process.Start(Associate.GetApplicationDirectory() + "\\BradeZo.exe");
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }
                        
                        break;
                    }
                    await Task.Delay(100);
                    
                }
                await Task.Delay(1000);
            }, cancellationTokenSource.Token).ContinueWith(t =>
            {
                // Close must run on the UI thread, because the continuation runs on a pool thread.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                {
                    Close();
                }));
            }, TaskContinuationOptions.NotOnCanceled);
        }

        public void CopyFolder(string sourcePath, string destPath)
        {
            if (Directory.Exists(sourcePath))
            {
                if (!Directory.Exists(destPath))
                {
                    try
                    {
                        Directory.CreateDirectory(destPath);
                    }
                    catch (Exception ex)
                    {
                        DisplayText = $"更新出错！无法创建目录: {destPath}";
                        finish = true;
                    }
                }

                // Copies this folder's files first, then descends into its subfolders, so the
                // count advances in that order.
                foreach (string file in Directory.GetFiles(sourcePath).ToList())
                {
                    string destFile = Path.Combine(destPath, Path.GetFileName(file));
                    fileCnt++;
                    // rest-1 shows the count that will remain once the current file has been
                    // copied.
                    DisplayText = string.Format("更新第{0}个文件，剩余{1}文件...", fileCnt, rest-1);
                    double ratioFile = fileCnt * 100.0 / total;
                    // Caps the bar at full width if more files are copied than were counted.
                    if (ratioFile > 100)
                    {
                        ratioFile = 100;
                    }
                    Ratio = ratioFile;
                    PercentWidth = ratioFile / 100 * OriginWidth;
                    // Overwrites existing files in the application folder.
                    try
                    {
                        File.Copy(file, destFile, true);
                    }
                    catch (Exception ex)
                    {
                        DisplayText = $"更新出错！无法复制文件: {destFile}";
                        MessageBox.Show(ex.Message);
                        finish = true;
                        continue;
                    }
                    rest -= 1;
                }
                foreach (string subDir in Directory.GetDirectories(sourcePath).ToList())
                {
                    string destSubDir = Path.Combine(destPath, Path.GetFileName(subDir));
                    CopyFolder(subDir, destSubDir);
                }
            }
        }

        private int fileCnt  = 0;
        private int total = 0;
        private int rest = 0;
        private bool finish = false;
        public int FileOrDirectory(string path)
        {
            int count = 0;

            try
            {
                string[] files = Directory.GetFiles(path);
                count += files.Length;
                Console.WriteLine(files);
                foreach (string subdir in Directory.GetDirectories(path))
                {
                    count += FileOrDirectory(subdir);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            return count;
        }
    }
}
