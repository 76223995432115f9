using System;
using System.Runtime.InteropServices;

namespace QUANOVAN.Soldario.TmsClient.Wraps {
  // Layouts shared with the native side: packed to 1 byte, strings are fixed ANSI fields.

  /// <summary>
  /// Analog value as filled by tmcAnalogByList. Sizeof() == 24.
  /// </summary>
  [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
  public struct TAnalogPoint {
    public float asFloat;
    public int Flags;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
    public string Unit;

    public static TAnalogPoint[] CreateArray(int count) {
      var res = new TAnalogPoint[count];
      Reset(res);
      return res;
    }

    /// <summary>
    /// Zero value, no unit and NODATA flags: the state of a point the server does not fill.
    /// </summary>
    public static void Reset(TAnalogPoint[] points) {
      for (int i = 0; i < points.Length; i++) {
        points[i].asFloat = 0;
        points[i].Flags = (int)TagFlags.NODATA;
        points[i].Unit = string.Empty;
      }
    }

    public string GetUnit() {
      return Unit ?? string.Empty;
    }
  }

  /// <summary>
  /// Counter value as filled by tmcAccumByList. Sizeof() == 28.
  /// </summary>
  [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
  public struct TAccumPoint {
    public double Value;
    public int Flags;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
    public string Unit;

    public static TAccumPoint[] CreateArray(int count) {
      var res = new TAccumPoint[count];
      Reset(res);
      return res;
    }

    public static void Reset(TAccumPoint[] points) {
      for (int i = 0; i < points.Length; i++) {
        points[i].Value = 0;
        points[i].Flags = (int)TagFlags.NODATA;
        points[i].Unit = string.Empty;
      }
    }

    public string GetUnit() {
      return Unit ?? string.Empty;
    }
  }

  // Extensions of the records of tmcTMValuesByListEx (each in a 32-byte slot; flags are in
  // TCommonPoint.TM_Flags).

  /// <summary>
  /// Sizeof() == 4.
  /// </summary>
  [StructLayout(LayoutKind.Sequential, Pack = 1)]
  public struct TStatusPoint {
    public int Status;
  }

  /// <summary>
  /// Sizeof() == 20.
  /// </summary>
  [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
  public struct TAnalogPointRaw {
    public float Value;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
    public string Unit;
  }

  /// <summary>
  /// Sizeof() == 24.
  /// </summary>
  [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
  public struct TAccumPointRaw {
    public double Value;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
    public string Unit;
  }

  /// <summary>
  /// One record of a list query: the common part and the extension of its kind.
  /// </summary>
  public class CommonPointEx<T> {
    public TCommonPoint Common;
    public T Ext;
  }
}
