using System;

namespace JaldeMex.IO.Citect.Trends {
    /// <summary>
    /// Represents a trend sample.
    /// </summary>
    public sealed class TrendSample {
        #region Constructors
        /// <summary>
        /// Samples are created only inside this library; properties are filled in after
        /// construction.
        /// </summary>
        internal TrendSample() {
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets a value indicating whether the sampled value is not available.
        /// </summary>
        public bool NotAvailable { get; internal set; }
        /// <summary>
        /// Gets a value indicating whether the sampled value was gated.
        /// </summary>
        public bool Gated { get; internal set; }
        /// <summary>
        /// Gets the sample time.
        /// </summary>
        public DateTimeOffset EventTime { get; internal set; }
        /// <summary>
        /// Gets the sample value.
        /// </summary>
        public double Value { get; internal set; }
        #endregion
    }
}
