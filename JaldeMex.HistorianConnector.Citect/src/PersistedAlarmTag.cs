using JaldeMex.Data.CitectClient;

using ServiceStack.DataAnnotations;
using ServiceStack.OrmLite;

namespace JaldeMex.HistorianConnector.Citect
{
	/// <summary>
	/// Class PersistedAlarmTag.
	/// Implements the JaldeMex.HistorianConnector.Citect.IPersistedAlarmTag.</summary>
	/// <seealso cref="JaldeMex.HistorianConnector.Citect.IPersistedAlarmTag" />
	[Alias("AlarmTag")]
	public class PersistedAlarmTag : IPersistedAlarmTag
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PersistedAlarmTag" /> class.
		/// </summary>
		public PersistedAlarmTag()
		{ }

		/// <summary>
		/// Initializes a new instance of the <see cref="PersistedAlarmTag" /> class.</summary>
		/// <param name="alarmTag">The alarm tag.</param>
		internal PersistedAlarmTag(IAlarmTag alarmTag)
		{
			// alarmTag must be non-null, because every field is copied from it without a check.
			this.SourceName = alarmTag.SourceName;
			this.Tag = alarmTag.Tag;
			this.Cluster = alarmTag.Cluster;
			// The alarm type is stored as its enum name text, not as a number, so renaming a
			// member changes stored values.
			this.AlarmType = alarmTag.AlarmType.ToString();
			this.Area = alarmTag.Area;
			this.Category = alarmTag.Category;
			this.Item = alarmTag.Item;
			this.Name = alarmTag.Name;
			this.Priority = alarmTag.Priority;
			this.Equipment = alarmTag.Equipment;
		}

		/// <inheritdoc />
		[AutoIncrement]
		[PrimaryKey]
		public long Id { get; set; }

		/// <inheritdoc />
		[StringLength(1024)]
		[Index]
		public string SourceName { get; set; }

		/// <inheritdoc />
		public string Tag { get; set; }

		/// <inheritdoc />
		public string Cluster { get; set; }

		/// <inheritdoc />
		public string AlarmType { get; set; }

		/// <inheritdoc />
		public string Area { get; set; }

		/// <inheritdoc />
		public int Category { get; set; }

		/// <inheritdoc />
		public string Item { get; set; }

		/// <inheritdoc />
		public string Name { get; set; }

		/// <inheritdoc />
		public int Priority { get; set; }

		/// <inheritdoc />
		public string Equipment { get; set; }
	}
}
