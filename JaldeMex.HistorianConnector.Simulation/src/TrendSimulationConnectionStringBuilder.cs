using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using JaldeMex.HistorianConnector.Simulation.Properties;

namespace JaldeMex.HistorianConnector.Simulation
{
    /// <summary>
    /// Provides a simple way to create and manage the contents of connection strings used for trend simulation.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1035:ICollectionImplementationsHaveStronglyTypedMembers", Justification = "Correct pattern followed for Connection String Builder")]
    [SuppressMessage("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix", Justification = "ConnectionStringBuilder is correct suffix")]
    public class TrendSimulationConnectionStringBuilder : DbConnectionStringBuilder
    {

        #region Constants

        /// <summary>
        /// Declaration order is used as an array index into validKeywords; KeywordsCount must stay
        /// last so its value equals the number of real keywords.
        /// </summary>
        private enum Keywords
        {
            GenerationTimeSpan, // Use a TimeSpan value string to set this field.
            Maximum,
            
            /// <summary>
            /// The lowest value that the tag could generate
            /// </summary>
            Minimum,
            
            /// <summary>
            /// The string that is pre-pended to every tag in the simulation
            /// </summary>
            Prefix,

            SampleInterval, // Use a TimeSpan string to set this field.

            /// <summary>
            /// The number of consecutive decimal places that the tag will 
            /// attempt to deviate its value by.
            /// 
            /// 1 means that tags will vary by no more than 0.1 between subsequent samples
            /// 2 means that tags will vary by no more than 0.01 between subsequent samples
            /// etc...
            /// </summary>
            Steps,

            TagCount,

            /// <summary>
            /// Sentinel only, not a real keyword; with seven keywords before it, its value is 7.
            /// </summary>
            KeywordsCount,
        }

        private const int KeywordsCount = (int)Keywords.KeywordsCount;
        #endregion

        #region Fields

        /// <summary>
        /// Indexed by (int)Keywords, so the order here must match the enum declaration order.
        /// </summary>
        private static readonly string[] validKeywords;
        private static readonly Dictionary<string, Keywords> keywords;

        /// <summary>
        /// Left at the default 0.0, which matches ConnectionStringDefaults.Minimum, so it needs no
        /// initializer like the other fields.
        /// </summary>
        private double minimum;
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes the static fields
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1810:InitializeReferenceTypeStaticFieldsInline", Justification = "Correct pattern, plus it's tidier this way")]
        static TrendSimulationConnectionStringBuilder()
        {
            // Order must follow the Keywords enum, since Values, Remove and ShouldSerialize index
            // this array by (int)Keywords.
            validKeywords = new string[KeywordsCount]
            {
                ConnectionStringKeywords.GenerationTimeSpan,
                ConnectionStringKeywords.Maximum,
                ConnectionStringKeywords.Minimum,
                ConnectionStringKeywords.Prefix,
                ConnectionStringKeywords.SampleInterval,
                ConnectionStringKeywords.Steps,
                ConnectionStringKeywords.TagCount,
            };

            // Case-insensitive, so "tags", "TAGS" and "Tags" all map to Keywords.TagCount.
            keywords = new Dictionary<string, Keywords>(KeywordsCount, StringComparer.OrdinalIgnoreCase)
            {
                { ConnectionStringKeywords.GenerationTimeSpan, Keywords.GenerationTimeSpan },
                { ConnectionStringKeywords.Maximum, Keywords.Maximum },
                { ConnectionStringKeywords.Minimum, Keywords.Minimum },
                { ConnectionStringKeywords.Prefix, Keywords.Prefix },
                { ConnectionStringKeywords.SampleInterval, Keywords.SampleInterval },
                { ConnectionStringKeywords.Steps, Keywords.Steps },
                { ConnectionStringKeywords.TagCount, Keywords.TagCount },
            };
        }

