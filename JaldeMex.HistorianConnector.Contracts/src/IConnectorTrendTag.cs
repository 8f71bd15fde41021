/*
 * A trend tag plus its target key and status, its oldest and last sample times, and a flag for
 * retrieved samples.
 */
using System;

namespace JaldeMex.HistorianConnector
{
    public interface IConnectorTrendTag : ITrendTag
    {
		#region Properties

        uint TargetKey { get; }

        TagStatus TargetStatus { get; }

        DateTimeOffset LastSampleTime { get; }

        DateTimeOffset OldestSampleTime { get; }

        bool SampleRetrieved { get; }

		#endregion
    }
}
