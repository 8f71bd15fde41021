using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using JaldeMex.Collections.Generic;

namespace JaldeMex.HistorianConnector.Simulation
{
	/// <summary>
	/// Generates trend data for testing purposes
	/// </summary>
	public sealed class SimulationTrendReader : ITrendReader, IConnection, IDisposable
	{
		private const string SimulationCluster = "SimulatorTag";
		
		private readonly List<SimulationTrendTag> tags = new List<SimulationTrendTag>();
		
		private readonly string tagPrefix;
		
		private readonly List<TrendSample> generatedSamples = new List<TrendSample>();
		
		private readonly TimeSpan sampleInterval;
		
		private readonly DateTimeOffset oldestSampleTime;
		
		private readonly double minimumValue;
		
		private readonly double maximumValue;
		
		private readonly double valueRange;
		
		private readonly double valueStep;
		
		private DateTimeOffset lastSampleTime;
		
		private double lastSampleValue;
		
		private bool samplesInitialized;

		/// <summary>
		/// Initializes a new instance of the <see cref="SimulationTrendReader" /> class.
		/// </summary>
		/// <param name="connectionString">The connection string for the simulator</param>
		public SimulationTrendReader(string connectionString)
		{
			ThrowHelper.ThrowIfArgumentNull(connectionString, nameof(connectionString));
			var builder = new TrendSimulationConnectionStringBuilder(connectionString);
			this.tagPrefix = builder.Prefix;
			this.sampleInterval = builder.SampleInterval;
			// Fixed at construction, so reads that start before this time get no samples.
			this.oldestSampleTime = DateTimeOffset.Now.Subtract(builder.GenerationTimeSpan);
			this.minimumValue = builder.Minimum;
			this.maximumValue = builder.Maximum;
			this.valueRange = maximumValue - minimumValue;
			// For example, minimum 0, maximum 100 and 10 steps give a step of 10. The division is
			// done in double, so zero steps gives an infinite step and every sample after the
			// first resets to minimum.
			this.valueStep = (maximumValue - minimumValue) / builder.Steps;
			this.CreateTags(builder.TagCount, minimumValue, maximumValue);
		}

		/// <summary>
		/// Always returns Open
		/// </summary>
		public ConnectionState State => ConnectionState.Open;

		/// <summary>
		/// Occurs after the connection state has changed.
		/// </summary>
		public event EventHandler<ConnectionStateChangedEventArgs> StateChanged;

		/// <summary>
		/// Returns true
		/// </summary>
		/// <returns>
		/// A value indicating success.
		/// </returns>
		public bool Open()
		{
			this.RaiseStateChangedEvent(ConnectionState.Open);
			return true;
		}

		/// <summary>
		/// Raises the state changed event with the closed state
		/// </summary>
		public void Close()
		{
			this.RaiseStateChangedEvent(ConnectionState.Closed);
		}

		/// <summary>
		/// Reads the simulation tags
		/// </summary>
		/// <returns>The set of simulation tags</returns>
		public IReadOnlyCollection<ITrendTag> ReadTags()
		{
			return this.tags.ToReadOnlyCollection<ITrendTag>();
		}

		/// <summary>
		/// Determines the start time of the read operation
		/// </summary>
		/// <param name="tag">The trend tag</param>
		/// <returns>The DateTimeOffset of the first sample</returns>
		public DateTimeOffset DetermineStartTime(ITrendTag tag)
		{
			ThrowHelper.ThrowIfArgumentNull(tag, nameof(tag));

			return DateTimeOffset.Now.Subtract(this.sampleInterval);
		}

		/// <summary>
		/// Returns simulated data for the specified tag
		/// </summary>
		/// <param name="tag">The trend tag</param>
		/// <param name="startTime">The start time of the interval</param>
		/// <param name="endTime">The end time of the interval</param>
		/// <returns>A collection of interpolated trend samples</returns>
		public TrendReadResult ReadData(ITrendTag tag, DateTimeOffset startTime, DateTimeOffset endTime)
		{
			ThrowHelper.ThrowIfArgumentNull(tag, nameof(tag));
			// An equal start and end time is allowed and yields no samples.
			ThrowHelper.ThrowIfArgumentOutOfRange(endTime < startTime, nameof(endTime));

			// Samples at or after now stay cached but are held back here. They are not generated
			// again, so a later read returns them from the cache.
			var results = this.GetSampleValues(startTime, endTime).Where(s => s.Timestamp < DateTimeOffset.Now);

			return new TrendReadResult(results.ToReadOnlyCollection(), false);
		}

