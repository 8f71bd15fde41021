using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using JetBrains.Annotations;

namespace JaldeMex.Diagnostics
{
    /// <summary>
    /// Accepts a list of <see cref="ILogger" />'s and uses them to log events.
    /// </summary>
    public class MultiplexingLogger : ILogger
    {
        /// <summary>
        /// The keys are only labels; messages go to every value regardless of its name.
        /// </summary>
        private readonly IDictionary<string, ILogger> loggers;

        /// <summary>
        /// Initializes a new instance of the <see cref="MultiplexingLogger" /> class.
        /// </summary>
        /// <param name="loggers">The loggers.</param>
        internal MultiplexingLogger(IDictionary<string, ILogger> loggers)
        {
            // Rejects null or empty; null entries among the values are not checked here and would
            // fail only when a message is logged.
            ThrowHelper.ThrowIfArgumentNullOrEmpty(loggers, "loggers");
            this.loggers = loggers;
        }

        /// <summary>
        /// Logs an exception.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <param name="message">The message.</param>
        public void LogException(Exception exception, string message)
        {
            // Every logger receives the message, in no fixed order and possibly on several threads
            // at once, so each child logger must tolerate concurrent calls.
            Parallel.ForEach(loggers.Values, (logger) => logger.LogException(exception, message));
        }

        /// <summary>
        /// Logs an exception.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <param name="format">The format.</param>
        /// <param name="args">The arguments.</param>
        [StringFormatMethod("format")]
        public void LogException(Exception exception, string format, params object[] args)
        {
            // Each child formats the message on its own, so a bad format string throws once per
            // logger and the failures arrive together in one AggregateException.
            Parallel.ForEach(loggers.Values, (logger) => logger.LogException(exception, format, args));
        }

        /// <summary>
        /// Logs an error.
        /// </summary>
        /// <param name="message">The message.</param>
        public void LogError(string message)
        {
            Parallel.ForEach(loggers.Values, (logger) => logger.LogError(message));
        }

        /// <summary>
        /// Logs an error.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="args">The arguments.</param>
        [StringFormatMethod("format")]
        public void LogError(string format, params object[] args)
        {
            // The same args array is passed to every logger at once, so a logger that changes its
            // contents affects the others.
            Parallel.ForEach(loggers.Values, (logger) => logger.LogError(format, args));
        }

        /// <summary>
        /// Logs a warning.
        /// </summary>
        /// <param name="message">The message.</param>
        public void LogWarning(string message)
        {
            Parallel.ForEach(loggers.Values, (logger) => logger.LogWarning(message));
        }

        /// <summary>
        /// Logs a warning.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="args">The arguments.</param>
        [StringFormatMethod("format")]
        public void LogWarning(string format, params object[] args)
        {
            Parallel.ForEach(loggers.Values, (logger) => logger.LogWarning(format, args));
        }

        /// <summary>
        /// Logs an informative message.
        /// </summary>
        /// <param name="message">The message.</param>
        public void LogInfo(string message)
        {
            Parallel.ForEach(loggers.Values, (logger) => logger.LogInfo(message));
        }

        /// <summary>
        /// Logs an informative message.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="args">The arguments.</param>
        [StringFormatMethod("format")]
        public void LogInfo(string format, params object[] args)
        {
            Parallel.ForEach(loggers.Values, (logger) => logger.LogInfo(format, args));
        }

        /// <summary>
        /// Logs a trace message.
        /// </summary>
        /// <param name="message">The message.</param>
        public void LogTrace(string message)
        {
            Parallel.ForEach(loggers.Values, (logger) => logger.LogTrace(message));
        }

        /// <summary>
        /// Logs a trace message.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="args">The arguments.</param>
        [StringFormatMethod("format")]
        public void LogTrace(string format, params object[] args)
        {
            Parallel.ForEach(loggers.Values, (logger) => logger.LogTrace(format, args));
        }

        /// <summary>
        /// Logs a start/stop message.
        /// </summary>
        /// <param name="message">The message.</param>
        public void LogStartStop(string message)
        {
            Parallel.ForEach(loggers.Values, (logger) => logger.LogStartStop(message));
        }

        /// <summary>
        /// Logs a start/stop message.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="args">The arguments.</param>
        [StringFormatMethod("format")]
        public void LogStartStop(string format, params object[] args)
        {
            Parallel.ForEach(loggers.Values, (logger) => logger.LogStartStop(format, args));
        }

        /// <summary>
        /// Logs a SQL statement.
        /// </summary>
        /// <param name="message">The message.</param>
        public void LogSql(string message)
        {
            Parallel.ForEach(loggers.Values, (logger) => logger.LogSql(message));
        }

        /// <summary>
        /// Logs a SQL statement.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="args">The arguments.</param>
        [StringFormatMethod("format")]
        public void LogSql(string format, params object[] args)
        {
            Parallel.ForEach(loggers.Values, (logger) => logger.LogSql(format, args));
        }
    }
}
