#region Using Directives

using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using JaldeMex.Diagnostics;
using JaldeMex.HistorianConnector.Properties;

#endregion // Using Directives

namespace JaldeMex.HistorianConnector
{
    /// <summary>
    /// Defines an engine that can transfer alarms from a generic source to the Historian.
    /// </summary>
    public abstract class AlarmTransferEngineBase : ITransferEngine, IDisposable
    {
        #region Instance Fields

        private readonly ILogger logger;

        private readonly IConnectorAlarmReader reader;

        private readonly IAlarmWriter writer;

        private readonly IConnectorConfiguration configuration;

        private bool disposed;

        private TransferState state;

        #endregion // Instance Fields

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of <see cref="AlarmTransferEngineBase"/> class.
        /// </summary>
        /// <param name="configuration">The connector configuration.</param>
        /// <param name="writer">IAlarmWriter interface.</param>
        /// <param name="reader">The alarm reader.</param>
        /// <param name="logger">The logger to use.</param>
        protected AlarmTransferEngineBase(
            IConnectorConfiguration configuration, 
            IAlarmWriter writer, 
            IConnectorAlarmReader reader, 
            ILogger logger)
        {
            // Configuration, writer and reader are null-checked before use because the constructor
            // subscribes to events on the reader and writer.
            ThrowHelper.ThrowIfArgumentNull(configuration, "configuration");
            ThrowHelper.ThrowIfArgumentNull(writer, "writer");
            ThrowHelper.ThrowIfArgumentNull(reader, "reader");
            this.configuration = configuration;

            // The signal starts unset, so the waits in DoWork last the full interval until Join
            // sets it.
            this.StopSignal = new ManualResetEventSlim(false);

            // No handler can be attached to TransferStateChanged yet, so this assignment raises no
            // event to anyone.
            this.State = TransferState.NotConnected;
            this.BackfillStatus = new BackfillStatusItem[0];

            this.logger = logger;

            this.writer = writer;
            // These subscriptions are removed in Dispose, so the writer and reader stop
            // referencing this engine through their events.
            this.writer.StateChanged += this.WriterOnStateChanged;

            this.reader = reader;
            this.reader.StateChanged += this.ReaderOnStateChanged;
        }

        #endregion // Constructors and Destructors

        #region Public Events

        /// <summary>
        /// Raised when the transfer state of the engine changes.
        /// </summary>
        public event EventHandler<TransferStateChangedEventArgs> TransferStateChanged;

        /// <summary>
        /// Raised when the reader state changes.
        /// </summary>
        public event EventHandler<ReaderConnectionStateChangedEventArgs> ReaderStateChanged;

        /// <summary>
        /// Raised when the writer state changes.
        /// </summary>
        public event EventHandler<WriterConnectionStateChangedEventArgs> WriterStateChanged;

        #endregion // Public Events

        #region Public Properties

        /// <summary>
        /// Gets the transfer state of the engine.
        /// </summary>
        public TransferState State
        {
            get
            {
                return this.state;
            }

            private set
            {
                // Assigning the current value does nothing, so TransferStateChanged fires only on
                // a real transition.
                if (value == this.state)
                {
                    return;
                }

                var oldState = this.state;
                this.state = value;
                // Handlers run synchronously on the thread that set the state, after the field is
                // updated, so they read the new State.
                if (this.TransferStateChanged != null)
                {
                    this.TransferStateChanged(this, new TransferStateChangedEventArgs { OldState = oldState, NewState = value });
                }
            }
        }

        /// <summary>
        ///  Gets the writer connection state.
        /// </summary>
        public ConnectionState WriterState
        {
            get
            {
                return this.Writer.State;
            }
        }

        /// <summary>
        ///  Gets the reader connection state.
        /// </summary>
        public ConnectionState ReaderState
        {
            get
            {
                return this.Reader.State;
            }
        }

