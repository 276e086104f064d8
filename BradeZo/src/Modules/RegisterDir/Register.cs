/*
 * Manages the program's registration state: it reads a registration record from a local file,
 * falls back to an evaluation grant fetched over HTTP, and after startup runs a background loop
 * that counts down the remaining time and rewrites the file. Register is a singleton reached
 * through Instance, so the static and instance members all act on one shared object. Init must run
 * first: it calls DetectEvaluation, then GetRegStatus, may show registration dialogs, and finally
 * starts the djv loop. RegNotThrough and RegInfoEntity are the shared state: when RegNotThrough is
 * true or RegInfoEntity is null, the program is treated as unregistered. SaveJson pads and
 * combines the serialized record with RegCommon strings, prefixes a CRC and writes the file.
 */
using BradeZo.Dispatch;
using BradeZo.Model;
using BradeZo.PublicAPI;
using BradeZo.Viewer.View;
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
namespace BradeZo.Modules.RegisterDir
{
    /// <summary>
    /// Single shared instance whose DaysRest, AgvDeviceSum and SupportBSFramework raise change
    /// notifications so bound views can follow them.
    /// </summary>
    public class Register : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// 属性通知
        /// </summary>
        /// <param name="propertyName"></param>
        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #region LocalHttpListen variables
        /// <summary>
        /// Re-entry guard for SaveJson: while it is true SaveJson returns at once, and it is
        /// cleared again on both success and failure.
        /// </summary>
        public bool SaveJsonFlag { get; set; }
        /// <summary>
        /// Set true on an SN mismatch, a missing file or expired time; reset to false at the start
        /// of Init and whenever an evaluation grant succeeds.
        /// </summary>
        public bool RegNotThrough { get; set; }


        private int daysRest = 0;
        private int agvDeviceSum = 0;
        private bool supportBSFramework = false;
        public static Register Instance { get => instance; }
        /// <summary>
        /// Filled by Init from RegInfoEntity.Time in seconds, e.g. 172800 / 86400 = 2 days.
        /// </summary>
        public int DaysRest { get => daysRest; set { daysRest = value; OnPropertyChanged("DaysRest"); } }
        public int AgvDeviceSum { get => agvDeviceSum; set { agvDeviceSum = value; OnPropertyChanged("AgvDeviceSum"); } }

        public bool SupportBSFramework { get => supportBSFramework; set { supportBSFramework = value; OnPropertyChanged("SupportBSFramework"); } }

        /// <summary>
        /// Active registration record; null means no registration. djv reads it without a null
        /// check, so it must be non-null when that loop starts, which Init checks first.
        /// </summary>
        public RegCommon.RegInfo RegInfoEntity { get; set; } = null;
        #endregion

        /// <summary>
        /// 256-entry table filled lazily by SaveJson and read through GetRandomChar to pad strings.
        /// </summary>
        public static char[] randomChars = null;
        public static char GetRandomChar(int idx)
        {
            // Wraps the index, e.g. 300 becomes 44; a negative index keeps a negative remainder
            // and falls through to '?', as does an unfilled table.
            int i = idx % 256;
            if (randomChars == null) return '?';
            if (i < randomChars.Length && i >= 0)
                return randomChars[i];
            return '?';
        }

