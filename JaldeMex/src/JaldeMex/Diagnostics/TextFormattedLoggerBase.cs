using System;
using System.Globalization;
using JaldeMex.Properties;

namespace JaldeMex.Diagnostics
{
    /// <summary>
    /// Base class for an <see cref="ILogger" /> that formats a log message as a string before logging.
    /// </summary>
    public abstract class TextFormattedLoggerBase : ILogger
    {
        /// <summary>
        /// Both flags are fixed at construction, so the prefix layout of every message from this
        /// instance never changes after the constructor runs.
        /// </summary>
        private readonly bool includeLogLevel;
        private readonly bool loggerNameSet;
        private readonly string loggerName;

        /// <summary>
        /// Initializes a new instance of the <see cref="TextFormattedLoggerBase" /> class.
        /// </summary>
        /// <param name="loggerName">Name of the logger.</param>
        /// <param name="includeLogLevel">If set to <see langword="true" />, include log level.</param>
        /// <param name="includeLoggerName">If set to <see langword="true" />, include logger name, if the name is not null or empty.</param>
        protected TextFormattedLoggerBase(string loggerName, bool includeLogLevel, bool includeLoggerName)
        {
            // The name is stored even when it will not be printed; only loggerNameSet decides
            // whether it appears.
            this.loggerName = loggerName;
            this.includeLogLevel = includeLogLevel;
            // A null, empty or whitespace name counts as unset even when includeLoggerName is
            // true, so no blank name and stray space are written into the prefix.
            loggerNameSet = includeLoggerName && !string.IsNullOrWhiteSpace(loggerName);
        }

        /// <summary>
        /// Logs an exception.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <param name="message">The message.</param>
        public virtual void LogException(System.Exception exception, string message)
        {
            // Exceptions always go out at LogLevel.Exception; the exception overloads of
            // GenerateMessage take no level and hard-code that prefix.
            Log(LogLevel.Exception, GenerateMessage(exception, message));
        }

        /// <summary>
        /// Logs an exception.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <param name="format">The format.</param>
        /// <param name="args">The arguments.</param>
        [JetBrains.Annotations.StringFormatMethod("format")]
        public virtual void LogException(System.Exception exception, string format, params object[] args)
        {
            Log(LogLevel.Exception, GenerateMessage(exception, format, args));
        }

        /// <summary>
        /// Logs an error.
        /// </summary>
        /// <param name="message">The message.</param>
        public virtual void LogError(string message)
        {
            Log(LogLevel.Error, GenerateMessage(LogLevel.Error, message));
        }

        /// <summary>
        /// Logs an error.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="args">The arguments.</param>
        [JetBrains.Annotations.StringFormatMethod("format")]
        public virtual void LogError(string format, params object[] args)
        {
            Log(LogLevel.Error, GenerateMessage(LogLevel.Error, format, args));
        }

        /// <summary>
        /// Logs a warning.
        /// </summary>
        /// <param name="message">The message.</param>
        public virtual void LogWarning(string message)
        {
            Log(LogLevel.Warning, GenerateMessage(LogLevel.Warning, message));
        }

        /// <summary>
        /// Logs a warning.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="args">The arguments.</param>
        [JetBrains.Annotations.StringFormatMethod("format")]
        public virtual void LogWarning(string format, params object[] args)
        {
            Log(LogLevel.Warning, GenerateMessage(LogLevel.Warning, format, args));
        }

        /// <summary>
        /// Logs an informative message.
        /// </summary>
        /// <param name="message">The message.</param>
        public virtual void LogInfo(string message)
        {
            Log(LogLevel.Info, GenerateMessage(LogLevel.Info, message));
        }

        /// <summary>
        /// Logs an informative message.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="args">The arguments.</param>
        [JetBrains.Annotations.StringFormatMethod("format")]
        public virtual void LogInfo(string format, params object[] args)
        {
            Log(LogLevel.Info, GenerateMessage(LogLevel.Info, format, args));
        }

        /// <summary>
        /// Logs a trace message.
        /// </summary>
        /// <param name="message">The message.</param>
        public virtual void LogTrace(string message)
        {
            Log(LogLevel.Trace, GenerateMessage(LogLevel.Trace, message));
        }

        /// <summary>
        /// Logs a trace message.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="args">The arguments.</param>
        [JetBrains.Annotations.StringFormatMethod("format")]
        public virtual void LogTrace(string format, params object[] args)
        {
            Log(LogLevel.Trace, GenerateMessage(LogLevel.Trace, format, args));
        }

        /// <summary>
        /// Logs a start/stop message.
        /// </summary>
        /// <param name="message">The message.</param>
        public virtual void LogStartStop(string message)
        {
            Log(LogLevel.StartStop, GenerateMessage(LogLevel.StartStop, message));
        }