        /// <summary>
        /// Gets the status of all of the backfills on all of the tags.
        /// </summary>
        public IReadOnlyCollection<BackfillStatusItem> BackfillStatus { get; private set; }

        #endregion // Public Properties

        #region Properties

        /// <summary>
        /// Gets the logger.
        /// </summary>
        protected ILogger Logger
        {
            get
            {
                return this.logger;
            }
        }

        /// <summary>
        /// Gets the reader component.
        /// </summary>
        protected IConnectorAlarmReader Reader
        {
            get
            {
                return this.reader;
            }
        }

        /// <summary>
        /// Gets the writer component.
        /// </summary>
        protected IAlarmWriter Writer
        {
            get
            {
                return this.writer;
            }
        }

        /// <summary>
        /// Gets the configuration object for this connector.
        /// </summary>
        protected IConnectorConfiguration Configuration
        {
            get
            {
                return this.configuration;
            }
        }

        /// <summary>
        /// Gets a signal indicating whether processing should be complete.
        /// </summary>
        protected ManualResetEventSlim StopSignal { get; private set; }

        #endregion // Properties

        #region Public Methods and Operators

        /// <summary>
        /// Initializes the engine.
        /// </summary>
        public virtual void Initialize()
        {
            // Clearing the signal lets an engine stopped by Join run again; otherwise every Wait
            // in DoWork would return at once.
            this.StopSignal.Reset();
        }

        /// <summary>
        /// The method to call in the work loop.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Don't want to crash this important method.")]
        public virtual void DoWork()
        {
            // The state is captured before the checks so that any transition made during this pass
            // can be detected afterwards.
            var prevState = this.State;
            try
            {
                this.CheckConnections();
                this.ExecuteStateMachine();
            }
            catch (Exception ex)
            {
                // Any exception, including one from the derived state machine, is logged and drops
                // the engine to NotConnected instead of leaving the work loop.
                this.Logger.LogException(ex, "Error during processing of state {0}", this.State);
                this.UpdateTransferState(TransferState.NotConnected);
            }

            var stateChanged = prevState != this.State;
            // The loop pauses only when disconnected, or when it is still ReadyForBackfill after a
            // pass with no transition. Every other pass runs again immediately. A failed pass
            // always ends in NotConnected, so retries are spaced by UpdateEventInterval. Join cuts
            // the wait short.
            if (this.State == TransferState.NotConnected || (!stateChanged && this.State == TransferState.ReadyForBackfill))
            {
                this.StopSignal.Wait(this.Configuration.UpdateEventInterval);
            }
        }

        /// <summary>
        /// Shuts down the engine.
        /// </summary>
        public virtual void Join()
        {
            // This only signals the loop to stop. It neither waits for DoWork to return nor closes
            // connections; OnStop does that.
            this.StopSignal.Set();
        }

        /// <summary>
        /// The cleanup logic for this Engine.
        /// </summary>
        public virtual void OnStop()
        {
            this.CloseConnections();
        }

        /// <summary>
        /// Releases all of the resources used by this object.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion // Public Methods and Operators

        #region Methods

        /// <summary>
        /// Implements any extra state machine logic not part of an alarm engine.
        /// </summary>
        protected abstract void ExecuteStateMachine();

        /// <summary>
        /// Call this during work flow to see if connections are still valid.
        /// </summary>
        protected virtual void CheckConnections()
        {
            this.Logger.LogTrace(Resource.Log_AlarmEngine_CheckConnectionsIn);
            // This method only demotes the state and never reopens anything. A NotConnected engine
            // is left as it is.
            if (this.State != TransferState.NotConnected)
            {
                // Losing either side is enough to drop the whole engine to NotConnected.
                if (this.Reader.State != ConnectionState.Open || this.Writer.State != ConnectionState.Open)
                {
                    this.UpdateTransferState(TransferState.NotConnected);
                }
            }

            this.Logger.LogTrace(Resource.Log_AlarmEngine_CheckConnectionsOut);
        }

