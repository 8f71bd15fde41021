#pragma warning disable 1591

namespace JaldeMex.HistorianConnector.Wonderware
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Data.Common;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using JaldeMex.HistorianConnector.Wonderware.Properties;

    /// <summary>
    ///     Provides a simple way to create and manage the contents of connection strings used to
    ///     connect to the Historian.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1035:ICollectionImplementationsHaveStronglyTypedMembers",
        Justification = "Correct pattern followed for Connection String Builder")]
    [SuppressMessage("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix",
        Justification = "ConnectionStringBuilder is correct suffix")]
    public class HistorianConnectionStringBuilder : DbConnectionStringBuilder
    {
        /// <summary>
        /// Each member's integer value is its index into validKeywords. KeywordsCount is a sentinel
        /// with no key name, so it has no array slot.
        /// </summary>
        private enum Keywords
        {
            // keywords are index into validKeywords array keep matching

            UserId,

            Password,

            DataSource,

            ConnectTimeout,

            StoreForwardPath,

            StoreForwardFreeDisk,

            Port,

            EnableCompression,

            ThrottlingBandwidth,

            BufferSize,

            PacketTimeout,

            StoreForwardMinDuration,

            KeywordsCount
        }

        private bool isCompressionEnabled;

        private uint throttlingBandwidthKbps;

        private string dataSource = ConnectionStringDefaults.DataSource;

        private string userId = ConnectionStringDefaults.UserId;

        private string password = ConnectionStringDefaults.Password;

        private int connectTimeout = ConnectionStringDefaults.ConnectTimeout;

        private ushort port = 32568;

        private string storeForwardPath = string.Empty;
        
        private uint storeForwardFreeDisk = 125;

        private ushort bufferSizeMegabytes = 8;

        private uint packetTimeoutMilliseconds = 1000;

        private uint storeForwardMinDurationSeconds = 30;
        
        /// <summary>
        /// This equals Keywords.KeywordsCount. Adding a key means changing the enum, the array,
        /// the dictionary, the indexer, GetAt and Reset together.
        /// </summary>
        private const int KeywordsCount = (int)Keywords.KeywordsCount;

        private static readonly string[] validKeywords;

        private static readonly Dictionary<string, Keywords> keywords;

        [SuppressMessage("Microsoft.Performance", "CA1810:InitializeReferenceTypeStaticFieldsInline",
            Justification = "Correct pattern, plus it's tidier this way")]
        static HistorianConnectionStringBuilder()
        {
            // Using explicitly constructed array here just to be clear what order index keywords appear in
            // Order must match Keywords enum above
            string[] knownKeywords = new string[KeywordsCount];
            // Slots are filled by enum index, not in enum order, so each entry lands at the
            // position its Keywords value names. Keys and Values rely on index i of this array
            // matching (Keywords)i.
            knownKeywords[(int)Keywords.ConnectTimeout] = ConnectionStringKeywords.ConnectTimeout;
            knownKeywords[(int)Keywords.DataSource] = ConnectionStringKeywords.DataSource;
            knownKeywords[(int)Keywords.Password] = ConnectionStringKeywords.Password;
            knownKeywords[(int)Keywords.StoreForwardPath] = ConnectionStringKeywords.StoreForwardPath;
            knownKeywords[(int)Keywords.StoreForwardFreeDisk] = ConnectionStringKeywords.StoreForwardFreeDisk;
            knownKeywords[(int)Keywords.UserId] = ConnectionStringKeywords.UserId;
            knownKeywords[(int)Keywords.Port] = ConnectionStringKeywords.Port;
            knownKeywords[(int)Keywords.EnableCompression] = ConnectionStringKeywords.EnableCompression;
            knownKeywords[(int)Keywords.ThrottlingBandwidth] = ConnectionStringKeywords.ThrottlingBandwidth;
            knownKeywords[(int)Keywords.BufferSize] = ConnectionStringKeywords.BufferSize;
            // The connection-string key for PacketTimeoutMilliseconds is "Package Timeout". The
            // setter and the dictionary use the same text, so stored strings must use it too.
            knownKeywords[(int)Keywords.PacketTimeout] = ConnectionStringKeywords.PacketTimeout;
            knownKeywords[(int)Keywords.StoreForwardMinDuration] = ConnectionStringKeywords.StoreForwardMinDuration;

            validKeywords = knownKeywords;
            // The lookup is case-insensitive, so "port", "PORT" and "Port" all resolve to
            // Keywords.Port. Its names must stay identical to the array above, because Remove and
            // ShouldSerialize map back through validKeywords to the exact key held in the base
            // builder.
            keywords = new Dictionary<string, Keywords>(KeywordsCount, StringComparer.OrdinalIgnoreCase)
            {
                { ConnectionStringKeywords.ConnectTimeout, Keywords.ConnectTimeout },
                { ConnectionStringKeywords.DataSource, Keywords.DataSource },
                { ConnectionStringKeywords.Password, Keywords.Password },
                { ConnectionStringKeywords.StoreForwardPath, Keywords.StoreForwardPath },
                { ConnectionStringKeywords.StoreForwardFreeDisk, Keywords.StoreForwardFreeDisk },
                { ConnectionStringKeywords.UserId, Keywords.UserId },
                { ConnectionStringKeywords.Port, Keywords.Port },
                { ConnectionStringKeywords.EnableCompression, Keywords.EnableCompression },
                { ConnectionStringKeywords.ThrottlingBandwidth, Keywords.ThrottlingBandwidth },
                { ConnectionStringKeywords.BufferSize, Keywords.BufferSize },
                { ConnectionStringKeywords.PacketTimeout, Keywords.PacketTimeout },
                { ConnectionStringKeywords.StoreForwardMinDuration, Keywords.StoreForwardMinDuration }
            };
        }

        /// <summary>
        ///     Initializes a new instance of the HistorianConnectionStringBuilder
        ///     class with an empty connection string.
        /// </summary>
        public HistorianConnectionStringBuilder()
            : this(null)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the HistorianConnectionStringBuilder
        ///     class. The provided connection string provides the data for the instance's internal
        ///     connection information.
        /// </summary>
        /// <param name="connectionString">
        ///     The basis for the object's internal connection information. Parsed into name/value
        ///     pairs. Invalid key names raise System.ArgumentException.
        /// </param>
        public HistorianConnectionStringBuilder(string connectionString)
        {
            // With a null or empty string, every field keeps its initializer default and the base
            // holds no keys.
            if (!string.IsNullOrEmpty(connectionString))
            {
                // Assigning ConnectionString makes the base class parse the pairs and store each
                // one through the indexer setter. Unknown keys therefore raise ArgumentException,
                // and typed fields are filled from the text.
                ConnectionString = connectionString;
            }
        }

        /// <summary>
        ///     Gets or sets the connection timeout.
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">value is not equal or greater than 0.</exception>
        public int ConnectTimeout
        {
            get
            {
                return connectTimeout;
            }

            set
            {
                // Zero is accepted; only negative values are rejected. Negative values are checked
                // before anything is written, so a failed set leaves both the base string and the
                // field unchanged.
                ThrowHelper.ThrowIfArgumentOutOfRange(value < 0, ConnectionStringKeywords.ConnectTimeout);

                // The base string is written before the field. If SetValue throws, the field keeps
                // its old value.
                SetValue(ConnectionStringKeywords.ConnectTimeout, value);
                connectTimeout = value;
            }
        }

        /// <summary>
        ///     Gets or sets the server to connect to.
        /// </summary>
        public string DataSource
        {
            get
            {
                return dataSource;
            }

            set
            {
                SetValue(ConnectionStringKeywords.DataSource, value);
                dataSource = value;
            }
        }

        /// <summary>
        ///     Gets or sets the password for the account.
        /// </summary>
        public string Password
        {
            get
            {
                return password;
            }

            set
            {
                SetValue(ConnectionStringKeywords.Password, value);
                password = value;
            }
        }

        /// <summary>
        /// Gets or Sets the directory that is used as the pass-through store-forward buffer.
        /// If set to empty string, the default Client Local Data directory is used.
        /// </summary>
        public string StoreForwardPath
        {
            get
            {
                return storeForwardPath;
            }

            set
            {
                SetValue(ConnectionStringKeywords.StoreForwardPath, value);
                storeForwardPath = value;
            }
        }
        
        /// <summary>
        /// Gets or Sets when a store-forward buffer has a minimum capacity (in mB) it stops 
        /// writing sample data to the buffer to prevent the free space on the disk decreasing 
        /// below the specified value.
        /// </summary>
        public uint StoreForwardFreeDiskMegabytes
        {
            get
            {
                return storeForwardFreeDisk;
            }

            set
            {
                // This is held as megabytes. For example, the default 125 keeps at least 125 MB of
                // disk free.
                SetValue(ConnectionStringKeywords.StoreForwardFreeDisk, value);
                storeForwardFreeDisk = value;
            }
        }
        
        /// <summary>
        /// Gets or Sets the Wonderware account name to use to connect to the Historian.
        /// </summary>
        public string UserId
        {
            get
            {
                return userId;
            }

            set
            {
                SetValue(ConnectionStringKeywords.UserId, value);
                userId = value;
            }
        }
        
        /// <summary>
        /// Gets or Sets the port.
        /// </summary>
        public ushort Port
        {
            get
            {
                return port;
            }

            set
            {
                // The ushort overloads are not defined, so the value widens to the int overload
                // and is stored as plain digits.
                SetValue(ConnectionStringKeywords.Port, value);
                port = value;
            }
        }

        /// <summary>
        /// Gets or Sets wether the compression is enabled or not.
        /// </summary>
        public bool IsCompressionEnabled
        {
            get
            {
                return isCompressionEnabled;
            }

            set
            {
                SetValue(ConnectionStringKeywords.EnableCompression, value);
                isCompressionEnabled = value;
            }
        }

        /// <summary>
        /// Gets or Sets the maximum rate at which data can be sent to the Wonderware
        /// Historian using the HTTP protocol, in Kbytes per second. This rate applies to 
        /// each store-and-forward buffer in order of priority. The default value is 0,
        /// which indicates that there is no throttling of the buffer data.
        /// </summary>
        public uint ThrottlingBandwidthKbps
        {
            get
            {
                return throttlingBandwidthKbps;
            }

            set
            {
                SetValue(ConnectionStringKeywords.ThrottlingBandwidth, value);
                throttlingBandwidthKbps = value;
            }
        }

        /// <summary>
        /// Gets or Sets the size in megabytes of the buffer that is used by the Wonderware Historian Client to
        /// store AnalogHistory records and IntegerHistory records sent over
        /// the aahClientAccessPoint connection. The default is 8 megabytes. A value of 0
        /// disables Storage.
        /// </summary>
        public ushort BufferSizeMegabytes
        {
            get
            {
                return bufferSizeMegabytes;
            }

            set
            {
                // The type limits this to 0 through 65535 megabytes. Larger text fails when the
                // key is assigned through the indexer.
                SetValue(ConnectionStringKeywords.BufferSize, value);
                bufferSizeMegabytes = value;
            }
        }

        /// <summary>
        /// Gets or Sets the time in milliseconds the aahClientAccessPoint waits before starting the 
        /// network protocol to send history data and histM events messages
        /// to the Wonderware Historian. The value must be an integer
        /// that represents a number of milliseconds.
        /// </summary>
        public uint PacketTimeoutMilliseconds
        {
            get
            {
                return packetTimeoutMilliseconds;
            }

            set
            {
                SetValue(ConnectionStringKeywords.PacketTimeout, value);
                packetTimeoutMilliseconds = value;
            }
        }

        /// <summary>
        /// Gets or Sets the minimum time (in seconds) that data will be retained in the store-and-forward 
        /// buffer before the oldest data packet in the buffer is deleted 
        /// when the free disk limit (specified in StoreForwardFreeDiskMegabytes) has been reached.
        /// </summary>
        public uint StoreForwardMinDurationSeconds
        {
            get
            {
                return storeForwardMinDurationSeconds;
            }

            set
            {
                // This is held in seconds, with a default of 30.
                SetValue(ConnectionStringKeywords.StoreForwardMinDuration, value);
                storeForwardMinDurationSeconds = value;
            }
        }

        /// <summary>
        ///     Gets an System.Collections.ICollection that contains the keys in this
        ///     HistorianConnectionStringBuilder.
        /// </summary>
        public override ICollection Keys
        {
            get
            {
                // This lists every supported keyword whether or not a value has been set, so it
                // always returns 12 entries in enum order.
                return new ReadOnlyCollection<string>(validKeywords);
            }
        }

        /// <summary>
        ///     Gets an ICollection that contains the values in this HistorianConnectionStringBuilder.
        /// </summary>
        public override ICollection Values
        {
            get
            {
                // Values are read through GetAt, so unset keys report their defaults. For example,
                // a new builder reports Port as 32568, not null.
                var values = new object[validKeywords.Length];

                for (int i = 0; i < values.Length; ++i)
                {
                    values[i] = GetAt((Keywords)i);
                }

                return new ReadOnlyCollection<object>(values);
            }
        }

        /// <summary>
        ///     Gets or sets the value associated with the specified key.
        /// </summary>
        /// <param name="keyword">
        ///     The key of the item to get or set.
        /// </param>
        /// <returns>The value associated with the specified key.</returns>
        /// <exception cref="ArgumentException">
        ///     The keyword is an unsupported one.
        /// </exception>
        /// <exception cref="FormatException">
        ///     The Historian Connection string, created from the builder instance, is not valid. It can occur when keyword does not
        ///     have a valid value set. For example, if empty string is set to Port property.
        /// </exception>
        public override object this[string keyword]
        {
            get
            {
                var index = GetIndex(keyword);
                return GetAt(index);
            }

            set
            {
                // Assigning null removes the key and restores the field's default instead of
                // storing a value.
                if (value != null)
                {
                    var index = GetIndex(keyword);
                    // Each value goes through the typed property, so range checks and the
                    // base-string update happen in one place. For example, the string "70000" for
                    // Port passes the conversion step and then fails in Convert.ToUInt16 with an
                    // OverflowException. A non-numeric string fails with a FormatException, and
                    // neither is wrapped as ArgumentException.
                    switch (index)
                    {
                        case Keywords.DataSource:
                            this.DataSource = ConvertToString(value);
                            break;
                        case Keywords.Password:
                            this.Password = ConvertToString(value);
                            break;
                        case Keywords.StoreForwardPath:
                            this.StoreForwardPath = ConvertToString(value);
                            break;
                        case Keywords.StoreForwardFreeDisk:
                            this.StoreForwardFreeDiskMegabytes = ConvertToUInt32(value);
                            break;
                        case Keywords.UserId:
                            this.UserId = ConvertToString(value);
                            break;
                        case Keywords.ConnectTimeout:
                            this.ConnectTimeout = ConvertToInt32(value);
                            break;
                        case Keywords.Port:
                            this.Port = ConvertToUInt16(value);
                            break;
                        case Keywords.EnableCompression:
                            this.IsCompressionEnabled = ConvertToBoolean(value);
                            break;
                        case Keywords.ThrottlingBandwidth:
                            this.ThrottlingBandwidthKbps = ConvertToUInt32(value);
                            break;
                        case Keywords.BufferSize:
                            this.BufferSizeMegabytes = ConvertToUInt16(value);
                            break;
                        case Keywords.PacketTimeout:
                            this.PacketTimeoutMilliseconds = ConvertToUInt32(value);
                            break;
                        case Keywords.StoreForwardMinDuration:
                            this.StoreForwardMinDurationSeconds = ConvertToUInt32(value);
                            break;
                        default:
                            // This is reached only if a Keywords value has no case above, because
                            // GetIndex already rejects unknown names.
                            throw ThrowHelper.ArgumentException("keyword", string.Format(CultureInfo.CurrentCulture, Resource.Exception_KeywordNotSupported, keyword));
                    }
                }
                else
                {
                    Remove(keyword);
                }
            }
        }

        /// <summary>
        ///     Removes the entry with the specified key from the
        ///     System.Data.Common.DbConnectionStringBuilder instance.
        /// </summary>
        /// <param name="keyword">The key of the key/value pair to be removed from the connection string in this System.Data.Common.DbConnectionStringBuilder.</param>
        /// <returns>true if the key existed within the connection string and was removed; false if the key did not exist.</returns>
        public override bool Remove(string keyword)
        {
            ThrowHelper.ThrowIfArgumentNull(keyword, "keyword");

            Keywords index;
            // The key is removed from the base under its canonical spelling, so "port" removes the
            // entry stored as "Port". The field is reset only when the base actually held the key.
            if (keywords.TryGetValue(keyword, out index) && base.Remove(validKeywords[(int)index]))
            {
                Reset(index);
                return true;
            }

            return false;
        }

        /// <summary>
        ///     Clears the contents of the System.Data.Common.DbConnectionStringBuilder
        ///     instance.
        /// </summary>
        public override void Clear()
        {
            // The base entries are cleared first, then every field goes back to the same defaults
            // as the field initializers.
            base.Clear();
            for (int i = 0; i < validKeywords.Length; ++i)
            {
                Reset((Keywords)i);
            }
        }

        /// <summary>
        ///     Determines whether the HistorianConnectionStringBuilder contains a specific key.
        /// </summary>
        /// <param name="keyword">The key to locate in the HistorianConnectionStringBuilder.</param>
        /// <returns>true if the HistorianConnectionStringBuilder contains an entry with the specified key; otherwise false.</returns>
        public override bool ContainsKey(string keyword)
        {
            ThrowHelper.ThrowIfArgumentNull(keyword, "keyword");

            // This answers whether the keyword is supported, not whether it was set. It returns
            // true for any of the 12 names even on an empty builder.
            return keywords.ContainsKey(keyword);
        }

        /// <summary>
        ///     Indicates whether the specified key exists in this HistorianConnectionStringBuilder instance.
        /// </summary>
        /// <param name="keyword">The key to locate in the System.Data.Common.DbConnectionStringBuilder.</param>
        /// <returns>true if the System.Data.Common.DbConnectionStringBuilder  contains an entry with the specified key; otherwise false.</returns>
        public override bool ShouldSerialize(string keyword)
        {
            ThrowHelper.ThrowIfArgumentNull(keyword, "keyword");

            Keywords index;
            // This is true only for a supported keyword that currently has an entry in the base
            // string, unlike ContainsKey.
            return keywords.TryGetValue(keyword, out index) && base.ShouldSerialize(validKeywords[(int)index]);
        }

        /// <summary>
        ///     Retrieves a value corresponding to the supplied key from this HistorianConnectionStringBuilder.
        /// </summary>
        /// <param name="keyword">The key of the item to retrieve.</param>
        /// <param name="value">
        ///     The value corresponding to keyword.
        /// </param>
        /// <returns>true if keyword was found within the connection string, false otherwise.</returns>
        public override bool TryGetValue(string keyword, out object value)
        {
            Keywords index;
            // Any supported keyword succeeds and yields the current or default value. A null
            // keyword is not checked here and reaches Dictionary.TryGetValue.
            if (keywords.TryGetValue(keyword, out index))
            {
                value = GetAt(index);
                return true;
            }

            value = null;
            return false;
        }

        private static Keywords GetIndex(string keyword)
        {
            ThrowHelper.ThrowIfArgumentNull(keyword, "keyword");

            Keywords index;
            if (keywords.TryGetValue(keyword, out index))
            {
                return index;
            }

            // Both null and unknown names are rejected here, so the indexer getter never returns a
            // value for an unsupported key.
            throw ThrowHelper.ArgumentException("keyword", string.Format(CultureInfo.CurrentCulture, Resource.Exception_KeywordNotSupported, keyword));
        }

        private static int ConvertToInt32(object value)
        {
            try
            {
                // InvariantCulture fixes number parsing, so "1000" parses the same on every
                // machine locale. Only InvalidCastException is rewrapped; format and overflow
                // errors pass through unchanged.
                return Convert.ToInt32(value, CultureInfo.InvariantCulture);
            }
            catch (InvalidCastException e)
            {
                throw ThrowHelper.ArgumentException("value", string.Format(CultureInfo.CurrentCulture, Resource.Exception_FailedToConvertType, value.GetType().FullName, typeof(int).FullName), e);
            }
        }

        private static uint ConvertToUInt32(object value)
        {
            try
            {
                return Convert.ToUInt32(value, CultureInfo.InvariantCulture);
            }
            catch (InvalidCastException e)
            {
                throw ThrowHelper.ArgumentException("value", string.Format(CultureInfo.CurrentCulture, Resource.Exception_FailedToConvertType, value.GetType().FullName, typeof(uint).FullName), e);
            }
        }

        private static string ConvertToString(object value)
        {
            try
            {
                // Any IConvertible, such as an int, becomes its invariant text. For example, 5
                // becomes "5". Types that are not IConvertible fail the cast and are reported as
                // ArgumentException.
                return ((IConvertible)value).ToString(CultureInfo.InvariantCulture);
            }
            catch (InvalidCastException e)
            {
                throw ThrowHelper.ArgumentException("value", string.Format(CultureInfo.CurrentCulture, Resource.Exception_FailedToConvertType, value.GetType().FullName, typeof(string).FullName), e);
            }
        }

        private static ushort ConvertToUInt16(object value)
        {
            try
            {
                return Convert.ToUInt16(value, CultureInfo.InvariantCulture);
            }
            catch (InvalidCastException e)
            {
                throw ThrowHelper.ArgumentException("value", string.Format(CultureInfo.CurrentCulture, Resource.Exception_FailedToConvertType, value.GetType().FullName, typeof(ushort).FullName), e);
            }
        }

        private static bool ConvertToBoolean(object value)
        {
            try
            {
                // This accepts "True" or "false" in any case, and numbers, where 0 is false. Other
                // strings throw FormatException.
                return Convert.ToBoolean(value, CultureInfo.InvariantCulture);
            }
            catch (InvalidCastException e)
            {
                throw ThrowHelper.ArgumentException("value", string.Format(CultureInfo.CurrentCulture, Resource.Exception_FailedToConvertType, value.GetType().FullName, typeof(bool).FullName), e);
            }
        }

        /// <summary>
        /// This reads through the public properties, so unset keys return the defaults held in the
        /// fields.
        /// </summary>
        private object GetAt(Keywords index)
        {
            switch (index)
            {
                case Keywords.ConnectTimeout:
                    return this.ConnectTimeout;

                case Keywords.DataSource:
                    return this.DataSource;

                case Keywords.Password:
                    return this.Password;

                case Keywords.StoreForwardPath:
                    return this.StoreForwardPath;

                case Keywords.StoreForwardFreeDisk:
                    return this.StoreForwardFreeDiskMegabytes;

                case Keywords.UserId:
                    return this.UserId;
                
                case Keywords.Port:
                    return this.Port;

                case Keywords.EnableCompression:
                    return this.IsCompressionEnabled;

                case Keywords.ThrottlingBandwidth:
                    return this.ThrottlingBandwidthKbps;

                case Keywords.BufferSize:
                    return this.BufferSizeMegabytes;

                case Keywords.PacketTimeout:
                    return this.PacketTimeoutMilliseconds;

                case Keywords.StoreForwardMinDuration:
                    return this.StoreForwardMinDurationSeconds;

                default:
                    throw ThrowHelper.ArgumentException("index", string.Format(CultureInfo.CurrentCulture, Resource.Exception_KeywordNotSupported, index));
            }
        }

        /// <summary>
        /// These defaults must match the field initializers, or Remove and Clear would leave values
        /// that a new builder never has.
        /// </summary>
        private void Reset(Keywords index)
        {
            switch (index)
            {
                case Keywords.ConnectTimeout:
                    {
                        connectTimeout = ConnectionStringDefaults.ConnectTimeout;
                        break;
                    }

                case Keywords.DataSource:
                    {
                        dataSource = ConnectionStringDefaults.DataSource;
                        break;
                    }

                case Keywords.Password:
                    {
                        password = ConnectionStringDefaults.Password;
                        break;
                    }

                case Keywords.StoreForwardPath:
                    {
                        storeForwardPath = string.Empty;
                        break;
                    }

                case Keywords.StoreForwardFreeDisk:
                {
                    storeForwardFreeDisk = 125;
                    break;
                }

                case Keywords.UserId:
                    {
                        userId = ConnectionStringDefaults.UserId;
                        break;
                    }

                case Keywords.Port:
                    {
                        port = 32568;
                        break;
                    }

                case Keywords.EnableCompression:
                    {
                        isCompressionEnabled = false;
                        break;
                    }
                    
                case Keywords.ThrottlingBandwidth:
                    {
                        // Zero means no throttling, matching the field's default.
                        throttlingBandwidthKbps = 0;
                        break;
                    }

                case Keywords.BufferSize:
                    {
                        // Zero is a legal value and disables storage.
                        bufferSizeMegabytes = 8;
                        break;
                    }

                case Keywords.PacketTimeout:
                    {
                        packetTimeoutMilliseconds = 1000;
                        break;
                    }

                case Keywords.StoreForwardMinDuration:
                    {
                        storeForwardMinDurationSeconds = 30;
                        break;
                    }

                default:
                    throw ThrowHelper.ArgumentException("index", string.Format(CultureInfo.CurrentCulture, Resource.Exception_KeywordNotSupported, index));
            }
        }

        private void SetValue(string keyword, string value)
        {
            // Null strings are rejected, so string properties can be cleared only by assigning ""
            // or by removing the key. The indexer maps null to Remove before this point.
            ThrowHelper.ThrowIfArgumentNull(value, "value");

            base[keyword] = value;
        }
        
        private void SetValue(string keyword, int value)
        {
            // Numbers are stored as invariant text so the connection string round-trips regardless
            // of the current culture.
            base[keyword] = value.ToString(CultureInfo.InvariantCulture);
        }

        private void SetValue(string keyword, uint value)
        {
            base[keyword] = value.ToString(CultureInfo.InvariantCulture);
        }

        private void SetValue(string keyword, bool value)
        {
            // bool.ToString gives "True" or "False", which ConvertToBoolean reads back.
            base[keyword] = value.ToString(CultureInfo.InvariantCulture);
        }
    }
}
#pragma warning restore 1591
