using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

using JaldeMex.Data.CitectClient.Cicode;

namespace JaldeMex.Data.CitectClient
{
    /// <summary>Citect exporter base type.</summary>
    public abstract class CitectReaderBase : IClusterReader
    {
        private const string FieldName = "Name";

        /// <summary>Has the object been disposed?</summary>
        private bool disposed;
        private EventHandler<ConnectionStateChangedEventArgs> stateChanged;

        /// <summary>Initializes a new instance of the <see cref="CitectReaderBase" /> class.</summary>
        /// <param name="factory">The connection factory.</param>
        /// <exception cref="System.ArgumentNullException">factory</exception>
        /// <exception cref="System.InvalidOperationException">Invalid connection instance</exception>
        protected CitectReaderBase(ICitectConnectionFactory factory)
        {
            ThrowHelper.ThrowIfArgumentNull(factory, "factory");

            // The connection is created once and owned by this reader; Dispose disposes it.
            this.BaseConnection = factory.CreateConnection();

            if (this.BaseConnection == null)
            {
                throw new InvalidOperationException("Invalid connection instance");
            }

            // Subscribe only after the null check, so a failed construction never leaves a handler
            // attached.
            this.BaseConnection.StateChanged += this.BaseConnectionOnStateChanged;
        }

        /// <summary>Event raised when the state of the connection changes.</summary>
        public event EventHandler<ConnectionStateChangedEventArgs> StateChanged
        {
            // Lock-free subscribe: combine with the current list and publish it only if no other
            // thread has replaced the field meanwhile; otherwise retry with the newer list.
            add
            {
                EventHandler<ConnectionStateChangedEventArgs> original;
                EventHandler<ConnectionStateChangedEventArgs> comparand = this.stateChanged;
                do
                {
                    original = comparand;
                    EventHandler<ConnectionStateChangedEventArgs> combined = (EventHandler<ConnectionStateChangedEventArgs>)Delegate.Combine(original, value);
                    comparand = System.Threading.Interlocked.CompareExchange(ref this.stateChanged, combined, original);
                }
                while (comparand != original);
            }
            // Same retry loop as add, so concurrent unsubscribes never lose each other's changes.
            remove
            {
                EventHandler<ConnectionStateChangedEventArgs> original;
                EventHandler<ConnectionStateChangedEventArgs> comparand = this.stateChanged;
                do
                {
                    original = comparand;
                    EventHandler<ConnectionStateChangedEventArgs> remaining = (EventHandler<ConnectionStateChangedEventArgs>)Delegate.Remove(original, value);
                    comparand = System.Threading.Interlocked.CompareExchange(ref this.stateChanged, remaining, original);
                }
                while (comparand != original);
            }
        }

        /// <summary>Gets the Base connection.</summary>
        /// <value>The base connection.</value>
        public ICitectConnection BaseConnection { get; private set; }

        /// <summary>Gets the connection's current state.</summary>
        /// <value>The connection's state.</value>
        public ConnectionState State
        {
            get
            {
                // Forwards to the connection; this and the other pass-through members are not
                // guarded against use after Dispose.
                return this.BaseConnection.State;
            }
        }

        /// <summary>Gets the Citect version.</summary>
        /// <value>The Citect version.</value>
        public Version Version
        {
            get
            {
                return this.BaseConnection.Version;
            }
        }

        /// <summary>Gets the Culture.</summary>
        /// <value>The Culture of the connection.</value>
        public CultureInfo Culture
        {
            get
            {
                return this.BaseConnection.Culture;
            }
        }

        /// <summary>Gets the Time zone.</summary>
        /// <value>The Time zone of the connection.</value>
        public TimeZoneInfo TimeZone
        {
            get
            {
                return this.BaseConnection.TimeZone;
            }
        }

        /// <summary>Opens a connection using the boot file.</summary>
        /// <exception cref="JaldeMex.Data.CitectClient.CitectConnectionException">Connection failed.</exception>
        /// <exception cref="System.ObjectDisposedException">connection.</exception>
        public void Open()
        {
            this.BaseConnection.Open();
        }

        /// <summary>Closes this connection.</summary>
        public void Close()
        {
            this.BaseConnection.Close();
        }

