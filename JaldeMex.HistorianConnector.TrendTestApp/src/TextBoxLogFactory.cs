using JetBrains.Annotations;
using JaldeMex.Diagnostics;
using System;
using System.Windows.Controls;

namespace JaldeMex.HistorianConnector.TrendTestApp
{
    /// <summary>
    /// The log factory to output to a textbox.
    /// </summary>
    public class TextBoxLogFactory : ILogFactory
    {
        /// <summary>
        /// All loggers created by this factory write to this one text box.
        /// </summary>
        private readonly TextBox target;

        private bool traceEnabled;

        /// <summary>
        /// Initializes a new instance of factory.
        /// </summary>
        /// <param name="target">
        /// The target textbox to output to.
        /// </param>
        public TextBoxLogFactory([NotNull] TextBox target)
        {
            this.target = target;
        }

        /// <summary>
        /// Event that is signaled when the log settings are changed.
        /// </summary>
        public event EventHandler<LogLevelEventArgs> LogLevelChanged;

        /// <summary>
        /// Gets or sets a value indicating whether trace logging is enabled.
        /// </summary>
        public bool TraceEnabled
        {
            get
            {
                return traceEnabled;
            }

            set
            {
                // Only an actual change raises the event, so setting the same value twice does not
                // notify subscribed loggers again.
                if (traceEnabled != value)
                {
                    traceEnabled = value;
                    // Loggers keep their own copy of the flag, taken when they are created; this
                    // event brings them later changes.
                    NotifyLogLevelChange(LogLevel.Trace, value);
                }
            }
        }

        /// <summary>
        /// Gets a logger.
        /// </summary>
        /// <param name="type">
        /// The type of object being used.
        /// </param>
        /// <returns>
        /// The <see cref="ILogger"/>.
        /// </returns>
        [NotNull]
        public ILogger GetLogger([NotNull] Type type)
        {
            ThrowHelper.ThrowIfArgumentNull(type, "type");

            // Only the short type name is used as the prefix, so two types with the same name in
            // different namespaces produce identical prefixes.
            return GetLogger(type.Name);
        }

        /// <summary>
        /// Gets a logger.
        /// </summary>
        /// <param name="name">
        /// The name to prefix output with.
        /// </param>
        /// <returns>
        /// The <see cref="ILogger"/>.
        /// </returns>
        [NotNull]
        public ILogger GetLogger([CanBeNull] string name)
        {
            // Each call creates a new logger that subscribes to this factory's event, and the
            // factory keeps it reachable for as long as the factory lives.
            return new TextBoxLogger(target, name, this);
        }

        private void NotifyLogLevelChange(LogLevel level, bool value)
        {
            // With no loggers created yet there are no subscribers, and the change is not raised.
            if (LogLevelChanged != null)
            {
                LogLevelChanged(this, new LogLevelEventArgs(level, value));
            }
        }
    }
}
