/*
 * Declares the flags, byte-packed sequential layouts and codes that pass to and from native Tmconn
 * calls. With Pack=1 no padding is inserted, so field order and field types fix each struct's size
 * and offsets as the native side reads them.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Security.Permissions;

namespace QUANOVAN.Soldario.TmsClient.Wraps
{
	[Flags] public enum TagFlags : int
	{
		/// <summary>
		/// Fns compares the whole Flags value to NODATA instead of testing a bit, since -1 sets
		/// every bit.
		/// </summary>
		NODATA			        = -1,
		UNRELIABLE_HDW          =  1,
		UNRELIABLE_MANU         =  2,

		REQUESTED               =  4,
		MANUALLY_SET            =  8,
		LEVEL_A                 =  0x10,
		LEVEL_B                 =  0x20,
		LEVEL_C                 =  0x40,
		LEVEL_D                 =  0x80,
        INVERTED                =  0x100,
        RESCHANNEL              =  0x200,

        TMCTRL_PRESENT          =  0x400,

        STATUS_CLASS_APS        =  0x800,
        TMSTREAMING             =  0x1000,
        UNACKED                 =  0x4000,

    }

	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
	internal delegate void EditHandler(
	    IntPtr hWnd,
	    [MarshalAs(UnmanagedType.LPStr)] StringBuilder text);

	[StructLayout(LayoutKind.Sequential, Pack=1)]
	public struct FFindResults
	{
		public uint count;
	}

	// Sizeof() == 6
	[StructLayout(LayoutKind.Sequential, Pack=1)]
	public struct TAdrTm
	{
		/// <summary>
		/// Filled from ShortTagId parts narrowed to short, one element per requested point.
		/// </summary>
		public short Ch;
		public short RTU;
		public short Point;
	}

	[StructLayout(LayoutKind.Sequential, Pack=1)]
	public struct TCommonPoint
	{
		/// <summary>
		/// The name is a pointer to an ANSI string, so the struct's marshaled size, and with it the
		/// record stride in QueryValuesHelper, differs between 32-bit and 64-bit processes.
		/// </summary>
		[MarshalAs(UnmanagedType.LPStr)]
		public string name;    
		public byte  cp_flags;
		public byte  res1;
		public ushort Type;
		public ushort Ch;
		public ushort RTU;
		public ushort Point;
		public uint TM_Flags;
		public ushort tm_s2;
		public ushort tm_flags2;
		public uint tm_local_ut;
		public uint tm_remote_ut;
		public ushort tm_local_ms;
		public ushort tm_remote_ms;
	}

	public delegate void CallBackDelegate(int sizeInBytes, IntPtr buffer, IntPtr param);

	[StructLayout(LayoutKind.Sequential, Pack=1)]
	public struct TRACE_ITEM_STORAGE
	{
		public IntPtr hMap;
		public IntPtr pData;
	}

	/// <summary>
	/// The same codes are passed, cast to ushort, in Fns and in the query helpers.
	/// </summary>
	public enum TmObjectType
	{
		TM_CHANNEL = 36864,
		TM_RTU = 36865,
		TM_STATUS = 32768,
		TM_ANALOG = 32769,
		TM_ACCUM = 32770
	}

	public enum TmCommandReturnCode
	{
		Success = 1,
		Error_INVALID_ADDRESS = 0,
		Error_NO_RESOURCES = -1,
		Error_TMSOURCE_FAILED = -2,
		Error_WAIT_TIMEOUT = -3,
		Error_CANNOT_REDIRECT = -4,
		Error_NO_TMSOURCE = -5,
		Error_UNKNOWN = -100
	}
}
