using System;
using JaldeMex.Properties;

namespace JaldeMex.Diagnostics
{
    /// <summary>
    /// An implementation of <see cref="ILogger" /> that writes messages to the <see cref="Console" />.
    /// </summary>
    internal class ConsoleLogger : TextFormattedLoggerBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConsoleLogger"/> class.
        /// </summary>
        /// <param name="loggerName">Name of the logger.</param>
        internal ConsoleLogger(string loggerName)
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
            // Only Exception, Error and Warning change colour; the other levels print in whatever
            // colour the console already has.
            switch (level)
            {
                case LogLevel.Exception:
                case LogLevel.Error:
                    Console.ForegroundColor = ConsoleColor.Red;
                    break;

                case LogLevel.Warning:
                    Console.ForegroundColor = ConsoleColor.Yellow;
                    break;
            }

            // Colour is set and reset around one write on the shared console, so output from
            // parallel loggers can end up in the wrong colour.
            Console.WriteLine(message);
            // Resetting after every line keeps a red or yellow colour from carrying over to later
            // output.
            Console.ResetColor();
        }
    }
}