		/// <summary>
		/// Does nothing
		/// </summary>
		public void Dispose()
		{
		}

		/// <summary>
		/// Generates simulated tags for testing
		/// </summary>
		/// <param name="tagCount">Number of tags to generate</param>
		/// <param name="minimumValue">The minimum interpolation value</param>
		/// <param name="maximumValue">The maximum interpolation value</param>
		private void CreateTags(uint tagCount, double minimumValue, double maximumValue)
		{
			for (var i = 0; i < tagCount; i++)
			{
				// For example, prefix "T" and index 5 give "T_00000005". A null prefix gives
				// "_00000005".
				var tag = string.Format(CultureInfo.InvariantCulture, "{0}_{1:D8}", this.tagPrefix ?? string.Empty, i);
				var sourceName = string.Format(CultureInfo.InvariantCulture, "{0}.{1}", SimulationCluster, tag);

				var simulationTag = new SimulationTrendTag
				{
					Tag = tag,
					Cluster = SimulationCluster,
					SourceName = sourceName,
					TargetName = sourceName,
					Description = string.Format(CultureInfo.InvariantCulture, "Hello World {0}", i),
					DataType = TagDataType.Float,
					EngineeringZeroScale = minimumValue,
					EngineeringFullScale = maximumValue,
					EngineeringUnits = "%"
				};

				this.tags.Add(simulationTag);
			}
		}

		/// <summary>
		/// Raise the StateChanged event
		/// </summary>
		/// <param name="newState">The new connection state</param>
		private void RaiseStateChangedEvent(ConnectionState newState)
		{
			this.StateChanged?.Invoke(this, new ReaderConnectionStateChangedEventArgs { NewState = newState });
		}

		/// <summary>
		/// Generates IEnumerable of TrendSamples
		/// </summary>
		/// <param name="startTime">The cache refresh start time</param>
		/// <param name="endTime">The cache refresh end time</param>
		/// <returns>IEnumerable of TrendSamples</returns>
		private IEnumerable<TrendSample> GetSampleValues(DateTimeOffset startTime, DateTimeOffset endTime)
		{
			// Clear the cache of values from previously
			var oldValues = this.generatedSamples.Where(s => s.Timestamp < startTime).ToArray();
			// The ToArray above lets the loop remove from the list it was filtered from.
			foreach (var oldValue in oldValues)
				this.generatedSamples.Remove(oldValue);

			// No samples generated for this time period
			if (startTime < this.oldestSampleTime)
				return new TrendSample[0];

			// The ramp state is one sequence shared by every tag, because ReadData ignores the tag
			// beyond its null check. The first read picks a random start in [minimum, maximum) and
			// fixes the time grid at that read's start time.
			if (!this.samplesInitialized)
			{
				this.lastSampleTime = startTime;
				this.lastSampleValue = (new Random().NextDouble() * this.valueRange) + this.minimumValue;
				this.samplesInitialized = true;
			}

			// Steps forward along the grid to the first slot at or after startTime. lastSampleTime
			// never moves back, so a later read that starts earlier only gets samples still in the
			// cache.
			while (this.lastSampleTime < startTime)
			{
				this.lastSampleTime = this.lastSampleTime.Add(this.sampleInterval);
			}

			while (true)
			{
				// The end time is exclusive, and so is the final filter.
				if (this.lastSampleTime >= endTime)
					break;

				this.generatedSamples.Add(new TrendSample
				{
					Value = this.lastSampleValue,
					Timestamp = this.lastSampleTime,
					Quality = OpcQuality.Good,
					StringValue = this.lastSampleValue.ToString(CultureInfo.InvariantCulture)
				});

				this.lastSampleTime = this.lastSampleTime.Add(this.sampleInterval);
				this.lastSampleValue += this.valueStep;
				
				// Only a value strictly above maximum wraps, so maximum itself is emitted. For
				// example, with a step of 10: 90, 100, 0.
				if (this.lastSampleValue > this.maximumValue)
					this.lastSampleValue = this.minimumValue;
			}

			// only return those in the cache that exist between the start and end time
			return this.generatedSamples.Where(s => s.Timestamp >= startTime && s.Timestamp < endTime).ToArray();
		}
	}
}
