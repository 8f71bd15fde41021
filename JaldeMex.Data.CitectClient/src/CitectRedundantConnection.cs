using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using JetBrains.Annotations;
using JaldeMex.Collections.Generic;

namespace JaldeMex.Data.CitectClient
{
    /// <summary>
    ///     Manages links into multiple servers.
    /// </summary>
    /// <remarks>
    ///     Failover operation involves switching to the next connection when any operation (Read, Write, ...) fails.
    /// </remarks>
    public class CitectRedundantConnection : ICitectConnection
    {
        /// <summary>
        ///     Comparator used to determine which connection should take precedence for next operation.
        /// </summary>
        private readonly ConnectionStateComparer connectionStateComparer = new ConnectionStateComparer();

        /// <summary>
        ///     List of connections.
        /// </summary>
        [NotNull]
        private readonly List<ICitectConnection> connections;

        /// <summary>
        ///     The last know / cached state for the connection.
        /// </summary>
        private ConnectionState connectionState;

        /// <summary />
        public CitectRedundantConnection([NotNull] IEnumerable<ICitectConnection> connections)
        {
            // At least one connection is required; a null or empty sequence is rejected here.
            ThrowHelper.ThrowIfArgumentNullOrEmpty(connections, "connections");

            // The sequence is copied once into a list that this object owns and disposes, so the
            // caller's enumerable is not enumerated again.
            this.connections = connections.ToList();
            foreach (ICitectConnection connection in this.connections)
            {
                // Any state change of any child re-evaluates the cached State and may raise
                // StateChanged.
                connection.StateChanged += ConnectionOnStateChanged;
            }

            // No connection has been used yet, so this ordering ranks by open state only. If every
            // connection fails with an expected exception, the cache starts as
            // default(ConnectionState), which is Closed.
            connectionState = PerformFunctionOnPreferredConnection(c => c.State);
        }

        /// <summary>
        ///     It is recommended to avoid handling this event - just be aware of the fact that <see cref="State" /> and this event
        ///     might not be synced.
        /// </summary>
        public event EventHandler<ConnectionStateChangedEventArgs> StateChanged;

        /// <summary>
        ///     <see cref="ConnectionState.Open" /> if at least one connection is open,
        ///     <see cref="ConnectionState.Closed" /> if no connections are open.
        /// </summary>
        public ConnectionState State
        {
            // Returns the cached value, which is refreshed only in the constructor and in
            // ConnectionOnStateChanged. It can lag behind the children's real state.
            get { return connectionState; }
        }

        /// <summary>
        ///     Calls <see cref="ICitectConnection.Version" /> sequentially for each connection and returns the first result.
        /// </summary>
        public Version Version
        {
            // Returns null when every connection fails with Win32Exception or CitectException.
            get { return PerformFunctionOnPreferredConnection(c => c.Version); }
        }

        /// <summary>
        ///     Calls <see cref="ICitectConnection.Culture" /> sequentially for each connection and returns the first result.
        /// </summary>
        public CultureInfo Culture
        {
            get { return PerformFunctionOnPreferredConnection(c => c.Culture); }
        }

        /// <summary>
        ///     Calls <see cref="ICitectConnection.TimeZone" /> sequentially for each connection and returns the first result.
        /// </summary>
        public TimeZoneInfo TimeZone
        {
            get { return PerformFunctionOnPreferredConnection(c => c.TimeZone); }
        }

        /// <summary>
        ///     Calls <see cref="ICitectConnection.MaxThreads" /> sequentially for each connection and returns the first result.
        /// </summary>
        public int MaxThreads
        {
            // Returns 0 when every connection fails with an expected exception.
            get { return PerformFunctionOnPreferredConnection(c => c.MaxThreads); }
        }

        /// <summary>
        ///     The connection string of this connection. It is not passed on to the underlying connections.
        /// </summary>
        public string ConnectionString { get; set; }

        /// <summary>
        ///     Calls <see cref="ICitectConnection.ConnectionTimeout" /> sequentially for each connection and returns the first
        ///     result.
        /// </summary>
        public TimeSpan ConnectionTimeout
        {
            get { return PerformFunctionOnPreferredConnection(c => c.ConnectionTimeout); }
        }

