/*
 * Reads and unpacks registration data in two encoded formats, and maps 64-character codes to a
 * number through two lookup tables. Decode and decodeJson both expect the same layout: four
 * uppercase hex checksum characters from CalcCRC16Str, computed over the rest of the string, then
 * the payload, ending in a base-36 digit used as a shift amount. Decode shifts each base-36 digit
 * down and de-interleaves five character streams. decodeJson shifts four-digit hex groups back to
 * UTF-16 characters, de-interleaves three streams and parses the middle one as JSON into RegInfo.
 * GetJson decodes a file copy and a current-user registry copy and keeps the one with the smaller
 * Time, SetInfoFromReg writes the registry copy, and GetDays works only through the dayMD5 and
 * dayMD5ASCII tables.
 */
using Newtonsoft.Json;
using BradeZo.Model.Commu;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Windows.Media.TextFormatting;

namespace BradeZo.Modules.RegisterDir
{
    /// <summary>
    /// Static helpers with no instance state; the only shared data are the public static tables and
    /// strings, which methods here read but never modify.
    /// </summary>
    public class RegCommon
    {
        /// <summary>
        /// Turns a 64-character code into a value from 0 to 65535 by finding each 32-character half
        /// in the day tables and using the matching positions as the high and low byte.
        /// </summary>
        public static int GetDays(string str)
        {
            // Any length other than 64 returns 0, which cannot be told apart from a code whose two
            // halves both match at index 0 or match nothing.
            if (str.Length != 64)
            {
                return 0;
            }
            else
            {
                // The two halves are compared by exact, case-sensitive equality, so they must be
                // uppercase like the table entries to match.
                string firstStr = str.Substring(0, 32);
                string lastStr = str.Substring(32, 32);

                int day1st = 0;
                int day2nd = 0;

                // Scans indices 0 to 255 in order and checks both tables at each index, so the
                // lowest index matching either table wins; both tables must hold at least 256
                // entries or the scan throws. An unmatched half leaves its value at 0.
                for (int i = 0; i < 256; i++)
                {
                    if ((dayMD5[i] == firstStr) || (dayMD5ASCII[i] == firstStr))
                    {
                        day1st = i;
                        break;
                    }
                }

                for (int i = 0; i < 256; i++)
                {
                    if ((dayMD5[i] == lastStr) || (dayMD5ASCII[i] == lastStr))
                    {
                        day2nd = i;
                        break;
                    }
                }

                // The first half supplies the high byte and the second the low byte, e.g. a
                // first-half match at index 1 and a second-half match at index 44 give (1 << 8) +
                // 44 = 300.
                return ((day1st << 8) & 0xFF00) + day2nd;

            }
        }

        /// <summary>
        /// Builds the four-character uppercase hex checksum that Decode and decodeJson compare
        /// against the first four characters of their input.
        /// </summary>
        public static string CalcCRC16Str(string input)
        {
            byte[] inputByte = new byte[input.Length];
            short crc16 = 0;
            int h;
            int l;
            string str_crc16 = "";
            for (int i = 0; i < input.Length; i++)
            {
                // Each character contributes its base-36 value from X2Int rather than its
                // character code, so lowercase letters and punctuation all become 0 and the
                // checksum cannot distinguish between them.
                inputByte[i] = (byte)X2Int(input[i]);
            }
            // The byte array has one entry per input character, and its full length is passed as
            // the count.
            crc16 = CommuHelper.CalCRC16(0, inputByte, input.Length);

            // crc16 is a short, so a negative value is sign-extended when promoted to int, but
            // masking with 0xFF00 and shifting keeps only bits 8–15. For example, a result with
            // bits 0xB35C gives h = 0xB3 and l = 0x5C.
            h = ((crc16 & 0xFF00) >> 8);
            l = ((crc16 & 0x00FF));

            // Formatting each byte with X2 always produces two uppercase digits, so the result is
            // always four characters, e.g. "B35C", or "0A05" for 0x0A05.
            str_crc16 += h.ToString("X2");
            str_crc16 += l.ToString("X2");

            return str_crc16;
        }

