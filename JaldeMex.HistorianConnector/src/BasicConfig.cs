namespace JaldeMex.HistorianConnector
{
    using System;
    using System.Diagnostics.CodeAnalysis;

    using ServiceStack.DataAnnotations;

    /// <summary>
    /// Represents a basic configuration setting
    /// </summary>
    [Alias("BasicConfig")]
    public class BasicConfig
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BasicConfig" /> class.
        /// </summary>
        /// <param name="key">The configuration key.</param>
        /// <param name="value">The configuration value.</param>
        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "JaldeMex.ThrowHelper.ThrowArgumentException(System.Boolean,System.String,System.String)", Justification = "Should be invariant")]
        public BasicConfig(string key, string value)
        {
            // The key must be non-blank; the value may be null.
            ThrowHelper.ThrowIfArgumentNullOrWhiteSpace(key, "key");

            this.Key = key;
            this.Value = value;
        }

        /// <summary>
        /// Gets or sets the global unique ID for this object.
        /// </summary>
        [PrimaryKey]
        [AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the configuration key.
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// Gets or sets the configuration value.
        /// </summary>
        public string Value { get; set; }
    }
}
