using System;
using System.Threading;

using PIAF.Base;

namespace PIAF.Adapter
{
    /// <summary>
    /// Represents a console logger.
    /// </summary>
    public class ConsoleLogger : ILogger
    {
        /// <summary>
        /// The configuration based options.
        /// </summary>
        private readonly Configuration configuration;

        /// <summary>
        /// Logging mutex.
        /// </summary>
        private readonly object mutex = new object();

        /// <summary>
        /// Constructs the object.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        public ConsoleLogger(Configuration configuration)
        {
            this.configuration = configuration;
        }

        #region ILogger Implementation

        /// <summary>
        /// Gets a value indicating whether a message should be logged, according to its
        /// <paramref name="logLevel"/> and <paramref name="logOptions"/>.
        /// </summary>
        /// <param name="logLevel">The log level to test.</param>
        /// <param name="logOptions">The options for testing.</param>
        /// <returns>True if the message should be logged; otherwise, false.</returns>
        public bool ShouldLog(LogLevel logLevel, LogOptions logOptions)
        {
            // Force messages are written regardless of level, and with no configuration every
            // message is written; otherwise a message is written only when its level is at or
            // below the configured level.
            return (((logOptions & LogOptions.Force) == LogOptions.Force) ||
                (configuration == null) || (logLevel <= configuration.LogLevel));
        }

        /// <summary>
        /// Tests whether a message should be logged based on the specified level.
        /// </summary>
        /// <param name="logLevel">The log level to test.</param>
        /// <returns>True if the message should be logged, false otherwise.</returns>
        public bool ShouldLog(LogLevel logLevel)
        {
            return ShouldLog(logLevel, LogOptions.None);
        }

        /// <summary>
        /// Logs a message.
        /// </summary>
        /// <param name="context">The event context.</param>
        /// <param name="message">The message to log.</param>
        /// <param name="logLevel">The log level of the message.</param>
        /// <param name="logOptions">The message options.</param>
        public void LogMessage(string context, string message, LogLevel logLevel, LogOptions logOptions)
        {
            try
            {
                if (ShouldLog(logLevel, logOptions))
                {
                    // The lock keeps the multi-line output of concurrent messages from
                    // interleaving.
                    lock (mutex)
                    {
                        WriteLogMessage(context, message, logLevel);
                    }
                }
            }
            catch (Exception)
            {
                // Ignored
            }
        }

        /// <summary>
        /// Logs a message.
        /// </summary>
        /// <param name="context">The event context.</param>
        /// <param name="message">The message to log.</param>
        /// <param name="logLevel">The log level of the message.</param>
        public void LogMessage(string context, string message, LogLevel logLevel)
        {
            LogMessage(context, message, logLevel, LogOptions.None);
        }

        #endregion

        /// <summary>
        /// Writes a log message.
        /// </summary>
        /// <param name="context">The event context.</param>
        /// <param name="message">The message to log.</param>
        /// <param name="logLevel">The log level of the message.</param>
        private static void WriteLogMessage(string context, string message, LogLevel logLevel)
        {
            try
            {
                // Newlines in the message are replaced with this separator; with both set to "\n"
                // the text is unchanged.
                string newLine = "\n";
                // Argument 0 is the line separator; the header is ISO 8601 local time with offset,
                // managed thread id, level and context, followed by the message and a dashed
                // separator line.
                Console.WriteLine("[{1:O}] [TID:{2}] [{3}] [{4}]{0}{5}{0}------------------------------",
                    newLine, DateTimeOffset.Now, Thread.CurrentThread.ManagedThreadId, logLevel, context, message.Replace("\n", newLine));
            }
            catch (Exception)
            {
                // Ignored
            }
        }
    }
}