        /// <summary>
        /// Logs a start/stop message.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="args">The arguments.</param>
        [JetBrains.Annotations.StringFormatMethod("format")]
        public virtual void LogStartStop(string format, params object[] args)
        {
            Log(LogLevel.StartStop, GenerateMessage(LogLevel.StartStop, format, args));
        }

        /// <summary>
        /// Logs a SQL statement.
        /// </summary>
        /// <param name="message">The message.</param>
        public virtual void LogSql(string message)
        {
            Log(LogLevel.Sql, GenerateMessage(LogLevel.Sql, message));
        }

        /// <summary>
        /// Logs a SQL statement.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="args">The arguments.</param>
        [JetBrains.Annotations.StringFormatMethod("format")]
        public virtual void LogSql(string format, params object[] args)
        {
            Log(LogLevel.Sql, GenerateMessage(LogLevel.Sql, format, args));
        }

        /// <summary>
        /// Logs a message at the given level.
        /// </summary>
        /// <param name="level">The level.</param>
        /// <param name="message">The message.</param>
        protected abstract void Log(LogLevel level, string message);

        /// <summary>
        /// Generates the message from the <see cref="System.Exception" /> and string.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <param name="message">The message.</param>
        /// <returns>The string.</returns>
        protected virtual string GenerateMessage(System.Exception exception, string message)
        {
            // Four layouts follow, one for each combination of the two flags. With both set,
            // logger "Orders", message "failed" and an exception, the result is the level prefix,
            // " Orders failed", a newline, then the exception text.
            if (includeLogLevel && loggerNameSet)
            {
                // The exception is formatted through its ToString, so the type, message and stack
                // trace start on their own line after the message.
                return string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}{3}{4}", LogManager.GetLogLevelString(LogLevel.Exception), loggerName, message, Environment.NewLine, exception);
            }

            if (includeLogLevel)
            {
                return string.Format(CultureInfo.InvariantCulture, "{0} {1}{2}{3}", LogManager.GetLogLevelString(LogLevel.Exception), message, Environment.NewLine, exception);
            }

            if (loggerNameSet)
            {
                return string.Format(CultureInfo.InvariantCulture, "{0} {1}{2}{3}", loggerName, message, Environment.NewLine, exception);
            }

            // With neither flag set, only the message, a newline and the exception remain; a null
            // message leaves the first line empty.
            return string.Format(CultureInfo.InvariantCulture, "{0}{1}{2}", message, Environment.NewLine, exception);
        }

        /// <summary>
        /// Generates the message from the <see cref="System.Exception" /> and arguments using the supplied format.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <param name="format">The format.</param>
        /// <param name="args">The arguments.</param>
        /// <returns>The string.</returns>
        [JetBrains.Annotations.StringFormatMethod("format")]
        protected virtual string GenerateMessage(System.Exception exception, string format, object[] args)
        {
            // The caller's format is applied first and the result is then wrapped, so braces in
            // the level prefix or logger name are never read as format items.
            return GenerateMessage(exception, string.Format(CultureInfo.InvariantCulture, format, args));
        }

        /// <summary>
        /// Generates the message from the <see cref="LogLevel" /> and string.
        /// </summary>
        /// <param name="level">The level.</param>
        /// <param name="message">The message.</param>
        /// <returns>The string.</returns>
        protected virtual string GenerateMessage(LogLevel level, string message)
        {
            // Same four-way layout as the exception version, without the trailing newline and
            // exception.
            if (includeLogLevel && loggerNameSet)
            {
                // Level "WARN", logger "Orders" and message "slow" give "WARN  Orders slow", since
                // the prefix string carries its own padding.
                return string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}", LogManager.GetLogLevelString(level), loggerName, message);
            }

            if (includeLogLevel)
            {
                return string.Format(CultureInfo.InvariantCulture, "{0} {1}", LogManager.GetLogLevelString(level), message);
            }

            if (loggerNameSet)
            {
                return string.Format(CultureInfo.InvariantCulture, "{0} {1}", loggerName, message);
            }

            // The message is returned unchanged, so a null message reaches Log as null.
            return message;
        }

        /// <summary>
        /// Generates the message from the <see cref="LogLevel" /> and arguments using the supplied format.
        /// </summary>
        /// <param name="level">The level.</param>
        /// <param name="format">The format.</param>
        /// <param name="args">The arguments.</param>
        /// <returns>The string.</returns>
        [JetBrains.Annotations.StringFormatMethod("format")]
        protected virtual string GenerateMessage(LogLevel level, string format, object[] args)
        {
            // InvariantCulture keeps numbers and dates in the same form regardless of the thread
            // culture, so output from different machines stays comparable.
            return GenerateMessage(level, string.Format(CultureInfo.InvariantCulture, format, args));
        }
    }
}