        public static void SaveJson(RegCommon.RegInfo info)
        {
            if (Register.Instance.SaveJsonFlag)
                return;
            Instance.SaveJsonFlag = true;
            try
            {
                if (randomChars == null)
                {
                    // Filled only once per process; rnd.Next(0, 255) yields 0..254, so every entry
                    // is a char code in that range.
                    randomChars = new char[256];
                    Random rnd = new Random();
                    for (int i = 0; i < randomChars.Length; i++)
                    {
                        byte tmp = (byte)rnd.Next(0, 255);
                        randomChars[i] = (char)(tmp);
                    }
                }
                // Stamping PrevTime lets GetRegStatus later subtract the time that passed since
                // this save.
                info.PrevTime = DateTime.Now;
                string serializedRegJson = Newtonsoft.Json.JsonConvert.SerializeObject(info, Newtonsoft.Json.Formatting.Indented);
                int headLen = RegCommon.dirtyPageHead.Length;
                int tailLen = RegCommon.dirtyPageTail.Length;
                int exLen = serializedRegJson.Length;
                // newLength is the largest of the three lengths. Example: head 10, tail 8, JSON
                // 300 gives 300, so the third branch pads the head with 290 table chars and the
                // tail with 292.
                int newLength = headLen > tailLen ? headLen : tailLen;
                newLength = newLength > exLen ? newLength : exLen;
                // On ties the earlier branch wins. When the head is longest, the tail gets table
                // chars and the JSON gets '0' characters.
                if (newLength == headLen)
                {
                    System.Text.StringBuilder more = new System.Text.StringBuilder(RegCommon.dirtyPageTail);
                    // Padding always reads the table from index 0, so each padded run starts with
                    // the same characters.
                    for (int i = 0; i < newLength - tailLen; i++)
                    {
                        more.Append(Register.GetRandomChar(i));
                    }
                    // These RegCommon fields are overwritten in place, so once padded they stay
                    // that long, and later saves lengthen them only when the JSON grows past them.
                    RegCommon.dirtyPageTail = more.ToString();
                    more = new System.Text.StringBuilder(serializedRegJson);
                    for (int i = 0; i < newLength - exLen; i++)
                    {
                        more.Append('0');
                    }
                    serializedRegJson = more.ToString();
                }
                else if (newLength == tailLen)
                {
                    System.Text.StringBuilder more = new System.Text.StringBuilder(RegCommon.dirtyPageHead);
                    for (int i = 0; i < newLength - headLen; i++)
                    {
                        more.Append(Register.GetRandomChar(i));
                    }
                    RegCommon.dirtyPageHead = more.ToString();
                    more = new System.Text.StringBuilder(serializedRegJson);
                    for (int i = 0; i < newLength - exLen; i++)
                    {
                        more.Append('0');
                    }
                    serializedRegJson = more.ToString();
                }
                else if (newLength == exLen)
                {
                    System.Text.StringBuilder more = new System.Text.StringBuilder(RegCommon.dirtyPageHead);
                    for (int i = 0; i < newLength - headLen; i++)
                    {
                        more.Append(Register.GetRandomChar(i));
                    }
                    RegCommon.dirtyPageHead = more.ToString();
                    more = new System.Text.StringBuilder(RegCommon.dirtyPageTail);
                    for (int i = 0; i < newLength - tailLen; i++)
                    {
                        more.Append(Register.GetRandomChar(i));
                    }
                    RegCommon.dirtyPageTail = more.ToString();
                }
                // All three strings now have equal length when passed to SplitAndMerge2.
                string serializedReg = RegCommon.SplitAndMerge2(RegCommon.dirtyPageHead, serializedRegJson, RegCommon.dirtyPageTail);
                Random random = new Random();
                // cross is in 0..17. Its character form is appended after the transformed text,
                // and the CRC covers both.
                int cross = random.Next(0, 18);
                char crossChar = RegCommon.Int2X(cross);
                string redundance = RegCommon.ChangeOrigin2(cross, serializedReg);
                string attrWithX = redundance + crossChar;
                string crc = RegCommon.CalcCRC16Str(attrWithX);
                // File layout: CRC string, then the transformed text, then the cross character.
                string strContent = crc + attrWithX;
                File.WriteAllText(localRegFile, strContent);
                // Refreshes RegCommon's in-memory state from the exact content just written.
                RegCommon.SetInfoFromReg(strContent);
                Register.Instance.SaveJsonFlag = false;
            }
            catch
            {
                // Any exception is swallowed here; the file may not have been written, but the
                // guard is released so the next save can run.
                Instance.SaveJsonFlag = false;
            }

        }