        /// <summary>
        /// Open the connection to the Reader and Writer.
        /// </summary>
        protected virtual void OpenConnections()
        {
            this.Logger.LogTrace(Resource.Log_AlarmEngine_OpenConnectionsIn);
            // Each side is opened only if it is not already open, so repeated calls leave a live
            // connection alone. Open may return without the state becoming Open, so the state is
            // checked again afterwards.
            if (this.Reader.State != ConnectionState.Open)
            {
                this.Logger.LogInfo(Resource.Log_AlarmEngine_OpeningReader);
                this.Reader.Open();
                if (this.Reader.State == ConnectionState.Open)
                {
                    this.Logger.LogInfo(Resource.Log_AlarmEngine_ReaderNowOpen);
                }
            }

            if (this.Writer.State != ConnectionState.Open)
            {
                this.Logger.LogInfo(Resource.Log_AlarmEngine_OpeningWriter);
                this.Writer.Open();
                if (this.Writer.State == ConnectionState.Open)
                {
                    this.Logger.LogInfo(Resource.Log_AlarmEngine_WriterNowOpen);
                }
            }

            // Connected is reached only when both sides are open; if either failed to open, the
            // transfer state is left unchanged.
            if (this.WriterState == ConnectionState.Open && this.ReaderState == ConnectionState.Open)
            {
                this.UpdateTransferState(TransferState.Connected);
            }

            this.Logger.LogTrace(Resource.Log_AlarmEngine_OpenConnectionsOut);
        }

        /// <summary>
        /// Closes the connections to the reader and writer.
        /// </summary>
        protected virtual void CloseConnections()
        {
            this.Logger.LogTrace(Resource.Log_AlarmEngine_CloseConnectionsIn);
            // Both sides are closed whatever the current transfer state is.
            this.Reader.Close();
            this.Writer.Close();
            this.Logger.LogTrace(Resource.Log_AlarmEngine_CloseConnectionOut);
        }

        /// <summary>
        /// Helper method to log and update the state.
        /// </summary>
        /// <param name="state">New state.</param>
        protected virtual void UpdateTransferState(TransferState state)
        {
            // The old and new states are logged before the assignment, so the log line comes
            // before any TransferStateChanged handler runs.
            if (this.State != state)
            {
                this.Logger.LogInfo(Resource.Log_AlarmEngine_StateChanged, this.State, state);
                this.State = state;
            }
        }

        /// <summary>
        /// Releases all of the resources used by this object.
        /// </summary>
        /// <param name="disposing">
        /// true if resources should be disposed, false if not.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            // Calling Dispose more than once does nothing.
            if (this.disposed)
            {
                return;
            }

            if (disposing)
            {
                if (this.StopSignal != null)
                {
                    this.StopSignal.Dispose();
                }

                // Connections are not closed here; OnStop does that.
                this.Reader.StateChanged -= this.ReaderOnStateChanged;
                this.Writer.StateChanged -= this.WriterOnStateChanged;
            }

            this.disposed = true;
        }

        /// <summary>
        /// This re-raises the reader's change with this engine as sender, copying the old and new
        /// states into reader-specific arguments.
        /// </summary>
        private void ReaderOnStateChanged(object sender, ConnectionStateChangedEventArgs connectionStateChangedEventArgs)
        {
            if (this.ReaderStateChanged != null)
            {
                this.ReaderStateChanged(this, new ReaderConnectionStateChangedEventArgs { OldState = connectionStateChangedEventArgs.OldState, NewState = connectionStateChangedEventArgs.NewState });
            }
        }

        private void WriterOnStateChanged(object sender, ConnectionStateChangedEventArgs connectionStateChangedEventArgs)
        {
            if (this.WriterStateChanged != null)
            {
                this.WriterStateChanged(this, new WriterConnectionStateChangedEventArgs { OldState = connectionStateChangedEventArgs.OldState, NewState = connectionStateChangedEventArgs.NewState });
            }
        }

        #endregion // Methods
    }
}
