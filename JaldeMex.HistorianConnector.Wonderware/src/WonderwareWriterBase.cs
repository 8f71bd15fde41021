using System;
using System.Data;
using ArchestrA;
using JaldeMex.Diagnostics;
using JaldeMex.HistorianConnector.Wonderware.Properties;

namespace JaldeMex.HistorianConnector.Wonderware
{
    /// <summary>
    /// Base class for both simple data and alarm and event writers.  Not part of the conntector's public API.  Client code should use IDataWriter and IAlarmAndEventWriter instead.
    /// </summary>
    public abstract class WonderwareWriterBase : IDisposable
    {
        /// <summary>
        /// Number of polled errors tolerated before Open gives up.
        /// </summary>
        private const int NumRetriesOnConnectionError = 3;

        private static readonly ILogger logger = LogManager.GetLogger("vjcHist.WonderwareBaseWriter");

        private readonly HistorianConnectionStringBuilder connectionStringBuilder;
        private readonly HistorianAccess historian;

        private bool disposed;
        private ConnectionState state;
        /// <summary>
        /// Stays null while no store and forward path is configured. Once set, it is never reset to
        /// null.
        /// </summary>
        private ConnectionState? storeForwardState;
        private ConnectionState serverStorageState;

        #region Constructors

        /// <summary>
        /// Creates a new data or alarm and event writer against the specified historian database.
        /// </summary>
        /// <param name="connectionString">Connection string for the target Wonderware Historian.</param>
        protected WonderwareWriterBase(string connectionString)
        {
            // Validate first so nothing is built from a null or blank connection string.
            ThrowHelper.ThrowIfArgumentNullOrWhiteSpace(connectionString, "connectionString");

            connectionStringBuilder = new HistorianConnectionStringBuilder(connectionString);
            historian = new HistorianAccess();

            // The password is censored before the connection string reaches the log.
            logger.LogTrace(Resource.Log_ConnectionStringDuringCreation, GetType().Name, connectionString.CensorPasswordFromConnectionString());
        }

        #endregion

        #region StateChanged Event

        /// <summary>
        /// This event will be raised whenever the connection status for this writer changes.
        /// </summary>
        public event EventHandler<ConnectionStateChangedEventArgs> StateChanged;

        #endregion

        #region Properties

        /// <summary>
        /// Connection state for this connection.
        /// </summary>
        public ConnectionState State
        {
            get
            {
                // Snapshot the previous values before refreshing, so the change check compares old
                // against new. Each read of State queries the historian and may raise StateChanged
                // on the reader's thread.
                var oldState = state;
                var oldServerStorageState = serverStorageState;
                var oldStoreAndForwardState = storeForwardState;

                var connectionStatus = new HistorianConnectionStatus();
                historian.GetConnectionStatus(ref connectionStatus);

                state = connectionStatus.ConnectedToServer ? ConnectionState.Open : ConnectionState.Closed;

                // Are we using store and forward?  (Note: The path property is not empty when Store and Forward mode is enabled.)
                var useStoreAndForward = !string.IsNullOrEmpty(connectionStringBuilder.StoreForwardPath);

                // If store and forward is enabled we can check the store and forward state
                if (useStoreAndForward)
                    storeForwardState = connectionStatus.ConnectedToStoreForward ? ConnectionState.Open : ConnectionState.Closed;

                serverStorageState = connectionStatus.ConnectedToServerStorage ? ConnectionState.Open : ConnectionState.Closed;

                // Did our connection state change?
                if (state != oldState || serverStorageState != oldServerStorageState ||
                    storeForwardState != oldStoreAndForwardState)
                {
                    // Copy to a local so an unsubscribe between the null check and the call cannot
                    // leave a null delegate.
                    var handler = StateChanged;

                    if (handler != null)
                    {
                        // Also raised when only the storage or store and forward state changed, so
                        // OldState can equal NewState.
                        handler(this, new WriterConnectionStateChangedEventArgs
                        {
                            OldState = oldState,
                            NewState = state,
                            StoreAndForwardState = storeForwardState,
                            ServerStorageState = serverStorageState,
                        });
                    }
                }

                return state;
            }
        }

        /// <summary>
        /// Connection state for the Server Storage.
        /// </summary>
        public ConnectionState ServerStorageState
        {
            // Only refreshed when State is read, so this can be stale until then.
            get
            {
                return serverStorageState;
            }
        }

        /// <summary>
        /// Connection state for the Store and Forward Mechanism.
        /// </summary>
        public ConnectionState? StoreForwardState
        {
            get { return storeForwardState; }
        }

        /// <summary>
        /// Wonderware Historian access object
        /// </summary>
        protected HistorianAccess Historian
        {
            get { return historian; }
        }

        /// <summary>
        /// Historian connection string builder
        /// </summary>
        protected HistorianConnectionStringBuilder ConnectionStringBuilder
        {
            get { return connectionStringBuilder; }
        }