        /// <summary>
        /// Loads the file record and rejects it when its Sn differs from sn. If no record is left,
        /// it shows RegisterFrm and reads the file again. It then subtracts the seconds since
        /// PrevTime from Time and BSTime.
        /// </summary>
        public static void GetRegStatus(string sn)
        {
            var info = RegCommon.GetJson(localRegFile);
            if (info != null && info.Sn != sn)
            {
                Instance.RegNotThrough = true;
                info = null;
                // Nulling info sends a mismatch into the next block too, so the user sees both
                // messages and the register dialog.
                MessageBox.Show("授权不匹配，请重新注册！");
            }
            if (info == null)
            {
                Instance.RegNotThrough = true;
                MessageBox.Show("请先注册！");
                RegisterFrm frm = new RegisterFrm();
                frm.ShowDialog();
                // Read again after the dialog closes; if it is still null, RegNotThrough stays
                // true and RegInfoEntity keeps its prior value.
                info = RegCommon.GetJson(localRegFile);
                if (info == null)
                {
                    Instance.RegNotThrough = true;
                    return;
                }
            }
            Instance.RegInfoEntity = info;
            var preTime = Instance.RegInfoEntity.PrevTime;
            // Duration makes the span absolute, so a clock set backwards also counts as used time.
            // Example: PrevTime one hour off deducts 3600 from both Time and BSTime.
            TimeSpan span = preTime.Subtract(DateTime.Now);
            span = span.Duration();
            int seconds = (int)span.TotalSeconds;

            Instance.RegInfoEntity.Time -= Math.Abs(seconds);
            Instance.RegInfoEntity.BSTime -= Math.Abs(seconds);
            // An expired record is still kept in RegInfoEntity; only the flag marks it as not
            // valid.
            if (!(info.Time > 0))
            {
                Instance.RegNotThrough = true;
                MessageBox.Show("使用天数已到，请重新注册！");
            }
        }

        /// <summary>
        /// Checks the local file as GetRegStatus does, but without dialogs. It then polls every 100
        /// ms on a worker task, sending one POST with the account name, password and SN unless a
        /// valid registration is already in place. It returns the success flag and the remaining
        /// time, BS time and device count from the server.
        /// </summary>
        public async Task<(bool success, int rest, int bsRestTime, int devsupport)> DetectEvaluation()
        {
            var regInfo = RegCommon.GetJson(localRegFile);
            if (regInfo != null && regInfo.Sn != Global.Instance.SN)
            {
                Instance.RegNotThrough = true;
                regInfo = null;
            }
            if (regInfo == null || !(regInfo.Time > 0)) Instance.RegNotThrough = true;
            // RegInfoEntity is replaced by whatever the file yields, including null, even if it
            // held an evaluation record.
            Instance.RegInfoEntity = regInfo;
            return await Task.Run(async () =>
            {
                int cnt = 0;
                bool success = false;
                bool exit = false;
                bool request = false;
                int restTime = 0;
                int bsrestTime = 0;
                int devcount = 0;
                Newtonsoft.Json.Linq.JObject dataTmp = new Newtonsoft.Json.Linq.JObject();
                dataTmp.Add(new Newtonsoft.Json.Linq.JProperty("userName", ThemeConfig.Instance.AccountName));
                dataTmp.Add(new Newtonsoft.Json.Linq.JProperty("password", ThemeConfig.Instance.Password));
                dataTmp.Add(new Newtonsoft.Json.Linq.JProperty("registerCode", Global.Instance.SN));
                while (true)
                {
                    // After 100 passes (about 10 s) exit is set, and the loop ends on the next
                    // check with success false.
                    if (cnt >= 100) exit = true;
                    cnt++;
                    // With a valid local registration, no request is made and the result is
                    // (false, 0, 0, 0).
                    if (!RegNotThrough && RegInfoEntity != null)
                    {
                        break;
                    }
                    // The request is sent only once. Its callbacks set the captured locals, which
                    // the loop polls.
                    if (!request)
                    {
                        request = true;
                        HttpTool.ajax(new AJAX
                        {
                            type = "POST",
                            contentType = "application/json",
                            url = "http://license.example/Leaf2/BackEnd/Leaf2BE.php?fn=useEvalution&XDEBUG_SESSION_START=11600",
                            data = dataTmp.ToString(Newtonsoft.Json.Formatting.None),
                            successWhole = (string responseStr, System.Net.HttpWebResponse response) =>
                            {
                                // An empty response sets exit, but parsing still runs, throws and
                                // lands in the catch, so the outcome is the same.
                                if (responseStr == "")
                                {
                                    success = false;
                                    exit = true;
                                }

                                try
                                {
                                    var body = Newtonsoft.Json.Linq.JObject.Parse(responseStr);
                                    // On a true result the three values come from the nested data
                                    // object, which is parsed from its string form.
                                    if (body["result"].ToObject<bool>())
                                    {
                                        var data = Newtonsoft.Json.Linq.JObject.Parse(body["data"].ToString());
                                        restTime = data["restTime"].ToObject<int>();
                                        bsrestTime = data["bsenableTime"].ToObject<int>();
                                        devcount = data["devicesupportcount"].ToObject<int>();
                                        success = true;
                                        exit = true;
                                    }
                                    else
                                    {
                                        // A non-empty server message is shown before the call is
                                        // reported as failed.
                                        if (body["message"].ToString() != "") MessageBox.Show(body["message"].ToString());
                                        success = false;
                                        exit = true;
                                    }
                                }
                                catch { exit = true; }
                            },
                            errorWhole = (string responseStr, System.Net.HttpWebResponse response) => { exit = true; }
                        });
                    }
                    if (exit)
                    {
                        break;
                    }
                    await Task.Delay(100);
                }

                return (success, restTime, bsrestTime, devcount);
            });
        }

