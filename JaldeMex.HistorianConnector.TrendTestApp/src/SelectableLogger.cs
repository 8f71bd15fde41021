/*
 * Forwards each logging call to whichever underlying ILogger is current, and swaps that logger
 * when its SelectableLogFactory raises Changed. At construction it asks each known factory for a
 * logger of the same name and caches the results by factory name, ignoring case. A switch to a
 * factory added later creates and caches its logger on demand. The factories field holds the same
 * map instance the factory passed in, so it sees later additions.
 */
using System;
using System.Collections.Generic;
using JaldeMex.Diagnostics;

namespace JaldeMex.HistorianConnector.TrendTestApp
{
    public class SelectableLogger : ILogger
    {
        private readonly IDictionary<string, ILogFactory> factories;

        /// <summary>
        /// Holds one underlying logger per factory name. It is filled eagerly in the constructor
        /// and lazily by Changed.
        /// </summary>
        private readonly IDictionary<string, ILogger> loggers =
            new Dictionary<string, ILogger>(StringComparer.OrdinalIgnoreCase);

        private readonly string loggerName;
        private ILogger currentLogger;

        internal SelectableLogger(
            SelectableLogFactory selectableFactory,
            IDictionary<string, ILogFactory> factories,
            ILogger initialLogger,
            string loggerName)
        {
            // Subscribes this instance so that SelectLogger on the factory reaches it.
            selectableFactory.Changed +=
                this.Changed;

            // Each factory yields a logger under the same name. Keys cannot collide because the
            // source map is already case-insensitive.
            foreach (var kv in factories)
            {
                ILogger logger = kv.Value.GetLogger(loggerName);

                this.loggers.Add(kv.Key, logger);
            }

            this.factories = factories;
            // The initial logger comes from the factory that was current when GetLogger ran, and
            // it stays in use until the first Changed.
            this.currentLogger = initialLogger;
            this.loggerName = loggerName;
        }

        /// <summary>
        /// Each Log method reads currentLogger at call time, so a switch takes effect on the very
        /// next call.
        /// </summary>
        public void LogException(Exception exception, string message)
        {
            this.currentLogger.LogException(
                exception,
                message);
        }

        public void LogException(
            Exception exception,
            string format,
            params object[] args)
        {
            this.currentLogger.LogException(
                exception,
                format,
                args);
        }

        public void LogError(string message)
        {
            this.currentLogger.LogError(
                message);
        }

        public void LogError(
            string format,
            params object[] args)
        {
            this.currentLogger.LogError(
                format,
                args);
        }

        public void LogWarning(string message)
        {
            this.currentLogger.LogWarning(
                message);
        }

        public void LogWarning(
            string format,
            params object[] args)
        {
            this.currentLogger.LogWarning(
                format,
                args);
        }

        public void LogInfo(string message)
        {
            this.currentLogger.LogInfo(
                message);
        }

        public void LogInfo(string format, params object[] args)
        {
            this.currentLogger.LogInfo(
                format,
                args);
        }

        public void LogTrace(string message)
        {
            this.currentLogger.LogTrace(
                message);
        }

        public void LogTrace(
            string format,
            params object[] args)
        {
            this.currentLogger.LogTrace(
                format,
                args);
        }

        public void LogStartStop(
            string message)
        {
            this.currentLogger.LogStartStop(
                message);
        }

        public void LogStartStop(
            string format,
            params object[] args)
        {
            this.currentLogger.LogStartStop(
                format,
                args);
        }

        public void LogSql(
            string message)
        {
            this.currentLogger.LogSql(
                message);
        }

        public void LogSql(
            string format,
            params object[] args)
        {
            this.currentLogger.LogSql(
                format,
                args);
        }

        /// <summary>
        /// Ignores null event data. A cached logger for the named factory is used first. Otherwise
        /// a factory registered through AddFactory after construction supplies a new logger, which
        /// is cached for later switches. If neither map has the name, the current logger is kept.
        /// Example: the logger is created with factories A and B, then AddFactory("C") and
        /// SelectLogger("c") run. The cache misses, the case-insensitive factory map finds C, and
        /// C's logger is cached under "c".
        /// </summary>
        private void Changed(
            object sender,
            SelectableLoggerEventArgs selectableLoggerEventArgs)
        {
            if (selectableLoggerEventArgs != null)
            {
                ILogger logger;

                if (this.loggers.TryGetValue(
                    selectableLoggerEventArgs.LoggerName,
                    out logger))
                {
                    this.currentLogger = logger;
                    return;
                }

                ILogFactory factory;

                if (this.factories.TryGetValue(
                    selectableLoggerEventArgs.LoggerName,
                    out factory))
                {
                    logger = factory.GetLogger(loggerName);
                    this.loggers.Add(
                        selectableLoggerEventArgs.LoggerName,
                        logger);

                    this.currentLogger = logger;
                }
            }
        }
    }
}