        #endregion

        #region Open & Close Methods

        /// <summary>
        /// Opens a connection to the historian database using the connection
        /// string associated with this object.
        /// </summary>
        /// <param name="isAlarm">if set to <c>true</c> [is alarm].</param>
        /// <returns>True iff the open succeeded.</returns>
        public bool Open(bool isAlarm)
        {
            logger.LogTrace(Resource.Log_OpenIn);
            logger.LogInfo(Resource.Log_InitializingConnection);

            var options = new HistorianConnectionArgs
            {
                ServerName = connectionStringBuilder.DataSource,
                UserName = connectionStringBuilder.UserId,
                Password = connectionStringBuilder.Password,
                ReadOnly = false,
                StoreForwardPath = connectionStringBuilder.StoreForwardPath,
                StoreForwardFreeDiskSpace = connectionStringBuilder.StoreForwardFreeDiskMegabytes,
                TcpPort = connectionStringBuilder.Port,
                Compression = connectionStringBuilder.IsCompressionEnabled,
                BandwidthLimit = connectionStringBuilder.ThrottlingBandwidthKbps,
                PacketTimeout = connectionStringBuilder.PacketTimeoutMilliseconds,
                BufferMemory = connectionStringBuilder.BufferSizeMegabytes,
                MinStoreForwardDuration = connectionStringBuilder.StoreForwardMinDurationSeconds
            };

            if (isAlarm)
            {
                // Otherwise the ConnectionType left by HistorianConnectionArgs is used.
                options.ConnectionType = HistorianConnectionType.AlarmInsqlConnection;
            }

            HistorianAccessError error;

            if (!historian.OpenConnection(options, out error))
            {
                logger.LogError("Failed to initiate Wonderware Historian connection: {0} {1} {2}", error.ErrorType,
                    error.ErrorCode, error.ErrorDescription);

                // Close on every failed path so the access object is not left partly open. Close
                // only logs a failed CloseConnection and does not throw for it.
                Close();
                return false;
            }

            var hcs = new HistorianConnectionStatus();

            // UTC keeps the deadline unaffected by local clock changes such as daylight saving
            // shifts.
            var now = DateTimeOffset.UtcNow;
            var timeout = now.AddSeconds(ConnectionStringBuilder.ConnectTimeout);

            var numErrors = 0;

            // Polls about once a second until ConnectTimeout seconds have passed, so a timeout of
            // 10 allows roughly ten polls. A timeout of zero or less skips the loop and goes
            // straight to the timeout failure.
            while (now < timeout)
            {
                Historian.GetConnectionStatus(ref hcs);

                // Is everything is okay?
                if (!hcs.ErrorOccurred && !hcs.Pending)
                {
                    logger.LogInfo(Resource.Log_ConnectionInfo,
                        hcs.ConnectedToServer,
                        hcs.ConnectedToServerStorage,
                        hcs.ConnectedToStoreForward);

                    logger.LogTrace(Resource.Log_OpenOut, hcs.ConnectedToServer);
                    // A settled status without errors ends the wait, but the result is the server
                    // link flag alone. If it is false, this returns false without calling Close.
                    return hcs.ConnectedToServer;
                }

                // Did we run into an error?
                if (hcs.ErrorOccurred)
                {
                    // Post-increment means the first three errors seen while polling are tolerated
                    // and the fourth gives up. Polls that are only pending never add to the count.
                    if (numErrors++ >= NumRetriesOnConnectionError)
                    {
                        logger.LogError(Resource.Log_ConnectionErrorWithDescription, hcs.Error.ErrorDescription);
                        logger.LogTrace(Resource.Log_OpenOut, false);

                        Close();
                        return false;
                    }
                }

                System.Threading.Thread.Sleep(1000);
                // Refresh after sleeping. The total wait can overrun the timeout by up to one
                // sleep plus one status call.
                now = DateTimeOffset.UtcNow;
            }

            // No connection be made
            logger.LogError(Resource.Log_ConnectionTimeout);
            logger.LogTrace(Resource.Log_OpenOut, false);

            Close();
            return false;
        }

        /// <summary>
        /// Closes the connection to the Historian Server.
        /// </summary>
        public void Close()
        {
            logger.LogTrace(Resource.Log_CloseIn);
            logger.LogInfo(Resource.Log_ClosingConnection);

            HistorianAccessError error;

            if (!historian.CloseConnection(out error))
            {
                logger.LogTrace(Resource.Log_CloseFailed, error.ErrorType, error.ErrorCode, error.ErrorDescription);
            }

            logger.LogTrace(Resource.Log_CloseOut);
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Disposes of this connection object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // Repeated Dispose calls do nothing after the first.
            if (disposed)
                return;

            if (disposing)
            {
                if (historian != null)
                    historian.Dispose();
            }

            disposed = true;
        }

        #endregion
    }
}