        private static Register instance = new Register();
        /// <summary>
        /// Registration file under the application directory. localRegFileTmp is a copy source
        /// under bin, used only when this file is missing.
        /// </summary>
        public static string localRegFile = Associate.GetApplicationDirectory() + "\\roslyn\\System.IO.Console.Print.dll";
        public static string localRegFileTmp = Associate.GetApplicationDirectory() + "\\bin\\roslyn\\System.IO.Console.Print.dll";

        /// <summary>
        /// Produces the SN, restores the file if needed, checks evaluation and local status, runs
        /// the user through dialogs when both fail, then starts the monitoring loop or shuts the
        /// application down.
        /// </summary>
        public async Task Init()
        {
            // This SN is what both GetRegStatus and DetectEvaluation compare against the Sn stored
            // in the file.
            Global.Instance.SN = Encryption.GetRNum();
            Instance.RegNotThrough = false;
            //复制注册文件
            if (!File.Exists(localRegFile))
            {
                if (File.Exists(localRegFileTmp))
                {
                    File.Copy(localRegFileTmp, localRegFile, true);
                }
            }
            (bool success, int rest, int bsRestTime, int devsupport) result = await DetectEvaluation();

            // Runs after DetectEvaluation and may show its own dialogs and re-read the file.
            GetRegStatus(Global.Instance.SN);
            if (Register.Instance.RegNotThrough || Register.Instance.RegInfoEntity == null)
            {
                // Cleared so an expired or mismatched file record is not used past this point.
                Register.Instance.RegInfoEntity = null;
                if (result.success)
                {
                    Register.Instance.RegInfoEntity = new RegCommon.RegInfo()
                    {
                        Version = "评估版",
                        AgvSum = result.devsupport,
                        Time = result.rest,
                        BSTime = result.bsRestTime
                    };
                    Register.Instance.RegNotThrough = false;
                }
                else
                {
                    // The chooser's Mode decides the path: None shuts down, Profressional opens
                    // RegisterFrm, and Evaluation retries the server.
                    MessageBox.Show(CoreHelper.Map("M系统不存在任何形式的授权"), CoreHelper.Map("信息"));
                    RegisterFrom regFrm = new RegisterFrom();
                    regFrm.ShowDialog();
                    if (regFrm.Mode == RegisterFrom.RegisterMode.None)
                    {
                        Application.Current?.Shutdown();
                    }
                    else if (regFrm.Mode == RegisterFrom.RegisterMode.Profressional)
                    {
                        RegisterFrm registerFrom = new RegisterFrm();
                        registerFrom.ShowDialog();
                        registerFrom = null;
                    }//评估版
                    else if (regFrm.Mode == RegisterFrom.RegisterMode.Evaluation)
                    {
                        var reg_res = await DetectEvaluation();
                        if (!reg_res.success)
                        {
                            // If the evaluation retry fails, the settings dialog gets one more
                            // chance; only if RegisterSuccess is true is the server queried a
                            // third time.
                            SystemSettings systemSettings = new SystemSettings();
                            systemSettings.Register();
                            systemSettings.ShowDialog();
                            if (!systemSettings.RegisterSuccess)
                            {
                                Application.Current?.Shutdown();
                            }
                            else
                            {
                                var reg_res_another = await DetectEvaluation();
                                if (reg_res_another.success)
                                {
                                    MessageBox.Show("评估版授权成功,Enjoy~");
                                    Register.Instance.RegInfoEntity = new RegCommon.RegInfo()
                                    {
                                        Version = "评估版",
                                        AgvSum = reg_res_another.devsupport,
                                        Time = reg_res_another.rest,
                                        BSTime = reg_res_another.bsRestTime
                                    };
                                    Register.Instance.RegNotThrough = false;
                                }
                            }
                            systemSettings = null;
                        }
                        else
                        {
                            Register.Instance.RegInfoEntity = new RegCommon.RegInfo()
                            {
                                Version = "评估版",
                                AgvSum = reg_res.devsupport,
                                Time = reg_res.rest,
                                BSTime = reg_res.bsRestTime
                            };
                            Register.Instance.RegNotThrough = false;
                        }

                    }
                    regFrm = null;
                }
            }
            // Shuts down only when no record exists at all; a non-null record with RegNotThrough
            // set just skips starting the loop.
            if (Register.Instance.RegNotThrough || Register.Instance.RegInfoEntity == null)
            {
                if (Register.Instance.RegInfoEntity == null)
                    Application.Current?.Shutdown();
            }
            if (!Register.Instance.RegNotThrough && Register.Instance.RegInfoEntity != null)
            {
                Register.Instance.DaysRest = (int)(Register.Instance.RegInfoEntity.Time / 86400);
                Register.Instance.AgvDeviceSum = Register.Instance.RegInfoEntity.AgvSum;
                // Cancels any earlier loop's token before making a new token source, so Init can
                // be called again.
                if (updateTask != null) cancellationTokenSource.Cancel();
                cancellationTokenSource = new CancellationTokenSource();
                // The continuation shuts the application down when djv ends, whether by break or
                // fault, but not when the task is canceled.
                updateTask = Task.Run(djv, cancellationTokenSource.Token)
                      .ContinueWith(t => { Application.Current?.Shutdown(); }, TaskContinuationOptions.NotOnCanceled);
            }
        }

