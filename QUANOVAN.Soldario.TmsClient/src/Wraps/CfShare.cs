/*
 * Wraps a native shared library with P/Invoke declarations and managed helpers for compression,
 * remote connections, directory and file-find listings, domain info, configuration strings, file
 * time/get/put/delete, stored user credentials and edit-grab queries. The private externs are
 * reached only through the public helpers. These helpers allocate the native buffers, zero them,
 * pass a byte count one smaller than the allocation so a terminator fits, and copy results into
 * managed strings, arrays or structures. Memory that the library allocates and returns is released
 * with cfsFreeMemory in a finally block once it has been copied. Unmanaged buffers allocated here
 * are released with FreeCoTaskMem.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using QUANOVAN.Soldario.Util;
using QUANOVAN.Soldario.Util.Xml;
using HANDLE = System.UInt32;

namespace QUANOVAN.Soldario.TmsClient.Wraps {
  /// <summary>
  /// Static entry point for the native library: the extern declarations come first, then the
  /// managed wrappers that own buffer allocation, string conversion and release of native results.
  /// </summary>
  public static class CfShare {
    #region Public constants/structures etc

    // runnings states of server
    public const int TRS_SRV_STARTING = 0;
    /// <summary>
    /// Integer server states; they sit next to strac_SetServerState, which takes a uint state.
    /// </summary>
    public const int TRS_SRV_RUNNING = 1;
    public const int TRS_SRV_STOPPING = 2;

    // Connection categories
    public const uint CFS_USER_PIPE = 0x00000001;   // CFS_USER_PIPE
    /// <summary>
    /// Connection category values, comparable with the uint returned by cfsGetConnectionType.
    /// </summary>
    public const uint CFS_USER_LOCAL = 0x00000002;  // CFS_USER_LOCAL
    public const uint CFS_USER_WINSOCK = 0x00000003;// CFS_USER_WINSOCK

    private const uint NO_ERROR = 0;
    /// <summary>
    /// Shared size for error-string, base-path and ini-value buffers; wrappers allocate MAX_PATH +
    /// 1 and tell the native side MAX_PATH so a terminating zero always fits.
    /// </summary>
    private const int MAX_PATH = 512;
    #endregion Public constants/structures etc     


    #region Imports
    [DllImport("cfshare.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern uint uxtime();
    [DllImport("cfshare.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern uint mk_uxtime(int Year, int Month, int Day, int Hour, int Minute, int Second);
    [DllImport("cfshare.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern void strac_SetConsoleDebug(bool fDebug);
    [DllImport("cfshare.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    public static extern void d_printf([MarshalAs(UnmanagedType.LPStr)]string format);
    [DllImport("cfshare.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    public static extern void e_printf(string format);
    [DllImport("cfshare.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    public static extern void m_printf(string format);
    [DllImport("cfshare.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    public static extern void d_printf(string format, uint pArg1, uint pArg2);
    [DllImport("cfshare.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    public static extern bool cfsPmonLocalRegisterProcess(int argc, [In, Out] string[] argv, ref HANDLE phStartEvt, ref HANDLE phStopEvt);
    [DllImport("cfshare.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    public static extern bool strac_AllocServer(ref TRACE_ITEM_STORAGE tis, uint pid, uint ppid, IntPtr name, IntPtr comment);
    [DllImport("cfshare.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern void strac_SetServerState(ref TRACE_ITEM_STORAGE tis, uint state);

    /// <summary>
    /// Compresses InBuf into the caller's unmanaged OutBuf; OutLen carries the room available on
    /// entry and the bytes written on return, and a nonzero result counts as failure in
    /// TryCompress.
    /// </summary>
    [DllImport("cfshare.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern int cfslzCompress(
        byte[] InBuf, uint InLen, IntPtr OutBuf, ref uint OutLen);
    /// <summary>
    /// Same in/out OutLen contract as cfslzCompress; TryDecompress treats any nonzero result as
    /// failure.
    /// </summary>
    [DllImport("cfshare.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern int cfslzDecompress(
        byte[] InBuf, uint InLen, IntPtr OutBuf, ref uint OutLen);

    /// <summary>
    /// Returns a connection id used by the other connid calls; errString may be null with maxerrs 0
    /// to skip error text.
    /// </summary>
    [DllImport("cfshare.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    private static extern uint cfsConnect(
        [MarshalAs(UnmanagedType.LPStr)]string serverName,
        out int errCode,
        [MarshalAs(UnmanagedType.LPStr)]StringBuilder errString,
        uint maxerrs);

    [DllImport("cfshare.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    public static extern uint cfsGetConnectionType(uint connid);

    [DllImport("cfshare.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    public static extern uint cfsDisconnect(uint connid);

    /// <summary>
    /// Releases blocks the library returns by pointer; used here for cfsFFindItems,
    /// cfsGetConfStringEx and cfsEditGrab results.
    /// </summary>
    [DllImport("cfshare.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern void cfsFreeMemory(IntPtr pmem);

    /// <summary>
    /// Fills buf with names separated by zero characters and ended by an empty name;
    /// ParseDoubleZeroTerminated splits it.
    /// </summary>
    [DllImport("cfshare.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    private static extern bool cfsDirEnum(
        uint connid,
        [MarshalAs(UnmanagedType.LPStr)]string dirname,
        [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3)]char[] buf,
        uint len,
        IntPtr perrorId,
        IntPtr err_string,
        uint maxerrs);

    /// <summary>
    /// Returns a library-owned block holding an FFindResults header followed by count FFindInfo
    /// records, or zero on failure; the caller must free it with cfsFreeMemory.
    /// </summary>
    [DllImport("cfshare.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    private static extern IntPtr cfsFFindItems(
        uint connid, string fname,
        out int errCode,
        [MarshalAs(UnmanagedType.LPStr)]StringBuilder errString,
        uint maxerrs);

    [DllImport("cfshare.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    private static extern bool cfsGetDomainInfo(
        uint connid,
        [In, Out]ref DOMAIN_INFO_S dis,
        out int errCode,
        [MarshalAs(UnmanagedType.LPStr)]StringBuilder errString,
        uint maxerrs);

    /// <summary>
    /// Returns a uint status in place of a bool; TryGetLocalDomainInfo treats 0 as success.
    /// </summary>
    [DllImport("cfshare.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    private static extern uint cfsGetLocalDomainInfo([In, Out]ref DOMAIN_INFO_S dis);

    [DllImport("cfshare.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    private static extern bool cfsGetBasePath(
        uint connid,
        [MarshalAs(UnmanagedType.LPStr)]StringBuilder path,
        uint cbPath,
        out int errCode,
        [MarshalAs(UnmanagedType.LPStr)]StringBuilder errString,
        uint maxerrs);

    [DllImport("cfshare.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    private static extern IntPtr cfsGetConfStringEx(
        [MarshalAs(UnmanagedType.LPStr)]string path,
        [MarshalAs(UnmanagedType.LPStr)]string section,
        [MarshalAs(UnmanagedType.LPStr)]string key,
        [MarshalAs(UnmanagedType.LPStr)]string def);

    /// <summary>
    /// StringBuilder overload for the value and error text.
    /// </summary>
    [DllImport("cfshare.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    private static extern bool cfsGetIniString(
        uint connid,
        [MarshalAs(UnmanagedType.LPStr)]string path,
        [MarshalAs(UnmanagedType.LPStr)]string section,
        [MarshalAs(UnmanagedType.LPStr)]string key,
        [MarshalAs(UnmanagedType.LPStr)]string def,
        [MarshalAs(UnmanagedType.LPStr)]StringBuilder value,
        ref uint cbValue,
        out int errCode,
        [MarshalAs(UnmanagedType.LPStr)]StringBuilder errString,
        uint maxerrs);

    /// <summary>
    /// Raw-pointer overload, used by GetIniString so it can pass zero pointers for the error
    /// outputs and manage the value buffer itself.
    /// </summary>
    [DllImport("cfshare.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    private static extern bool cfsGetIniString(
        uint connid,
        [MarshalAs(UnmanagedType.LPStr)]string path,
        [MarshalAs(UnmanagedType.LPStr)]string section,
        [MarshalAs(UnmanagedType.LPStr)]string key,
        [MarshalAs(UnmanagedType.LPStr)]string def,
        IntPtr value,
        ref uint cbValue,
        IntPtr errCode,
        IntPtr errString,
        uint maxerrs);


    [DllImport("cfshare.dll")]
    private static extern IntPtr cfsInitApp();

    [DllImport("cfshare.dll")]
    public static extern IntPtr cfsSAEO();

    [DllImport("cfshare.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    private static extern bool cfsFileGetPropreties(uint connid,
      [MarshalAs(UnmanagedType.LPStr)]string path,
      [In, Out]ref CFS_FILE_PROPERTIES props,
      IntPtr errCode,
      IntPtr errString,
      uint maxerrs);

    [DllImport("cfshare.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    private static extern bool cfsFileGetTime(uint connid,
      [MarshalAs(UnmanagedType.LPStr)]string filePath,
      [In, Out]ref Win32.FILETIME fileTime,
      out uint errCode,
      IntPtr errString,
      uint maxerrs);

    [DllImport("cfshare.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    private static extern bool cfsFileGet(uint connid,
      [MarshalAs(UnmanagedType.LPStr)]string remoteFilePath,
      [MarshalAs(UnmanagedType.LPStr)]string localFilePath,
      uint timeout,
      IntPtr filetime,
      out uint errCode,
      IntPtr errString,
      uint maxerrs);

    [DllImport("cfshare.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    private static extern bool cfsFilePut(uint connid,
      [MarshalAs(UnmanagedType.LPStr)]string remoteFilePath,
      [MarshalAs(UnmanagedType.LPStr)]string localFilePath,
      uint timeout,
      out uint errCode,
      IntPtr errString,
      uint maxerrs);

    [DllImport("cfshare.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    private static extern void cfsGetUser(IntPtr name, uint nameBufSize, IntPtr pass, uint passBuffSize);

    /// <summary>
    /// When value is true the returned block holds newline-separated name=time entries; the
    /// returned pointer must be freed with cfsFreeMemory.
    /// </summary>
    [DllImport("cfshare.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    private static extern IntPtr cfsEditGrab(string machineName,
      bool value, string fname, string username, IntPtr errCode,
      IntPtr errString, uint maxerrs);

    [DllImport("cfshare.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    private static extern bool cfsFileDelete(uint connid,
      [MarshalAs(UnmanagedType.LPStr)]string path,
      IntPtr errCode,
      IntPtr errString,
      uint maxerrs);

    [DllImport("cfshare.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    public static extern void cfsSetUser(
      [MarshalAs(UnmanagedType.LPStr)]string name,
      [MarshalAs(UnmanagedType.LPStr)]string pwd);
    #endregion Imports

    #region Own methods
    /// <summary>
    /// Returns false and leaves outArr null when the native call reports failure. With no buffSize
    /// the output room is the input length plus a quarter plus MAX_PATH; for a 1000-byte input that
    /// is 1000 + 250 + 512 = 1762 bytes. outArr holds exactly the length reported back in outLen.
    /// </summary>
    public static bool TryCompress(byte[] inArr, out byte[] outArr, int buffSize = -1) {
      if (buffSize <= 0) {
        buffSize = inArr.Length + inArr.Length / 4 + CfShare.MAX_PATH;
      }
      outArr = null;
      IntPtr outBuff = Marshal.AllocCoTaskMem(buffSize);
      try {
        uint outLen = (uint)buffSize;
        if (CfShare.cfslzCompress(inArr, (uint)inArr.Length, outBuff, ref outLen) != 0) {
          return false;
        }
        outArr = new byte[(int)outLen];
        Marshal.Copy(outBuff, outArr, 0, outArr.Length);
        return true;
      }
      finally {
        Marshal.FreeCoTaskMem(outBuff);
      }
    }

    /// <summary>
    /// Defaults the working buffer to 65536 bytes; pass originalSize when the decompressed length
    /// is known so the result is checked against it.
    /// </summary>
    public static bool TryDecompress(byte[] inArr, out byte[] outArr, int originalSize = -1) {
      return TryDecompress(inArr, out outArr, originalSize, 65536);
    }

    /// <summary>
    /// Without originalSize the room offered is buffSize. With it, the room is exactly
    /// originalSize, and the call fails unless that many bytes come back. Example: originalSize
    /// 100000 and buffSize 65536 allocate 100000 bytes, offer 100000, and reject any other output
    /// length.
    /// </summary>
    public static bool TryDecompress(byte[] inArr, out byte[] outArr, int originalSize, int buffSize) {
      if (buffSize <= 0) {
        buffSize = 65536; // for security only
      }
      outArr = null;
      // With a known originalSize the native side is told that size as the room, so the buffer
      // is made at least that large.
      IntPtr outBuff = Marshal.AllocCoTaskMem(Math.Max(buffSize, originalSize));
      try {
        // A positive originalSize replaces buffSize as the room offered, even when buffSize is
        // larger.
        uint outLen = (uint)(originalSize > 0 ? originalSize : buffSize);
        if (CfShare.cfslzDecompress(inArr, (uint)inArr.Length, outBuff, ref outLen) != 0) {
          return false;
        }
        // A length mismatch is treated as failure even though the native call succeeded.
        if (originalSize > 0 && (int)outLen != originalSize) {
          return false;
        }
        outArr = new byte[(int)outLen];
        Marshal.Copy(outBuff, outArr, 0, outArr.Length);
        return true;
      }
      finally {
        Marshal.FreeCoTaskMem(outBuff);
      }
    }

    /// <summary>
    /// Connects without collecting error text: a null buffer with maxerrs 0, and the error code
    /// discarded.
    /// </summary>
    public static uint cfsConnect(string serverName) {
      int errCode;
      return CfShare.cfsConnect(serverName, out errCode, null, 0);
    }

    /// <summary>
    /// errString is whatever text the library wrote, empty when it wrote none; errCode comes
    /// straight from the native call.
    /// </summary>
    public static uint cfsConnect(string serverName, out string errString, out int errCode) {
      StringBuilder errStr = new StringBuilder(CfShare.MAX_PATH + 1);
      uint res = CfShare.cfsConnect(serverName, out errCode, errStr, CfShare.MAX_PATH);
      errString = errStr.ToString();
      return res;
    }

    /// <summary>
    /// Returns null when the native call fails or lists no names. The listing has to fit in the
    /// fixed 8192-character buffer.
    /// </summary>
    public static List<string> cfsDirEnum(uint connid, string dirname) {
      char[] buf = new char[8192];
      if (CfShare.cfsDirEnum(connid, dirname, buf, 8192, IntPtr.Zero, IntPtr.Zero, 0)) {
        return ParseDoubleZeroTerminated(buf);
      }
      return null;
    }

    /// <summary>
    /// Returns null when the native call yields no block or the header count is 0, so callers never
    /// see an empty list. The error text is copied before the result is checked, so it is available
    /// on both paths.
    /// </summary>
    public static List<FFindInfo> cfsFFindItems(uint connid, string fname, out string errString, out int errCode) {
      StringBuilder errStr = new StringBuilder(CfShare.MAX_PATH + 1);
      IntPtr buf = CfShare.cfsFFindItems(connid, fname, out errCode, errStr, CfShare.MAX_PATH);
      errString = errStr.ToString();
      if (buf == IntPtr.Zero) {
        return null;
      }
      try {
        // The header is read first; records start right after it and are read one after another,
        // each step advancing by the marshalled size of FFindInfo.
        var ffinres = (FFindResults)Marshal.PtrToStructure(buf, typeof(FFindResults));
        if (ffinres.count == 0) {
          return null;
        }
        var res = new List<FFindInfo>();
        IntPtr ptrInfo = buf + Marshal.SizeOf(ffinres);
        for (int i = 0; i < ffinres.count; i++) {
          var fInfo = (FFindInfo)Marshal.PtrToStructure(ptrInfo, typeof(FFindInfo));
          res.Add(fInfo);
          ptrInfo += Marshal.SizeOf(fInfo);
        }
        return res;
      } finally {
        // Runs on every path past the null check, including the count-0 return, so the library
        // block is always released.
        CfShare.cfsFreeMemory(buf);
      }
    }

    /// <summary>
    /// Splits a buffer of zero-separated names and stops at the first empty name. For example,
    /// a,\0,b,c,\0,\0 gives ["a", "bc"]. A name with no zero after it runs to the buffer end.
    /// Returns null when the first character is zero or the buffer is empty.
    /// </summary>
    private static List<string> ParseDoubleZeroTerminated(char[] buf) {
      if (buf.Length == 0) {
        return null;
      }
      var res = new List<string>(100);
      int pos = 0;
      while (pos < buf.Length) {
        var nChar = 0;
        for (var j = pos; j < buf.Length; j++) {
          if (buf[j] == 0) {
            break;
          }
          nChar++;
        }
        if (nChar == 0) {
          break;
        }
        res.Add(new string(buf, pos, nChar));
        pos += nChar + 1; // next name
      }
      return res.Count > 0 ? res : null;
    }

    /// <summary>
    /// dis is initialised with DOMAIN_INFO_S.Create() before the by-ref call, so the native side
    /// receives a prepared structure. The bool is the native result only and ignores
    /// AccountDomainError.
    /// </summary>
    public static bool cfsGetDomainInfo(uint connid, out DOMAIN_INFO_S dis, out string errString, out int errCode) {
      dis = DOMAIN_INFO_S.Create();
      StringBuilder errStr = new StringBuilder(CfShare.MAX_PATH + 1);
      var success = CfShare.cfsGetDomainInfo(connid, ref dis, out errCode, errStr, MAX_PATH);
      errString = errStr.ToString();
      return success;
    }

    /// <summary>
    /// Stricter than cfsGetDomainInfo: both the native call and the AccountDomainError field must
    /// report success.
    /// </summary>
    public static bool TryGetDomainInfo(uint connid, out DOMAIN_INFO_S dis) {
      dis = DOMAIN_INFO_S.Create();
      int errCode;
      return CfShare.cfsGetDomainInfo(connid, ref dis, out errCode, null, 0)
        && dis.AccountDomainError == 0;
    }

    /// <summary>
    /// Local variant with the same two-part success rule: a zero status and a zero
    /// AccountDomainError.
    /// </summary>
    public static bool TryGetLocalDomainInfo(out DOMAIN_INFO_S dis) {
      dis = DOMAIN_INFO_S.Create();
      return CfShare.cfsGetLocalDomainInfo(ref dis) == 0 && dis.AccountDomainError == 0;
    }

    /// <summary>
    /// Returns null on failure. Otherwise trims whitespace and strips every trailing slash or
    /// backslash, so base/dir// becomes base/dir; a path made only of separators becomes an empty
    /// string.
    /// </summary>
    public static string GetBasePath(uint connid) {
      StringBuilder res = new StringBuilder(CfShare.MAX_PATH + 1);
      int errCode;
      if (!CfShare.cfsGetBasePath(connid, res, CfShare.MAX_PATH, out errCode, null, 0)) {
        return null;
      }
      string path = res.ToString().Trim();
      var c = 0;
      for (var i = path.Length - 1; i >= 0; i--) {
        var ch = path[i];
        if (ch != '/' && ch != '\\') {
          break;
        }
        c++;
      }
      if (c > 0) {
        path = path.Remove(path.Length - c);
      }
      return path;
    }

    /// <summary>
    /// Copies the library-allocated string into managed memory, then frees it; a zero pointer
    /// yields null, not def.
    /// </summary>
    public static string GetConfStringEx(string path, string section, string key, string def) {
      IntPtr res = CfShare.cfsGetConfStringEx(path, section, key, def);
      if (res == IntPtr.Zero) {
        return null;
      }
      try {
        return Marshal.PtrToStringAnsi(res);
      } finally {
        CfShare.cfsFreeMemory(res);
      }
    }

    /// <summary>
    /// lenMax is the longest value expected; one byte is added for the terminator, so lenMax 100
    /// allocates and offers 101 bytes. Without lenMax the buffer is MAX_PATH. Returns null when the
    /// native call fails.
    /// </summary>
    public static string GetIniString(uint connid, string path, string section, string key, string def, int lenMax = -1) {
      int outSize = lenMax <= 0 ? CfShare.MAX_PATH : lenMax + 1;
      uint cbValue = (uint)outSize;
      IntPtr outBuff = Marshal.AllocCoTaskMem(outSize);

      try {
        // Zeroing guarantees a terminator for PtrToStringAnsi whenever the native side writes
        // fewer bytes than the buffer holds.
        UtilFns.WriteZero(outBuff, outSize);
        if (!CfShare.cfsGetIniString(connid, path, section, key, def, outBuff, ref cbValue, IntPtr.Zero, IntPtr.Zero, 0)) {
          return null;
        }
        return Marshal.PtrToStringAnsi(outBuff);
      }
      finally {
        Marshal.FreeCoTaskMem(outBuff);
      }
    }

    /// <summary>
    /// Returns false when the library yields no init block or the developer lookup cannot be
    /// completed. isDeveloper is only ever set on the path for newer init-data versions.
    /// </summary>
    public static bool InitApp(out bool isDeveloper) {
      isDeveloper = false;
      var initPos = CfShare.cfsInitApp();
      if (initPos == IntPtr.Zero) {// failed to attach shared memory
        return false;
      }
      var initValues = (CFS_INIT_DATA)Marshal.PtrToStructure(initPos, typeof(CFS_INIT_DATA));
      if (initValues == null) {
        return false;
      }
      // 1 << 16 | 2 equals 65538, so init data with a version value of 65538 or more takes the
      // secure-pointer path; older versions return true with isDeveloper false.
      if (initValues.version >= (1 << 16 | 2)) {
        // get pointer to shell/authentication server's shared memory if future versions will contain needed info
        if (initValues.reserved.Length < 32) {
          return false;
        }
        // The last reserved slot is read as a pointer to a CFS_SECURE_POINTERS block; a zero slot
        // fails the whole call.
        var ptrContainer = (IntPtr)initValues.reserved[31];
        if (ptrContainer == IntPtr.Zero) {
          return false;
        }
        // Confirms the whole structure is readable before marshalling it, so a pointer that is not
        // readable returns false here rather than being dereferenced.
        if (Win32.IsBadReadPtr(ptrContainer, (uint)Marshal.SizeOf(typeof(CFS_SECURE_POINTERS)))) {
          return false;
        }
        var sConatiner = (CFS_SECURE_POINTERS)Marshal.PtrToStructure(ptrContainer, typeof(CFS_SECURE_POINTERS));
        if (sConatiner == null) {
          return false;
        }
        // Both conditions must hold: spFlags below 65536 and bit 0 set. spFlags 1 gives true,
        // 0x10001 gives false and 2 gives false.
        if (((1 << 16) > sConatiner.spFlags) && ((sConatiner.spFlags & 1) > 0)) {
          isDeveloper = true;
        }
      }
      return true;
    }

    /// <summary>
    /// Initialises props with Create() and passes it by ref; the return is the native bool, with no
    /// error details collected.
    /// </summary>
    public static bool TryGetFilePropreties(uint connid, string path, out CFS_FILE_PROPERTIES props) {
      props = CFS_FILE_PROPERTIES.Create();      
      return CfShare.cfsFileGetPropreties(connid, path, ref props, IntPtr.Zero, IntPtr.Zero, 0);
    }

    /// <summary>
    /// Shared worker for the TryGetFileTime overloads. With ignoreErrString a zero pointer and
    /// length 0 are passed; otherwise a zeroed MAX_PATH + 1 buffer is offered as MAX_PATH. errCode
    /// is always set by the native call, and errString stays null when text was not requested.
    /// </summary>
    private static bool TryGetFileTimeCore(uint connid, string filePath, out Win32.FILETIME fileTime,
      out uint errCode, out string errString, bool ignoreErrString) {
      fileTime = new Win32.FILETIME();
      errString = null;
      IntPtr psErrStr = IntPtr.Zero;
      IntPtr pErrCode = IntPtr.Zero;
      int cerr = 0;
      try {
        if (!ignoreErrString) {
          cerr = MAX_PATH;
          psErrStr = Marshal.AllocCoTaskMem(cerr + 1);
          UtilFns.WriteZero(psErrStr, cerr + 1);
        }
        var res = CfShare.cfsFileGetTime(connid, filePath, ref fileTime, out errCode, psErrStr, (uint)cerr);
        if (psErrStr != IntPtr.Zero) {
          errString = Marshal.PtrToStringAnsi(psErrStr);
        }        
        return res;
      }
      finally {
        if (psErrStr != IntPtr.Zero) {
          Marshal.FreeCoTaskMem(psErrStr);
        }
        if (pErrCode != IntPtr.Zero) {
          Marshal.FreeCoTaskMem(pErrCode);
        }
      }
    }

    /// <summary>
    /// Full-detail overload returning both the native error code and the error text.
    /// </summary>
    public static bool TryGetFileTime(uint connid, string filePath, out Win32.FILETIME fileTime, out uint errCode, out string errString) {
      return TryGetFileTimeCore(connid, filePath, out fileTime, out errCode, out errString, false);
    }

    /// <summary>
    /// Only error codes 2 and 3 set fileNotFound; every other failure returns false with
    /// fileNotFound left false.
    /// </summary>
    public static bool TryGetFileTime(uint connid, string filePath, out Win32.FILETIME fileTime, out bool fileNotFound) {
      fileNotFound = false;
      uint errCode;
      string errString;
      if (!TryGetFileTimeCore(connid, filePath, out fileTime, out errCode, out errString, true)) {
        if (errCode == 3 || errCode == 2) {
          fileNotFound = true; // NOTE: ignoring other errors
        }
        return false;
      }
      return true;
    }
    /// <summary>
    /// Plain success check; no error text is allocated, and the code is discarded.
    /// </summary>
    public static bool TryGetFileTime(uint connid, string filePath, out Win32.FILETIME fileTime) {
      uint errCode;
      string errString;
      return TryGetFileTimeCore(connid, filePath, out fileTime, out errCode, out errString, true);
    }

    /// <summary>
    /// Same buffer scheme as TryGetFileTimeCore. A zero filetime pointer is passed, so the transfer
    /// reports no timestamp back.
    /// </summary>
    private static bool TryGetFileCore(uint connid, string remoteFilePath, string localFilePath, uint timeout,
      out uint errCode, out string errString, bool ignoreErrString) {
      errString = null;
      IntPtr psErrStr = IntPtr.Zero;
      int cerr = 0;
      try {
        if (!ignoreErrString) {
          cerr = MAX_PATH;
          psErrStr = Marshal.AllocCoTaskMem(cerr + 1);
          UtilFns.WriteZero(psErrStr, cerr + 1);
        }
        var res = CfShare.cfsFileGet(connid, remoteFilePath, localFilePath, timeout, IntPtr.Zero, out errCode, psErrStr, (uint)cerr);
        if (psErrStr != IntPtr.Zero) {
          errString = Marshal.PtrToStringAnsi(psErrStr);
        }
        return res;
      }
      finally {
        if (psErrStr != IntPtr.Zero) {
          Marshal.FreeCoTaskMem(psErrStr);
        }
      }
    }

    /// <summary>
    /// Copies remoteFilePath to localFilePath, returning the error code and text; timeout is handed
    /// to the native call unchanged.
    /// </summary>
    public static bool TryGetFile(uint connid, string remoteFilePath, string localFilePath, uint timeout,
      out uint errCode, out string errString) {
      return TryGetFileCore(connid, remoteFilePath, localFilePath, timeout, out errCode, out errString, false);
    }
    /// <summary>
    /// Variant without error text or code.
    /// </summary>
    public static bool TryGetFile(uint connid, string remoteFilePath, string localFilePath, uint timeout) {
      uint errCode;
      string errString;
      return TryGetFileCore(connid, remoteFilePath, localFilePath, timeout, out errCode, out errString, true);
    }

    /// <summary>
    /// Mirror of TryGetFileCore for uploads through cfsFilePut, with the same optional error-text
    /// buffer.
    /// </summary>
    private static bool TryPutFileCore(uint connid, string remoteFilePath, string localFilePath, uint timeout,
      out uint errCode, out string errString, bool ignoreErrString) {
      errString = null;
      IntPtr psErrStr = IntPtr.Zero;
      int cerr = 0;
      try {
        if (!ignoreErrString) {
          cerr = MAX_PATH;
          psErrStr = Marshal.AllocCoTaskMem(cerr + 1);
          UtilFns.WriteZero(psErrStr, cerr + 1);
        }
        var res = CfShare.cfsFilePut(connid, remoteFilePath, localFilePath, timeout, out errCode, psErrStr, (uint)cerr);
        if (psErrStr != IntPtr.Zero) {
          errString = Marshal.PtrToStringAnsi(psErrStr);
        }
        return res;
      }
      finally {
        if (psErrStr != IntPtr.Zero) {
          Marshal.FreeCoTaskMem(psErrStr);
        }
      }
    }

    /// <summary>
    /// Sends localFilePath to remoteFilePath, returning the error code and text.
    /// </summary>
    public static bool TryPutFile(uint connid, string remoteFilePath, string localFilePath, uint timeout,
      out uint errCode, out string errString) {
      return TryPutFileCore(connid, remoteFilePath, localFilePath, timeout, out errCode, out errString, false);
    }
    /// <summary>
    /// Variant without error text or code.
    /// </summary>
    public static bool TryPutFile(uint connid, string remoteFilePath, string localFilePath, uint timeout) {
      uint errCode;
      string errString;
      return TryPutFileCore(connid, remoteFilePath, localFilePath, timeout, out errCode, out errString, true);
    }

    /// <summary>
    /// Both buffers are 65 zeroed bytes offered as 64, so the copied strings are always terminated.
    /// When needPass is false, a zero pass pointer goes to the native call and pass stays null.
    /// </summary>
    public static void GetUserCore(out string name, out string pass, bool needPass) {
      name = null;
      pass = null;
      IntPtr userName = Marshal.AllocCoTaskMem(65);
      IntPtr userPass = IntPtr.Zero;
      try {
        UtilFns.WriteZero(userName, 65);
        if (needPass) {
          userPass = Marshal.AllocCoTaskMem(65);
          UtilFns.WriteZero(userPass, 65);
        }
        CfShare.cfsGetUser(userName, 64, userPass, 64);
        name = Marshal.PtrToStringAnsi(userName);
        if (userPass != IntPtr.Zero) {
          pass = Marshal.PtrToStringAnsi(userPass);
        }
      }
      finally {
        Marshal.FreeCoTaskMem(userName);
        if (userPass != IntPtr.Zero) {
          Marshal.FreeCoTaskMem(userPass);
        }
      }
    }

    /// <summary>
    /// Fetches the name and the password together.
    /// </summary>
    public static void GetUser(out string name, out string pass) {
      GetUserCore(out name, out pass, true);
    }

    /// <summary>
    /// Fetches only the name, without allocating a password buffer.
    /// </summary>
    public static string GetUserName() {
      string name, pass;
      GetUserCore(out name, out pass, false);
      return name;
    }

    /// <summary>
    /// Calls the grab with value false and frees any block that comes back, discarding its
    /// contents.
    /// </summary>
    public static void EditGrabOff(string machineName, string fname, string username) {
      var ptr = CfShare.cfsEditGrab(machineName, false, fname, username, IntPtr.Zero, IntPtr.Zero, 0);
      if (ptr != IntPtr.Zero) {// buffer should be empty
        CfShare.cfsFreeMemory(ptr);
      }
    }

    /// <summary>
    /// Calls the grab with value true and returns the reply as a managed string, or null when no
    /// block comes back.
    /// </summary>
    private static string EditGrab(string machineName, string fname, string username) {
      var ptr = CfShare.cfsEditGrab(machineName, true, fname, username, IntPtr.Zero, IntPtr.Zero, 0);
      try {
        return ptr == IntPtr.Zero ? null : Marshal.PtrToStringAnsi(ptr);
      } finally {
        if (ptr != IntPtr.Zero) {
          CfShare.cfsFreeMemory(ptr);
        }
      }
    }

    /// <summary>
    /// The return is inverted from the grab result: false with clients filled when at least one
    /// recent entry exists, true otherwise, including an empty reply. Each line must split on '='
    /// into exactly two parts, so a=b=c is skipped. An entry is kept when its time lies within
    /// 21600 seconds of now in either direction: with now 1000000, host=990000 differs by 10000 and
    /// is kept.
    /// </summary>
    public static bool TryEditGrab(string machineName, string fname, string username, out IList<string> clients) {
      clients = null;
      var clStr = EditGrab(machineName, fname, username);
      if (!string.IsNullOrEmpty(clStr)) {
        var now = UnixDateTime.ToUnixDateTime(DateTime.UtcNow).TotalTicks;
        var cl = new List<string>();
        foreach (var s in clStr.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries)) {
          var parts = s.Split(new[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
          if (parts.Length == 2) {
            // The time part is parsed with 0 as the fallback, then compared against the current
            // Unix time in seconds.
            var tm = (uint)XmlFns.Parse<int>(parts[1], 0);
            if (Math.Abs((long)now - (long)tm) < 6 * 60 * 60) { // 6 hours = 6 * 60 * 60 sec
              cl.Add(parts[0]);
            }
          }
        }
        if (cl.Count > 0) {
          clients = cl;
          return false; // is grabbed
        }
      }
      return true;
    }

    /// <summary>
    /// Native bool only; no error code or text is collected.
    /// </summary>
    public static bool TryFileDelete(uint connid, string path) {
      return CfShare.cfsFileDelete(connid, path, IntPtr.Zero, IntPtr.Zero, 0);
    }
    #endregion Own methods
  }
}
