using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Input;

namespace BradeZo.Page.KeyHandler
{
    /// <summary>
    /// A key seen by the keyboard hook. A listener that acts on it sets Handler, so the listeners
    /// after it leave the key alone; the key itself still reaches the focused window.
    /// </summary>
    public class KeyPressedArgs : EventArgs
    {
        public KeyPressedArgs(Key key)
        {
            KeyPressed = key;
        }

        public Key KeyPressed { get; private set; }

        public bool Handler { get; set; } = false;
    }

    /// <summary>
    /// A system-wide low-level keyboard hook (WH_KEYBOARD_LL): raises OnKeyPressed for every key
    /// going down while hooked.
    /// </summary>
    public class LowLevelKeyboardListener
    {
        private const int WH_KEYBOARD_LL = 13;
        private const int WM_KEYDOWN = 0x0100;
        private const int WM_SYSKEYDOWN = 0x0104;

        private delegate IntPtr LowLevelKeyboardProc(int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr SetWindowsHookEx(int idHook, LowLevelKeyboardProc lpfn, IntPtr hMod, uint dwThreadId);

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool UnhookWindowsHookEx(IntPtr hhk);

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr GetModuleHandle(string lpModuleName);

        public event EventHandler<KeyPressedArgs> OnKeyPressed;

        // Kept in a field so the delegate handed to the system is not collected while hooked.
        private readonly LowLevelKeyboardProc proc;
        private IntPtr hookId = IntPtr.Zero;

        public LowLevelKeyboardListener()
        {
            proc = HookCallback;
        }

        public void HookKeyboard()
        {
            if (hookId != IntPtr.Zero)
                return;
            using (Process curProcess = Process.GetCurrentProcess())
            using (ProcessModule curModule = curProcess.MainModule)
            {
                hookId = SetWindowsHookEx(WH_KEYBOARD_LL, proc, GetModuleHandle(curModule.ModuleName), 0);
            }
        }

        public void UnHookKeyboard()
        {
            if (hookId == IntPtr.Zero)
                return;
            UnhookWindowsHookEx(hookId);
            hookId = IntPtr.Zero;
        }

        private IntPtr HookCallback(int nCode, IntPtr wParam, IntPtr lParam)
        {
            if (nCode >= 0 && (wParam == (IntPtr)WM_KEYDOWN || wParam == (IntPtr)WM_SYSKEYDOWN))
            {
                // The first field of KBDLLHOOKSTRUCT is the virtual-key code.
                int vkCode = Marshal.ReadInt32(lParam);
                KeyPressedArgs args = new KeyPressedArgs(KeyInterop.KeyFromVirtualKey(vkCode));
                OnKeyPressed?.Invoke(this, args);
            }
            return CallNextHookEx(hookId, nCode, wParam, lParam);
        }
    }
}
