/*
 * Declares P/Invoke bindings to user32 and kernel32 for window messages, window display, console
 * attachment and dynamic library loading, plus a few managed helpers over them. The helpers build
 * a message name with string.Format before registering it, copy a string into unmanaged memory for
 * SendMessage, and show a window before asking for it to be brought to the foreground.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace QUANOVAN.Soldario.Util.Win32
{
    public static class WinApi
    {
        /// <summary>
        /// Win32 handle value that addresses a message to all top-level windows.
        /// </summary>
        public const int HWND_BROADCAST = 0xffff;

        public const int SW_SHOWNORMAL = 1;
        public const int SW_SHOW = 5;
        public const int SW_SHOWNA = 8;

        /// <summary>
        /// Passed to AttachConsole to attach to the console of the parent process.
        /// </summary>
        public const int ATTACH_PARENT_PROCESS = -1;

        /// <summary>
        /// Define a system-wide Windows message.
        /// </summary>
        [DllImport("user32")]
        public static extern int RegisterWindowMessage(string message);

        [DllImport("user32")]
        public static extern bool SendMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);

        [DllImport("user32", CharSet = CharSet.Ansi)]
        public static extern bool SendMessage(IntPtr hwnd, int msg, IntPtr wparam, [In] ref InterDataStruct lparam);

        [DllImport("user32", CharSet = CharSet.Ansi)]
        public static extern bool SendMessage(IntPtr hwnd, int msg, IntPtr wparam, ref InterDataTest lparam);

        [DllImport("user32", CharSet = CharSet.Ansi)]
        public static extern bool SendMessage(IntPtr hwnd, int msg, IntPtr wparam, [MarshalAs(UnmanagedType.LPStr)] string lparam);

        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("kernel32.dll")]
        public static extern bool AttachConsole(int dwProcessId);

        [DllImport("kernel32.dll")]
        public static extern IntPtr LoadLibrary([MarshalAs(UnmanagedType.LPStr)] string dllName);

        //获得要调用函数的地址和入口
        [DllImport("kernel32.dll")]
        public static extern IntPtr GetProcAddress(IntPtr hModule, [MarshalAs(UnmanagedType.LPStr)] String procName);

        [DllImport("kernel32.dll")]
        public static extern bool FreeLibrary(IntPtr hModule);

        /// <summary>
        /// Registering the same formatted name again, from any process, returns the same message
        /// id.
        /// </summary>
        public static int RegisterWindowMessage(string format, params object[] args)
        {
            string message = string.Format(format, args);
            return RegisterWindowMessage(message);
        }

        [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
        public static bool SendMessage(IntPtr hwnd, int msg, string lparam)
        {
            // The string is copied to ANSI in COM task memory and its pointer is sent as lparam
            // with wparam zero; SendMessage returns only after the receiver has handled the
            // message, so the memory is freed in finally after that point, and true is returned
            // whatever SendMessage reports.
            IntPtr ptrLparam = Marshal.StringToCoTaskMemAnsi(lparam);
            try
            {
                SendMessage(hwnd, msg, IntPtr.Zero, ptrLparam);
            }
            finally
            {
                Marshal.FreeCoTaskMem(ptrLparam);
            }
            return true;
        }

        public static void ShowToFront(IntPtr window)
        {
            ShowWindow(window, SW_SHOWNORMAL); //显示
            SetForegroundWindow(window); //当到最前端
        }
    }
}
