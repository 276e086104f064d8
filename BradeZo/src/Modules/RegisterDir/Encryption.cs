/*
 * Builds a 24-character machine code from the processor ID and the C: drive's volume serial, read
 * through CIM/WMI queries. It also hashes text with MD5 and stretches the hash with repeated byte
 * scrambling. Numbers are encoded into byte arrays by using ten distinct random bytes as a digit
 * table. GetRNum depends on the shared static arrays: it fills intCode through SetIntCode before
 * it reads from it. MD5_SecurityEx places the encoded form of the static sum between the hash
 * stages of its output.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace BradeZo.Modules.RegisterDir
{
    internal class Encryption
    {
       
       
        /// <summary>
        /// Indexed by a character code up to 126, so any ASCII character from the machine string
        /// can be looked up.
        /// </summary>
        public static int[] intCode = new int[127];
        /// <summary>
        /// Positions 1 to 24 hold the machine-string characters, and index 0 is left unused.
        /// </summary>
        public static char[] charCode = new char[25];
        /// <summary>
        /// Uses the same 1-based indexing as charCode, with one adjusted code per character.
        /// </summary>
        public static int[] intNumber = new int[25];
        /// <summary>
        /// MD5_SecurityEx encodes this value into its output, so changing it changes every hash
        /// string produced afterwards.
        /// </summary>
        public  static int sum = 0;

        /// <summary>
        /// Scans every logical disk and keeps the serial of the one whose DeviceID is "C:". Returns
        /// an empty string if no such disk is reported.
        /// </summary>
        public static string GetDiskVolumeSerialNumber()
        {
            string diskSerialNum = "";
            string scope = @"root\cimv2";
            string query = @"SELECT * FROM Win32_LogicalDisk";
            Microsoft.Management.Infrastructure.CimSession session = Microsoft.Management.Infrastructure.CimSession.Create(null);
            var info = session.QueryInstances(scope, "WQL", query);
            string flag = string.Empty;
           
            foreach (var m in info)
            {
              
                if (m.CimInstanceProperties["DeviceID"].Value.ToString() == "C:")
                {
                    diskSerialNum = m.CimInstanceProperties["VolumeSerialNumber"].Value.ToString();
              
                }
            }
            return diskSerialNum;  
        }
        /// <summary>
        /// If several processors are reported, the last one's ID is kept. Any failure is swallowed
        /// and yields an empty string.
        /// </summary>
        public static string GetCpu()
        {
            string cpuId = "";
            try
            {
                string scope = @"root\cimv2";
                string query = @"SELECT * FROM Win32_Processor";
                Microsoft.Management.Infrastructure.CimSession session = Microsoft.Management.Infrastructure.CimSession.Create(null);
                var info = session.QueryInstances(scope, "WQL", query);
                string flag = string.Empty;
                foreach (var m in info)
                {
                    cpuId = m.CimInstanceProperties["ProcessorId"].Value.ToString();
                }
            }
            catch
            {
            }
            return cpuId;
        }
   
        /// <summary>
        /// Strings shorter than 24 are doubled until they reach at least 24. The loop bound is
        /// recomputed from the growing length on each pass. For example, a length of 10 doubles to
        /// 20, then to 40, and the loop stops because 24/40+1 is 1.
        /// </summary>
        public static string GetMNum()
        {
                string mnum = GetCpu()+ GetDiskVolumeSerialNumber();
                if (mnum.Length < 24 && mnum.Length>0)
                {
                    for (int i = 0; i < 24 / mnum.Length + 1;i++ )
                    {
                        mnum += mnum;
                    }
                }
                string rnum = mnum.Substring(0, 24);

                return rnum;
        }
        /// <summary>
        /// Maps each character code to its remainder mod 9, which GetRNum adds as a small shift.
        /// Index 0 is never set by this loop.
        /// </summary>
        public static void SetIntCode()
        {
           for (int i = 1; i < intCode.Length;i++ )
            {
                intCode[i] = i % 9;
            }
                             
        }

        /// <summary>
        /// Each machine character is shifted by its own code mod 9. A result outside digits and
        /// letters is pulled back by 9, or by 10 when above 'z'. Examples: 'A' (65) plus 2 gives
        /// 'C'. '9' (57) plus 3 gives 60, which becomes 51, '3'. 'z' (122) plus 5 gives 127, which
        /// becomes 117, 'u'.
        /// </summary>
        public static string GetRNum()
        {
            SetIntCode();
            string mnum = GetMNum();
           
            //计算
            for (int i = 1; i < charCode.Length; i++)
            {
               charCode[i] = Convert.ToChar(mnum.Substring(i-1,1));
            }
            for (int i = 1; i < intNumber.Length; i++)
            {
                intNumber[i] = Convert.ToInt32(charCode[i]) + intCode[Convert.ToInt32(charCode[i])];
            }
            string strNum = "";
            for (int i = 1; i < intNumber.Length; i++)
            {            
                 if((intNumber[i]>=48 && intNumber[i]<=57) || (intNumber[i]>=65 && intNumber[i]<=90) || (intNumber[i]>=97 && intNumber[i]<=122))
                 {
                     strNum += Convert.ToChar(intNumber[i]).ToString();
                 }
                 else
                 {
                     if(intNumber[i]>122)
                     {
                         strNum += Convert.ToChar(intNumber[i]-10).ToString();
                     }
                     else 
                     {
                         strNum += Convert.ToChar(intNumber[i] - 9).ToString();
                     }
                 }

            }
           
            return strNum;
        }

        /// <summary>
        /// Writes each byte as two uppercase hex digits, so the string is twice the array length.
        /// </summary>
        public static string Byte2StringX16(byte[] data)
        {
            string str = "";
            for (int i = 0; i < data.Length;i++ )
            {
                str += data[i].ToString("X2");
            }
            return str;
        }

        /// <summary>
        /// Reports whether the text parses as base-16, which is used here on single characters.
        /// </summary>
        public static bool isX16Number(string data)
        {
            try
            {
                Convert.ToInt32(data,16);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Reads hex digits in pairs, high nibble first, and a trailing odd character is ignored.
        /// On a non-hex character it shows a message and stops, so bytes from that pair onward stay
        /// 0.
        /// </summary>
        public static byte[] X16String2Byte(string data)
        {
            byte[] x16data = new byte[data.Length / 2];
            byte sum = 0;
            string x1IsNum;
            string x2IsNum;
            byte x1 = 0;
            byte x2 = 0;
            for (int i = 0; i + 1 < data.Length; i += 2)
            {
                x1IsNum = data[i].ToString();
                x2IsNum = data[i + 1].ToString();
                if (!isX16Number(x1IsNum))
                {
                    MessageBox.Show("解析错误！");
                    break;
                }
                if (!isX16Number(x2IsNum))
                {
                    MessageBox.Show("解析错误！");
                    break;
                }

                x1 = Convert.ToByte(x1IsNum, 16);
                x2 = Convert.ToByte(x2IsNum, 16);            
                sum = (byte)(x1 * 16 + x2);
                x16data[i / 2] = sum;
            }        
            return x16data;
        }

        /// <summary>
        /// Hashes the UTF-16 little-endian bytes of the text and returns 32 uppercase hex
        /// characters.
        /// </summary>
        public static string MD5_Security(string text)
        {
            MD5CryptoServiceProvider md5Hasher = new MD5CryptoServiceProvider();
            byte[] hashedDataBytes;
            byte[] plainTextBytes = Encoding.Unicode.GetBytes(text);
            hashedDataBytes = md5Hasher.ComputeHash(plainTextBytes);
            string x16str = Byte2StringX16(hashedDataBytes);
            return x16str;
        }
        /// <summary>
        /// Characters outside ASCII are replaced by the encoder before hashing, so they do not hash
        /// the same way as in MD5_Security.
        /// </summary>
        public static string MD5_Security_ASCII(string text)
        {
            MD5CryptoServiceProvider md5Hasher = new MD5CryptoServiceProvider();
            byte[] hashedDataBytes;
            byte[] plainTextBytes = Encoding.ASCII.GetBytes(text);
            hashedDataBytes = md5Hasher.ComputeHash(plainTextBytes);
            string x16str = Byte2StringX16(hashedDataBytes);
            return x16str;
        }
        /// <summary>
        /// Halves each byte and adds its position, wrapping on the byte cast. For example, 200 at
        /// index 0 gives 100, and 255 at index 15 gives 142.
        /// </summary>
        public static byte[] byteSecurity(byte[] data)
        {
            byte[] outByte = new byte[data.Length];
            for (int i = 0; i < data.Length;i++ )
            {
                outByte[i] = (byte)(data[i] / 2 + i);
            }
            return outByte;
        }



        /// <summary>
        /// Draws from 0 to 254 and rejects repeats, so the ten bytes are always distinct.
        /// NumDecryption relies on that when it looks up a byte's index.
        /// </summary>
        public static byte[] GetRandomArr()
        {
            byte[] randArr = new byte[10];
            System.Collections.ArrayList mylist = new System.Collections.ArrayList();//创建一个类对象用来储存产生的随机数
     
                int i = 0;
                while (i < 10)
                {
                    int number = RandomNumberGenerator.GetInt32(255);
                    //如果产生的数字包含在类对象ArrayList中，则为了不出现重复，不会被添加进mylist。  
                    if (!mylist.Contains((System.Object)number))
                    {
                        mylist.Add((System.Object)number);
                        i++;
                    }
                }
         
            for (int j = 0; j < 10;j++ )
            {
                randArr[j] = Convert.ToByte(mylist[j].ToString());
            }

            return randArr;
        }

       
        public static int NumGetLen(int num)
        {
            return num.ToString().Length;
        }
        /// <summary>
        /// The output starts with ten random bytes, and each decimal digit d that follows is
        /// written as the d-th of those bytes. For example, 42 with table r0 to r9 becomes r0
        /// through r9, then r4, r2.
        /// </summary>
        public static byte[] NumSecurity(int num)
        {         
            if (num > 1000000000)
            {
                return null;
            }
           int len = NumGetLen(num);

           byte[] numSecurity = new byte[10 + len];
           byte[] randNum = new byte[10];
           randNum = GetRandomArr();
           for (int i = 0; i < 10; i++)
           {
               numSecurity[i] = randNum[i];
           }
           string strnum = num.ToString();
           int Temp = 0;
           for (int i=0;i<len;i++)
           {                 
                  Temp =  Convert.ToInt32(strnum[i] - 48);
                  numSecurity[i + 10] = randNum[Temp]; 
           }
           return numSecurity; 
        }

        /// <summary>
        /// Turns each byte after the table back into the index of its first match among the first
        /// ten bytes. Then it rebuilds the number from those digits. Returns -1 if a byte is not in
        /// the table. For example, a tail of r4, r2 yields 4*10+2 = 42.
        /// </summary>
        public static int  NumDecryption(byte[] data)
        {
            int sum = 0;
            byte[] NUM = new byte[data.Length - 10];
            int flagtmp = 0;
            for (int i = 0; i < data.Length - 10; i++)
            {
                flagtmp = 1;
                for (int j = 0; j < 10; j++)
                {
                    if (data[10 + i] == data[j])
                    {
                        NUM[i] = (byte)j;
                        flagtmp = 0;
                        break;
                    }
                }
                if (flagtmp == 1)
                {
                    return -1;
                }
            }
            for (int i = 0; i < data.Length - 10; i++)
            {
                sum += NUM[i] * (int)Math.Pow(10, data.Length - 10 - i - 1);
            }
            return sum;
        }
      
    
        /// <summary>
        /// Returns 64 bytes: the MD5 hash followed by three successive byteSecurity passes, each
        /// fed the previous pass.
        /// </summary>
        public static byte[] MD5_SecurityEx1(string text)
        {
            MD5CryptoServiceProvider md5Hasher = new MD5CryptoServiceProvider();
            byte[] hashedDataBytes;
            byte[] plainTextBytes = Encoding.Unicode.GetBytes(text);
            hashedDataBytes = md5Hasher.ComputeHash(plainTextBytes);


            byte[] data1 = new byte[hashedDataBytes.Length];
            byte[] data2 = new byte[hashedDataBytes.Length];
            byte[] data3 = new byte[hashedDataBytes.Length];

            byte[] outdata = new byte[64];
            data1 = byteSecurity(hashedDataBytes);
            data2 = byteSecurity(data1);
            data3 = byteSecurity(data2);

            Array.Copy(hashedDataBytes, outdata, 16);
            Array.Copy(data1, 0, outdata, 16, 16);
            Array.Copy(data2, 0, outdata, 32, 16);
            Array.Copy(data3, 0, outdata, 48, 16);
            return outdata;
        }

        /// <summary>
        /// Interleaves the hash and its three byteSecurity passes with slices of the encoded sum.
        /// The pattern is hash, table bytes 0 and 1, pass 1, table bytes 2 and 3, pass 2, table
        /// bytes 4 to 9, pass 3, then the digit bytes. With sum at 0 that is 75 bytes, or 150 hex
        /// characters. The table is random, so repeated calls on the same text give different
        /// strings.
        /// </summary>
        public static string MD5_SecurityEx(string text)
        {
            MD5CryptoServiceProvider md5Hasher = new MD5CryptoServiceProvider();
            byte[] hashedDataBytes;
            byte[] plainTextBytes = Encoding.Unicode.GetBytes(text);
            hashedDataBytes = md5Hasher.ComputeHash(plainTextBytes);

            byte[] data1 = new byte[hashedDataBytes.Length];
            byte[] data2 = new byte[hashedDataBytes.Length];
            byte[] data3 = new byte[hashedDataBytes.Length];

            int lentmp = NumGetLen(sum);
            byte[] RnumArr = new byte[10 + lentmp];
            RnumArr = NumSecurity(sum);

            // The total length is four 16-byte hash blocks plus the encoded sum's ten table bytes
            // and one byte per digit.
            byte[] outdata = new byte[hashedDataBytes.Length+hashedDataBytes.Length+hashedDataBytes.Length+ hashedDataBytes.Length+10+lentmp];
            data1 = byteSecurity(hashedDataBytes);
            data2 = byteSecurity(data1);
            data3 = byteSecurity(data2);

            Array.Copy(hashedDataBytes, outdata, hashedDataBytes.Length);
            Array.Copy(RnumArr, 0, outdata, hashedDataBytes.Length, 2);
            Array.Copy(data1, 0, outdata, hashedDataBytes.Length + 2, hashedDataBytes.Length);
            Array.Copy(RnumArr, 2, outdata, hashedDataBytes.Length * 2 + 2, 2);
            Array.Copy(data2, 0, outdata, hashedDataBytes.Length * 2 + 2 + 2 , hashedDataBytes.Length);
            Array.Copy(RnumArr, 4, outdata, hashedDataBytes.Length * 3 + 2 + 2 , 6);
            Array.Copy(data3, 0, outdata, hashedDataBytes.Length * 3 + 2 + 2 + 6, hashedDataBytes.Length);
            Array.Copy(RnumArr, 10, outdata, hashedDataBytes.Length * 4 + 2 + 2 + 6, lentmp);
            string x16Str = "";
            x16Str += Byte2StringX16(outdata);
            return x16Str;
        }
    }
}
