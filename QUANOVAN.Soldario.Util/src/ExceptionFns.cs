/*
 * Turns an exception into multi-line text: its message, then the message of each nested inner
 * exception, then optionally its stack trace between marker lines.
 */
using System;
using System.Text;

namespace QUANOVAN.Soldario.Util {
    public static class ExceptionFns {
        /// <summary>
        /// Metoth for parsing exception
        /// </summary>
        /// <param name="pException">Exception value</param>
        /// <returns>String view of this exception with details - type,StackTrace,...</returns>
        public static string ParseException(Exception pException, bool showStack = true) {
            ParseException(pException, out var msg, showStack);
            return msg;
        }

        public static void ParseException(Exception exception, out string message, bool showStack = true) {
            var bld = new StringBuilder();

            // exception must not be null, since its Message is read first.
            bld.AppendLine(exception.Message);

            var inner = exception.InnerException;
            // Walks the whole InnerException chain, one line per level, so a two-level wrap yields
            // three message lines.
            while (inner != null) {
                bld.AppendLine(inner.Message);
                inner = inner.InnerException;
            }

            if (showStack) {
                bld.AppendLine("----- StackTrace (BEG) ---------");
                // Only the outermost exception's stack trace is written; inner traces are omitted.
                bld.AppendLine(exception.StackTrace);
                bld.AppendLine("----- StackTrace (END) ---------");
            }

            message = bld.ToString();
        }
    }
}
