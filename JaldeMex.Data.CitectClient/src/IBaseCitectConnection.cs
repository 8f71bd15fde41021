namespace JaldeMex.Data.CitectClient
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;

    /// <summary>
    /// Represents an open connection to a Citect data source.
    /// </summary>
    public interface IBaseCitectConnection : IDisposable
    {
        /// <summary>
        /// Occurs when the state of the connection changes (e.g, when the cluster fails)
        /// </summary>
        event EventHandler<ConnectionStateChangedEventArgs> StateChanged;

        /// <summary>
        /// Gets the current state of the connection.
        /// </summary>
        ConnectionState State { get; }
        /// <summary>
        /// Version of the connected runtime.
        /// </summary>
        Version Version { get; }
        /// <summary>
        /// Culture used when formatting and parsing values, set by the culture key of the
        /// connection string.
        /// </summary>
        CultureInfo Culture { get; }

        /// <summary>
        /// Gets the time zone the connection is currently in.
        /// </summary>
        TimeZoneInfo TimeZone { get; }

        /// <summary>
        ///  Opens a database connection with the property settings specified by the <see cref="ICitectConnection.ConnectionString"/>.
        /// </summary>
        void Open();

        /// <summary>
        /// Closes the connection to the database.
        /// </summary>
        void Close();

        /// <summary>
        /// T needs a parameterless constructor so that each row can be created before it is filled.
        /// </summary>
        IReadOnlyCollection<T> Read<T>(string tableName) where T : new();

        /// <summary>
        /// An empty cluster string may be refused where a cluster is required, giving the
        /// NoClusterSpecified error.
        /// </summary>
        IReadOnlyCollection<T> Read<T>(string tableName, string filter, string cluster) where T : new();

        /// <summary>
        /// A null top means no limit on the number of rows.
        /// </summary>
        IReadOnlyCollection<T> Read<T>(string tableName, string filter, string cluster, int? top) where T : new();

        /// <summary>
        /// Reads a single field, so T has no constructor constraint here.
        /// </summary>
        IReadOnlyCollection<T> Read<T>(string tableName, string filter, string cluster, string fieldName);
    }
}
