/*
 * Logger that appends messages to a text file per configuration name, and moves the file to a
 * single .bak copy once it grows past the configured size. Level filtering happens in ShouldLog.
 * Rotation and writing run under one lock per instance, and failures are swallowed so logging does
 * not throw into the caller.
 */
using System;
using PIAF.Base;
using System.IO;
using System.Threading;
using System.Text;

namespace PIAF.Adapter
{
    public class FileLogger : ILogger
    {
        private readonly Configuration configuration;
        /// <summary>
        /// Serializes the size check, rotation and append among threads using this instance.
        /// </summary>
        private readonly object mutex = new object();

        public FileLogger(Configuration configuration)
        {
            this.configuration = configuration;
        }

        public bool ShouldLog(LogLevel logLevel, LogOptions logOptions)
        {
            // The Force option bypasses the level check. With no configuration everything is
            // logged. Otherwise a message passes when its level is at or below the configured
            // level.
            return (logOptions & LogOptions.Force) == LogOptions.Force || configuration == null || logLevel <= configuration.LogLevel;
        }

        public bool ShouldLog(LogLevel logLevel)
        {
            return ShouldLog(logLevel, LogOptions.None);
        }

        public void LogMessage(string context, string message, LogLevel logLevel, LogOptions logOptions)
        {
            try
            {
                if (ShouldLog(logLevel, logOptions))
                {
                    lock (mutex)
                    {
                        // A null configuration yields the default file name, PIAFSimApi.log.
                        string logFile = Misc.GetLogFilePath(configuration?.Name);
                        // LogMaxSize is in megabytes. Without a configuration the default of 10
                        // gives 10 × 1024 × 1024 = 10485760 bytes; a size of 0 disables rotation.
                        ulong maxSize = (configuration != null ? configuration.LogMaxSize : 10L) * 1024L * 1024L;

                        // Create a backup file if it exceeds the maximum size
                        try
                        {
                            if (maxSize > 0 && (ulong) new FileInfo(logFile).Length > maxSize)
                            {
                                string backupFile = logFile + ".bak";
                                // Only one backup is kept: the old .bak is removed before the
                                // current log takes its place.
                                File.Delete(backupFile);
                                File.Move(logFile, backupFile);
                            }
                        }
                        catch (FileNotFoundException) {}

                        WriteLogMessage(logFile, context, message, logLevel);
                    }
                }
            }
            catch (Exception) {}
        }

        public void LogMessage(string context, string message, LogLevel logLevel)
        {
            LogMessage(context, message, logLevel, LogOptions.None);
        }

        private static void WriteLogMessage(string logFilePath, string context, string message, LogLevel logLevel)
        {
            try
            {
                // Append mode creates the file when it is missing and writes at its end.
                using (FileStream fileStream = new FileStream(logFilePath, FileMode.Append))
                using (StreamWriter streamWriter = new StreamWriter(fileStream, new UTF8Encoding()))
                {
                    // Entry layout: a header line with the round-trip timestamp, thread id, level
                    // and context, then the message, then a dashed separator line.
                    streamWriter.WriteLine("[{1:O}] [TID:{2}] [{3}] [{4}]{0}{5}{0}------------------------------",
                        streamWriter.NewLine,
                        DateTimeOffset.Now,
                        Thread.CurrentThread.ManagedThreadId,
                        logLevel.ToString(),
                        context,
                        message.Replace("\n", streamWriter.NewLine)
                    );
                }
            }
            catch (Exception) {} // Ignore
        }
    }
}
