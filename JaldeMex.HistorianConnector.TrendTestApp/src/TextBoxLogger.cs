using JetBrains.Annotations;
using JaldeMex.Diagnostics;
using System;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace JaldeMex.HistorianConnector.TrendTestApp
{
    /// <summary>
    /// Logger that supports outputing to a text box.
    /// </summary>
    public class TextBoxLogger : Diagnostics.ILogger
    {
        private readonly TextBox target;

        private readonly string prefix;

        private readonly bool prefixSet;

        /// <summary>
        /// Starts from the factory's current setting and follows its later changes.
        /// </summary>
        private bool traceEnabled;

        /// <summary>
        /// Initializes a new instance of <see cref="TextBoxLogger"/>.
        /// </summary>
        /// <param name="target">
        /// The target to write to.
        /// </param>
        /// <param name="prefix">
        /// The prefix to output to.
        /// </param>
        /// <param name="factory">
        /// The the factory.
        /// </param>
        internal TextBoxLogger([NotNull] TextBox target, [CanBeNull] string prefix, [NotNull] TextBoxLogFactory factory)
        {
            this.target = target;

            this.prefix = prefix;
            // A null, empty or whitespace-only prefix is left out entirely, so the line reads
            // "ERROR: msg" and not "ERROR:  msg".
            prefixSet = !string.IsNullOrWhiteSpace(prefix);
            traceEnabled = factory.TraceEnabled;

            // This subscription is never removed, so the factory's event keeps every logger it has
            // created alive.
            factory.LogLevelChanged += FactoryOnLogLevelChanged;
        }

        /// <summary>
        /// Logs an error occurred.
        /// </summary>
        /// <param name="exception">
        /// The exception.
        /// </param>
        /// <param name="message">
        /// The message to log.
        /// </param>
        public void LogException(Exception exception, string message)
        {
            if (prefixSet)
            {
                // The exception goes on the line after the message via its ToString, so the stack
                // trace lands in the text box below the header.
                OutputToTextBox("EXCEPTION: {0} {1}{2}{3}", prefix, message, Environment.NewLine, exception);
            }
            else
            {
                OutputToTextBox("EXCEPTION: {0}{1}{2}", message, Environment.NewLine, exception);
            }
        }

        /// <summary>
        /// Logs an error occurred.
        /// </summary>
        /// <param name="exception">
        /// The exception.
        /// </param>
        /// <param name="format">
        /// The message to log.
        /// </param>
        /// <param name="args">
        /// The arguments.
        /// </param>
        [StringFormatMethod("format")]
        public void LogException(Exception exception, string format, params object[] args)
        {
            // This and the other format overloads use the invariant culture, so numbers and dates
            // read the same on any machine; a null format or a missing argument throws here before
            // anything is written.
            string message = string.Format(CultureInfo.InvariantCulture, format, args);
            LogException(exception, message);
        }

        /// <summary>
        /// Logs an error occurred.
        /// </summary>
        /// <param name="message">
        /// The message to log.
        /// </param>
        public void LogError(string message)
        {
            if (prefixSet)
            {
                OutputToTextBox("ERROR: {0} {1}", prefix, message);
            }
            else
            {
                OutputToTextBox("ERROR: {0}", message);
            }
        }

        /// <summary>
        /// Logs an error occurred.
        /// </summary>
        /// <param name="format">
        /// The message format to log.
        /// </param>
        /// <param name="args">
        /// The message format arguments.
        /// </param>
        [StringFormatMethod("format")]
        public void LogError(string format, params object[] args)
        {
            string message = string.Format(CultureInfo.InvariantCulture, format, args);
            LogError(message);
        }

        /// <summary>
        /// Logs a warning has occurred.
        /// </summary>
        /// <param name="message">
        /// The message to log.
        /// </param>
        public void LogWarning(string message)
        {
            if (prefixSet)
            {
                OutputToTextBox("WARN: {0} {1}", prefix, message);
            }
            else
            {
                OutputToTextBox("WARN: {0}", message);
            }
        }

        /// <summary>
        /// Logs a warning has occurred.
        /// </summary>
        /// <param name="format">
        /// The message format to log.
        /// </param>
        /// <param name="args">
        /// The message format arguments.
        /// </param>
        [StringFormatMethod("format")]
        public void LogWarning(string format, params object[] args)
        {
            string message = string.Format(CultureInfo.InvariantCulture, format, args);
            LogWarning(message);
        }

        /// <summary>
        /// Logs a info message event.
        /// </summary>
        /// <param name="message">
        /// The message to log.
        /// </param>
        public void LogInfo(string message)
        {
            if (prefixSet)
            {
                OutputToTextBox("INFO: {0} {1}", prefix, message);
            }
            else
            {
                OutputToTextBox("INFO: {0}", message);
            }
        }

        /// <summary>
        /// Logs a info message event.
        /// </summary>
        /// <param name="format">
        /// The message format to log.
        /// </param>
        /// <param name="args">
        /// The message format arguments.
        /// </param>
        [StringFormatMethod("format")]
        public void LogInfo(string format, params object[] args)
        {
            string message = string.Format(CultureInfo.InvariantCulture, format, args);
            LogInfo(message);
        }

        /// <summary>
        /// Logs a trace message event.
        /// </summary>
        /// <param name="message">
        /// The message to log.
        /// </param>
        public void LogTrace(string message)
        {
            // Checked before any formatting of the output line, so disabled trace calls cost
            // little; the format overload still runs string.Format first.
            if (!traceEnabled)
            {
                return;
            }

            if (prefixSet)
            {
                OutputToTextBox("TRACE: {0} {1}", prefix, message);
            }
            else
            {
                OutputToTextBox("TRACE: {0}", message);
            }
        }

        /// <summary>
        /// Logs a trace message event.
        /// </summary>
        /// <param name="format">
        /// The message format to log.
        /// </param>
        /// <param name="args">
        /// The message format arguments.
        /// </param>
        public void LogTrace(string format, params object[] args)
        {
            string message = string.Format(CultureInfo.InvariantCulture, format, args);
            LogTrace(message);
        }

        /// <summary>
        /// Logs started has occurred.
        /// </summary>
        /// <param name="message">
        /// The message to log.
        /// </param>
        public void LogStartStop(string message)
        {
            if (prefixSet)
            {
                OutputToTextBox("START/STOP: {0} {1}", prefix, message);
            }
            else
            {
                OutputToTextBox("START/STOP: {0}", message);
            }
        }

        /// <summary>
        /// Logs started has occurred.
        /// </summary>
        /// <param name="format">
        /// The message format to log.
        /// </param>
        /// <param name="args">
        /// The message format arguments.
        /// </param>
        public void LogStartStop(string format, params object[] args)
        {
            string message = string.Format(CultureInfo.InvariantCulture, format, args);
            LogStartStop(message);
        }

        /// <summary>
        /// Logs a sql message.
        /// </summary>
        /// <param name="message">
        /// The sql message to log.
        /// </param>
        public void LogSql(string message)
        {
            if (prefixSet)
            {
                OutputToTextBox("SQL: {0} {1}", prefix, message);
            }
            else
            {
                OutputToTextBox("SQL: {0}", message);
            }
        }

        /// <summary>
        /// Logs a sql message.
        /// </summary>
        /// <param name="format">
        /// The sql message format to log.
        /// </param>
        /// <param name="args">
        /// The message format arguments.
        /// </param>
        public void LogSql(string format, params object[] args)
        {
            string message = string.Format(CultureInfo.InvariantCulture, format, args);
            LogSql(message);
        }

        private void OutputToTextBox(string message)
        {
            // A TextBox may only be touched on the thread that owns its dispatcher, so calls from
            // other threads are marshalled over.
            if (target.Dispatcher.CheckAccess())
            {
                UpdateTextBox(message);
            }
            else
            {
                try
                {
                    // Invoke blocks the logging thread until the UI thread has appended the line,
                    // which keeps lines in the order they were logged.
                    target.Dispatcher.Invoke(() => UpdateTextBox(message));
                }
                catch (TaskCanceledException)
                {
                    // May be shutting down.
                }
            }
        }

        private void OutputToTextBox(string format, params object[] args)
        {
            // The fixed templates put the prefix and message in as arguments, so braces inside
            // either one are printed literally and are not read as format items.
            string message = string.Format(CultureInfo.InvariantCulture, format, args);
            OutputToTextBox(message);
        }

        private void UpdateTextBox(string message)
        {
            // AppendText only ever adds, so the text box grows without limit for the life of the
            // window.
            target.AppendText(message + Environment.NewLine);
        }

        private void FactoryOnLogLevelChanged(object sender, LogLevelEventArgs logLevelEventArgs)
        {
            // Only trace switching is acted on, and every other level this event may carry is
            // ignored.
            if (logLevelEventArgs != null && logLevelEventArgs.Level == LogLevel.Trace)
            {
                traceEnabled = logLevelEventArgs.Enabled;
            }
        }
    }
}
