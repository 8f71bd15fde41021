using System;

namespace JaldeMex.Diagnostics.Archestra
{
    /// <summary>
    /// Creates loggers that hand their lines to the ArchestrA host logger.
    /// </summary>
    public class ArchestraLogFactory : ILogFactory
    {
        /// <summary>
        /// Returns a logger named after the fully qualified type name of the given type.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>The logger.</returns>
        public ILogger GetLogger(Type type)
        {
            return new ArchestraLogger(type.FullName);
        }

        /// <summary>
        /// Gets a logger using the specified name.
        /// </summary>
        /// <param name="name">The name of the logger.</param>
        /// <returns>The logger.</returns>
        public ILogger GetLogger(string name)
        {
            return new ArchestraLogger(name);
        }

        /// <summary>
        /// An implementation of <see cref="ILogger" /> that writes each message to the ArchestrA host logger.
        /// </summary>
        private sealed class ArchestraLogger : TextFormattedLoggerBase
        {
            internal ArchestraLogger(string loggerName)
                : base(loggerName, true, true)
            {
            }

            /// <summary>
            /// Logs a message at the given level.
            /// </summary>
            /// <param name="level">The level.</param>
            /// <param name="message">The message.</param>
            protected override void Log(LogLevel level, string message)
            {
                ArchestrA.HostLogger.Log(message);
            }
        }
    }
}
