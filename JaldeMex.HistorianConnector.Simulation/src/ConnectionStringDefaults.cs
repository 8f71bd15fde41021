/*
 * Default values the trend simulation builder gives its fields at construction, and restores when
 * a keyword is removed or the builder is cleared.
 */
using System;

namespace JaldeMex.HistorianConnector.Simulation
{
    internal static class ConnectionStringDefaults
    {
        internal const double Maximum = 100;
        internal const double Minimum = 0;

        /// <summary>
        /// Prefix for tag names
        /// </summary>
        internal const string Prefix = "SimulatorTag";

        internal const uint Steps = 100;
        internal const uint TagCount = 100;

        /// <summary>
        /// Divided by the 15-second interval below, 180 days gives 1,036,800 intervals.
        /// </summary>
        internal static readonly TimeSpan GenerationTimeSpan = TimeSpan.FromDays(180);
        internal static readonly TimeSpan SampleInterval = TimeSpan.FromSeconds(15);
    }
}
