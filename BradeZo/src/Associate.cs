/*
 * Reads, writes and removes the per-user registry entries that make Windows open .rpj and .rpjx
 * files with this program. AssociateReal writes one ProgId key with a name, icon and open command,
 * then points each extension at it. IsAssociated reads the same values back, and AssociateRemove
 * deletes both trees. On other systems each method returns false or does nothing.
 */
using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace BradeZo
{
    /// <summary>
    /// The application folder, and the association of the project files (.rpj, .rpjx) with
    /// BradeZo.exe in the current user's registry (HKCU\Software\Classes; Windows only).
    /// </summary>
    public static class Associate
    {
        private const string ProgId = "BradeZo.Project";
        private static readonly string[] Extensions = { ".rpj", ".rpjx" };

        /// <summary>The folder this program runs from, without a trailing separator.</summary>
        public static string GetApplicationDirectory()
        {
            // BaseDirectory usually ends in a separator, and trimming it keeps ExePath from
            // holding a doubled one.
            return AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/');
        }

        private static string ExePath => GetApplicationDirectory() + "\\BradeZo.exe";

        /// <summary>
        /// The shell puts the opened file's path in place of %1, and the quotes keep paths with
        /// spaces whole.
        /// </summary>
        private static string OpenCommand => $"\"{ExePath}\" \"%1\"";

        /// <summary>True when every project extension opens with this program.</summary>
        public static bool IsAssociated()
        {
            if (!OperatingSystem.IsWindows()) return false;
            using var classes = Registry.CurrentUser.OpenSubKey(@"Software\Classes");
            if (classes == null) return false;
            foreach (var ext in Extensions)
            {
                using var extKey = classes.OpenSubKey(ext);
                // A missing extension key, or one naming another ProgId, makes the whole check
                // false.
                if (extKey?.GetValue("") as string != ProgId) return false;
            }
            using var command = classes.OpenSubKey(ProgId + @"\shell\open\command");
            // The command is compared as an exact string, so if the program moves folders this is
            // false until AssociateReal runs again.
            return command?.GetValue("") as string == OpenCommand;
        }

        /// <summary>Registers the project extensions to open with this program.</summary>
        public static void AssociateReal()
        {
            if (!OperatingSystem.IsWindows()) return;
            using (var prog = Registry.CurrentUser.CreateSubKey(@"Software\Classes\" + ProgId))
            {
                prog.SetValue("", "BradeZo Project");
                using (var icon = prog.CreateSubKey("DefaultIcon")) icon.SetValue("", $"\"{ExePath}\",0");
                using (var command = prog.CreateSubKey(@"shell\open\command")) command.SetValue("", OpenCommand);
            }
            foreach (var ext in Extensions)
            {
                using var extKey = Registry.CurrentUser.CreateSubKey(@"Software\Classes\" + ext);
                extKey.SetValue("", ProgId);
            }
            // This tells Explorer that associations changed, so icons and handlers update without
            // a restart.
            SHChangeNotify(SHCNE_ASSOCCHANGED, SHCNF_IDLIST, IntPtr.Zero, IntPtr.Zero);
        }

        /// <summary>Removes the association written by AssociateReal.</summary>
        public static void AssociateRemove()
        {
            if (!OperatingSystem.IsWindows()) return;
            foreach (var ext in Extensions)
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\Classes\" + ext, false);
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Classes\" + ProgId, false);
            SHChangeNotify(SHCNE_ASSOCCHANGED, SHCNF_IDLIST, IntPtr.Zero, IntPtr.Zero);
        }

        private const int SHCNE_ASSOCCHANGED = 0x08000000;
        private const int SHCNF_IDLIST = 0;

        [DllImport("shell32.dll")]
        private static extern void SHChangeNotify(int wEventId, int uFlags, IntPtr dwItem1, IntPtr dwItem2);
    }
}
