/*
 * Combines a persisted alarm tag record with a snapshot of a source alarm tag's attributes. Id,
 * Tag, Cluster and SourceName are read live from the persisted record. The target name, type,
 * description, item, priority, equipment, name, comment and custom fields are copied once at
 * construction and can then change independently of the source.
 */
namespace JaldeMex.HistorianConnector.Citect
{
	using Data.CitectClient;

	public class CollectorAlarmTag : IConnectorAlarmTag
	{
		/// <summary>
		/// Both arguments must be non-null, and the internal constructor limits creation to this
		/// assembly.
		/// </summary>
		internal CollectorAlarmTag(IAlarmTag alarmTag, IPersistedAlarmTag persistedAlarmTag)
		{
			ThrowHelper.ThrowIfArgumentNull(alarmTag, "alarmTag");
			ThrowHelper.ThrowIfArgumentNull(persistedAlarmTag, "persistedAlarmTag");

			PersistedAlarmTag = persistedAlarmTag;
			
			TargetName = alarmTag.TargetName;
			// The target key and status start at 0 and Unknown, and stay that way until a caller
			// assigns them.
			TargetKey = 0;
			TargetStatus = TagStatus.Unknown;

			AlarmType = alarmTag.AlarmType;
			Description = alarmTag.Description;
			Item = alarmTag.Item;
			Priority = alarmTag.Priority;
			Equipment = alarmTag.Equipment;
			Name = alarmTag.Name;
			
			Comment = alarmTag.Comment;
			Custom1 = alarmTag.Custom1;
			Custom2 = alarmTag.Custom2;
			Custom3 = alarmTag.Custom3;
			Custom4 = alarmTag.Custom4;
			Custom5 = alarmTag.Custom5;
			Custom6 = alarmTag.Custom6;
			Custom7 = alarmTag.Custom7;
			Custom8 = alarmTag.Custom8;
			
			// These values are not set from the Citect alarm tag.
			ReadyForDeletion = false;
			// Starts true, so each new instance begins flagged as needing a flush.
			FlushRequired = true;
		}

		/// <summary>
		/// Reads through to PersistedAlarmTag on every access rather than keeping its own copy.
		/// </summary>
		public long Id { get { return PersistedAlarmTag.Id; } }

		public IPersistedAlarmTag PersistedAlarmTag { get; private set; }
		
		public uint TargetKey { get; set; }

		public TagStatus TargetStatus { get; set; }
		
		public string Tag { get { return PersistedAlarmTag.Tag; } }
		
		public string Cluster { get { return PersistedAlarmTag.Cluster; } }

		public string SourceName { get { return PersistedAlarmTag.SourceName; } }
		
		public string TargetName { get; set; }

		public CitectAlarmType AlarmType { get; set; }

		public string Description { get; set; }

		public bool FlushRequired { get; set; }

		public bool ReadyForDeletion { get; set; }

		public string Comment { get; set; }

		/// <summary>
		/// The constructor does not set High through Deviation, so these stay null or 0 until
		/// assigned.
		/// </summary>
		public string High { get; set; }

		public string HighHigh { get; set; }

		public string Low { get; set; }

		public string LowLow { get; set; }

		public int Priority { get; set; }

		public string Area { get; set; }

		public int Category { get; set; }

		public string Rate { get; set; }

		public string Deviation { get; set; }

		public string Item { get; set; }

		public string Name { get; set; }

		public string Equipment { get; set; }

		public string Custom1 { get; set; }

		public string Custom2 { get; set; }

		public string Custom3 { get; set; }

		public string Custom4 { get; set; }

		public string Custom5 { get; set; }

		public string Custom6 { get; set; }

		public string Custom7 { get; set; }

		public string Custom8 { get; set; }
		
		/// <summary>
		/// The constructor does not set this, so it starts false.
		/// </summary>
		public bool HasEvents { get; set; }
	}
}
