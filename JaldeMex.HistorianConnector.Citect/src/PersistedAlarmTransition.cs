using JaldeMex.Data.CitectClient;

using ServiceStack.DataAnnotations;
using ServiceStack.OrmLite;

namespace JaldeMex.HistorianConnector.Citect
{
	/// <summary>
	/// Class PersistedAlarmTransition.
	/// Implements the JaldeMex.HistorianConnector.Citect.IPersistedAlarmTransition
	/// </summary>
	/// <seealso cref="JaldeMex.HistorianConnector.Citect.IPersistedAlarmTransition" />
	[Alias("AlarmTransition")]
	public class PersistedAlarmTransition : IPersistedAlarmTransition
	{
		#region Constructors and Destructors
		/// <summary>
		/// Initializes a new instance of the <see cref="PersistedAlarmTransition" /> class.
		/// </summary>
		public PersistedAlarmTransition()
		{ }

		/// <summary>
		/// Initializes a new instance of the <see cref="PersistedAlarmTransition" /> class.
		/// </summary>
		/// <param name="sourceName">Name of the source.</param>
		/// <param name="alarmTagId">Alarm tag id of the source.</param>
		/// <param name="transition">The transition.</param>
		internal PersistedAlarmTransition(string sourceName, long alarmTagId, AlarmTransition transition)
		{
			// transition's Condition and SubCondition are stored as enum name text. The
			// transition's DST offset in minutes goes into DateTimeOffsetMinutes.
			this.SourceName = sourceName;
			this.Acknowledged = transition.Acknowledged;
			this.AlarmId = transition.AlarmId;
			this.Cleared = transition.Cleared;
			this.Condition = transition.Condition.ToString();
			// The property name differs from the source field: this holds DstOffsetMinutes as
			// given, unchanged.
			this.DateTimeOffsetMinutes = transition.DstOffsetMinutes;
			this.SubCondition = transition.SubCondition.ToString();
			this.Time = transition.Time;
			this.AlarmTagId = alarmTagId;
		}
		#endregion

		/// <inheritdoc />
		[AutoIncrement]
		[PrimaryKey]
		public long Id { get; set; }

		/// <summary>
		/// This declares a foreign key to the AlarmTag table's Id column. Each transition needs an
		/// existing tag row.
		/// </summary>
		[References(typeof(PersistedAlarmTag))]
		public long AlarmTagId { get; set; }

		/// <inheritdoc />
		[StringLength(1024)]
		public string SourceName { get; set; }

		/// <inheritdoc />
		public bool Acknowledged { get; set; }

		/// <inheritdoc />
		public string AlarmId { get; set; }

		/// <inheritdoc />
		public bool Cleared { get; set; }

		/// <inheritdoc />
		public string Condition { get; set; }

		/// <inheritdoc />
		public int DateTimeOffsetMinutes { get; set; }

		/// <inheritdoc />
		public string SubCondition { get; set; }

		/// <inheritdoc />
		public System.DateTimeOffset Time { get; set; }
	}
}
