/*
 * Runs the Win32 wrappers against the live Windows API. IniFile writes values to a temporary file
 * and reads them back. WinApi registers window messages, sends one, and loads a library to find
 * and call an export. RegisterWindowMessageFn mirrors that export with an ANSI string argument so
 * the found pointer can be called directly.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using QUANOVAN.Soldario.Util;
using QUANOVAN.Soldario.Util.Win32;
using Xunit;

namespace TallaNix.Tests
{
    public class UtilWin32Tests
    {
        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        delegate int RegisterWindowMessageFn([MarshalAs(UnmanagedType.LPStr)] string name);

        [Fact]
        public void IniFileWritesAndReadsBack()
        {
            // A GUID in the name keeps the file apart from other runs, and finally deletes it.
            string path = Path.Combine(Path.GetTempPath(), "util-win32-" + Guid.NewGuid().ToString("N") + ".ini");
            try
            {
                var ini = new IniFile(path);
                ini.IniWriteValue("Connection", "Server", "TMS");
                ini.IniWriteValue("Connection", "User", "оператор");
                ini.IniWriteValue("Layout", "Width", "800");
                // Writing Server again replaces the earlier value.
                ini.IniWriteValue("Connection", "Server", "TMS2");

                var again = new IniFile(path);
                Assert.Equal("TMS2", again.IniReadValue("Connection", "Server"));
                Assert.Equal("оператор", again.IniReadValue("Connection", "User"));
                Assert.Equal("800", again.IniReadValue("Layout", "Width"));
                // A missing key or a missing section reads as an empty string.
                Assert.Equal("", again.IniReadValue("Connection", "Password"));
                Assert.Equal("", again.IniReadValue("Missing", "Server"));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void WinApiMessagesAndLibraries()
        {
            int a = WinApi.RegisterWindowMessage("TallaNix.Tests.{0}", "A");
            // Registered message ids fall between 0xC000 and 0xFFFF; the format form and the plain
            // name give the same id for the same text.
            Assert.InRange(a, 0xC000, 0xFFFF);
            Assert.Equal(a, WinApi.RegisterWindowMessage("TallaNix.Tests.A"));
            Assert.NotEqual(a, WinApi.RegisterWindowMessage("TallaNix.Tests.B"));

            // No window exists here: the calls answer as for an invalid window and do not throw.
            Assert.True(WinApi.SendMessage((IntPtr)WinApi.HWND_BROADCAST, a, "text"));
            WinApi.ShowToFront(IntPtr.Zero);

            IntPtr user32 = WinApi.LoadLibrary("user32.dll");
            Assert.NotEqual(IntPtr.Zero, user32);
            IntPtr fn = WinApi.GetProcAddress(user32, "RegisterWindowMessage");
            Assert.NotEqual(IntPtr.Zero, fn);
            Assert.Equal(IntPtr.Zero, WinApi.GetProcAddress(user32, "NoSuchFunction"));
            var register = Marshal.GetDelegateForFunctionPointer<RegisterWindowMessageFn>(fn);
            // Calling the export directly returns the same id, since that name is already
            // registered.
            Assert.Equal(a, register("TallaNix.Tests.A"));
            Assert.True(WinApi.FreeLibrary(user32));
            // A library that cannot be found gives IntPtr.Zero rather than an exception.
            Assert.Equal(IntPtr.Zero, WinApi.LoadLibrary("no_such_library.dll"));
        }
    }
}