        /// <summary>Reads the specified AssetAttributeInfo values.</summary>
        /// <typeparam name="T">AssetAttributeInfo type.</typeparam>
        /// <param name="tableName">Name of the AIT.</param>
        /// <returns>List of type T.</returns>
        public IReadOnlyCollection<T> Read<T>(string tableName) where T : new()
        {
            return this.BaseConnection.Read<T>(tableName);
        }

        /// <summary>Reads the specified attributes.</summary>
        /// <typeparam name="T">AssetAttributeInfo type.</typeparam>
        /// <param name="tableName">AIT name.</param>
        /// <param name="filter">The filter.</param>
        /// <param name="cluster">The cluster.</param>
        /// <returns>List of type T.</returns>
        public IReadOnlyCollection<T> Read<T>(string tableName, string filter, string cluster) where T : new()
        {
            return this.BaseConnection.Read<T>(tableName, filter, cluster);
        }

        /// <summary>Reads the specified attributes.</summary>
        /// <typeparam name="T">AssetAttributeInfo type.</typeparam>
        /// <param name="tableName">AIT name.</param>
        /// <param name="filter">The filter.</param>
        /// <param name="cluster">Cluster name.</param>
        /// <param name="top">The number of objects to return.</param>
        /// <returns>List of type T.</returns>
        public IReadOnlyCollection<T> Read<T>(string tableName, string filter, string cluster, int? top) where T : new()
        {
            return this.BaseConnection.Read<T>(tableName, filter, cluster, top);
        }

        /// <summary>Reads a single value.</summary>
        /// <typeparam name="T">AssetAttributeInfo type.</typeparam>
        /// <param name="tableName">AIT name.</param>
        /// <param name="filter">The filter.</param>
        /// <param name="cluster">The cluster.</param>
        /// <param name="fieldName">Name of the field.</param>
        /// <returns>List of type T.</returns>
        public IReadOnlyCollection<T> Read<T>(string tableName, string filter, string cluster, string fieldName)
        {
            return this.BaseConnection.Read<T>(tableName, filter, cluster, fieldName);
        }

        /// <summary>Reads the names of all the Clusters.</summary>
        /// <returns>A list of all cluster names.</returns>
        public IReadOnlyCollection<string> ReadClusters()
        {
            // Filter "*" matches every row of the Cluster table, and only the Name field is
            // returned.
            return this.BaseConnection.Read<string>(CitectTables.Cluster, "*", string.Empty, FieldName);
        }

        /// <summary>Gets all active clusters.</summary>
        /// <returns>List of active clusters.</returns>
        public IReadOnlyCollection<string> FindActiveClusters()
        {
            // Same query as ReadClusters, restricted to rows whose ACTIVE field is 1.
            return this.BaseConnection.Read<string>(CitectTables.Cluster, "ACTIVE=1", string.Empty, FieldName);
        }

        /// <summary>Finds the active cluster.</summary>
        /// <param name="cluster">Cluster name.</param>
        /// <returns>List of active clusters.</returns>
        public IReadOnlyCollection<string> FindActiveClusters(string cluster)
        {
            var activeClusters = new List<string>();

            // A null or blank name means all active clusters. This also avoids the argument
            // exception IsClusterActive would throw.
            if (string.IsNullOrWhiteSpace(cluster))
            {
                activeClusters.AddRange(this.FindActiveClusters());
            }
            else if (this.IsClusterActive(cluster))
            {
                // A named cluster yields a one-item list when active, or an empty list otherwise;
                // the result is never null.
                activeClusters.Add(cluster);
            }

            return activeClusters;
        }

        /// <summary>Determines whether the cluster is active or not.</summary>
        /// <param name="cluster">Cluster name.</param>
        /// <returns>True if active, otherwise false.</returns>
        public bool IsClusterActive(string cluster)
        {
            // Null or whitespace names are rejected before any Cicode is sent.
            ThrowHelper.ThrowIfArgumentNullOrWhiteSpace(cluster, "cluster");

            return this.BaseConnection.ExecuteCicode<bool>(ClusterFunctions.ClusterIsActive(cluster));
        }

