using System;
using System.Runtime.InteropServices;

namespace QUANOVAN.Soldario.TmsClient.Wraps {
  // Layouts shared with the native side: packed to 1 byte, strings are fixed ANSI fields.

  public class Win32 {
    /// <summary>
    /// 100-nanosecond intervals since 1601-01-01 UTC.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct FILETIME {
      public uint dwLowDateTime;
      public uint dwHighDateTime;
    }

    [DllImport("kernel32")]
    public static extern bool IsBadReadPtr(IntPtr lp, uint ucb);
  }

  /// <summary>
  /// Sizeof() == 264.
  /// </summary>
  [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
  public struct DOMAIN_INFO_S {
    public uint cbSize;
    /// <summary>
    /// 0 when the account domain is known, else an error code.
    /// </summary>
    public int AccountDomainError;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
    public string AccountDomain;

    public static DOMAIN_INFO_S Create() {
      var res = new DOMAIN_INFO_S();
      res.cbSize = (uint)Marshal.SizeOf(typeof(DOMAIN_INFO_S));
      res.AccountDomain = string.Empty;
      return res;
    }
  }

  /// <summary>
  /// Sizeof() == 24.
  /// </summary>
  [StructLayout(LayoutKind.Sequential, Pack = 1)]
  public struct CFS_FILE_PROPERTIES {
    public uint cbSize;
    /// <summary>
    /// FILE_ATTRIBUTE_* bits: 0x10 directory, 0x80 normal file.
    /// </summary>
    public uint Attributes;
    public ulong FileSize;
    public Win32.FILETIME LastWriteTime;

    public static CFS_FILE_PROPERTIES Create() {
      var res = new CFS_FILE_PROPERTIES();
      res.cbSize = (uint)Marshal.SizeOf(typeof(CFS_FILE_PROPERTIES));
      return res;
    }
  }

  /// <summary>
  /// One found item, following the FFindResults header. Sizeof() == 280.
  /// </summary>
  [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
  public struct FFindInfo {
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
    public string Name;
    public uint Attributes;
    public ulong FileSize;
    public Win32.FILETIME LastWriteTime;
  }

  /// <summary>
  /// Shared initialisation data of the host; reserved[31] points to CFS_SECURE_POINTERS from
  /// version 1 &lt;&lt; 16 | 2.
  /// </summary>
  [StructLayout(LayoutKind.Sequential, Pack = 1)]
  public class CFS_INIT_DATA {
    public uint version;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
    public long[] reserved;
  }

  [StructLayout(LayoutKind.Sequential, Pack = 1)]
  public class CFS_SECURE_POINTERS {
    public uint spFlags;
  }
}
