/*
 * Exposes read-only timing settings for updates, update events and maximum backfill.
 */
namespace JaldeMex.HistorianConnector
{
    using System;

    public interface IConnectorConfiguration
    {
        TimeSpan UpdateInterval { get; }

        TimeSpan UpdateEventInterval { get; }

        TimeSpan MaxBackfillDuration { get; }
    }
}
