using JaldeMex.Data.CitectClient;
using ServiceStack.DataAnnotations;

namespace JaldeMex.HistorianConnector.Citect
{
	/// <summary>
	/// Class PersistedAlarmLastRecord.
	/// Implements the JaldeMex.HistorianConnector.Citect.IPersistedAlarmLastRecord
	/// </summary>
	/// <seealso cref="JaldeMex.HistorianConnector.Citect.IPersistedAlarmLastRecord" />
	[Alias("AlarmRecord")]
	public class PersistedAlarmLastRecord : IPersistedAlarmLastRecord
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PersistedAlarmLastRecord"/> class.
		/// </summary>
		public PersistedAlarmLastRecord()
		{ }

		/// <summary>
		/// Initializes a new instance of the <see cref="PersistedAlarmLastRecord"/> class.
		/// </summary>
		/// <param name="sourceName">Name of the alarm tag's source, e.g. "\\Cluster\TagA".</param>
		/// <param name="alarmTagId">Source name's alarm tag id.</param>
		/// <param name="lastTagSequenceTime">Last tag sequence time.</param>
		/// <param name="alarmRecord">The alarm record.</param>
		internal PersistedAlarmLastRecord(string sourceName, long alarmTagId, System.DateTimeOffset lastTagSequenceTime, IPersistedAlarmRecord alarmRecord)
		{
			// alarmRecord and its Value are dereferenced without checks, so both must be non-null.
			this.SourceName = sourceName;
			this.EventTime = alarmRecord.EventTime;
			this.ReceiptTime = alarmRecord.ReceiptTime;
			this.IsAcknowledged = alarmRecord.Value.IsAcknowledged;
			this.IsDisabled = alarmRecord.Value.IsDisabled;
			this.IsGood = alarmRecord.Value.IsGood;
			this.IsMultiple = alarmRecord.Value.IsMultiple;
			this.IsOn = alarmRecord.Value.IsOn;
			// The state is stored as the enum member's name text, so renaming a member changes
			// what gets written.
			this.State = alarmRecord.Value.State.ToString();
			// This id must match the Id of an existing AlarmTag row, because of the reference
			// declared on AlarmTagId.
			this.AlarmTagId = alarmTagId;
			this.LastTagSequenceTime = lastTagSequenceTime;
		}

		/// <inheritdoc />
		[PrimaryKey]
		[AutoIncrement]
		public long Id { get; set; }

		/// <summary>
		/// This declares a foreign key to the Id column of the AlarmTag table, so the tag row has
		/// to exist before this record is written.
		/// </summary>
		[References(typeof(PersistedAlarmTag))]
		public long AlarmTagId { get; set; }

		/// <inheritdoc />
		[Index]
		[StringLength(1024)]
		public string SourceName { get; set; }

		/// <inheritdoc />
		public System.DateTimeOffset EventTime { get; set; }

		/// <inheritdoc />
		public System.DateTimeOffset ReceiptTime { get; set; }

		/// <inheritdoc />
		public bool IsAcknowledged { get; set; }

		/// <inheritdoc />
		public bool IsDisabled { get; set; }

		/// <inheritdoc />
		public bool IsGood { get; set; }

		/// <inheritdoc />
		public bool IsMultiple { get; set; }

		/// <inheritdoc />
		public bool IsOn { get; set; }

		/// <inheritdoc />
		public string State { get; set; }

		/// <inheritdoc />
		public System.DateTimeOffset LastTagSequenceTime { get; set; }
	}
}
