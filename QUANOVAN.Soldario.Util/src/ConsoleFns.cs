using System;

namespace QUANOVAN.Soldario.Util {
    /// <summary>
    /// Functions for working with console
    /// </summary>
    public static class ConsoleFns {
        /// <summary>
        /// WriteLineCore holds it while it reads and updates the counters and the last message.
        /// </summary>
        static readonly object LockThis = 0;
        static int _lineNumber;
        static string _lastMessage = null;
        static uint _repeatCount = 0;

        /// <summary>
        /// Display line to output stream
        /// </summary>
        /// <param name="message">Text to display</param>
        /// <param name="forceOut">
        /// If true, the message is always displayed.
        /// 
        /// If False, then repeate message is dropped.
        /// </param>
        public static void WriteLine(string message, bool forceOut = true) {
            WriteLineCore(message, 0, forceOut);
        }

        public static void WriteLineWithTime(string message, bool forceOut = true) {
            WriteLineCore(message, 1, forceOut);
        }

        public static void WriteLineWithTime2(string message, bool forceOut = true) {
            WriteLineCore(message, 2, forceOut);
        }

        /// <summary>
        /// timeKind 1 uses the culture's long time pattern, 2 uses hours to hundredths of a second;
        /// anything else prints no time.
        /// </summary>
        static void WriteLineCore(string message, int timeKind, bool forceOut = true) {
            string timeMessage = null;
            switch (timeKind) {
                case 1:
                    timeMessage = $"{DateTime.Now:T} ";
                    break;
                case 2:
                    timeMessage = $"{DateTime.Now.ToString("H:mm:ss.ff")} ";
                    break;
            }
            lock (LockThis) {
                // Only non-forced messages are suppressed when equal to the previous one; the
                // suppressed count saturates at uint.MaxValue.
                if (!forceOut) {
                    if (_lastMessage != null && _lastMessage.Equals(message, StringComparison.Ordinal)) {
                        if (_repeatCount < uint.MaxValue) {
                            _repeatCount++;
                        }
                        return;
                    }
                }

                _lineNumber++;

                // Before the next printed line, the repeated message is shown once more with its
                // repeat count, and it takes the same number as the new line.
                if (_repeatCount != 0) {
                    Console.WriteLine($"{_lineNumber.ToString("00000")} : {timeMessage}{_lastMessage} || {_repeatCount}");
                    _repeatCount = 0;
                }

                Console.WriteLine($"{_lineNumber.ToString("00000")} : {timeMessage}{message}");
                _lastMessage = message;
            }
        }
    }
}
