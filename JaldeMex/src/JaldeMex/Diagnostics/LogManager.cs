using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using JaldeMex.Properties;

namespace JaldeMex.Diagnostics
{
    /// <summary>
    /// Creates a new instance of the <see cref="ILogger" /> interface.
    /// </summary>
    public static class LogManager
    {
        /// <summary>
        /// Holds null until a factory is set or first read; a null assigned through the setter is
        /// replaced by a new console factory on the next read.
        /// </summary>
        private static ILogFactory logfactory;

        /// <summary>
        /// Gets or sets the <see cref="ILogFactory" />.
        /// </summary>
        public static ILogFactory LogFactory
        {
            // The lazy default is unsynchronised, so two threads reading it together can each
            // build a ConsoleLogFactory; the last one written is kept.
            get { return logfactory ?? (logfactory = new ConsoleLogFactory()); }
            set { logfactory = value; }
        }

        /// <summary>
        /// Returns an <see cref="ILogger" /> for the fully qualified type name of the given type.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>The <see cref="ILogger" />.</returns>
        public static ILogger GetLogger(Type type)
        {
            // Each call goes to the factory current at that moment, so loggers obtained before
            // LogFactory is changed keep the destinations they were built with.
            return LogFactory.GetLogger(type);
        }

        /// <summary>
        /// Gets the logger using the specified name.
        /// </summary>
        /// <param name="name">The name of the logger.</param>
        /// <returns>The <see cref="ILogger" />.</returns>
        public static ILogger GetLogger(string name)
        {
            return LogFactory.GetLogger(name);
        }

        /// <summary>
        /// Gets a log level string.
        /// </summary>
        /// <param name="level">The level.</param>
        /// <returns>The string.</returns>
        public static string GetLogLevelString(LogLevel level)
        {
            // The prefix strings come from resources and are padded to a common width so that
            // message text lines up in columns.
            switch (level)
            {
                case LogLevel.Exception:
                    return Resource.Logger_Prefix_Exception;

                case LogLevel.Error:
                    return Resource.Logger_Prefix_Error;

                case LogLevel.Info:
                    return Resource.Logger_Prefix_Info;

                case LogLevel.Trace:
                    return Resource.Logger_Prefix_Trace;

                case LogLevel.Warning:
                    return Resource.Logger_Prefix_Warning;

                case LogLevel.StartStop:
                    return Resource.Logger_Prefix_StartStop;

                case LogLevel.Sql:
                    return Resource.Logger_Prefix_Sql;

                // An unrecognised level falls back to the info prefix rather than throwing.
                default:
                    return Resource.Logger_Prefix_Info;
            }
        }
    }
}
