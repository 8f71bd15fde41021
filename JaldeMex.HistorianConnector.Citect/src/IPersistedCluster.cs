using System;


namespace JaldeMex.HistorianConnector.Citect
{
    /// <summary>
    /// Per-cluster progress marker: the last sequence time and the last configuration change time
    /// seen for that cluster.
    /// </summary>
    public interface IPersistedCluster
    {
        /// <summary>
        /// The id of the persisted cluster.  
        /// This is only valid once saved, the store will create the id.
        /// </summary>
        long Id { get; }

        /// <summary>
        /// The cluster.
        /// </summary>
        string Cluster { get; set; }
       
        /// <summary>
        /// Date and time of the last cluster sequence.
        /// </summary>
        DateTimeOffset LastClusterSequenceTime { get; set; }

        /// <summary>
        /// Date and time of the last tag configuration change.
        /// </summary>
        DateTimeOffset LastTagConfigurationChangeTime { get; set; }

       
    }
}
