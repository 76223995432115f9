/*
 * Connection failure exception that carries, besides the general code, message and inner
 * exception, a flag telling callers whether an automatic reconnection may be attempted.
 */
using System;

namespace QUANOVAN.Soldario.Util {
    [Serializable()]
    public class ConnectException : GeneralException {
        /// <summary>
        /// The shorter constructors use GeneralExceptionCode.Undefined; the flag is always supplied
        /// explicitly.
        /// </summary>
        public ConnectException(string pMessage, bool pAutoConnectionPossible) : this(GeneralExceptionCode.Undefined, pMessage, null, pAutoConnectionPossible) {
        }

        public ConnectException(string pMessage, Exception pInnerException, bool pAutoConnectionPossible) : this(GeneralExceptionCode.Undefined, pMessage, pInnerException, pAutoConnectionPossible) {
        }

        public ConnectException(GeneralExceptionCode pCode, string pMessage, Exception pInnerException, bool pAutoConnectionPossible) : base(pCode, pMessage, pInnerException) {
            mAutoConnectionPossible = pAutoConnectionPossible;
        }

        public bool AutoConnectionPossible {
            get { return mAutoConnectionPossible; }
        }

        readonly bool mAutoConnectionPossible = false;
    }
}
