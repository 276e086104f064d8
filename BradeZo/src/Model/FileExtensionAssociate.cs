/*
 * Wraps shell and window calls that work with file-type associations. FindExecutable and
 * RecommendedPrograms only read: the first asks the shell for the program tied to a file, the
 * second reads per-user "open with" entries from the registry. ShowOpenWithDialog creates an empty
 * temp file with the given extension and opens its Properties dialog in this process; a background
 * task finds that dialog by title, hides it, sends Alt+C to it, closes it once its Apply button is
 * enabled, deletes the temp file and then calls Finished.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;

namespace BradeZo.Model
{
    public class FileExtensionAssociate
    {
        [DllImport("shell32.dll")]
        static extern bool SHObjectProperties(IntPtr hWnd, int shopObjectType,
        [MarshalAs(UnmanagedType.LPWStr)] string pszObjectName,
        [MarshalAs(UnmanagedType.LPWStr)] string pszPropertyPage);

        private const string CLASSNANE_DIALOG = "#32770";
        private const int SHOP_FILEPATH = 2;

        [DllImport("user32.dll")]
        private static extern bool EnumWindows(EnumWindowsProc lpEnumFunc, IntPtr lParam);

        private delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

        [DllImport("kernel32.dll")]
        private static extern uint GetCurrentProcessId();

        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);

        private const int MAX_PATH = 260;

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

        [DllImport("User32.dll")]
        private static extern int SetForegroundWindow(IntPtr point);

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int cmdShow);

        [DllImport("user32.dll")]
        private static extern bool IsWindowVisible(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool IsWindowEnabled(IntPtr hWnd);


        private const int GWL_EXSTYLE = -20;
        private const int WS_EX_LAYERED = 0x00080000;
        private const int LWA_ALPHA = 2;


        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        [DllImport("user32.dll")]
        private static extern bool SetLayeredWindowAttributes(IntPtr hwnd, uint crKey, byte bAlpha, uint dwFlags);


        [DllImport("user32.dll")]
        private static extern IntPtr GetDlgItem(IntPtr hDlg, int nIDDlgItem);

        private const int ID_APPLY = 0x3021;

        private const int WM_CLOSE = 0x0010;

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, int wParam, int lParam);

        [DllImport("shell32.dll")]
        static extern int FindExecutable(string lpFile, string lpDirectory, [Out] StringBuilder lpResult);

        /// <summary>
        /// Asks the shell which program is associated with path, using a 1024-character buffer; the
        /// return code is not checked, so the result is whatever text the call left in the buffer.
        /// </summary>
        public static string FindExecutable(string path)
        {
            StringBuilder stringBuilder = new StringBuilder(1024);
            FindExecutable(path, string.Empty, stringBuilder);
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Takes the extension without its leading dot, since a dot is added here, and returns the
        /// OpenWithList entries in MRUList order followed by every value name under
        /// OpenWithProgids; when either key is absent it contributes nothing.
        /// </summary>
        public static IEnumerable<string> RecommendedPrograms(string ext)
        {
            List<string> outList = new List<string>();
            var extensionKey = @"Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts\." + ext;
            using (var openWithList = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(extensionKey + @"\OpenWithList"))
            {
                if (openWithList != null)
                {
                    var mru = (string)openWithList.GetValue("MRUList");
                    if (mru != null)
                    {
                        // Each character of MRUList is itself a value name in the same key; for
                        // MRUList "ba" the values named b and then a are read, in that order.
                        foreach (var c in (mru))
                        {
                            outList.Add(openWithList.GetValue(c.ToString()).ToString());
                        }
                    }
                }
            }

            using (var openWithProgids = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(extensionKey + @"\OpenWithProgids"))
            {
                if (openWithProgids != null)
                {
                    foreach (var valueName in openWithProgids.GetValueNames())
                        outList.Add(valueName);
                }
            }

            return outList;
        }

        [DllImport("user32.dll")]
        static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, uint dwExtraInfo);
        /// <summary>
        /// Returns right after the properties call; the dialog handling and Finished run on a
        /// thread-pool task, so Finished is invoked off the calling thread.
        /// </summary>
        public static void ShowOpenWithDialog(string extension, Action? Finished = null)
        {
            // The GUID in the temp file name gives a title fragment unlikely to match any other
            // dialog of this process.
            var fileName = Guid.NewGuid().ToString() + extension;
            var filePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), fileName);
            System.IO.File.WriteAllText(filePath, string.Empty);

            bool found = false;

            uint currentId = GetCurrentProcessId();
            Task.Run(() =>
            {
                // Polls every 50 ms until the dialog appears; if it never appears, this loop keeps
                // running.
                while (!found)
                {
                    EnumWindows((hWnd, lparam) =>
                    {
                        GetWindowThreadProcessId(hWnd, out uint pid);
                        // Only windows of this process are checked, and only those of the standard
                        // dialog class whose title contains the temp file name without its extension.
                        if (pid == currentId)
                        {
                            var className = new StringBuilder(MAX_PATH);
                            if (GetClassName(hWnd, className, className.Capacity) != 0)
                            {
                                if (className.ToString() == CLASSNANE_DIALOG)
                                {
                                    var windowText = new StringBuilder(MAX_PATH);
                                    if (GetWindowText(hWnd, windowText, windowText.Capacity) != 0)
                                    {
                                        if (windowText.ToString().Contains(System.IO.Path.GetFileNameWithoutExtension(fileName)))
                                        {
                                            // Set before the rest so the outer loop stops after
                                            // this enumeration pass; the callback still returns
                                            // true, so enumeration continues over the remaining
                                            // windows.
                                            found = true;

                                            // ShowWindow with 0 hides the window, and the call is
                                            // repeated until IsWindowVisible reports it hidden.
                                            do
                                            {
                                                ShowWindow(hWnd, 0);
                                            }
                                            while (IsWindowVisible(hWnd));

                                            // XOR flips the layered-window bit, and the alpha of 0
                                            // then makes the dialog fully transparent while it is
                                            // still driven below.
                                            SetWindowLong(hWnd, GWL_EXSTYLE, GetWindowLong(hWnd, GWL_EXSTYLE) ^ WS_EX_LAYERED);
                                            SetLayeredWindowAttributes(hWnd, 0, 0, LWA_ALPHA);

                                            // A separate task checks every 100 ms until the
                                            // control with ID_APPLY is enabled, then sends
                                            // WM_CLOSE to the dialog.
                                            Task.Run(() =>
                                            {
                                                var applyButton = GetDlgItem(hWnd, ID_APPLY);
                                                while (!IsWindowEnabled(applyButton))
                                                {
                                                    System.Threading.Thread.Sleep(100);
                                                }

                                                SendMessage(hWnd, WM_CLOSE, 0, 0);
                                            });

                                            // The dialog is brought to the foreground first
                                            // because keybd_event sends input to whichever window
                                            // has focus.
                                            SetForegroundWindow(hWnd);

                                            const int VK_LMENU = 0xA4, VK_C = 0x43;
                                            const uint KEYEVENTF_KEYUP = 2;
                                            // Presses left Alt, presses C, then releases both,
                                            // synthesising Alt+C.
                                            keybd_event(VK_LMENU, 0, 0, 0);
                                            keybd_event(VK_C, 0, 0, 0);
                                            keybd_event(VK_LMENU, 0, KEYEVENTF_KEYUP, 0);
                                            keybd_event(VK_C, 0, KEYEVENTF_KEYUP, 0);

                                            // The temp file is deleted here, without waiting for
                                            // the close task.
                                            System.IO.File.Delete(filePath);
                                        }
                                    }
                                }
                            }
                        }
                        return true;
                    }, IntPtr.Zero);
                    System.Threading.Thread.Sleep(50);
                }
                Finished?.Invoke();
            });

            // SHOP_FILEPATH tells the call that filePath names a file; passing null as the page
            // name leaves the choice of property page to the shell.
            SHObjectProperties(IntPtr.Zero, SHOP_FILEPATH, filePath, null);

            return;
        }
    }
}
