/*
 * Event data raised by SelectableLogFactory.SelectLogger. LoggerName holds the selected factory's
 * key and is set once in the constructor.
 */
using System;

namespace JaldeMex.HistorianConnector.TrendTestApp
{
    public sealed class SelectableLoggerEventArgs : EventArgs
    {
        public SelectableLoggerEventArgs(string loggerName)
        {
            this.LoggerName = loggerName;
        }

        public string LoggerName { get; private set; }
    }
}