        /// <summary>
        /// timeCnt_Evaluation adds up seconds of failed evaluation checks in steps of 5;
        /// timeCnt_daysUsed counts loop passes between saves.
        /// </summary>
        private int timeCnt_Evaluation = 0;
        private int timeCnt_daysUsed = 0;
        private DateTime recordTime = new DateTime(0);

        /// <summary>
        /// Runs every 5 seconds and branches on the Version literal. "正式版" gets an AGV count check
        /// plus local time accounting; "评估版" is checked against the server; any other value gets
        /// local accounting only.
        /// </summary>
        async Task djv()
        {
            recordTime = DateTime.Now;
            while (true)
            {
                if (RegInfoEntity.Version == "正式版")
                {
                    // Too many AGVs ends the loop after asking the UI thread to show a message and
                    // shut down.
                    var checkPass = AgvSumCheck();
                    if (!checkPass)
                    {
                        ThreadInvoker.Instance.RunByUiThread(() =>
                        {
                            MessageBox.Show("超过系统支持AGV数量，系统即将退出！");
                            Application.Current?.Shutdown();
                        });
                        break;
                    }
                    if (RegInfoEntity.Time <= 0)
                    {
                        // Asked for on every pass while Time stays at or below zero, i.e. every 5
                        // seconds.
                        ThreadInvoker.Instance.RunByUiThread(() =>
                        {
                            RegisterFrm frm = new RegisterFrm();
                            frm.ShowDialog();
                        });
                    }
                    // BSTime is clamped at zero, and BS_System follows whether any BS time
                    // remains.
                    if (RegInfoEntity.BSTime <= 0)
                    {
                        RegInfoEntity.BSTime = 0;
                        RegInfoEntity.BS_System = false;
                    }
                    else RegInfoEntity.BS_System = true;
                    // Every 60 passes (about 5 minutes) the wall time since recordTime is deducted
                    // and saved. Example: 300 s elapsed lowers Time and BSTime by 300 each.
                    if (timeCnt_daysUsed >= 60)
                    {
                        timeCnt_daysUsed = 0;
                        var curTime = DateTime.Now;
                        TimeSpan span = recordTime.Subtract(curTime);
                        span = span.Duration();
                        int useSecond = (int)span.TotalSeconds;
                        RegInfoEntity.Time -= Math.Abs(useSecond);
                        RegInfoEntity.BSTime -= Math.Abs(useSecond);
                        RegInfoEntity.PrevTime = DateTime.Now;
                        recordTime = curTime;
                        SaveJson(RegInfoEntity);
                    }
                    timeCnt_daysUsed++;
                }
                else if (RegInfoEntity.Version == "评估版")
                {
                    (bool check, int rest, int bsrestTime, int devsupport) = await DetectEvaluation();
                    // Each failure adds 5 until it reaches 900, i.e. 180 failures in a row. Since
                    // each DetectEvaluation call may itself wait up to about 10 s, the real time
                    // is longer; one success resets the count.
                    if (!check)
                    {
                        timeCnt_Evaluation += 5;
                        if (timeCnt_Evaluation >= 15 * 60)
                        {
                            ThreadInvoker.Instance.RunByUiThread(() =>
                            {
                                MessageBox.Show("评估版无法连接服务器或者使用时间已到，系统将退出");
                                Application.Current?.Shutdown();
                            });
                            break;
                        }
                    }
                    else timeCnt_Evaluation = 0;
                }
                else
                {
                    // Same accounting as the "正式版" branch, but without the AGV count check.
                    if (RegInfoEntity.Time <= 0)
                    {
                        ThreadInvoker.Instance.RunByUiThread(() =>
                        {
                            RegisterFrm frm = new RegisterFrm();
                            frm.ShowDialog();
                        });
                    }
                    if (RegInfoEntity.BSTime <= 0)
                    {
                        RegInfoEntity.BSTime = 0;
                        RegInfoEntity.BS_System = false;
                    }
                    else RegInfoEntity.BS_System = true;
                    if (timeCnt_daysUsed >= 60)
                    {
                        timeCnt_daysUsed = 0;
                        var curTime = DateTime.Now;
                        TimeSpan span = recordTime.Subtract(curTime);
                        span = span.Duration();
                        int useSecond = (int)span.TotalSeconds;
                        RegInfoEntity.Time -= Math.Abs(useSecond);
                        RegInfoEntity.BSTime -= Math.Abs(useSecond);
                        RegInfoEntity.PrevTime = DateTime.Now;
                        recordTime = curTime;
                        SaveJson(RegInfoEntity);
                    }
                    timeCnt_daysUsed++;
                }
                await Task.Delay(5 * 1000);
            }
        }

        /// <summary>
        /// Only "正式版" records are limited; a null record or any other version passes. Example: 5
        /// AGVs with AgvSum 4 fails.
        /// </summary>
        public bool AgvSumCheck()
        {
            if (RegInfoEntity != null)
            {
                if (RegInfoEntity.Version == "正式版")
                {
                    if (Global.Instance.Agvs.Count > RegInfoEntity.AgvSum)
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Held between Init calls so a running loop's token can be canceled before a new loop
        /// starts.
        /// </summary>
        System.Threading.Tasks.Task updateTask = null;
        CancellationTokenSource cancellationTokenSource = null;
    }

}
