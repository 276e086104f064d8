using System.Runtime.InteropServices;

namespace BradeZo.Modules.FrpClient
{
    /// <summary>
    /// ini文件读写
    /// </summary>
    public static class IniFileHelper
    {
        public class IniFile
        {
            [DllImport("kernel32", CharSet = CharSet.Unicode)]
            static extern bool WritePrivateProfileString(string section, string key, string value, string filePath);

            public string FilePath { get; }

            public IniFile(string filePath)
            {
                FilePath = filePath;
            }

            public void WriteValue(string section, string key, string value)
            {
                // Windows creates the file and the section when they are absent, and replaces a
                // key that already exists.
                WritePrivateProfileString(section, key, value, FilePath);
            }
        }
    }
}
