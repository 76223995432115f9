using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using QUANOVAN.Soldario.Util;

namespace QUANOVAN.Soldario.TmsClient.Wraps {
  /// <summary>
  /// Calls of the server's native client library tmconn.dll: connection, object names and
  /// enumeration, current values.
  /// </summary>
  public static class Tmconn {
    // Room for one object name in bytes, closing zero included.
    private const int NAME_SIZE = 1024;

    #region Imports
    /// <summary>
    /// Connects to server pipe on machine server (empty means the local machine). Returns the
    /// connection id, or 0 when the server refuses.
    /// </summary>
    [DllImport("tmconn.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    public static extern int tmcConnect(
      [MarshalAs(UnmanagedType.LPStr)]string server,
      [MarshalAs(UnmanagedType.LPStr)]string pipe,
      [MarshalAs(UnmanagedType.LPStr)]string user);

    [DllImport("tmconn.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern void tmcDisconnect(int cid);

    /// <summary>
    /// The file-service handle of the connection, for the CfShare calls; 0 for an unknown cid.
    /// </summary>
    [DllImport("tmconn.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern uint tmcGetCfsHandle(int cid);

    /// <summary>
    /// Returns a block of count records, each a TCommonPoint followed by a 32-byte slot for the
    /// extension of tmType; freed with tmcFreeMemory. IntPtr.Zero on failure.
    /// </summary>
    [DllImport("tmconn.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr tmcTMValuesByListEx(int cid, ushort tmType, byte qFlags, uint count,
      [In] TAdrTm[] addrs);

    [DllImport("tmconn.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern void tmcFreeMemory(IntPtr pmem);

    /// <summary>
    /// Fills values in place; unixTime 0 asks for the current values. Returns the number of points
    /// that have data, or -1 on failure.
    /// </summary>
    [DllImport("tmconn.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern int tmcAnalogByList(int cid, int count, [In] TAdrTm[] addrs,
      [In, Out] TAnalogPoint[] values, uint unixTime, int flags);

    [DllImport("tmconn.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern int tmcAccumByList(int cid, int count, [In] TAdrTm[] addrs,
      [In, Out] TAccumPoint[] values, uint unixTime);

    /// <summary>
    /// Writes the name of the object (type is a TmObjectType code) into buf; false when there is
    /// no such object.
    /// </summary>
    [DllImport("tmconn.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern bool tmcGetObjectName(int cid, ushort type, short ch, short rtu, short point,
      IntPtr buf, int cbBuf);

    /// <summary>
    /// Writes up to count ids of the objects of type inside the parent address, starting from the
    /// id given at the level of type (ch for channels, rtu for RTUs, point for points), in
    /// ascending order. Returns the number written, or -1 on failure.
    /// </summary>
    [DllImport("tmconn.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern int tmcEnumObjects(int cid, ushort type, int count, IntPtr buf,
      short ch, short rtu, short point);
    #endregion Imports

    #region Own methods
    public static string TryGetObjectName(int cid, ushort type, short ch, short rtu, short point) {
      IntPtr buf = Marshal.AllocHGlobal(NAME_SIZE);
      try {
        UtilFns.WriteZero(buf, NAME_SIZE);
        if (!Tmconn.tmcGetObjectName(cid, type, ch, rtu, point, buf, NAME_SIZE)) {
          return null;
        }
        return Marshal.PtrToStringAnsi(buf);
      }
      finally {
        Marshal.FreeHGlobal(buf);
      }
    }

    public static string GetObjectName(int cid, ushort type, short ch, short rtu, short point) {
      var name = TryGetObjectName(cid, type, ch, rtu, point);
      if (name == null) {
        throw new GeneralException(string.Format("Нет объекта {0} {1}:{2}:{3} (соединение {4})",
          (TmObjectType)type, ch, rtu, point, cid));
      }
      return name;
    }

    /// <summary>
    /// Lists the ids of the objects of type inside the parent address through the buffer of
    /// helper, a buffer-full at a time. ids is null when there are none.
    /// </summary>
    public static void EnumTags(MarshalHelper helper, int cid, TmObjectType type, out short[] ids,
      short ch, short rtu, short point) {
      ids = null;
      int room = helper.Size / sizeof(short);
      var list = new List<short>();
      while (room > 0) {
        int n = Tmconn.tmcEnumObjects(cid, (ushort)type, room, helper.Buffer, ch, rtu, point);
        if (n <= 0) {
          break;
        }
        var part = new short[Math.Min(n, room)];
        Marshal.Copy(helper.Buffer, part, 0, part.Length);
        list.AddRange(part);
        int next = part[part.Length - 1] + 1;
        if (part.Length < room || next > short.MaxValue) {
          break;
        }
        // A full buffer may mean more ids: ask again from the one after the last.
        switch (type) {
          case TmObjectType.TM_CHANNEL: ch = (short)next; break;
          case TmObjectType.TM_RTU: rtu = (short)next; break;
          default: point = (short)next; break;
        }
      }
      if (list.Count > 0) {
        ids = list.ToArray();
      }
    }
    #endregion Own methods
  }

  /// <summary>
  /// Owns one unmanaged buffer of a fixed size for native calls that fill memory.
  /// </summary>
  public sealed class MarshalHelper : IDisposable {
    public MarshalHelper(int bufferSize) {
      if (bufferSize <= 0) {
        throw new ArgumentOutOfRangeException("bufferSize");
      }
      Size = bufferSize;
      Buffer = Marshal.AllocHGlobal(bufferSize);
    }

    public IntPtr Buffer { get; private set; }
    public int Size { get; private set; }

    public void Dispose() {
      if (Buffer != IntPtr.Zero) {
        Marshal.FreeHGlobal(Buffer);
        Buffer = IntPtr.Zero;
        Size = 0;
      }
      GC.SuppressFinalize(this);
    }

    ~MarshalHelper() {
      if (Buffer != IntPtr.Zero) {
        Marshal.FreeHGlobal(Buffer);
      }
    }
  }

  public static class UtilFns {
    public static void WriteZero(IntPtr ptr, int byteCount) {
      for (int i = 0; i < byteCount; i++) {
        Marshal.WriteByte(ptr, i, 0);
      }
    }
  }
}
