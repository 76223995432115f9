/*
 * Structs with sequential layout for native interop; Message is marshalled as a pointer to a
 * null-terminated ANSI string, and the test struct holds four ints in declared order.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace QUANOVAN.Soldario.Util.Win32
{
    [StructLayout(LayoutKind.Sequential)]
    public struct InterDataStruct
    {
        public int DataSizeInBytes;

        [MarshalAs(UnmanagedType.LPStr)]
        public string Message;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct InterDataTest
    {
        public int size;
        public int d1;
        public int d2;
        public int d3;
    }
}