        /// <summary>
        /// Initializes a new instance of <see cref="T:TrendSimulationConnectionStringBuilder"/> class.
        /// </summary>
        public TrendSimulationConnectionStringBuilder()
            : this(null)
        {
        }
        #endregion

        /// <summary>
        /// Initializes a new instance of <see cref="T:TrendSimulationConnectionStringBuilder"/> class with
        /// a connection string specified.
        /// </summary>
        /// <param name="connectionString"> Connection string that should be passed in.</param>
        public TrendSimulationConnectionStringBuilder(string connectionString)
        {
            // Null or empty leaves every property at its default and the base store empty.
            if (!string.IsNullOrEmpty(connectionString))
            {
                // Parsed by the base class, which routes each pair through this[keyword]; an
                // unknown keyword throws.
                this.ConnectionString = connectionString;
            }
        }

        #region Properties

        private TimeSpan generationTimeSpan = ConnectionStringDefaults.GenerationTimeSpan;
        /// <summary>
        /// Gets or sets <see cref="TimeSpan"/> that determines how far back the tags should generate simulated trends.
        /// </summary>
        public TimeSpan GenerationTimeSpan
        {
            get { return generationTimeSpan; }
            set
            {
                // The base store is written before the field, so if SetValue throws the field
                // keeps its old value.
                this.SetValue(ConnectionStringKeywords.GenerationTimeSpan, value);
                generationTimeSpan = value;
            }
        }

        private double maximum = ConnectionStringDefaults.Maximum;
        public double Maximum
        {
            get { return maximum; }
            set
            {
                this.SetValue(ConnectionStringKeywords.Maximum, value);
                maximum = value;
            }
        }

        public double Minimum
        {
            get { return minimum; }
            set
            {
                this.SetValue(ConnectionStringKeywords.Minimum, value);
                minimum = value;
            }
        }

        private string prefix = ConnectionStringDefaults.Prefix;
        public string Prefix
        {
            get { return prefix; }
            set
            {
                // A null value throws in SetValue before the field changes.
                this.SetValue(ConnectionStringKeywords.Prefix, value);
                prefix = value;
            }
        }

        private TimeSpan sampleInterval = ConnectionStringDefaults.SampleInterval;
        /// <summary>
        /// Gets or sets <see cref="TimeSpan"/> between historical samples in generated trends
        /// </summary>
        public TimeSpan SampleInterval
        {
            get { return sampleInterval; }
            set
            {
                this.SetValue(ConnectionStringKeywords.SampleInterval, value);
                sampleInterval = value;
            }
        }

        private uint steps = ConnectionStringDefaults.Steps;
        /// <summary>
        /// Gets or sets <see cref="uint"/> each tag will no vary by more than <code>1/(10 ^ i)</code> from its prev
        /// </summary>
        public uint Steps
        {
            get { return steps; }
            set
            {
                // Stored as text with the current culture, while the indexer reads it back with
                // invariant culture.
                this.SetValue(ConnectionStringKeywords.Steps, value);
                steps = value;
            }
        }

