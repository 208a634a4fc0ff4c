/*
 * Holds logging settings: an enabled flag, a log file path in the temp folder, and a LogMode
 * output choice.
 */
using System;
using System.IO;

namespace MyShares___C_
{
    public enum LogMode { File, Console, DebugConsole, FileAndConsole, FileAndDebugConsole }

    class LogUtil
    {
        public Boolean logEnabled = true;

        /// <summary>
        /// GetTempPath returns the path with a trailing separator, so plain concatenation forms a
        /// valid file path.
        /// </summary>
        public String logPath = System.IO.Path.GetTempPath() + "MySharesLog.log";

        public LogMode logMode;
        
        public void LogWriter(String Msg)
        {
            if (!logEnabled) return;
        }
    }
}