        /// <summary>Dispose managed and unmanaged resources.</summary>
        public void Dispose()
        {
            this.Dispose(true);
            // Finalization is suppressed because the owned connection has already been released
            // here.
            GC.SuppressFinalize(this);
        }

        /// <summary>Dispose managed and unmanaged resources.</summary>
        /// <param name="disposing">Has Dispose been called?</param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated Dispose calls do nothing after the first.
            if (this.disposed)
            {
                return;
            }

            // The connection is touched only on an explicit Dispose, not from a finalizer path.
            if (disposing)
            {
                // Detach before disposing, so state changes raised while the connection shuts down
                // are not forwarded.
                this.BaseConnection.StateChanged -= this.BaseConnectionOnStateChanged;
                this.BaseConnection.Dispose();
            }

            this.disposed = true;
        }

        /// <summary>Look up the Citect server name associated with the specified runtime component.</summary>
        /// <param name="cluster">Cluster name.</param>
        /// <param name="component">
        /// 	<see cref="JaldeMex.Data.CitectClient.CitectServerType" />
        /// </param>
        /// <returns>The online server name for the specified component.</returns>
        /// <exception cref="System.InvalidOperationException">No online Citect server or client.</exception>
        /// <exception cref="System.ObjectDisposedException">connection.</exception>
        /// <exception cref="System.Data.OperationAbortedException">Execution of Cicode aborted.</exception>
        protected string GetServerName(string cluster, CitectServerType component)
        {
            // The server entry (index 0) is tried first and returned as soon as it has a usable
            // name; unlike the clients below, it is not checked for being online.
            var citectServerComponent = component.ToCitectServerComponent();
            var server = this.BaseConnection.ExecuteCicode(ServerFunctions.ServerInfoEx("Server", 0, citectServerComponent, cluster));

            if (!IsServerNameValid(server))
            {
                // Try clients
                int i;
                // Clients 1 and 2 are tried in order, and the first one with a usable name that is
                // also online wins. The counter is declared outside the loop so its final value
                // shows whether a break happened.
                for (i = 1; i <= 2; i++)
                {
                    server = this.BaseConnection.ExecuteCicode(ServerFunctions.ServerInfoEx("Client", i, citectServerComponent, cluster));
                    if (IsServerNameValid(server) && this.IsServerOnline(server, cluster))
                    {
                        break;
                    }
                }

                // The loop ends with i at 3 only when neither client qualified; a break leaves i
                // at 1 or 2.
                if (i > 2)
                {
                    throw new InvalidOperationException("No online Citect server or client");
                }
            }

            return server;
        }

        /// <summary>Determines whether [is server name valid] [the specified server].</summary>
        /// <param name="server">Name of the server.</param>
        /// <returns>True if valid, otherwise false.</returns>
        private static bool IsServerNameValid(string server)
        {
            // An "Unknown" result is treated the same as an empty name, meaning no server is
            // assigned to that role.
            return !string.IsNullOrWhiteSpace(server) && (server != "Unknown");
        }

        /// <summary>Determines whether the specified server is online.</summary>
        /// <param name="server">Name of the server.</param>
        /// <param name="cluster">The cluster.</param>
        /// <returns>True if online, otherwise false.</returns>
        /// <exception cref="System.ObjectDisposedException">connection.</exception>
        /// <exception cref="System.Data.OperationAbortedException">Execution of Cicode aborted.</exception>
        private bool IsServerOnline(string server, string cluster)
        {
            return this.BaseConnection.ExecuteCicode<bool>(ServerFunctions.ServerIsOnline(server, cluster));
        }

        /// <summary>Base connection state changed.</summary>
        /// <param name="sender">Sender.</param>
        /// <param name="connectionStateChangedEventArgs">Event args.</param>
        private void BaseConnectionOnStateChanged(object sender, ConnectionStateChangedEventArgs connectionStateChangedEventArgs)
        {
            var handler = this.stateChanged;
            if (handler != null)
            {
                // The event is re-raised with this reader as sender, so subscribers see the reader
                // rather than the underlying connection.
                handler(this, connectionStateChangedEventArgs);
            }
        }
    }
}
