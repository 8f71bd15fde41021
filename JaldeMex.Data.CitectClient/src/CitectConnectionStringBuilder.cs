using System;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using JaldeMex.Data.CitectClient.Properties;

namespace JaldeMex.Data.CitectClient
{
    /// <summary>
    /// Builds and parses the connection string of a Citect connection. Keywords are those of
    /// <see cref="ConnectionStringKeywords" />, in any case; a keyword that is not set reads as its
    /// default.
    /// </summary>
    public class CitectConnectionStringBuilder : DbConnectionStringBuilder
    {
        private static readonly string[] validKeywords =
        {
            ConnectionStringKeywords.ConnectTimeout, ConnectionStringKeywords.DataSource, ConnectionStringKeywords.DisplayMode,
            ConnectionStringKeywords.Culture, ConnectionStringKeywords.Password, ConnectionStringKeywords.TimeZone,
            ConnectionStringKeywords.UserId, ConnectionStringKeywords.MaxThreads
        };

        public CitectConnectionStringBuilder()
        {
        }

        public CitectConnectionStringBuilder(string connectionString)
        {
            ConnectionString = connectionString;
        }

        /// <summary>
        /// Gets or sets the value of a keyword; an unknown keyword is refused.
        /// </summary>
        public override object this[string keyword]
        {
            get { return base[keyword]; }
            set
            {
                ThrowHelper.ThrowArgumentException(!validKeywords.Contains(keyword, StringComparer.OrdinalIgnoreCase), "keyword",
                    string.Format(CultureInfo.CurrentCulture, Resource.Exception_KeywordNotSupported, keyword));
                base[keyword] = value;
            }
        }

        /// <summary>Gets or sets the computer to connect to; empty means the local computer.</summary>
        public string DataSource
        {
            get { return GetValue(ConnectionStringKeywords.DataSource, string.Empty); }
            set { this[ConnectionStringKeywords.DataSource] = value; }
        }

        public string UserId
        {
            get { return GetValue(ConnectionStringKeywords.UserId, string.Empty); }
            set { this[ConnectionStringKeywords.UserId] = value; }
        }

        public string Password
        {
            get { return GetValue(ConnectionStringKeywords.Password, string.Empty); }
            set { this[ConnectionStringKeywords.Password] = value; }
        }

        /// <summary>Gets or sets the seconds to wait for a connection to open; 15 by default.</summary>
        public int ConnectTimeout
        {
            get { return Convert.ToInt32(GetValue(ConnectionStringKeywords.ConnectTimeout, "15"), CultureInfo.InvariantCulture); }
            set { this[ConnectionStringKeywords.ConnectTimeout] = value; }
        }

        public DisplayMode DisplayMode
        {
            get { return (DisplayMode)Enum.Parse(typeof(DisplayMode), GetValue(ConnectionStringKeywords.DisplayMode, nameof(DisplayMode.DisplayClient)), true); }
            set { this[ConnectionStringKeywords.DisplayMode] = value; }
        }

        /// <summary>Gets or sets the culture of the server's texts, by name; the current culture by default.</summary>
        public CultureInfo Culture
        {
            get { return CultureInfo.GetCultureInfo(GetValue(ConnectionStringKeywords.Culture, CultureInfo.CurrentCulture.Name)); }
            set { this[ConnectionStringKeywords.Culture] = value?.Name; }
        }

        /// <summary>Gets or sets the time zone of the server, by id; the local time zone by default.</summary>
        public TimeZoneInfo TimeZone
        {
            get
            {
                var id = GetValue(ConnectionStringKeywords.TimeZone, string.Empty);
                return string.IsNullOrEmpty(id) ? TimeZoneInfo.Local : TimeZoneInfo.FindSystemTimeZoneById(id);
            }
            set { this[ConnectionStringKeywords.TimeZone] = value?.Id; }
        }

        /// <summary>Gets or sets the number of parallel requests; the processor count by default.</summary>
        public int MaxThreads
        {
            get { return Convert.ToInt32(GetValue(ConnectionStringKeywords.MaxThreads, Environment.ProcessorCount.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture); }
            set { this[ConnectionStringKeywords.MaxThreads] = value; }
        }

        private string GetValue(string keyword, string defaultValue)
        {
            return TryGetValue(keyword, out var value) && value != null ? Convert.ToString(value, CultureInfo.InvariantCulture) : defaultValue;
        }
    }
}
