/*
 * Base exception that adds a GeneralExceptionCode to the standard message and inner exception;
 * AbortException and ConnectException derive from it.
 */
using System;

namespace QUANOVAN.Soldario.Util {
    /// <summary>
    /// Общее исключение
    /// </summary>
    [Serializable()]
    public class GeneralException : Exception {
        /// <summary>
        /// Overloads without a code use GeneralExceptionCode.Undefined; the code is fixed at
        /// construction and exposed read-only through Code.
        /// </summary>
        public GeneralException(string pMessage) : this(GeneralExceptionCode.Undefined, pMessage, null) {
        }

        public GeneralException(string pMessage, Exception pInnerException) : this(GeneralExceptionCode.Undefined, pMessage, pInnerException) {
        }

        public GeneralException(GeneralExceptionCode pCode, string pMessage, Exception pInnerException) : base(pMessage, pInnerException) {
            mCode = pCode;
        }

        public GeneralExceptionCode Code {
            get { return mCode; }
        }

        readonly GeneralExceptionCode mCode;
    }
}
