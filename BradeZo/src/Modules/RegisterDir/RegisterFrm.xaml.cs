/*
 * Runs a registration window that creates a serial number, checks one or more pasted authorization
 * codes against it and records each accepted code in a local JSON registration file. The
 * constructor stores the serial in Model.Global.Instance.SN and shows it. Apply_Click checks the
 * code length, splits concatenated codes with getstr and passes each one to XASDFQ. XASDFQ decodes
 * a code, loads or recreates the RegInfo for the current serial, applies the code by its kind and
 * saves the result through Register. The success field, set by XASDFQ, lets Window_Closing decide
 * whether closing the window shuts the application down.
 */
using BradeZo.Viewer.View;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.IO;

namespace BradeZo.Modules.RegisterDir
{
    /// <summary>
    /// RegisterFrm.xaml 的交互逻辑
    /// </summary>
    public partial class RegisterFrm : Window
    {
        public RegisterFrm()
        {
            InitializeComponent();

            // The serial is created once per window and kept globally, so XASDFQ reads the same
            // value the user sees and sends in.
            Model.Global.Instance.SN = Encryption.GetRNum();
            TB_SN.Text = Model.Global.Instance.SN;
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void Apply_Click(object sender, RoutedEventArgs e)
        {
          
            string r1 = "";
            string r2 = "";
            string reg = TB_Register.Text;
            // The text box must still hold the generated serial; an edited serial shows a message
            // and closes the window.
            if (Model.Global.Instance.SN != "" && TB_SN.Text != Model.Global.Instance.SN)
            {
                MessageBox.Show(CoreHelper.Map("当前序列号不正确请勿修改当前序列号"));
                Close();
            }

            // Any multiple of 165 characters is read as that many codes pasted back to back, so
            // 330 characters give two codes and 200 are refused.
            if (reg.Length % 165 == 0)
            {
                if (reg.Length > 165)
                {
                    string[] regs = getstr(reg, 165);
                    int s_ = 0;
                    int err = 0;

                    // Each code is tried on its own, so one bad code does not stop the rest; only
                    // the counts are reported and the window stays open.
                    foreach (var item in regs)
                    {
                        bool result = XASDFQ(item,out RegType _);
                        if (result)
                        {
                            s_++;
                        }
                        else
                        {
                            err++;
                        }
                    }
                    MessageBox.Show(string.Format($"{CoreHelper.Map("注册成功")}{s_}{CoreHelper.Map("个")}{CoreHelper.Map("失败")}{err}{CoreHelper.Map("个")}{CoreHelper.Map("共计")}{regs.Length}{CoreHelper.Map("个")}"));
                }
                else
                {
                    // A single code decides the outcome: success clears RegNotThrough and closes
                    // the window, failure sets it and shuts the application down.
                    bool result = XASDFQ(reg, out RegType regType);
                    if (result)
                    {
                        MessageBox.Show(CoreHelper.Map("注册成功"));
                        Register.Instance.RegNotThrough = false;
                        success = true;
                        this.Close();
                    }
                    else
                    {
                        MessageBox.Show(CoreHelper.Map("注册失败"));
                        Register.Instance.RegNotThrough = true;
                        Application.Current.Shutdown();
                        this.Close();
                    }
                }

            }
            else
            {
                MessageBox.Show(CoreHelper.Map("授权码长度不正确"));
            }
        }

        /// <summary>
        /// Splits strs into pieces of len characters. The array size is the ceiling of length
        /// divided by len, and each pass takes the first len characters and removes them. len is
        /// cut down to what remains, so 170 characters with len 165 give 165 and 5. An empty string
        /// gives an empty array.
        /// </summary>
        public string[] getstr(string strs, int len)
        {
            double num = strs.Length;

            string[] str = new string[int.Parse(Math.Ceiling(num / len).ToString())];
            for (int i = 0; i < str.Length; i++)
            {
                len = (len <= strs.Length) ? len : strs.Length;
                str[i] = strs.Substring(0, len);
                strs = strs.Substring(len, strs.Length - len);
            }
            return str;
        }
        /// <summary>
        /// Checks one code against the current serial and, on a match, applies it to the stored
        /// RegInfo. Any rejection returns false and sets RegNotThrough. type reports the kind of
        /// code applied and stays AGV when decoding or matching fails.
        /// </summary>
        public bool XASDFQ(string jkl, out RegType type)
        {
            type = RegType.AGV;
            string r1 = "";
            string r2 = "";
            // A null result from Decode ends the check before the registration file is touched.
            string[] r = RegCommon.Decode(jkl);
            if (r == null)
            {
                Register.Instance.RegNotThrough = true;
                return false;
            }
            else
            {
                string regStr = jkl;
                string sn = Model.Global.Instance.SN;
                // The first decoded field must equal either digest that the two Encryption methods
                // produce from the serial.
                r1 = Encryption.MD5_Security(sn);
                r2 = Encryption.MD5_Security_ASCII(sn);
                var exists = false;
                RegCommon.RegInfo info = null;
                // Loads the registration file. When it is missing, unreadable, has an empty serial
                // or holds another serial, the file is rewritten with only this serial and the
                // current time. That drops earlier codes and counters. The loop ends after one
                // successful load or one rewrite.
                while (true)
                {
                    if (!File.Exists(Register.localRegFile) | exists)
                    {
                        RegCommon.RegInfo b = new RegCommon.RegInfo();
                        b.Sn = sn;
                        b.PrevTime = System.DateTime.Now;
                        Register.SaveJson(b);
                        info = b;
                        break;
                    }
                    else
                    {
                        info = RegCommon.GetJson(Register.localRegFile);
                        if (info == null || info.Sn == "")
                        {
                            exists = true;
                        }
                        else if (info.Sn != sn)
                        {
                            exists = true;
                        }
                        else
                        {
                            if (info != null)
                                break;
                            else
                                exists = true;
                        }
                    }
                }

                if (r == null)
                {
                    Register.Instance.RegNotThrough = true;
                    return false;
                }
                else if (r[0] == r1 || r[0] == r2)
                {
                    // A code already in RegCode is refused, so each code can be applied only once
                    // per registration file.
                    if (info.RegCode.Contains(regStr))
                    {
                        MessageBox.Show(string.Format("已注册该注册码:{0}\r\n请重新申请！", regStr));
                        Register.Instance.RegNotThrough = true;
                        return false;
                    }
                    // r[2] and r[3] together give the day count, and r[1] selects the code kind by
                    // matching an entry of selectStrMD5 or selectStrMD5_ASCII at the same index.
                    int days = RegCommon.GetDays(r[2] + r[3]);
                    if (r[1] == RegCommon.selectStrMD5[0] || r[1] == RegCommon.selectStrMD5_ASCII[0])
                    {
                        // Sets Time to 20000 * 24 * 60 * 60. Only when the record is not yet 正式版
                        // does it switch it over and clear the BS and U3d flags.
                        info.Time = 20000L * 24 * 60 * 60;
                        if (info.Version != "正式版")
                        {
                            info.BS_System = false;
                            info.BSTime = 0;
                            info.U3d_System = false;
                            info.Version = "正式版";
                            type = RegType.PCID;
                        }
                    }
                    else if (r[1] == RegCommon.selectStrMD5[1] || r[1] == RegCommon.selectStrMD5_ASCII[1])
                    {
                        int trialTime = 15 * 24 * 60 * 60;
                        // For 30 or 365 days, a fresh record gets an allowance of 1 trial code.
                        // Once RegCode holds that many codes, a further trial code fails if Time
                        // is not positive. Otherwise it is accepted without adding the code or
                        // changing anything but the save.
                        if (days == 30 || days == 365)
                        {
                            if (info.RegCode.Count == 0 && !(info.AllowCnt_PCID_Test > 0))
                                info.AllowCnt_PCID_Test = 1;
                            if (info.RegCode.Count == info.AllowCnt_PCID_Test)
                            {
                                if (!(info.Time > 0))
                                {
                                    MessageBox.Show(CoreHelper.Map("试用次数已达上限注册失败"));
                                    Register.Instance.RegNotThrough = true;
                                    return false;
                                }
                                MessageBox.Show(CoreHelper.Map("试用使用期限内注册无效"));
                                Register.SaveJson(info);
                                success = true;
                                return true;
                            }
                            if (days == 365)
                                trialTime = 365 * 24 * 60 * 60;
                        }
                        else if (days == 65535)
                        {
                            // A day value of 65535 sets the allowance to -1, which RegCode.Count
                            // can never equal, so the limit check above never stops a later code.
                            info.AllowCnt_PCID_Test = -1;
                        }
                        else
                        {
                            // Other day values raise the allowance by one per 30 days on top of
                            // the codes already stored. For example, 90 days with 2 stored codes
                            // give 90/30 + 2 = 5.
                            info.AllowCnt_PCID_Test = days / 30 + info.RegCode.Count;
                        }
                        // Except for 365-day codes, Time and BSTime get the default 15*24*60*60 =
                        // 1,296,000, whatever the day count is.
                        info.Time = trialTime;
                        info.BS_System = true;
                        info.BSTime = trialTime;
                        info.U3d_System = true;
                        info.Version = "测试版";
                        info.AgvSum = 0;
                        type = RegType.PCID_Test;
                    }
                    else if (r[1] == RegCommon.selectStrMD5[2] || r[1] == RegCommon.selectStrMD5_ASCII[2])
                    {
                        // Each such code adds one to AgvSum, which a trial code resets to 0.
                        info.AgvSum++;
                        type = RegType.AGV;
                    }
                    else if (r[1] == RegCommon.selectStrMD5[3] || r[1] == RegCommon.selectStrMD5_ASCII[3])
                    {
                        info.BS_System = true;
                        // The day count is scaled by 24*60*60, so 30 days give 2,592,000.
                        info.BSTime = days * 24 * 60 * 60;
                        type = RegType.BS_System;
                    }
                    else if (r[1] == RegCommon.selectStrMD5[4] || r[1] == RegCommon.selectStrMD5_ASCII[4])
                    {
                        info.U3d_System = true;
                        type = RegType.U3D_System;
                    }
                    // Every matched code that reaches this point is recorded, saved and published
                    // as RegInfoEntity, which Window_Closing reads. This includes a code whose
                    // r[1] matched no kind.
                    info.RegCode.Add(regStr);
                    Register.SaveJson(info);
                    Register.Instance.RegInfoEntity = info;
                    success = true;
                    return true;
                }
                else
                {
                    Register.Instance.RegNotThrough = true;
                    return false;
                }
            }
        }

        /// <summary>
        /// Set only when XASDFQ accepts a code; Window_Closing uses it to tell a registration apart
        /// from a window closed without one.
        /// </summary>
        bool success = false;
        public enum RegType
        {
            PCID = 0,
            PCID_Test = 1,
            AGV = 2,
            BS_System = 3,
            U3D_System = 4
        }
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing without success shuts the application down only when a loaded registration
            // has no Time left. With no RegInfoEntity, the window simply closes.
            if (!success && (Register.Instance.RegInfoEntity != null && Register.Instance.RegInfoEntity.Time <= 0))
            {
                MessageBox.Show(CoreHelper.Map("注册失败"));
                Register.Instance.RegNotThrough = true;
                Application.Current.Shutdown();
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
