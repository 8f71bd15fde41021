/*
 * Keeps clusters, alarm tags, alarm transitions and last alarm records in dictionaries keyed by
 * cluster name or tag source name, and gives each new entry an id from that kind's own counter. A
 * tag must be added through FindOrCreateAlarmTag before any transition or last record can be
 * stored for its source name. Those later calls look up the tag id first, and they store nothing
 * when the name is unknown. RemoveAlarmTag drops only the tag entry; transitions go through
 * RemoveAlarmTransitions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JaldeMex.Data.CitectClient;

namespace JaldeMex.HistorianConnector.Citect
{
	// ReSharper disable once ClassNeverInstantiated.Global
	public class InMemoryEventStore : IAlarmStore
	{
		#region Fields
		/// <summary>
		/// Each next*Id counter holds the id the next new entry of its kind will get. Counters only
		/// grow, so an id is not handed out again after its entry is removed.
		/// </summary>
		private long nextClusterId;
		private readonly Dictionary<string, IPersistedCluster> clusters = new Dictionary<string, IPersistedCluster>();
		private long nextAlarmTagId;
		private readonly Dictionary<string, IPersistedAlarmTag> alarmTags = new Dictionary<string, IPersistedAlarmTag>();
		private long nextAlarmTransitionId;
		/// <summary>
		/// Transitions are grouped per source name, in the order they were created.
		/// </summary>
		private readonly Dictionary<string, List<PersistedAlarmTransition>> alarmTransitions = new Dictionary<string, List<PersistedAlarmTransition>>();
		private long nextAlarmLastRecordId;
		private readonly Dictionary<string, PersistedAlarmLastRecord> alarmLastRecords = new Dictionary<string, PersistedAlarmLastRecord>();

		#endregion
		#region Constructors and Destructors
		/// <summary>
		/// Starting every counter at 1 keeps real ids above 0, so a tag id of 0 or less can mean
		/// "no such tag".
		/// </summary>
		public InMemoryEventStore()
		{
			nextClusterId = 1;
			nextAlarmTagId = 1;
			nextAlarmTransitionId = 1;
			nextAlarmLastRecordId = 1;
		}
		#endregion
		#region Public Methods and Operators
		public IPersistedCluster FindOrCreateCluster(string cluster, DateTimeOffset lastSequenceTime, DateTimeOffset lastConfigChangeTime)
		{
			// The lookup, taking the id and inserting the entry happen together under the lock on
			// the dictionary, so a cluster name asked for by two threads at once is created once.
			lock (clusters)
			{
				if (clusters.TryGetValue(cluster, out var result))
					return result;

				var item = new PersistedCluster(cluster, lastSequenceTime, lastConfigChangeTime);
				item.Id = nextClusterId;
				nextClusterId++;
				clusters[cluster] = item;
				return item;
			}
		}

		public void UpdateCluster(IPersistedCluster cluster)
		{
		}

		/// <summary>
		/// The dictionary is keyed by name, so finding an id scans all values. An unknown id does
		/// nothing.
		/// </summary>
		public void RemoveCluster(long id)
		{
			lock (clusters)
			{
				var item = clusters.Values.FirstOrDefault(t => t.Id == id);
				if (item != null)
					clusters.Remove(item.Cluster);
			}
		}

		public IReadOnlyCollection<PersistedCluster> RetrieveClusters()
		{
			// Returns a new list as a snapshot. The cast holds because FindOrCreateCluster only
			// stores PersistedCluster objects.
			return clusters.Values.Cast<PersistedCluster>().ToList();
		}

		public IPersistedAlarmTag FindOrCreateAlarmTag(IAlarmTag alarmTag)
		{
			ThrowHelper.ThrowIfArgumentNull(alarmTag, nameof(alarmTag));

			// Same id rule as for clusters: the first tag gets 1, and each new tag gets the next
			// number. The lookup is under the lock too, as the alarm manager adds tags in parallel.
			lock (alarmTags)
			{
				if (alarmTags.TryGetValue(alarmTag.SourceName, out var result))
					return result;

				var item = new PersistedAlarmTag(alarmTag);
				item.Id = nextAlarmTagId;
				nextAlarmTagId++;
				alarmTags[alarmTag.SourceName] = item;
				return item;
			}
		}

		public long RetrieveAlarmTagId(string sourceName)
		{
			// Returns -1 when no tag has this source name, which callers test with "<= 0".
			return alarmTags.TryGetValue(sourceName, out var result) ? result.Id : -1;
		}

		public void UpdateAlarmTag(IPersistedAlarmTag alarmTag)
		{
		}

		public void RemoveAlarmTag(long id)
		{
			var item = alarmTags.Values.FirstOrDefault(t => t.Id == id);
			if (item != null)
				alarmTags.Remove(item.SourceName);
		}

		public PersistedAlarmTag RetrieveAlarmTag(string sourceName)
		{
			// For an unknown name, result is left null and the cast returns null.
			alarmTags.TryGetValue(sourceName, out var result);
			return (PersistedAlarmTag)result;
		}

		public void CreateAlarmTransition(string sourceName, AlarmTransition transition)
		{
			// For example, a source name never passed to FindOrCreateAlarmTag yields -1, and the
			// transition is dropped without an error.
			long alarmTagId = RetrieveAlarmTagId(sourceName);
			if (alarmTagId <= 0)
				return;

			var item = new PersistedAlarmTransition(sourceName, alarmTagId, transition);
			lock (alarmTransitions)
			{
				// The id is taken inside the lock so two threads can't get the same number. The
				// list for a name is created with its first transition.
				item.Id = nextAlarmTransitionId;
				nextAlarmTransitionId++;
				if (!alarmTransitions.TryGetValue(sourceName, out var items))
					alarmTransitions[sourceName] = items = new List<PersistedAlarmTransition>();
				items.Add(item);
			}
		}

		public void RemoveAlarmTransitions(string sourceName)
		{
			lock (alarmTransitions)
			{
				alarmTransitions.Remove(sourceName);
			}
		}

		public IReadOnlyCollection<PersistedAlarmTransition> RetrieveAlarmTransitions(string sourceName)
		{
			if (alarmTransitions.TryGetValue(sourceName, out var result))
				return result.ToList();
			return new List<PersistedAlarmTransition>();
		}

		public IPersistedAlarmLastRecord FindOrCreateAlarmLastRecord(string sourceName, DateTimeOffset lastTagSequenceTime, IPersistedAlarmRecord alarmRecord)
		{
			// An existing record is returned as it is. lastTagSequenceTime and alarmRecord are
			// then ignored, so this call does not refresh the record.
			if (alarmLastRecords.TryGetValue(sourceName, out var result))
				return result;

			// No record is made for a tag the store does not hold.
			long alarmTagId = RetrieveAlarmTagId(sourceName);
			if (alarmTagId <= 0)
				return null;

			var item = new PersistedAlarmLastRecord(sourceName, alarmTagId, lastTagSequenceTime, alarmRecord);
			lock (alarmLastRecords)
			{
				item.Id = nextAlarmLastRecordId;
				nextAlarmLastRecordId++;
				alarmLastRecords[sourceName] = item;
			}
			return item;
		}

		public void UpdateAlarmLastRecord(IPersistedAlarmLastRecord alarmLastRecord)
		{
		}

		public PersistedAlarmLastRecord RetrieveAlarmLastRecord(string sourceName)
		{
			alarmLastRecords.TryGetValue(sourceName, out var result);
			// Returns null when no record exists for the name.
			return result;
		}

		#endregion
	}
}