        /// <summary>
        ///     Calls <see cref="ICitectConnection.Dispose()" /> for each connection.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        ///     Calls <see cref="ICitectConnection.Open()" /> for each connection.
        /// </summary>
        public void Open()
        {
            // An exception from one connection propagates and leaves the later connections
            // unopened.
            foreach (ICitectConnection connection in connections)
            {
                connection.Open();
            }
        }

        /// <summary>
        ///     Calls <see cref="ICitectConnection.Close()" /> for each connection.
        /// </summary>
        public void Close()
        {
            foreach (ICitectConnection connection in connections)
            {
                connection.Close();
            }
        }

        /// <summary>
        ///     Calls <see cref="IBaseCitectConnection.Read{T}(string)" /> sequentially for each connection and returns the first
        ///     result.
        /// </summary>
        public IReadOnlyCollection<T> Read<T>(string tableName) where T : new()
        {
            return PerformFunctionOnPreferredConnection(c => c.Read<T>(tableName));
        }

        /// <summary>
        ///     Calls <see cref="ICitectConnection.Read{T}(string,string,string)" /> sequentially for each connection and returns
        ///     the first result.
        /// </summary>
        public IReadOnlyCollection<T> Read<T>(string tableName, string filter, string cluster) where T : new()
        {
            return PerformFunctionOnPreferredConnection(c => c.Read<T>(tableName, filter, cluster));
        }

        /// <summary>
        ///     Calls <see cref="ICitectConnection.Read{T}(string,string,string,int?)" /> sequentially for each connection and
        ///     returns the first result.
        /// </summary>
        public IReadOnlyCollection<T> Read<T>(string tableName, string filter, string cluster, int? top) where T : new()
        {
            return PerformFunctionOnPreferredConnection(c => c.Read<T>(tableName, filter, cluster, top));
        }


        /// <summary>
        ///     Calls <see cref="ICitectConnection.Read{T}(string,string,string,string)" /> sequentially for each connection and
        ///     returns the first result.
        /// </summary>
        public IReadOnlyCollection<T> Read<T>(string tableName, [CanBeNull] string filter, [CanBeNull] string cluster, [CanBeNull] string fieldName)
        {
            return PerformFunctionOnPreferredConnection(c => c.Read<T>(tableName, filter, cluster, fieldName));
        }

        /// <summary>
        ///     Calls <see cref="ICitectConnection.ExecuteCicode(CicodeCommandDefinition)" /> sequentially for each connection and
        ///     returns the first result.
        /// </summary>
        public string ExecuteCicode(CicodeCommandDefinition command)
        {
            return PerformFunctionOnPreferredConnection(c => c.ExecuteCicode(command));
        }

        /// <summary>
        ///     Calls <see cref="ICitectConnection.ExecuteCicode(CicodeCommandDefinition,IntPtr)" /> sequentially for each
        ///     connection and returns the first result.
        /// </summary>
        public string ExecuteCicode(CicodeCommandDefinition command, IntPtr windowHandle)
        {
            return PerformFunctionOnPreferredConnection(c => c.ExecuteCicode(command, windowHandle));
        }

        /// <summary>
        ///     Calls
        ///     <see cref="ICitectConnection.ExecuteTableReader(string,string,string,System.Collections.Generic.IEnumerable{string})" />
        ///     sequentially for each connection and returns the first result.
        /// </summary>
        public IDataReader ExecuteTableReader(string tableName, string filter, string cluster, IEnumerable<string> fields)
        {
            return PerformFunctionOnPreferredConnection(c => c.ExecuteTableReader(tableName, filter, cluster, fields));
        }

        /// <summary>
        ///     Calls <see cref="ICitectConnection.ReadTag(string)" /> sequentially for each connection and returns the first
        ///     result.
        /// </summary>
        public string ReadTag(string tag)
        {
            return PerformFunctionOnPreferredConnection(c => c.ReadTag(tag));
        }

        /// <summary>
        ///     Calls <see cref="ICitectConnection.WriteTag(string,string)" /> sequentially for each connection - repeating the
        ///     operation until any of the connections succeeds.
        /// </summary>
        public void WriteTag(string tag, string value)
        {
            // When every connection fails with an expected exception, this returns normally and no
            // connection has written the value.
            PerformActionOnPreferredConnection(c => c.WriteTag(tag, value));
        }

