/*
 * Exception for an aborted operation; the message-only constructor sets the code
 * GeneralExceptionCode.DialogCancel.
 */
using System;

namespace QUANOVAN.Soldario.Util {
    [Serializable()]
    public class AbortException : GeneralException {
        public AbortException(string pMessage) : this(GeneralExceptionCode.DialogCancel, pMessage) {
        }

        public AbortException(GeneralExceptionCode pCode, string pMessage) : base(pCode, pMessage, null) {
        }
    }
}