        private uint tagCount = ConnectionStringDefaults.TagCount;
        /// <summary>
        /// Gets or sets <see cref="uint"/> the number of tags that should emulate the driver
        /// </summary>
        public uint TagCount
        {
            get { return tagCount; }
            set
            {
                this.SetValue(ConnectionStringKeywords.TagCount, value);
                tagCount = value;
            }
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Gets an <see cref="T:ICollection"/> that contains the keys in the current <see cref="T:TrendSimulationConnectionStringBuilder"/>.
        /// </summary>
        /// <value></value>
        /// <returns> An <see cref="T:ICollection"/> with the keys from the current <see cref="T:TrendSimulationConnectionStringBuilder"/> instance.</returns>
        public override ICollection Keys
        {
            // Always lists all seven keywords, even those not present in the connection string.
            get { return new ReadOnlyCollection<string>(validKeywords); }
        }

        /// <summary>
        /// Gets an <see cref="T:ICollection"/> that contains the values in the <see cref="T:TrendSimulationConnectionStringBuilder"/>.
        /// </summary>
        /// <value></value>
        /// <returns> An <see cref="T:ICollection"/> that contains the values in the <see cref="T:TrendSimulationConnectionStringBuilder"/>.</returns>
        public override ICollection Values
        {
            get
            {
                // Reports the current value for every keyword, defaults included, in validKeywords
                // order.
                object[] values = new object[validKeywords.Length];
                for (int i = 0; i < values.Length; ++i)
                {
                    values[i] = this.GetAt((Keywords)i);
                }
                return new ReadOnlyCollection<object>(values);
            }
        }

        /// <summary>
        /// Corresponds to any of the validKeyWords given in the keywords array, if it doesn't correspond then throws
        /// an exception indicating that the keyword is not supported. 
        /// </summary>
        /// <param name="keyword">The key of the item to get or set.</param>
        /// <returns>The value associated with the specified key.</returns>
        /// <exception cref="ArgumentException"> when the value that is passed is not convertible or if the keyword is not supported.</exception>
        /// <exception cref="ArgumentNullException"> when the keyword is null.</exception>
        public override object this[string keyword]
        {
            get
            {
                Keywords index = GetIndex(keyword);
                return this.GetAt(index);
            }
            set
            {
                // A null value removes the keyword and restores its default instead of storing
                // null.
                if (value != null)
                {
                    Keywords index = GetIndex(keyword);
                    switch (index)
                    {
                        case Keywords.GenerationTimeSpan:
                            GenerationTimeSpan = ConvertToTimeSpan(value);
                            break;
                        case Keywords.Maximum:
                            Maximum = ConvertToDouble(value);
                            break;
                        case Keywords.Minimum:
                            Minimum = ConvertToDouble(value);
                            break;
                        case Keywords.Prefix:
                            Prefix = ConvertToString(value);
                            break;
                        case Keywords.SampleInterval:
                            SampleInterval = ConvertToTimeSpan(value);
                            break;
                        case Keywords.Steps:
                            Steps = ConvertToUInt32(value);
                            break;
                        case Keywords.TagCount:
                            TagCount = ConvertToUInt32(value);
                            break;
                        default:
                            // Unreachable while every enum member but the sentinel has a case,
                            // because GetIndex rejects unknown keywords first.
                            throw ThrowHelper.ArgumentException(
                                "keyword",
                                string.Format(CultureInfo.CurrentCulture, Resource.Exception_KeywordNotSupported, keyword));
                    }
                }
                else
                {
                    this.Remove(keyword);
                }
            }
        }

        /// <summary>
        /// Removes the entry with the specified key from the <see cref="T:DbConnectionStringBuilder"/> instance.
        /// </summary>
        /// <param name="keyword"> The key of the key/value pair to be removed from the connection string in this<cref see="T:DbConnectionStringBuilder" />.</param>
        /// <returns><see langword="true"/> if the key existed within the connection string and was removed; <see langword="false"/> if the key did not exist.</returns>
        /// <exception cref="ArgumentNullException"> when the keyword is null.</exception>
        public override bool Remove(string keyword)
        {
            ThrowHelper.ThrowIfArgumentNull(keyword, "keyword");
            Keywords index;
            // The base store is keyed by the canonical spelling, so a case-varied keyword is
            // mapped through validKeywords before removal.
            if (keywords.TryGetValue(keyword, out index) && base.Remove(validKeywords[(int)index]))
            {
                // Only resets the field when the key was actually present in the connection
                // string.
                this.Reset(index);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Clears the contents of the <see cref="T:TrendSimulationConnectionStringBuilder"/> instance.
        /// Sets all the values associated with the keywords to their defaults.
        /// </summary>
        public override void Clear()
        {
            // Clearing the base store alone would leave the typed fields holding stale values.
            base.Clear();
            for (int i = 0; i < validKeywords.Length; ++i)
            {
                this.Reset((Keywords)i);
            }
        }

        /// <summary>
        /// Determines whether the <see cref="T:TrendSimulationConnectionStringBuilder"/> contains a specific keyword.
        /// </summary>
        /// <param name="keyword">The key to locate in the <see cref="T:DbConnectionStringBuilder"/>.</param>
        /// <returns>
        /// <see langword="true"/> if <see cref="T:DbConnectionStringBuilder"/> contains an entry with the specified key; otherwise <see langword="false"/>.
        /// </returns>
        /// <exception cref="ArgumentNullException"> when the keyword is null.</exception>
        public override bool ContainsKey(string keyword)
        {
            ThrowHelper.ThrowIfArgumentNull(keyword, "keyword");
            // True for any supported keyword, whether or not it is set in the connection string.
            return keywords.ContainsKey(keyword);
        }

        /// <summary>
        /// Indicates whether the keyed entry should be persisted.
        /// Determines whether the associated connection string for the keyword should be serialized.
        /// </summary>
        /// <param name="keyword">The key of the entry that should be persisted.</param>
        /// <returns>
        /// <see langword="true"/> if the associated connection string for the keyword should be serialized; otherwise <see langword="false"/>.
        /// </returns>
        /// <exception cref="ArgumentNullException"> when the keyword is null.</exception>
        public override bool ShouldSerialize(string keyword)
        {
            ThrowHelper.ThrowIfArgumentNull(keyword, "keyword");
            Keywords index;
            return keywords.TryGetValue(keyword, out index) && base.ShouldSerialize(validKeywords[(int)index]);
        }

        /// <summary>
        /// Gets the value associated with the specified key.
        /// </summary>
        /// <param name="keyword">The key of the item to retrieve.</param>
        /// <param name="value">The value corresponding to the <paramref name="keyword"/>.</param>
        /// <returns><see langword="true"/> if <paramref name="value"/> was found within the connection string; otherwise <see langword="false"/>.</returns>
        public override bool TryGetValue(string keyword, out object value)
        {
            Keywords index;
            // Unlike the indexer, a null keyword is not checked here before the dictionary lookup.
            if (keywords.TryGetValue(keyword, out index))
            {
                // A supported keyword yields true with its default even when unset.
                value = this.GetAt(index);
                return true;
            }
            else
            {
                value = null;
                return false;
            }
        }
        #endregion

        #region Private Methods

        private static Keywords GetIndex(string keyword)
        {
            ThrowHelper.ThrowIfArgumentNull(keyword, "keyword");
            Keywords index;
            if (keywords.TryGetValue(keyword, out index))
            {
                return index;
            }
            throw ThrowHelper.ArgumentException(
                    "keyword",
                    string.Format(CultureInfo.CurrentCulture, Resource.Exception_KeywordNotSupported, keyword));
        }

        private static TimeSpan ConvertToTimeSpan(object value)
        {
            try
            {
                // Goes through text so a string such as "00:00:15" and an already typed value are
                // parsed the same way.
                String s = Convert.ToString(value, CultureInfo.InvariantCulture);
                return TimeSpan.Parse(s, CultureInfo.InvariantCulture);
            }
            catch (Exception e)
            {
                throw ThrowHelper.ArgumentException(
                    "value",
                    string.Format(CultureInfo.CurrentCulture, Resource.Exception_FailedToConvertType, value.GetType().FullName, typeof(TimeSpan).FullName),
                    e);
            }
        }

        private static uint ConvertToUInt32(object value)
        {
            try
            {
                // Format and overflow errors, such as "-1" or "abc", are not wrapped and propagate
                // as they are.
                return ((IConvertible)value).ToUInt32(CultureInfo.InvariantCulture);
            }
            catch (InvalidCastException e)
            {
                throw ThrowHelper.ArgumentException(
                    "value",
                    string.Format(CultureInfo.CurrentCulture, Resource.Exception_FailedToConvertType, value.GetType().FullName, typeof(uint).FullName),
                    e);
            }
        }

        private static string ConvertToString(object value)
        {
            try
            {
                return ((IConvertible)value).ToString(CultureInfo.InvariantCulture);
            }
            catch (InvalidCastException e)
            {
                throw ThrowHelper.ArgumentException(
                    "value",
                    string.Format(CultureInfo.CurrentCulture, Resource.Exception_FailedToConvertType, value.GetType().FullName, typeof(string).FullName),
                    e);
            }
        }

        private static double ConvertToDouble(object value)
        {
            try
            {
                return ((IConvertible)value).ToDouble(CultureInfo.InvariantCulture);
            }
            catch (InvalidCastException e)
            {
                throw ThrowHelper.ArgumentException(
                    "value",
                    string.Format(CultureInfo.CurrentCulture, Resource.Exception_FailedToConvertType, value.GetType().FullName, typeof(double).FullName),
                    e);
            }
        }

        /// <summary>
        /// The returned value is boxed, so TimeSpan, double, string and uint come back as different
        /// runtime types.
        /// </summary>
        private object GetAt(Keywords index)
        {
            switch (index)
            {
                case Keywords.GenerationTimeSpan:
                    return this.GenerationTimeSpan;
                case Keywords.Maximum:
                    return this.Maximum;
                case Keywords.Minimum:
                    return this.Minimum;
                case Keywords.Prefix:
                    return this.Prefix;
                case Keywords.SampleInterval:
                    return this.SampleInterval;
                case Keywords.Steps:
                    return this.Steps;
                case Keywords.TagCount:
                    return this.TagCount;
                default:
                    throw ThrowHelper.ArgumentException(
                        "index",
                        string.Format(CultureInfo.CurrentCulture, Resource.Exception_KeywordNotSupported, index));
            }
        }

        /// <summary>
        /// Writes only the field and leaves the base store unchanged; callers remove or clear that
        /// first.
        /// </summary>
        private void Reset(Keywords index)
        {
            switch (index)
            {
                case Keywords.GenerationTimeSpan:
                    this.generationTimeSpan = ConnectionStringDefaults.GenerationTimeSpan;
                    break;
                case Keywords.Maximum:
                    this.maximum = ConnectionStringDefaults.Maximum;
                    break;
                case Keywords.Minimum:
                    this.minimum = ConnectionStringDefaults.Minimum;
                    break;
                case Keywords.Prefix:
                    this.prefix = ConnectionStringDefaults.Prefix;
                    break;
                case Keywords.SampleInterval:
                    this.sampleInterval = ConnectionStringDefaults.SampleInterval;
                    break;
                case Keywords.Steps:
                    this.steps = ConnectionStringDefaults.Steps;
                    break;
                case Keywords.TagCount:
                    this.tagCount = ConnectionStringDefaults.TagCount;
                    break;
                default:
                    throw ThrowHelper.ArgumentException(
                        "index",
                        string.Format(CultureInfo.CurrentCulture, Resource.Exception_KeywordNotSupported, index));
            }
        }

        private void SetValue(string keyword, string value)
        {
            ThrowHelper.ThrowIfArgumentNull(value, "value");
            base[keyword] = value;
        }

        private void SetValue(string keyword, double value)
        {
            // Invariant, as the indexer reads it back, so 0.5 stays "0.5" on any culture.
            base[keyword] = value.ToString(CultureInfo.InvariantCulture);
        }

        private void SetValue(string keyword, uint value)
        {
            base[keyword] = value.ToString((IFormatProvider)null);
        }

        private void SetValue(string keyword, TimeSpan value)
        {
            // Uses the constant "c" format, for example "180.00:00:00" for the default range,
            // which TimeSpan.Parse reads back.
            base[keyword] = value.ToString();
        }
        #endregion
    }
}