        /// <summary>
        ///     Calls <see cref="ICitectConnection.CreateNewList(ListCreationMode)" /> sequentially for each connection and
        ///     returns the first result.
        /// </summary>
        public IntPtr CreateNewList(ListCreationMode mode)
        {
            // Returns IntPtr.Zero when every connection fails with an expected exception.
            return PerformFunctionOnPreferredConnection(c => c.CreateNewList(mode));
        }

        /// <summary>
        ///     Calls <see cref="ICitectConnection.FreeList(IntPtr)" /> sequentially for each connection - repeating the
        ///     operation until any of the connections succeeds.
        /// </summary>
        public void FreeList(IntPtr listHandle)
        {
            PerformActionOnPreferredConnection(c => c.FreeList(listHandle));
        }

        /// <summary>
        ///     Calls <see cref="ICitectConnection.AddToList(IntPtr,string)" /> sequentially for each connection and returns the
        ///     first result.
        /// </summary>
        public IntPtr AddToList(IntPtr listHandle, string tag)
        {
            return PerformFunctionOnPreferredConnection(c => c.AddToList(listHandle, tag));
        }

        /// <summary>
        ///     Calls
        ///     <see cref="ICitectConnection.AddToList(IntPtr,string,bool,TimeSpan,double)" />
        ///     sequentially for each connection and returns the first result.
        /// </summary>
        public IntPtr AddToList(IntPtr listHandle, string tag, bool raw, TimeSpan interval, double deadband)
        {
            return PerformFunctionOnPreferredConnection(c => c.AddToList(listHandle, tag, raw, interval, deadband));
        }

        /// <summary>
        ///     Calls <see cref="ICitectConnection.RemoveFromList(IntPtr)" /> sequentially for each connection - repeating the
        ///     operation until any of the connections succeeds.
        /// </summary>
        public void RemoveFromList(IntPtr itemHandle)
        {
            PerformActionOnPreferredConnection(c => c.RemoveFromList(itemHandle));
        }

        /// <summary>
        ///     Calls <see cref="ICitectConnection.ReadListItem(IntPtr)" /> sequentially for each connection and returns the first
        ///     result.
        /// </summary>
        public string ReadListItem(IntPtr itemHandle)
        {
            return PerformFunctionOnPreferredConnection(c => c.ReadListItem(itemHandle));
        }

        /// <summary>
        ///     Calls <see cref="ICitectConnection.ReadListItem(IntPtr,System.Text.StringBuilder)" /> sequentially for each
        ///     connection - repeating the operation until any of the connections succeeds.
        /// </summary>
        public void ReadListItem(IntPtr itemHandle, System.Text.StringBuilder value)
        {
            PerformActionOnPreferredConnection(c => c.ReadListItem(itemHandle, value));
        }

        /// <summary>
        ///     Calls
        ///     <see cref="ICitectConnection.ReadListItem(IntPtr,ListItemProperty,PropertyFormatModes,System.Text.StringBuilder)" />
        ///     sequentially for each connection - repeating the operation until any of the connections succeeds.
        /// </summary>
        public void ReadListItem(IntPtr itemHandle, ListItemProperty itemProperty, PropertyFormatModes format, System.Text.StringBuilder value)
        {
            PerformActionOnPreferredConnection(c => c.ReadListItem(itemHandle, itemProperty, format, value));
        }

        /// <summary>
        ///     Calls <see cref="ICitectConnection.RefreshEventList(IntPtr,ListEventModes)" /> sequentially for each connection
        ///     and returns the first result.
        /// </summary>
        public IntPtr RefreshEventList(IntPtr listHandle, ListEventModes modes)
        {
            return PerformFunctionOnPreferredConnection(c => c.RefreshEventList(listHandle, modes));
        }

        /// <summary>
        ///     Calls <see cref="ICitectConnection.RefreshLightweightList(IntPtr)" /> sequentially for each connection -
        ///     repeating the operation until any of the connections succeeds.
        /// </summary>
        public void RefreshLightweightList(IntPtr listHandle)
        {
            PerformActionOnPreferredConnection(c => c.RefreshLightweightList(listHandle));
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (ICitectConnection connection in connections)
                {
                    connection.Dispose();
                }

                // After clearing, every delegated call finds no connection and returns the default
                // value. A repeated Dispose is a no-op loop.
                connections.Clear();
            }
        }

