namespace PIAF.Base
{
    /// <summary>
    /// Logging severity levels.
    /// </summary>
    public enum LogLevel
    {
        /// <summary>
        /// Values run from most to least severe, so Critical is 0 and Debug is 4; a threshold check
        /// can compare levels numerically.
        /// </summary>
        Critical,
        Error,
        Warning,
        Information,
        Debug
    }

    /// <summary>
    /// Flags lets options be combined with bitwise OR, so each new value needs its own bit.
    /// </summary>
    [System.Flags]
    public enum LogOptions
    {
        /// <summary>
        /// Zero means no options, so checking a flag with a bitwise AND against None always gives
        /// false.
        /// </summary>
        None = 0,
        /// <summary>
        /// Force asks the logger to show the message whatever its severity filter allows.
        /// </summary>
        Force = 1
    }

    /// <summary>
    /// Interface that modules can use to expose message logging functionalities.
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// Returns true if the messages at the corresponding levels will be shown by this logger.
        /// </summary>
        /// <param name="logLevel">The logging severity level.</param>
        /// <param name="logOptions">Logging options.</param>
        /// <returns>True if message will be shown, false otherwise.</returns>
        bool ShouldLog(LogLevel logLevel, LogOptions logOptions);

        /// <summary>
        /// Returns true if the messages at the corresponding levels will be shown by this logger.
        /// </summary>
        /// <param name="logLevel">The logging severity level.</param>
        /// <returns>True if message will be shown, false otherwise.</returns>
        bool ShouldLog(LogLevel logLevel);

        /// <summary>
        /// Log the given message to the module's log.
        /// </summary>
        /// <param name="context">Log context (e.g. class or module name).</param>
        /// <param name="message">Message body.</param>
        /// <param name="logLevel">The logging severity level of this message.</param>
        /// <param name="logOptions">Per-message options, such as LogOptions.Force to always show it.</param>
        void LogMessage(string context, string message, LogLevel logLevel, LogOptions logOptions);

        /// <summary>
        /// Same as the overload taking LogOptions, but without per-message options such as Force.
        /// </summary>
        void LogMessage(string context, string message, LogLevel logLevel);
    }
}
