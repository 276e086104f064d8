/*
 * Buffers log entries in memory and flushes them to an hourly log file under the open project's
 * folder. Callers add entries through AddBuffer into whichever of two lists Buffer points at. A
 * background loop started by the constructor runs every 2.5 seconds, prunes old log files and
 * calls WriteBuffer, which writes the other list, passes it to NewAdded, clears it and swaps the
 * two roles. Dispose stops the loop and writes whatever both lists still hold.
 */
using BradeZo.Model;
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace BradeZo.Model
{

    public class SLogs : IDisposable
    {
        public static SLogs Instance
        {
            get { return instance; }
        }
        /// <summary>
        /// Adds to the list currently receiving entries, under that list's own lock, so adding does
        /// not wait on a write of the other list.
        /// </summary>
        public void AddBuffer(SLog slog)
        {
            if (Buffer == BufferTypeEnum.Buffer1)
            {
                lock (lockBuffer1)
                {
                    Buffer1.Add(slog);
                }
            }
            else if (Buffer == BufferTypeEnum.Buffer2)
            {
                lock (lockBuffer2)
                {
                    Buffer2.Add(slog);
                }
            }
        }
        /// <summary>
        /// The token only reaches Task.Run, which cancels the loop only if it has not started yet;
        /// a running loop ends through Break.
        /// </summary>
        public CancellationTokenSource Cts { get; set; }
        public BufferTypeEnum Buffer { get; set; } = BufferTypeEnum.Buffer1;
        public List<SLog> Buffer1 { get; set; } = new List<SLog>();
        public List<SLog> Buffer2 { get; set; } = new List<SLog>();

        private readonly object lockBuffer1 = new object();
        private readonly object lockBuffer2 = new object();

        static SLogs instance = new SLogs();
        public bool Break { get; set; } = false;
        public string FilePath { get => filePath; }
        /// <summary>
        /// Stays empty until the loop first finds a project path and name with logging on; after
        /// that it keeps the last path it built.
        /// </summary>
        private string filePath = "";
        private string fileNamePrev = "";
        /// <summary>
        /// Compared with the current project path on each write; a change, including on the first
        /// write, adds a NewCreate banner to the file.
        /// </summary>
        private string prevProjectPath = "";
        /// <summary>
        /// Called from the logging thread with the list that was just written, which is cleared
        /// right after the call, so a handler that keeps entries must copy them.
        /// </summary>
        public Action<IList<SLog>> NewAdded { get; set; } = null;
        /// <summary>
        /// 생성자 - 1시간 마다 파일을 생성하며, 2.5초에 한번씩 내용 갱신한다.
        /// </summary>
        public SLogs()
        {
            Cts = new CancellationTokenSource();
            Task.Run(async () =>
            {
                int TryWriteBufferCount = 0; //파일 초기화 기준
                // Starts at 10 so the first pass prunes old files at once; it is counted up every
                // pass, which allows the next prune after ten passes of 2.5 s.
                int TryMaxLogCountNumber = 10; //약 25초에 한번 씩 로그 삭제

                while (true)
                {
                    try
                    {
                        try
                        {
                            // A missing Logs folder makes the enumeration throw, which is caught
                            // before the counter is reset, so the prune is tried again on the next
                            // pass.
                            if (TryMaxLogCountNumber >= 10)
                            {
                                if (!string.IsNullOrEmpty(Global.Instance.CurrentProjectPath))
                                {

                                    string directory = Path.GetDirectoryName(Global.Instance.CurrentProjectPath);
                                    string directoryPath = directory + "\\" + SCanvas.PureString(DataModel.model.ProjectName) + $"\\" + $"Logs";
                                    DirectoryInfo dirInfo = new DirectoryInfo(directoryPath);
                                    List<string> deleteFilenames = new List<string>();
                                    foreach (var fileinfo in dirInfo.EnumerateFiles())
                                    {
                                        // Duration makes the difference absolute, so a file
                                        // created 30 hours ago is removed when MaxLogHour is 24.
                                        double hoursDiff = fileinfo.CreationTime.Subtract(DateTime.Now).Duration().TotalHours;
                                        if (hoursDiff > Global.Instance.MaxLogHour)
                                        {
                                            deleteFilenames.Add(fileinfo.FullName);
                                        }
                                    }
                                    foreach (string file in deleteFilenames)
                                    {
                                        File.Delete(file);
                                    }
                                }
                                TryMaxLogCountNumber = 0;
                            }
                        }
                        catch { }

                        // Once FilePath is set it stays set, so this clearing applies only before
                        // the first log file is made: on every sixth pass without one, both lists
                        // are emptied so entries don't pile up.
                        if (string.IsNullOrEmpty(SLogs.Instance.FilePath)) //로그 파일 경로가 없으면 일정 횟수 후 버퍼를 비운다
                        {
                            TryWriteBufferCount++;

                            if (TryWriteBufferCount > 5)
                            {
                                TryWriteBufferCount = 0;
                                lock (lockBuffer1)
                                {
                                    Buffer1.Clear();
                                }
                                lock (lockBuffer2)
                                {
                                    Buffer2.Clear();
                                }
                            }
                        }
                        // Skips writing when the project path or project name is empty or logging
                        // is off, still waiting 2.5 s and counting toward the next prune.
                        if (!(!string.IsNullOrEmpty(Global.Instance.CurrentProjectPath) && !string.IsNullOrEmpty(DataModel.model.ProjectName)) || !Global.Instance.OpenLog)
                        {
                            TryMaxLogCountNumber++;
                            await Task.Delay(2500);
                            if (Break) break;
                            continue;
                        }

                        string parent = Path.GetDirectoryName(Global.Instance.CurrentProjectPath);
                        string path = parent + "\\" + SCanvas.PureString(DataModel.model.ProjectName);
                        if (!Directory.Exists(path + $"\\Logs")) Directory.CreateDirectory(path + $"\\Logs");
                        // The hour in the name gives one file per hour; an entry flushed at 14:20
                        // goes to a name ending in _14.
                        string fileName = string.Format("log_{0}.log", (DateTime.Now.ToString("yyyyMMdd_HH")));

                        filePath = path + $"\\Logs\\" + fileName;
                        if (!File.Exists(filePath)) //없으므로 생성
                        {
                            File.Create(filePath).Close();
                        }

                        // On the first pass after the name changes, WriteBuffer receives
                        // fileNamePrev, the bare name kept from the previous pass, instead of the
                        // new path.
                        if (fileNamePrev != "" && fileNamePrev != fileName)
                        {
                            WriteBuffer(fileNamePrev);
                        }
                        else
                        {
                            WriteBuffer(filePath);
                        }
                        fileNamePrev = fileName;
                        TryMaxLogCountNumber++;
                        await Task.Delay(2500);
                        if (Break) break;
                    }
                    catch (Exception)
                    {
                        TryMaxLogCountNumber++;
                        await Task.Delay(2500);
                        if (Break) break;
                    }
                }
            }, Cts.Token).ContinueWith((task) =>
            {
            }, TaskContinuationOptions.NotOnCanceled);
        }
        /// <summary>
        /// 대기 중인 버퍼의 SLog 정보를 파일에 기록하고 버퍼를 교체한다.
        /// </summary>
        /// <param name="filePath"></param>
        public void WriteBuffer(string filePath)
        {
            // When the file does not exist, nothing is written and the lists are not swapped.
            if (File.Exists(filePath))
            {
                // The list written is the one AddBuffer is not filling; afterwards Buffer points
                // at it, now empty, so the list that gathered entries meanwhile is written next
                // time. Example: with Buffer at Buffer1, Buffer2 is written, cleared and starts
                // receiving, and the next call writes Buffer1.
                if (Buffer == BufferTypeEnum.Buffer1)
                {
                    lock (lockBuffer2)
                    {
                        using (StreamWriter writer = File.AppendText(filePath))
                        {
                            if (prevProjectPath != Global.Instance.CurrentProjectPath)
                            {
                                prevProjectPath = Global.Instance.CurrentProjectPath;
                                writer.WriteLine("--------------------------------------------------------------\r\n");
                                writer.WriteLine("NewCreate                                                     \r\n");
                                writer.WriteLine("--------------------------------------------------------------\r\n");
                            }

                            foreach (SLog sLog in Buffer2)
                            {
                                string message = sLog.ToString();
                                writer.WriteLine(message);
                            }
                            try
                            {
                                if (NewAdded != null)//NewLogEvent
                                {
                                    // Exceptions from the handler are swallowed so that a throwing
                                    // subscriber cannot prevent the clear and the swap that
                                    // follow.
                                    NewAdded?.Invoke(this.Buffer2);
                                }
                            }
                            catch
                            {
                            }
                        }
                        Buffer2.Clear();
                        Buffer = BufferTypeEnum.Buffer2;
                    }
                }
                else if (Buffer == BufferTypeEnum.Buffer2)
                {
                    // Mirror of the branch above, with the roles of the two lists exchanged.
                    lock (lockBuffer1)
                    {
                        using (StreamWriter writer = File.AppendText(filePath))
                        {
                            if (prevProjectPath != Global.Instance.CurrentProjectPath)
                            {
                                prevProjectPath = Global.Instance.CurrentProjectPath;
                                writer.WriteLine("--------------------------------------------------------------\r\n");
                                writer.WriteLine("NewCreate                                                     \r\n");
                                writer.WriteLine("--------------------------------------------------------------\r\n");
                            }

                            foreach (SLog sLog in Buffer1)
                            {
                                string message = sLog.ToString();
                                writer.WriteLine(message);
                            }
                            try
                            {
                                if (NewAdded != null)//NewLogEvent
                                {
                                    NewAdded?.Invoke(this.Buffer1);
                                }
                            }
                            catch
                            {
                            }
                        }
                        Buffer1.Clear();
                        Buffer = BufferTypeEnum.Buffer1;
                    }
                }
            }
        }
        /// <summary>
        /// Sets Break so the loop exits after its current delay, then writes both lists to the last
        /// built file path without a banner, Buffer2 first; any error is swallowed.
        /// </summary>
        public void Dispose()
        {
            Break = true;
            Cts?.Cancel();
            try
            {
                if (!string.IsNullOrEmpty(filePath))
                {
                    lock (lockBuffer2)
                    {
                        using (StreamWriter writer = File.AppendText(filePath))
                        {
                            foreach (SLog sLog in Buffer2)
                            {
                                string message = sLog.ToString();
                                writer.WriteLine(message);
                            }
                        }
                        Buffer2.Clear();
                    }
                    lock (lockBuffer1)
                    {
                        using (StreamWriter writer = File.AppendText(filePath))
                        {
                            foreach (SLog sLog in Buffer1)
                            {
                                string message = sLog.ToString();
                                writer.WriteLine(message);
                            }
                        }
                        Buffer1.Clear();
                    }
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Names the list that AddBuffer currently fills.
        /// </summary>
        public enum BufferTypeEnum
        {
            Buffer1,
            Buffer2,
        }
    }
    /// <summary>
    ///  로깅의 각 이력을 담당하는 클래스
    /// </summary>
    public class SLog : IDisposable
    {
        /// <summary>
        /// Stored as text as given; no format is enforced here.
        /// </summary>
        public string OccurTime { get; set; } //이벤트 발생 시간
        public SLogTypeEnum Type { get; set; } //알람 타입
        public string TypeString { get; set; } // 표시용 알람 타입
        public string Message { get; set; } //알람 메시지
        public string Source { get; set; } //알람 제공자
        /// <summary>
        /// Example: OccurTime "10:00:00", Source "Main" and Message "Started" give "[10:00:00]:
        /// &lt;TypeName,Main&gt;-\t Started" plus CRLF; WriteLine adds another line break, so each
        /// entry in the file is followed by a blank line.
        /// </summary>
        public override string ToString()
        {
            return String.Format("[{0}]: <{1},{2}>-\t {3}\r\n", this.OccurTime, this.Type.ToString(), this.Source, this.Message);
        }
        /// <summary>
        /// Holds no resources; Dispose does nothing.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