        /// <summary>
        /// Core failover loop. Connections are re-sorted on every call. Only Win32Exception and
        /// CitectException move on to the next connection; any other exception propagates at once.
        /// When no connection succeeds, or the list is empty, default(T) is returned instead of
        /// throwing.
        /// </summary>
        private T PerformFunctionOnPreferredConnection<T>(Func<ICitectConnection, T> function)
        {
            // OrderBy is a stable sort, so connections the comparer ranks equal keep their
            // constructor order.
            foreach (ICitectConnection connection in connections.OrderBy(c => c, connectionStateComparer))
            {
                try
                {
                    T result = function(connection);
                    // Recorded only on success, so this connection is tried first next time for as
                    // long as it stays open.
                    connectionStateComparer.LastUsedConnection = connection;
                    return result;
                }
                catch (Exception exception)
                {
                    if (exception is System.ComponentModel.Win32Exception || exception is CitectException)
                    {
                        // These expected errors are used for cycling between connections - remaining exceptions
                        // e.g. "Failed to execute operation" type should be thrown
                        continue;
                    }

                    throw;
                }
            }

            // The value is null for references, 0 or IntPtr.Zero for value types, and Closed for
            // ConnectionState.
            return default(T);
        }

        private void PerformActionOnPreferredConnection(Action<ICitectConnection> action)
        {
            // The null result is discarded, so callers of the action overloads cannot tell that
            // every connection failed.
            PerformFunctionOnPreferredConnection(c =>
                                                 {
                                                     action(c);
                                                     return (object) null;
                                                 });
        }

        private void ConnectionOnStateChanged(object sender, ConnectionStateChangedEventArgs connectionStateChangedEventArgs)
        {
            // Captured before the call below, because that call overwrites LastUsedConnection when
            // it succeeds.
            IBaseCitectConnection preferredConnection = connectionStateComparer.LastUsedConnection;

            ConnectionState oldState = connectionState;
            connectionState = PerformFunctionOnPreferredConnection(c => c.State);

            // The event is also raised when only the preferred connection changed. In that case
            // OldState equals NewState.
            if (connectionState != oldState || connectionStateComparer.LastUsedConnection != preferredConnection)
            {
                // Copying to a local prevents a NullReferenceException if the last handler
                // unsubscribes between the check and the call.
                EventHandler<ConnectionStateChangedEventArgs> handler = StateChanged;
                if (handler != null)
                {
                    handler(this, new ConnectionStateChangedEventArgs {OldState = oldState, NewState = connectionState});
                }
            }
        }

        /// <summary>
        ///     Provides comparison between <see cref="IBaseCitectConnection" /> that have not yet been used.
        ///     Will be used to determine which connection to use if one of the reads fails. Current comparison is based on status
        ///     of each connection.
        /// </summary>
        private sealed class ConnectionStateComparer : IComparer<IBaseCitectConnection>
        {
            /// <summary>
            ///     Last connection used. Can be <c>null</c>.
            /// </summary>
            public IBaseCitectConnection LastUsedConnection { get; set; }

            /// <summary />
            public int Compare(IBaseCitectConnection x, IBaseCitectConnection y)
            {
                ThrowHelper.ThrowIfArgumentNull(x, "x");
                ThrowHelper.ThrowIfArgumentNull(y, "y");

                if (x == y)
                {
                    return 0;
                }

                // Prefer the last used connection
                if (LastUsedConnection != null && IsOpenState(LastUsedConnection))
                {
                    // The last used connection ranks first only while it is in an open state. Once
                    // it leaves that state, ordering falls through to the open-versus-not-open
                    // rule.
                    if (x == LastUsedConnection)
                    {
                        return -1;
                    }

                    if (y == LastUsedConnection)
                    {
                        return 1;
                    }
                }

                // Open, Executing and Fetching count as open; any other state ranks after them.
                // For example, with A closed, B open, and C open and last used, the order is C, B,
                // A.
                if (IsOpenState(x) && !IsOpenState(y))
                {
                    return -1;
                }

                if (IsOpenState(y) && !IsOpenState(x))
                {
                    return 1;
                }

                // Two open connections, or two non-open ones, rank equal. The stable sort then
                // keeps their list order.
                return 0;
            }

            private static bool IsOpenState(IBaseCitectConnection connection)
            {
                return connection != null && (connection.State == ConnectionState.Open || connection.State == ConnectionState.Executing || connection.State == ConnectionState.Fetching);
            }
        }
    }
}
