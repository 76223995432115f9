/*
 * Walks the record block that tmcTMValuesByListEx returns for a list of addresses, one record per
 * address. Open requests the block for the kind in TagType, which a derived class sets. Each
 * MoveNext marshals the next record into a new CommonPointEx, made of a TCommonPoint followed by a
 * TExt, and Close frees the block. Running past the last record, Dispose and Close all free it,
 * after which MoveNext returns false and Open may be called again.
 */
using QUANOVAN.Soldario.TmsClient.Wraps;
using QUANOVAN.Soldario.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace QUANOVAN.Soldario.TmsClient.HiLevel
{
    public abstract class QueryValuesHelper<TExt> : IEnumerator<CommonPointEx<TExt>>, IDisposable, IEnumerator
    {

        #region Fields

        protected ushort TagType;
        private CommonPointEx<TExt> _current;
        private IntPtr _resultPtr;
        private int _count;
        private int _currentIx;

        private readonly Type _commonType, _extType;
        private readonly int _commonSize, _recordFullSize;

        #endregion

        public CommonPointEx<TExt> Current { get { return _current; } }
        object IEnumerator.Current { get { return _current; } }

        #region Constructor

        protected QueryValuesHelper()
        {
            _commonType = typeof(TCommonPoint);
            _extType = typeof(TExt);

            _commonSize = Marshal.SizeOf(_commonType);
            // Records sit at a fixed stride of the marshaled TCommonPoint size plus 32 bytes; for
            // a size S, each record starts S+32 bytes after the one before it.
            _recordFullSize = _commonSize + 32;
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            Close();
        }

        #endregion

        #region IEnumerator

        public void Reset()
        {
            throw new NotSupportedException();
        }

        public bool MoveNext()
        {
            if (this._resultPtr == IntPtr.Zero)
            {
                return false;
            }
            // Because _currentIx starts at -1, the first call reads record 0. When the index
            // reaches the count, the block is freed and Current becomes null; with an empty
            // address list, this already happens on the first call.
            var ix = this._currentIx + 1;
            if (ix == this._count)
            {
                this._current = null;
                Close();
                return false;
            }
            var val = new CommonPointEx<TExt>();
            IntPtr commonPtr = (IntPtr)((long)this._resultPtr + ix * this._recordFullSize);
            IntPtr extPtr = (IntPtr)((long)commonPtr + _commonSize);

            val.Common = (TCommonPoint)Marshal.PtrToStructure(commonPtr, _commonType);
            val.Ext = (TExt)Marshal.PtrToStructure(extPtr, _extType);

            this._current = val;
            this._currentIx = ix;
            return true;
        }

        #endregion

        #region Fns

        public bool Open(int cid, Byte qFlags, TAdrTm[] adrArray)
        {
            // Calling Open while a block is still open makes it throw, so the block must first be
            // read to the end or closed.
            if (this._resultPtr != IntPtr.Zero)
            {
                throw new GeneralException("ERROR");
            }
            this._current = null;
            this._currentIx = -1;

            this._count = adrArray.Length;
            this._resultPtr = Tmconn.tmcTMValuesByListEx(cid, this.TagType, qFlags, (uint)this._count, adrArray);
            return this._resultPtr != IntPtr.Zero;
        }

        public void Close()
        {
            if (this._resultPtr == IntPtr.Zero)
            {
                return;
            }
            Tmconn.tmcFreeMemory(this._resultPtr);
            this._resultPtr = IntPtr.Zero;
        }
        #endregion
    }
}
