using ServiceStack.DataAnnotations;
using ServiceStack.OrmLite;

namespace JaldeMex.HistorianConnector.Citect
{
	/// <summary>
	/// Class PersistedCluster.
	/// Implements the JaldeMex.HistorianConnector.Citect.IPersistedCluster
	/// </summary>
	/// <seealso cref="JaldeMex.HistorianConnector.Citect.IPersistedCluster" />
	[Alias("CitectCluster")]
	public class PersistedCluster : IPersistedCluster
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PersistedCluster" /> class.
		/// </summary>
		public PersistedCluster()
		{ }

		/// <summary>
		/// Initializes a new instance of the <see cref="PersistedCluster" /> class.
		/// </summary>
		/// <param name="cluster">The cluster.</param>
		/// <param name="lastSequenceTime">The last cluster sequence time.</param>
		/// <param name="lastConfigChangeTime">The last configuration change time.</param>
		internal PersistedCluster(string cluster, System.DateTimeOffset lastSequenceTime, System.DateTimeOffset lastConfigChangeTime)
		{
			// Cluster is indexed, so rows can be looked up by cluster name. The two times record
			// the last sequence time and the last tag configuration change seen for the cluster.
			this.Cluster = cluster;
			this.LastClusterSequenceTime = lastSequenceTime;
			this.LastTagConfigurationChangeTime = lastConfigChangeTime;
		}

		/// <inheritdoc />
		[AutoIncrement]
		[PrimaryKey]
		public long Id { get; set; }

		/// <inheritdoc />
		[Index]
		public string Cluster { get; set; }

		/// <inheritdoc />
		public System.DateTimeOffset LastClusterSequenceTime { get; set; }

		/// <inheritdoc />
		public System.DateTimeOffset LastTagConfigurationChangeTime { get; set; }
	}
}