        /// <summary>
        /// Unpacks the five-stream format into an array of five strings: stream 0, stream 1
        /// reversed, stream 2, stream 3 reversed and stream 4. It returns null when the input is
        /// too short, when the checksum fails or when unpacking throws.
        /// </summary>
        public static string[] Decode(string input)
        {
            if (input == "")
                return null;
            // Anything shorter than five characters cannot hold the four checksum characters plus
            // at least one payload character.
            if (input.Length < 5)
                return null;
            // An exception during unpacking, such as a decoded length that is not a multiple of
            // five, becomes a null result.
            try
            {
                string[] res = new string[5];

                string crc16Str = input.Substring(0, 4);
                // The checksum covers the whole payload, including the trailing shift character.
                string chkoff = input.Substring(4, input.Length - 4);
                string real_CRC16Str = CalcCRC16Str(chkoff);

                if (crc16Str != real_CRC16Str)
                {
                    return null;
                }

                //change origin
                char lastCode = chkoff[chkoff.Length - 1];
                // originStr is the whole payload, including the shift character;
                // EnCodeChangeOrigin2 stops one character before the end, and that is what drops
                // the shift character from the decoded text.
                string originStr = chkoff.Substring(0, chkoff.Length);

                // Each payload character is shifted down by the base-36 value of the last
                // character, e.g. a last character 'A' (10) turns 'F' (15) into '5'. Results below
                // 0 become '0'.
                string decodeStr = EnCodeChangeOrigin2(X2Int(lastCode), originStr);

                // The decoded text is read as five interleaved streams, so its length must be a
                // multiple of five; otherwise SplitAndMergeInvert throws and the catch returns
                // null.
                string[] splitStrArr = SplitAndMergeInvert(decodeStr);

                string sn = splitStrArr[0];


                // Streams 1 and 3 are stored back to front, so they are reversed here before being
                // returned.
                string regcode = InvertString(splitStrArr[1]);

                string data = splitStrArr[2];

                string time = InvertString(splitStrArr[3]);

                string agvSum = splitStrArr[4];

                // Callers rely on this fixed index order: 0 sn, 1 regcode, 2 data, 3 time, 4
                // agvSum.
                res[0] = sn;

                res[1] = regcode;

                res[2] = data;

                res[3] = time;

                res[4] = agvSum;

                return res;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// De-interleaves a string into five strings by position modulo 5, e.g. "abcdefghij" gives
        /// "af", "bg", "ch", "di", "ej". The length must be a multiple of five, or the reads at i +
        /// 1 to i + 4 run past the end and throw IndexOutOfRangeException.
        /// </summary>
        public static string[] SplitAndMergeInvert(string str)
        {
            string[] splitStrArr = new string[5];
            for (int i = 0; i < str.Length; i += 5)
            {
                // The array starts with null entries; string concatenation treats null as empty,
                // so the first += works without initialising them.
                splitStrArr[0] += str[i].ToString();
                splitStrArr[1] += str[i + 1].ToString();
                splitStrArr[2] += str[i + 2].ToString();
                splitStrArr[3] += str[i + 3].ToString();
                splitStrArr[4] += str[i + 4].ToString();
            }
            return splitStrArr;
        }
        /// <summary>
        /// Returns the characters in reverse order, e.g. "123" becomes "321"; an empty string stays
        /// empty.
        /// </summary>
        public static string InvertString(string s)
        {
            string newS = "";
            for (int i = s.Length - 1; i >= 0; i--)
            {
                newS += s[i].ToString();
            }
            return newS;
        }
        /// <summary>
        /// Subtracts lastCodeInt from the base-36 value of every character except the last one and
        /// maps the result back to a base-36 digit. Any character outside 0–9 and A–Z counts as 0
        /// first, and negative results collapse to '0', so such shifts cannot be undone.
        /// </summary>
        public static string EnCodeChangeOrigin2(int lastCodeInt, string origin)
        {
            string output = "";
            for (int i = 0; i < origin.Length - 1; i++)
            {
                output += Int2X(X2Int(origin[i]) - lastCodeInt).ToString();
            }
            return output;
        }
        /// <summary>
        /// Maps 0–9 to '0'–'9' and 10–35 to 'A'–'Z', e.g. 35 gives 'Z'; every other value,
        /// including negatives, gives '0', the same as 0.
        /// </summary>
        public static char Int2X(int v)
        {
            if (v >= 0 && v <= 9)
            {
                return (char)(v + '0');
            }
            else if (v >= 10 && v <= 35)
            {
                return (char)(v - 10 + 'A');
            }
            else
                return '0';
        }
        /// <summary>
        /// Inverse of Int2X for '0'–'9' and uppercase 'A'–'Z', e.g. 'F' gives 15; lowercase letters
        /// and all other characters give 0.
        /// </summary>
        public static int X2Int(char c)
        {
            if (c >= '0' && c <= '9')
            {
                return c - '0';
            }
            else if (c >= 'A' && c <= 'Z')
            {
                return c - 'A' + 10;
            }
            else
                return 0;
        }

        /// <summary>
        /// 交叉合并
        /// </summary>
        /// <param name="str1"></param>
        /// <param name="str2"></param>
        /// <param name="str3"></param>
        /// <returns></returns>
        public static string SplitAndMerge2(
            string str1, string str2, string str3)
        {
            string output = "";
            StringBuilder output2 = new StringBuilder();
            // Interleaves three strings one character at a time, e.g. "ab", "cd" and "ef" give
            // "acebdf". If the lengths differ, nothing is appended and the result is an empty
            // string.
            if (str1.Length == str2.Length && str2.Length == str3.Length)
            {
                for (int i = 0; i < str1.Length; i++)
                {
                    output2.Append(str1[i]);
                    output2.Append(str2[i]);
                    output2.Append(str3[i]);
                }
            }
            return output2.ToString();
        }

        /// <summary>
        /// Inverse of SplitAndMerge2: characters at positions 0, 3, 6… go to the first string, 1,
        /// 4, 7… to the second and 2, 5, 8… to the third. The length must be a multiple of three,
        /// or the reads at i + 1 and i + 2 throw.
        /// </summary>
        public static string[] SplitAndMergeInvert2(string str)
        {
            string[] splitStrArr = new string[3];
            StringBuilder s1 = new StringBuilder();
            StringBuilder s2 = new StringBuilder();
            StringBuilder s3 = new StringBuilder();
            for (int i = 0; i < str.Length; i += 3)
            {
                s1.Append(str[i]);
                s2.Append(str[i + 1]);
                s3.Append(str[i + 2]);
            }
            splitStrArr[0] = s1.ToString();
            splitStrArr[1] = s2.ToString();
            splitStrArr[2] = s3.ToString();
            return splitStrArr;
        }

        //对 uniCode进行加密。按中文16进制进行加密。
        public static string ChangeOrigin2(
            int lastCodeInt, string origin)
        {
            string output = "";
            StringBuilder sb = new StringBuilder();
            // Every UTF-16 code unit of origin becomes exactly four hex digits plus the shift, so
            // the output is four times as long as the input as long as no sum exceeds 0xFFFF.
            for (int i = 0; i < origin.Length; i++)
            {
                string c = origin.Substring(i, 1);
                // Encoding.Unicode is little-endian, so bytes[0] is the low byte; putting it in
                // the high position stores the code unit byte-swapped, e.g. 'A' (U+0041) gives
                // bytes 0x41, 0x00 and the value 0x4100.
                byte[] bytes = Encoding.Unicode.GetBytes(c);
                int crc16 = 0;
                if (bytes.Length == 2)
                {
                    crc16 = bytes[0] << 8 | bytes[1];
                }
                else
                {
                    crc16 = bytes[0];
                }
                // The shift is added after the swap, e.g. 0x4100 plus 10 gives "410A". X4 only
                // pads to at least four digits, so a sum above 0xFFFF would produce five digits
                // and break the four-digit grouping DecodeChangeOrigin2 reads.
                int newCode = crc16 + lastCodeInt;
                string hexStr = newCode.ToString("X4");
                sb.Append(hexStr.ToString());
            }

            return sb.ToString();
        }
        //解密被加密后的
        public static string DecodeChangeOrigin2(
            int lastCodeInt, string origin)
        {
            string output = "";
            StringBuilder sb = new StringBuilder();
            // Reads origin in fixed four-digit hex groups, so its length must be a multiple of
            // four, or Substring throws on the last partial group; Convert.ToInt32 throws on
            // non-hex digits.
            for (int i = 0; i < origin.Length; i += 4)
            {
                string sub = origin.Substring(i, 4);
                int flag = Convert.ToInt32(sub, 16);
                // Subtracting the shift undoes ChangeOrigin2's addition, e.g. "410A" with shift 10
                // gives 0x4100.
                int flag2 = flag - lastCodeInt;
                // The high byte is placed first in the byte array, which undoes the swap in
                // ChangeOrigin2: 0x4100 gives bytes 0x41, 0x00, which Encoding.Unicode reads back
                // as 'A'.
                byte heightNum = (byte)((flag2 & 0xFF00) >> 8);
                byte lowNum = (byte)((flag2 & 0x00FF));
                byte[] byteA = null;
                // A zero high byte produces a one-byte array, so only a swapped value whose top
                // byte is 0 takes this branch.
                if (heightNum == 0)
                {
                    byteA = new byte[] { lowNum };
                }
                else
                {
                    byteA = new byte[] { heightNum, lowNum };
                }

                sb.Append(Encoding.Unicode.GetString(byteA));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Registration record parsed by decodeJson through Newtonsoft.Json, which honours the
        /// DataContract and DataMember attributes. Every property is a DataMember, and any property
        /// missing from the JSON keeps the field default set at construction.
        /// </summary>
        [DataContract]
        public class RegInfo
        {
            private string sn = "";

            [DataMember]
            public string Sn { get => sn; set => sn = value; }

            /// <summary>
            /// Starts as an empty collection rather than null, so callers can enumerate RegCode
            /// even when the JSON omits it; a JSON null would still replace it with null.
            /// </summary>
            private ObservableCollection<string> regCode =
                new ObservableCollection<string>();

            [DataMember]
            public ObservableCollection<string> RegCode
            {
                get => regCode; set => regCode = value;
            }

            /// <summary>
            /// GetJson compares Time between the file copy and the registry copy and keeps the
            /// smaller value.
            /// </summary>
            private long time = 0;

            [DataMember]
            public long Time { get => time; set => time = value; }


            private long bsTime = 0;
            [DataMember]
            public long BSTime { get => bsTime; set => bsTime = value; }



            private int agvSum = 0;

            [DataMember]
            public int AgvSum { get => agvSum; set => agvSum = value; }

            /// <summary>
            /// Initialised when the object is constructed, including during deserialization, so
            /// JSON without PrevTime yields the local time of parsing rather than
            /// DateTime.MinValue.
            /// </summary>
            private DateTime prevTime = DateTime.Now;

            [DataMember]
            public DateTime PrevTime
            {
                get => prevTime; set => prevTime = value;
            }



            private string version = "";

            [DataMember]
            public string Version
            {
                get => version; set => version = value;
            }

            private bool isLock = false;

            [DataMember]
            public bool IsLock { get => isLock; set => isLock = value; }


            private bool u3d_System = false;
            [DataMember]
            public bool U3d_System { get => u3d_System; set => u3d_System = value; }

            private bool bs_System = false;
            [DataMember]
            public bool BS_System
            {
                get => bs_System; set => bs_System = value;
            }

            /// <summary>
            /// Defaults to -1 when the JSON does not supply a value.
            /// </summary>
            private int allowCnt_PCID_Test = -1;

            [DataMember]
            public int AllowCnt_PCID_Test 
            { 
                get => allowCnt_PCID_Test; set => allowCnt_PCID_Test = value;
            }

        }


        /// <summary>
        /// Unpacks the three-stream format into a RegInfo: it verifies the checksum, strips and
        /// applies the shift character, de-interleaves three streams and deserializes the middle
        /// one. It returns null on a bad checksum, on short or empty input, or on any exception.
        /// </summary>
        public static RegInfo decodeJson(string input)
        {
            try
            {
                if (input == null || input == "")
                    return null;
                // Fewer than five characters cannot hold the four checksum characters and a
                // payload.
                if (input.Length < 5)
                    return null;
                string crc16Str = input.Substring(0, 4);
                string chkoff = input.Substring(4);

                // The checksum is computed over the payload including its trailing shift
                // character, before that character is removed.
                string real_CRC16Str = CalcCRC16Str(chkoff);

                if (real_CRC16Str == crc16Str)
                {


                    //change origin
                    char lastCode = chkoff[chkoff.Length - 1];

                    // The shift is the base-36 value of the last payload character, from 0 to 35;
                    // any character outside 0–9 and A–Z gives a shift of 0.
                    int lastCodeInt = X2Int(lastCode);

                    // The shift character is removed before hex decoding so the remaining length
                    // can be a multiple of four.
                    chkoff = chkoff.Substring(0, chkoff.Length - 1);
                    string originStr = DecodeChangeOrigin2(lastCodeInt, chkoff);

                    // The decoded text holds three interleaved streams, so its character count
                    // must be a multiple of three or SplitAndMergeInvert2 throws, which the catch
                    // turns into null.
                    string[] splitArr = SplitAndMergeInvert2(originStr);

                    // Only the middle stream carries the JSON.
                    string json = splitArr[1];

                    // Characters after the last closing brace are cut off, e.g. {"Sn":"X"}ab
                    // becomes {"Sn":"X"}.
                    json = json.Substring(0, json.LastIndexOf("}") + 1);

                    // Malformed JSON makes DeserializeObject throw, and the surrounding catch
                    // returns null instead.
                    RegInfo regInfo =
                        JsonConvert.DeserializeObject<RegInfo>(json);
                    return regInfo;
                }
                return null;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Returns the string stored under the "data" value of the current user's subkey, or null
        /// if it cannot be read.
        /// </summary>
        public static string GetInfoFromReg()
        {
            try
            {
                Microsoft.Win32.RegistryKey hk = Microsoft.Win32.Registry.CurrentUser;
                // OpenSubKey opens the subkey read-only and returns null when it does not exist. A
                // missing value makes GetValue return null, and either null throws on the next
                // member access, which the catch turns into a null result.
                Microsoft.Win32.RegistryKey ck =
                    hk.OpenSubKey("V8\\software\\IxdaRen");
                return ck.GetValue("data").ToString();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Loads both stored copies of the registration record and picks one. When both decode, it
        /// keeps the one with the smaller Time, and the file wins a tie. When only one decodes, it
        /// keeps that one, and when neither does, it returns null.
        /// </summary>
        public static RegInfo GetJson(string addr)
        {
            RegInfo defaultObj = null;

            string str1 = "";
            try
            {
                // A missing or unreadable file leaves str1 empty, and decodeJson then returns null
                // for it.
                str1 = File.ReadAllText(addr);
            }
            catch
            { }
            // A null from the registry read is handled by decodeJson, which returns null for null
            // input.
            string str2 = GetInfoFromReg();

            RegInfo obj1 = decodeJson(str1);
            RegInfo obj2 = decodeJson(str2);

            if (obj1 != null && obj2 != null)
            {
                // Example: a file Time of 5 and a registry Time of 7 pick the file copy; equal
                // values also pick the file copy.
                if (obj1.Time <= obj2.Time)
                    defaultObj = obj1;
                else
                    defaultObj = obj2;
            }
            else if (obj1 == null && obj2 != null)
            {
                defaultObj = obj2;
            }
            else if (obj2 == null && obj1 != null)
            {
                defaultObj = obj1;
            }

            return defaultObj;
        }

        /// <summary>
        /// Stores data as a string value named "data" under the same current-user subkey that
        /// GetInfoFromReg reads; any failure is swallowed, so callers get no signal that the write
        /// did not happen.
        /// </summary>
        public static void SetInfoFromReg(string data)
        {
            try
            {
                Microsoft.Win32.RegistryKey hk =
                    Microsoft.Win32.Registry.CurrentUser;
                // CreateSubKey opens the subkey for writing, or creates it and any missing parent
                // keys, so the first call works on a machine where the key is absent.
                Microsoft.Win32.RegistryKey ck = hk.CreateSubKey("V8\\software\\IxdaRen");
                ck.SetValue("data", data);
            }
            catch { }
        }

        /// <summary>
        /// 注册码
        /// </summary>
        public static string[] selectStrMD5 = new string[] {
            "A46C3B54F2C9871CD81DAF7A932499C0","06D49632C9DC9BCB62AEAEF99612BA6B",
            "67AE81ACD95388B4876C74C7725F1A3B","86CE15A7F39FC14323B76C9B95C66165",
            "A4DC01E53D7E318EAB12E235758CFDC5","45FDE97C46294B80F450F723A11F06EA"
        };

        public static string[] selectStrMD5_ASCII = new string[] {
            "B4B147BC522828731F1A016BFA72C073","96A3BE3CF272E017046D1B2674A52BD3",
            "D3D9446802A44259755D38E6D163E820","6512BD43D9CAA6E02C990B0A82652DCA",
            "F899139DF5E1059396431415E770C6DD","38B3EFF8BAF56627478EC76A704E9B52"
        };

        /// <summary>
        /// Lookup table for GetDays: an entry's position is the byte value a matching 32-character
        /// half stands for, so the entries must stay in this order and number 256 for GetDays to
        /// scan them.
        /// </summary>
        public static string[] dayMD5 = new string[] {
            "A46C3B54F2C9871CD81DAF7A932499C0","06D49632C9DC9BCB62AEAEF99612BA6B",
            "6D5ABABB65E9FF214B73E891B4AFE6E8","309FC7D3BC53BB63AC42E359260AC740",
            "CD1075D848A5E0142BD3B5D66726041C","712A52BC5E7F8DC3CB5DE157DBB08151",
            "854B85CBFF2752FCB88606BCA76F83C6","A734C94D6E046C4667FEA57758C5B6F6",
            "34F1BCFC647CFA2931F5B1E78D8011D2","92E4D2DA3D1528BC9F6668BBC26D633E",
            "8214D1003F68A7D9B0356C0CBD7EEE1A","D6EA02A9E31A0F603B031C96EB4D49F3",
            "DD1C7CEB4C92653A696B7907A4DD4DF1","053C5281DEEB2C2D4A2C17C1494E7DFB",
            "51732053226742FA34292D18216CDB46","5D1B0F5178DCAA12AFA306815EC44D5C",
            "67AE81ACD95388B4876C74C7725F1A3B","86CE15A7F39FC14323B76C9B95C66165",
            "08985FAAB9F27113EEF8ADFC2200AC27","CEA784396811723F7A4C0A1CD85F5930",
            "D490830A812F1555635A1A992DB882D1","B43E28D1B129619D9A1E8186DF0D2E18",
            "4A6C252C118BB7C69D8EA2A3022429E8","E83DB1679042124E3CCD1CBBA07C86E9",
            "AABFB4CB5917AAB2819EC029A588256C","D04FC290AEDB6F25A3F9167981B396D6",
            "505213ABB002BA4829CE41CB4CE7431F","221260628769363B2EACAFC1FB510DAB",
            "E02023E7F703D29D9B25542EC43A2A32","3D8638A7C090EB301BDAD039C89EEB2F",
            "A19051253191BD43108D9B2E5A27ADB9","46A0BAF6B6E5C37E63324259531D9FCE",
            "F4ADCD991AD157A5BB4B0A89E0E189A3","71F6794EFC68C56FBEE873FA5FB5503A",
            "C5940E567348894860E9E45434682F5F","209104330778FC9558CD63C51F6205D5",
            "928727F61CBC2F7507785834C5E11D48","161B0061457968BE63E99DE104B79892",
            "13A893BC3F0877D224AF0D73DE3F0359","ABBF733A570A84955FC8EEE18D7FC40B",
            "5B9A02DC8C23DDBD9B7C6FF35CE013C6","5B78583B25BB5E0C17412E0C18177954",
            "9174528C283181260CB139E1A5C36E00","326BDCA5A41886A9C107B358D1AF9767",
            "1BBE5841622E4356858F10711CE09EE0","EE99F57EA91D7934818CA2FA9C532166",
            "CEFC3F96F975066D436E70F4414A02D0","761F6D1B3799AA5B69C19BD5ED2EB4E3",
            "B4533E2140A5456EFE748E17E2BC48C9","C7F64044BDEA24B81008D4B3A1C09274",
            "819FC00A81E0CB69B94DB914CDAC97B9","9F3728B38B44E6C51B62A78DDC4847F8",
            "3A17EB1CF8E57D561E4F38E29FFB0560","FFCB5BC822FE495CC222352F10AAADD5",
            "83089735CE9FB772461D1B2A8156C41C","5F3C860932273EE99D8B40615F0CE31B",
            "2EA35662E9D90C23AC1187FF11E1D28A","1B7DAADC337B520B03B71A06B7D1F9EB",
            "30C68457742E7A1A80FB721501B37F82","32D5907330F1FB34709A5FC3FDAE6053",
            "99785294786495744F0F1A4CFACE508C","EE55E0D3D4BF31273F44C7FE17D29523",
            "155D149171F9BAD7FBF35950125F0BCB","204976C0962A4451F5296233BFB80ED1",
            "9FA85FA66A281EB087318FCB38253BA1","3DAF1B85FB6D6CFB2709AF47E94DE912",
            "D721737A1CBBFB3B7E54C60C38882E08","1E8B44996CA326B8B846615EE3524AE7",
            "B05010C4E2AC544F0CFA887A4E7FD643","38B8FE76CC8591EB4D6DD623FE1C4A45",
            "4587F96E98D531C59C889DFEE13B2489","E347260A0FB0EF596A85A02CFEDB1179",
            "04C0F06DB4B397B61DD8A3E8D1CBE9C5","B2D3CF014EE694BBF6238772DAC818D9",
            "6D4E2A20B98789591F8FA13FEB9FFE65","16A5B69944708AF624E4B1AF355C0789",
            "C1F8FE11E0226CD7E36C898153D6EBA7","396D7A7DF3D5F33EA5BA9D5C401D1263",
            "E2B1F408402A9F47478BF20149FF8E3A","F3446AC3BACF1370CDDDD63E6BE19BAE",
            "F002CC454BC1424951DAAD577259ABFD","CC3A5A65C59CD8F05C7D6F1DB840B45A",
            "5853A38EF8DBDE24CA48C4F23E09BF60","B900D7C8766E38C7653CEAB2DBC30356",
            "1E6F0B1F64F9991B39D26C423314A160","4F0B4B00A4B7C9094766FFB7F3A40E37",
            "8C6A5C96398E829816F9EE7FB317E597","4667FCCD84898678CBD1848B914ADC7C",
            "68E8B983DF9F63200F5B027275EE9611","E1D9BC2E7C1788CD41F45D010B97A22A",
            "F96257B957E4393FD4A923EE4A7FA706","4FF2BA202AF28873A64A9DC1D5288755",
            "761E254103671DBA078F7B917C87B437","6F29899B7C4CEA8E32B4E7E28287D06D",
            "7A0E47615C18656FB70D7DCCA749512D","3D1DCBE4BDF350B69578ED49810C469D",
            "05B6D6F284528077F1C7A9A5F95CB323","C11C5B2F5D250C02420D81DFFF18A471",
            "E7B9CDB8F3E61EC695B180F88012E82F","7B2F6AE3ED66644EEACFD268B4A1A330",
            "CF0991FBF7E7AAD85A4795AFC1332F03","54F28D466E696BF171121EB8DEF12465",
            "9A66DB7337832477B5F8D550DCF733BA","2BE12F2233468FF7A64C5C611F0A4722",
            "DA617C667602A875EF6A98D702681A8D","AD6CB1C028FD26EBE489506B11CB2798",
            "4CE112BFF2354A50C5F7ED3701A7C32C","CD35C7413D89AB8607B357EDF6C02B87",
            "A425E1332BC9AEA732D5D4C89954A932","5ED3E977AA1743B03B687341CBBC54F5",
            "E9495FE46E42B231CA44FD56E5390950","3CE518E37F5A5BC98FA279F81E4D728F",
            "12C9BAB01F1B2F50A2497A328F234F47","86A2F2D1E42049901BAEFDD202409BB8",
            "6E4112DA68E99409BDAFCA7A393517A8","4ADCF11321F2D072C45458B0D2E57236",
            "925398DAF6F230EA4EF02F14F9C68994","14C2EE7875F368A71D515D9F67FD9760",
            "88D1F8F49ECE12B5CD11AFCFEA0F47AD","3A6C299C51224E8129D8E6EF5D00A2C4",
            "97321E8D248ED01492CCD237A5F3DC61","582DCCEE5103030ED440A3AE1DA79922",
            "F47C1A304ACD8CEE39B51EE61E3DD554","7B17B3E4E6479590CDCE6C0D284A3131",
            "757B596CD51E85012DDDF27A627F7512","940246C37F138EF99835E382058D15B3",
            "2FE68E938A751F2489094785C1DA229B","C105450F302ACB65DBE41A08069EF75D",
            "FB669C9FA5B347B0B1E4B579DD032904","249B93045716D78C31C9BCF62A945387",
            "8C20A3977A736215AE91FEA1B72692FE","93965C88EFF6C9BBEFA24E8E22175F87",
            "88759174D807F97CCE9F17901DF2B673","ED89371ED06D4D3DC94DEBC64CE784B1",
            "394D3C7C8B2B90F999A3E7DCCB0235A5","031F43E51DA3F4E137BBCE1B4FF13DD3",
            "358B01F0893208C2DC417555C3BE2572","24F6225C3779B7A5EF942048E74EF96E",
            "C3F31A4122583FC0EDF2C2AAC0FBB03E","57A63332212CB366C15D7C9CB50DE3EA",
            "B783E21A8917FE3B758763C270C13413","F3902FE65A4B33954FEB035CE86C3B12",
            "296EC72BC80FB5E36A308C0CCE40650B","E0B6827355634098AE75F6FBC5A4ABB6",
            "CA5C2974BC5F58ECE322CBDB3AB20E69","F671969EF1423E9B21CF2F08F15BE337",
            "D5F79A36CCE0AE8D7CB2AAF6D1F32FCC","271E47F826D2040214EEB506015AF4E2",
            "6FF269C6F281EBDFF5BAF34F661C3CA0","48DD85CC496F020865F38BCDD0C970B8",
            "064A14D6055FBC03285466764787D55D","54DDA4EDA7915DB9FDDB1ED5B0A5AFFE",
            "7C4E340A67BD61CE37802026DF0D78DB","3E5D2D5DD8AA65F8C92528B922432D28",
            "348B1635907AD6F5802A0E3E983E4639","30B975A54F466C534106B9ED2C73EAC6",
            "9E4A3E02EE7800FC5DADF05C259519F0","9A6C739A16DE2B938D6A620CC2D7A76C",
            "EF15E61B6635694E71D909467101F13B","CFFE1D9E727AC941F988671E3F0057FE",
            "B345070F6459CCDAD9D207FA73118FDC","879F2E102B41430955A16D4CD81E26FF",
            "521E594E0D78691C590727EE6A3437D7","C35B701E3815523070F5F9A93F5D47B8",
            "CE2F26F72827123A052E445EADA22193","776CA9754476C09B1A4C015831F93B7E",
            "7350B3E6E9B441890D702AA6C9F23740","659A80265FF5DDEE069A6EAB807F34F7",
            "F56A5FEA0C02E6EAE04756F1EF253A94","6B5410D0AB411E141422685E79842B08",
            "44DAE4174C111CF27EAD8F21743A7A28","8027CA4E23AD848F822FE30515EDCADB",
            "604CC8598C6D034E54EB4F41F23C7348","F4F5D23A3A1FEC69F6BCAD451DF5C38B",
            "AAB8CCE9C481FC413431D571E2D1C0FD","00BA5DE715C41CA9A118EBA925BB58BF",
            "19526DBD8A4D23D31D383E6966217398","37D60F8A72C34723429CC71399C21866",
            "1D502A32799F364230000343C468D31F","3B370C8EAE4DD58914BEA9ECC4350E49",
            "3C6334F69FB11E26E190974BE5471396","273DF4CCB9926A7CDEEFF10461960AF8",
            "6BB676664B709FCB2423DE6B4D13234F","3699BB8685BBFF4363F41F3EDCDB0F84",
            "7241FC545FEE81F8D475D1F288D826C7","E9B51F827F91781487257E6342ACC2C0",
            "00153C659D8570881D9B797B3516D5E5","B911029FEC2A45704ACDA95A186B5F2E",
            "64C01BC1650478DC7424C37C47A2B7B6","F85B8705936786F0F2D1AE579E045C1B",
            "53D8F3F00EE7CC3A4C135F807BE02C27","7B37FAE92F88151878D3B9FBB7B20BB2",
            "6AF00381078284437B4050EB429B0FE2","C295F81405852B98E5B8D10CDD3EE5F5",
            "5D06F740E002706C83893D6D4A0E0179","D3D327F1BCF8AE3745916F3B7FE123ED",
            "2DE376CFCCDB83D92CD6E4368BF87553","BF93E7E0AFA62FBCA31F5F0D4965ECE2",
            "DFFB2703FA8CE45E493FE6777ED23336","26B9D6CFEBB7EB68129C5A79D6A6E375",
            "B5C6480A235C1B4319C45DAAC53B8355","ADE68131046F5AEBE695B0B6AFD4436E",
            "F2B5078B96455EFC1D13EEDA709794D5","194E0E12969B15F21C412D52AFC4CAFD",
            "BC4DFC8D0999ECB484B911C3310CBF9F","29F7892F925F54AD6C5773D38B00DA8D",
            "F7F8DFC87DFF88E3DE024F3692CE365A","87FD3FA802AE7AC4E9CE163CD39140A7",
            "75C84184BCDEFC623C26B0B9C8B17E84","A15ADCB4FCB4EA6754B3506EE0696300",
            "070EEC30769D0F608517D8B7B0541DE2","1D53C0A0F1FA7261C4DEE2BBCD7FC9EF",
            "443DF2B08C0261FAD7D8DAE3B03D9204","C744183C02E55528FB4FA0A526407627",
            "68F67C7EB6E3534D5B7DFED3BEE8AB77","7430C78F64446230D611EBF652A96E66",
            "19F96928C701774E9B45A74CAE065D9B","89EBD83B448A8D0EA3E81A4BB1E7D606",
            "88B637C1432E7BD98C12EBB6594E231F","CF8D4405204EC56F4ABFF8C62621966C",
            "4C3B549DD639AE9B3D974766EBE94979","AFA2F20F385C753FFA73A14898D8746E",
            "4B98C6C916316B77864E239EE7058709","ACC7E10AB9891B4B4C2E87465D98A069",
            "93114FE1E7CC040976F7AD9338609D20","988F2A8986B60C6B0B87E87FFACC09BC",
            "28820AAF21DEFF23E6DE82D4A1269B47","E817D2C34A13A257BBD8011BDAEA5235",
            "8F2D5A484CDCACD2B81043169AD2FBAA","34C2E2EFA415EAE28882FB677EAF72E2",
            "375FEDB11A3AF34AE6ADB8E10B9EBBDA","8EF5256BC0A40420626F8C3EC3CD4B61",
            "B3FEE500F8EEABB6E4E1ABFE83E44201","825546820DE679056D1FA9F299A28965",
            "EAA9C693A75E738C3C4501DF2EF8F140","E5B0C107EB13D1D234F325CCF7DABA8E",
            "34399FBEC2F0C72BEFFB52878228DDE3","2DDDEC89EE7C5503F54F717BD5099347",
            "9DDBB3C62BFBFBB12966385142112F23","1EB2338EA3127C00DF30EED58DF1223B",
            "D1BFC4E312FE081D504E8906B2D988B8","37CF7BE8EC41A870FD68DF16F639E309",
            "1620CB491DC50C8CD626AA6B034EBCE0","1476B572680D72FE5E8B7DC0ACDC678B",
            "DC9689CB1C71918D26B9F4E74CA1CC3D","78B9FA1D3C3DC9A8BA9F955ACC30E220",
            "A8C7874AC035BA8B1D3BFD3F44F208B3","645663F4CDAA82DA52B283705FE6F2AC",
            "4844DEC7EB55596E768BD9B65556C472","AEAEA824FCFC2B00EC433F4FED6CA696",
            "009E5253AE8DD50917F3A9D4243CC414","D7AE599B7289246C77593EBF70BB32F6",
            "AF8D9B080BD1C6C074CD01581BC18493","1385DAF5BEA3BCAF5A6DB35F9967673B",
            "662960DE5FFF59E1E3228254EF7F40F2","D00C39B26CE5A1C967B760C5F6E85A66"
        };
        /// <summary>
        /// Second lookup table checked alongside dayMD5 at each index; a half that equals entry i
        /// here also decodes to i, so the order and the count of 256 entries matter in the same
        /// way.
        /// </summary>
        public static string[] dayMD5ASCII = new string[] {
            "CFCD208495D565EF66E7DFF9F98764DA","C4CA4238A0B923820DCC509A6F75849B",
            "C81E728D9D4C2F636F067F89CC14862C","ECCBC87E4B5CE2FE28308FD9F2A7BAF3",
            "A87FF679A2F3E71D9181A67B7542122C","E4DA3B7FBBCE2345D7772B0674A318D5",
            "1679091C5A880FAF6FB5E6087EB1B2DC","8F14E45FCEEA167A5A36DEDD4BEA2543",
            "C9F0F895FB98AB9159F51FD0297E236D","45C48CCE2E2D7FBDEA1AFC51C7C6AD26",
            "7FC56270E7A70FA81A5935B72EACBE29","9D5ED678FE57BCCA610140957AFAB571",
            "0D61F8370CAD1D412F80B84D143E1257","F623E75AF30E62BBD73D6DF5B50BB7B5",
            "3A3EA00CFC35332CEDF6E5E9A32E94DA","800618943025315F869E4E1F09471012",
            "D3D9446802A44259755D38E6D163E820","6512BD43D9CAA6E02C990B0A82652DCA",
            "C20AD4D76FE97759AA27A0C99BFF6710","C51CE410C124A10E0DB5E4B97FC2AF39",
            "AAB3238922BCC25A6F606EB525FFDC56","9BF31C7FF062936A96D3C8BD1F8F2FF3",
            "C74D97B01EAE257E44AA9D5BADE97BAF","70EFDF2EC9B086079795C442636B55FB",
            "6F4922F45568161A8CDF4AD2299F6D23","1F0E3DAD99908345F7439F8FFABDFFC4",
            "0723DFD10075AEE37A1804A728349DC3","AEAF67915B97D360E4D26F0659DD9B2A",
            "C1BF41D82ADC8C5D53CCE0EDE0C16BBC","F149C23CF5B13E619E76D9F013CA0D5E",
            "7EA03AD2C1F68EA6C27D944BCBC298C5","37DDD4ECF4665FBB55FC6337B18FE9BA",
            "98F13708210194C475687BE6106A3B84","3C59DC048E8850243BE8079A5C74D079",
            "B6D767D2F8ED5D21A44B0E5886680CB9","37693CFC748049E45D87B8C7D8B9AACD",
            "1FF1DE774005F8DA13F42943881C655F","8E296A067A37563370DED05F5A3BF3EC",
            "4E732CED3463D06DE0CA9A15B6153677","02E74F10E0327AD868D138F2B4FDD6F0",
            "33E75FF09DD601BBE69F351039152189","6EA9AB1BAA0EFB9E19094440C317E21B",
            "5F5468D54F2B86E7E60FAC196581D7D0","49BA7582631E47241F284A64B40E5A06",
            "4754DB5769C907992EF049F3E46AB107","8C94134F25EFE7680F9743B2774E8E1F",
            "16199EAFA73075914B702050F9CFD9BE","29075B1D8B290BD87D502BD52E21ADFA",
            "34173CB38F07F89DDBEBC2AC9128303F","C16A5320FA475530D9583C34FD356EF5",
            "6364D3F0F495B6AB9DCF8D3B5C6E0B01","182BE0C5CDCD5072BB1864CDEE4D3D6E",
            "E369853DF766FA44E1ED0FF613F563BD","1C383CD30B7C298AB50293ADFECB7B18",
            "19CA14E7EA6328A42E0EB13D585E4C22","A5BFC9E07964F8DDDEB95FC584CD965D",
            "A5771BCE93E200C36F7CD9DFD0E5DEAA","D67D8AB4F4C10BF22AA353E27879133C",
            "657DAE0913EE12BE6FB2A6F687AAE1C7","2012F540E3B76B560CF92FEFD04E14FE",
            "853BC55C1041F24B9392069331E65336","76AA96369ABBBA52E621BFA83DA8E64F",
            "8D2B901035FBD2DF68A3B02940FF5196","A6961233E8A4A65AD691724F06C2155A",
            "D645920E395FEDAD7BBBED0ECA3FE2E0","3416A75F4CEA9109507CACD8E2F2AEFC",
            "A1D0C6E83F027327D8461063F4AC58A6","17E62166FC8586DFA4D1BC0E1742C08B",
            "F7177163C833DFF4B38FC8D2872F1EC6","6C8349CC7260AE62E3B1396831A8398F",
            "D9D4F495E875A2E075A1A4A6E1B9770F","67C6A1E7CE56D3D6FA748AB6D9AF3FD7",
            "642E92EFB79421734881B53E1E1B18B6","F457C545A9DED88F18ECEE47145A72C0",
            "5080D668A7C993C2D96915F3AEC85904","189888BE7B940BEFD5D3ACECB01C5F33",
            "6EFCD0D9B7E0E2124F2C115A1007B2B6","4129F7DC32AF592F715660A560FC69EB",
            "DA94A07A667737610F46DC0A7D2187B3","8BF87A44B32AF0E273588F13FF8B07A9",
            "C0C7C76D30BD3DCAEFC96F40275BDC0A","2838023A778DFAECDC212708F721B788",
            "9A1158154DFA42CADDBD0694A4E9BDC8","D82C8D1619AD8176D665453CFB2E55F0",
            "A684ECEEE76FC522773286A895BC8436","B53B3A3D6AB90CE0268229151C9BDE11",
            "9F61408E3AFB633E50CDF1B20DE6F466","72B32A1F754BA1C09B3695E0CB6CDE7F",
            "66F041E16A60928B05A7E228A89C3799","093F65E080A295F8076B1C5722A46AA2",
            "4DD8E57BBA533AC70E32F1B72E65943C","E92BF6715F1B126AD833B61FB8C207F7",
            "16BD4C57B370DCEE7D055AA01C9EF52A","5F3E1609A4957C8ABCC6386F3A366118",
            "0E72652511B35E0E4B80ACEE484CCD7B","569B3CED3555BFAE63CADB6558A6FCBE",
            "072B030BA126B2F4B2374F342BE9ED44","7F39F8317FBDB1988EF4C628EBA02591",
            "44F683A84163B3523AFE57C2E008BC8C","03AFDBD66E7929B125F8597834FA83A4",
            "EA5D2F1C4608232E07D3AA3D998E5135","FC490CA45C00B1249BBE3554A4FDF6FB",
            "3295C76ACBF4CAAED33C36B1B5FC2CB1","735B90B4568125ED6C3F678819B6E058",
            "A3F390D88E4C41F2747BFA2F1B5F87DB","14BFA6BB14875E45BBA028A21ED38046",
            "D0B1BFD50DD40176F497A2915A6E579B","5249C8B23024CE9BA94286784E6B2C6C",
            "63161CE75141FA3603A231B1C8B9CD75","668162EABC8BBE6F3276520D56C0EF53",
            "EB56DAA50D41428BAF0100D40253F481","18239C93814F8261B1CB867DB937F016",
            "7CBBC409EC990F19C78C75BD1E06F215","E2C420D928D4BF8CE0FF2EC19B371514",
            "32BB90E8976AAB5298D5DA10FE66F21D","D2DDEA18F00665CE8623E36BD4E3C7C5",
            "AD61AB143223EFBC24C7D2583BE69251","D09BF41544A3365A46C9077EBB5E35C3",
            "FBD7939D674997CDB4692D34DE8633C4","28DD2C7955CE926456240B2FF0100BDE",
            "35F4A8D465E6E1EDC05F3D8AB658C551","D1FE173D08E959397ADF34B1D77E88D7",
            "142BA1EE3860CAECC3F86D7A03B5B175","50A3EDB92C326BE64E1F2CCD2553ACA8",
            "24ECF06EC942B549FBD0FA58C7E1FCA2","0E34FF00BB680EBB0B265C22034C7813",
            "AD9A4F7AA2EBD21BB37E4E1B9E0EEB30","E0FB29C277351BDED7C7591A7A7E669F",
            "F033AB37C30201F73F142449D037028D","43EC517D68B6EDD3015B3EDC9A11367B",
            "9778D5D219C5080B9A6A17BEF029331C","FE9FC289C3FF0AF142B6D3BEAD98A923",
            "68D30A9594728BC39AA24BE94B319D21","3EF815416F775098FE977004015C6193",
            "93DB85ED909C13838FF95CCFA94CEBD9","C7E1249FFC03EB9DED908C236BD1996D",
            "2A38A4A9316C49E5A833517C45D31070","7647966B7343C29048673252E490F736",
            "AEF4533582E3B78F1BC369AAF4AE62BA","86080053E90CDCCE92DD3AA8E278B99B",
            "3A50C1151E7E4F1DE5A6ECF60FEB6B9C","3AB9AECC89FDB028B86CA4920E649757",
            "8F73EE2F2B633157FFE9FDA8996A1881","0D3E5B918179D8874AE3FAC476679BCB",
            "8613985EC49EB8F757AE6439E879BB2A","54229ABFCFA5649E7003B83DD4755294",
            "92CC227532D17E56E07902B254DFAD10","98DCE83DA57B0395E163467C9DAE521B",
            "F4B9EC30AD9F68F89B29639786CB62EF","812B4BA287F5EE0BC9D43BBF5BBE87FB",
            "26657D5FF9020D2ABEFE558796B99584","E2EF524FBF3D9FE611D5A8E90FEFDC9C",
            "ED3D2C21991E3BEF5E069713AF9FA6CA","AC627AB1CCBDB62EC96E702F07F6425B",
            "F7FE8D6691032D17BEAFACA9BD123442","46EC4FDBA3028FCC74CC2C5B6118152F",
            "2B14A28D1D4712BA9B47D803448A9AC1","A24745E4F240AB47181933A6F683B1C1",
            "D82BB552DAF83BAEF404979A73F52312","A248F21166D1E20B416505A6C3A30EF2",
            "D88C146DFAFDEA37A837778A92415BC2","27F237E6B7F96587B6202FF3607AD88A",
            "C6BDF6F65F3845DA9085E9AE5790B494","6593D7B12FD418CDB35BBF438DE72F66",
            "0C2F3ADF2A48BAB3ADB470F4DA57F3D0","C6F2F93133905F75DA4B02CCC19AB66A",
            "0B3D5609EE81E50809B7351E848E4698","BE523BDCC111D8113EB54F747D89D4D7",
            "FD301D675BE7B677BA979A430A80C010","8650E375EE80B2277A84FC9B85375E36",
            "3B98E2DFFC6CB06A89DCB0D5C60A0206","B86FC6B051F63D73DE262D4C34E3A0A9",
            "4144E097D2FA7A491CEC2A7A4322F2BC","E182EBBC166D73366E7986813A7FC5F1",
            "EA8A1A99F6C94C275A58DCD78F418C1F","06FA567B72D78B7E3EA746973FBBD1D5",
            "4C769C2C9989ABB9FA024AB9930270E5","C9512565EF6194CA664DC41EC0DE7A53",
            "BBD97B00C539801E32317AB550867EC4","0C4ECD7B59EBC5B9F47974CB9845FD02",
            "D5D4CC7B09D1843517ACC9361F8F665E","2A1AB298EDF0162A3305E599B47CBEEE",
            "68B1F1CC15D8987EAFE633C9488BDC05","D8498108DD603522047564A8DA7BE94C",
            "C897976B22B91E2937555ADB85D779FC","18FC90BE5B8124AF983421D29BFC4352",
            "5FC810CF62601DF84B7923B9964C53E6","9D3D9048DB16A7EEE539E93E3618CBE7",
            "F85B7B377112C272BC87F3E73F10508D","87A47565BE4714701A8BC2354CBAEA36",
            "D3DCF429C679F9AF82EB9A3B31C4DF44","7B8D2F92148F52CAD46E331936922E80",
            "9C5959E6F08F10D0EDBADF5BE1F33C53","1A2DDC2DB4693CFD16D534CDE5572CC1",
            "F1A543F5A2C5D49BC5DDE298FCF716E4","3ABE124ECC82BF2C2E22E6058F38C50C",
            "B713E6323A68D3DDABF4855826C50148","FEA813D4DDBA3C46CF8B8E664B92CDAA",
            "7E8B9F5CAB4A8FE24FAD9FE4B7452702","517D42F048D2DD422533522C796AAF37",
            "727999D580F3708378E3D903DDFA246D","EF59A1297DDFD2F632A8B17D124FB366",
            "3E8D115EB4B32B9E9479F387DBE14EE1","834CB54B61BBED9D4296C995E4C5D8B2",
            "AA53CA0B650DFD85C4F59FA156F7A2CC","4170ACD6AF571E8D0D59FDAD999CC605",
            "7A86131338BF955E0A56311F264AA6AA","758951CAC5E62129E654698C8CA0333B",
            "0E3E06C992D1EAD056A6861BB46B28A8","4A4079E06EB2F7BA7A12821C7C58A3F6",
            "C4D62B6DCCA08E5CAF06C01889282859","A3DEB6E481689F1D3303CAECB8A6C401",
            "2521DC256A4368DA87585C936B451DD7","EA8EA3BFAA27CF4C2F61470447C87EEA",
            "E06AE0FA0B466D7A0D9696A11FC3246A","94F5A64E61BA849A9213F6B6F62B151D",
            "B1522194D726A396729C3148C2B3A0BD","ADB7BF1CFF0C81595DE38F51CD60C62C",
            "03895F91B58717B678DD94BD941D7A72","0A5A4D7386065C6C6AC19C303768C7E1",
            "CF75E54791DD1F49F918345FDFE2430B","350BFCB1E3CFB28DDFF48CE525D4F139",
            "3A52F3C22ED6FCDE5BF696A6C02C9E73","B98F83032F6E8CA0C8F5A38BCA1E3D75",
            "0E51A87EC173DD9534A056A403C85881","48ED5D2DB39237D7AE5E829B17581629",
            "560FCE20ABEF5CD3F8E4D13C94669A46","B29BCBB0F188E0093434A5F213285F46",
            "2157D56D6AFF208AE90C869526290656","F9F2D672039ED5D04839B769AD71E1B0",
            "247116319466C7BE96C6AC3AB87984CB","4B110604865B013DD13D9CE3F66046F2",
            "B1A82C958451A0A4F0F7373DAD43CA67","87F3796BF2661557BF3CCE69FF5A904B",
            "96140E1425E9AE5A3DCE3927751527D0","345E675F845309645D417F3544D9FA5A",
            "3FD6B696867D70225DEDA7868308679B","4E67AF4D9F8CED24CC2FEEAD828EFBF6",
            "A57B8491D1D8FC1014DD54BCF83B130A","2C9B682412689D6723E3B31653B5774C",
            "EE0C8BD6520D8FB37A28C61189D0E821","E1DFFC8709F31A4987C8A88334107E89",
            "FE5C3684DCE76CDD9F7F42430868AA74","4B6BF4B531770872D4328CE69BEF5627",
            "E7E0E72401A9F2718ED0F39F2861D702","37F438DF6A6D5BA4C17EF8CA58562F00",
            "1FAF42F2823F184EB2C9F0DFFE5D73F2","47489EB597B7DB34CAA24B1FC78FC839",
            "4787509AD9F9D747A81A30E9DDE3D4A7","892A245E287C163080B23DB737D3C4C9",
            "CEAAF344427537CA0D8F1DBD83DCB44B","30781F1FC2F9342CEB1AD2F6F35A51DB",
            "6B8F0029CE30F9B4D5FE0DEF33875511","A8FA6B553B655657F943CB8FD85859D1",
            "6515F66056B8CBCAA61CA9E02EFB3698","1FD406685CBDEE605D0A7BEBED56FDB0"
        };

        public static string dirtyPageHead =
            "jz4KJu38fSwMyeHIsdROv7NpBciAnV91xomDg60tUThCFZ5LEG2WqYbPXraQlkzLmopbyu9PiG5AQKfH2gSk8F7cM3Ddr0eahCBjI1EYORXTqxlVUN4wWvZJt6sn53QqD1bIMYsvUrkcHLZy7mTJz9Ah6GEoOenRjWF2VgauKP8d4XpNiSw0BxtCflZwcyuNeR3PgLX1ifxWMFA5jOsCG2z0dH4YQUkvJD8bl7hTn6VEKBmStaqroIp9QcRD8mapyP3lOi1GCv5MBJ2NnHr4qfzubSL9wAItXjYhkEVKgo7s0TeZW6UdFxiyrMm98de6ONloAqhxZEjgKGuDTXvsIVcLzw4b5C1kn3QHYU0tSpfW72RaBFPJ";

        public static string dirtyPageTail =
            "Lp1IfijdRtuO7oTzNkZnhKlq2BJgeC86DP4w90FUQVsXSrbWHaAG3mYxvc5yMESqMRXd743fLQel8nh6Ct2E9TIxGO1icU0PmHa5koFybzAuNrvpKVDZBwJjsWgYYnk7TwzuCqd42AQhx9c0HBg5PD8aM1XpIORjfroEFmNlsbtJW3VKGvLZSy6ieUplU17Ru8TYHEaqmQkD0yzoN2AJLsvWt9cndGPxeXgV6K3MBbZCf5hwiI4OrjFSFCePLgHGxp47rSljRtsYiWXa95OTqydmZN8UB6cIVo03DzMEw1fAv2QnJubKkhhdinlvHzOc3NWrpQFfq2EGwK6YbBXgkaoLUVDTJ09IRme4jSP7ZuxM15yA8stC7KJsGR5xUiBkO8vdQmCraSPzlXInTEFY2pghbecwuMHZ6tD91oqf4jA0V3LWNy0lPX2CYKk4ujRmtaoZp7Wev8E6cDUJ93iHxyf5dAMOIVBnhQrzGTFLg1qsSbNwGTIQEdMC6BOgKqXimxns2RcWNljtHSrUy5FL8AVw3oY10D4ehb7pZufaJvk9zPSr28koNWzwusXBDRiJ5OFTmag6lG0VbyHcj4AeLCZ73fYdq9xnMPKEIhU1tpQv";

    }
}
