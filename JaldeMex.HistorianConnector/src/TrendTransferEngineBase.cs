namespace JaldeMex.HistorianConnector
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Threading;
    using Properties;

    /// <summary>
    ///     Transfer Engine base class for the HistorianConnector software.
    /// </summary>
    public abstract class TrendTransferEngineBase : ITransferEngine
    {
        /// <summary>
        ///     TrendTransferEngineBase class logger variable
        /// </summary>
        private readonly JaldeMex.Diagnostics.ILogger logger;

        /// <summary>
        ///     TrendTransferEngineBase class reader variable
        /// </summary>
        private readonly ITrendReader reader;

        /// <summary>
        ///     TrendTransferEngineBase class writer variable
        /// </summary>
        private readonly ITrendWriter writer;

        /// <summary>
        ///     TrendTransferEngineBase class configuration variable
        /// </summary>
        private readonly IConnectorConfiguration configuration;

        /// <summary>
        ///     TrendTransferEngineBase class tagManager variable
        /// </summary>
        private readonly ITagManager tagManager;

        /// <summary>
        ///     The time to wait for Tag Creation if we get disconnected/error to services.
        /// </summary>
        private static readonly TimeSpan tagCreationDelay = TimeSpan.FromSeconds(10.0);

        /// <summary>
        ///     The current Transfer State.
        /// </summary>
        private TransferState state;

        /// <summary>
        ///     Flag to note if this instance has been disposed.
        /// </summary>
        private bool disposed;

        /// <summary>
        ///     Creates an instance of the TrendTransferEngineBase.
        /// </summary>
        /// <param name="configuration">The configuration that determines connection information for the target.</param>
        /// <param name="tagManager">The tagManager that maps Device Tags to Adapted Tags and vice-versa.</param>
        /// <param name="writer">The object that can archive Trend data to a Trend Historian.</param>
        /// <param name="reader">The object that can read Trend data from a Trend Historian.</param>
        /// <param name="logger">An instance of a Logger.</param>
        protected TrendTransferEngineBase(IConnectorConfiguration configuration, ITagManager tagManager, ITrendWriter writer, ITrendReader reader, JaldeMex.Diagnostics.ILogger logger)
        {
            ThrowHelper.ThrowIfArgumentNull(configuration, "configuration");
            ThrowHelper.ThrowIfArgumentNull(tagManager, "tagManager");
            ThrowHelper.ThrowIfArgumentNull(writer, "writer");
            ThrowHelper.ThrowIfArgumentNull(reader, "reader");

            this.configuration = configuration;
            this.tagManager = tagManager;

            this.StopSignal = new ManualResetEventSlim(false);
            // No handler can be attached yet, so no TransferStateChanged is raised for this first
            // state.
            this.State = TransferState.VerifyConnections;
            // An empty collection, so BackfillStatus is never null before the first
            // UpdateBackfillStatus.
            this.BackfillStatus = new BackfillStatusItem[0];

            this.logger = logger;

            this.writer = writer;
            // Reader and writer connection events are forwarded to this engine's listeners.
            // Dispose detaches both handlers.
            this.writer.StateChanged += this.WriterOnStateChanged;

            this.reader = reader;
            this.reader.StateChanged += this.ReaderOnStateChanged;
        }

        /// <summary>
        ///     Event raised when the Transfer Engine's state is changed.
        /// </summary>
        public event EventHandler<TransferStateChangedEventArgs> TransferStateChanged;

        /// <summary>
        ///     Event raised when the Reader's state changes.
        ///     Use the Reader Property's State property to get the current state.
        /// </summary>
        public event EventHandler<ReaderConnectionStateChangedEventArgs> ReaderStateChanged;

        /// <summary>
        ///     Event raised when the Writer's state changes.
        ///     Use the Writer Property's State property to get the current state.
        /// </summary>
        public event EventHandler<WriterConnectionStateChangedEventArgs> WriterStateChanged;

        /// <summary>
        ///     Gets the current engine state.
        /// </summary>
        public TransferState State
        {
            get
            {
                return this.state;
            }

            private set
            {
                // Setting the same state raises no event.
                if (value == this.state)
                {
                    return;
                }

                TransferState old = this.state;
                this.state = value;

                // Handlers run synchronously on the thread that sets the state, which within
                // DoWork is the worker thread.
                if (this.TransferStateChanged != null)
                {
                    this.TransferStateChanged(this, new TransferStateChangedEventArgs { OldState = old, NewState = value });
                }
            }
        }

        /// <summary>
        ///     Gets the ADO.NET Connection State of the writer connection.
        /// </summary>
        public System.Data.ConnectionState WriterState
        {
            get
            {
                // This reads the writer's state at call time. Nothing is cached here.
                return this.Writer.State;
            }
        }

        /// <summary>
        ///     Gets the ADO.NET Connection State of the reader connection.
        /// </summary>
        public System.Data.ConnectionState ReaderState
        {
            get
            {
                return this.Reader.State;
            }
        }

        /// <summary>
        ///     Gets the Backfill status.
        /// </summary>
        public IReadOnlyCollection<BackfillStatusItem> BackfillStatus
        {
            get;
            private set;
        }

        /// <summary>
        ///     Gets the Logger.
        /// </summary>
        protected JaldeMex.Diagnostics.ILogger Logger
        {
            get
            {
                return this.logger;
            }
        }

        /// <summary>
        ///     Gets the Reader.
        /// </summary>
        protected ITrendReader Reader
        {
            get
            {
                return this.reader;
            }
        }

        /// <summary>
        ///     Gets the Writer.
        /// </summary>
        protected ITrendWriter Writer
        {
            get
            {
                return this.writer;
            }
        }

        /// <summary>
        ///     Gets the Configuration.
        /// </summary>
        protected IConnectorConfiguration Configuration
        {
            get
            {
                return this.configuration;
            }
        }

        /// <summary>
        ///     Gets the Tag Manager.
        /// </summary>
        protected ITagManager TagManager
        {
            get
            {
                return this.tagManager;
            }
        }

        /// <summary>
        ///     Gets the default stop signal.
        ///     ManualResetEventSlim wrapper that provides a signal that work should be killed.
        /// </summary>
        protected ManualResetEventSlim StopSignal { get; private set; }

        /// <summary>
        ///     Called to initialize the TransferEngine.
        /// </summary>
        public virtual void Initialize()
        {
            this.TagManager.Initialize();
            // Clears a stop request left by an earlier Join, so the waits in DoWork block again
            // after a re-initialize.
            this.StopSignal.Reset();
        }

        /// <summary>
        ///         Runs one pass of the time series state machine algorithm at the heart of this class. This included
        ///         all communication and processing done by the Transfer Engine. Implementers of this interface should send
        ///         all trend messages to the logger at the Debug and above log level via this call.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Don't want to crash this important method.")]
        public virtual void DoWork()
        {
            TransferState origState;

            // The state is captured before the try, so a fallback to VerifyConnections from the
            // catch also counts as a change for the pacing below.
            origState = this.State;

            try
            {
                // The connections are checked first so that a lost reader or writer moves the
                // state back to VerifyConnections before the state machine acts on it.
                this.CheckConnections();
                this.TagManager.StartOfPotentialTrendUpdates();
                this.ExecuteStateMachine();
            }
            catch (Exception error)
            {
                this.Logger.LogException(error, "Error during processing of state {0}", this.State);
                // Any exception from the checks or the state machine is logged and restarts the
                // cycle at VerifyConnections instead of leaving DoWork.
                this.UpdateTransferState(TransferState.VerifyConnections);
            }
            finally
            {
                // This runs on every pass, even when an earlier step threw, and even when the
                // throw came before StartOfPotentialTrendUpdates.
                this.TagManager.ProcessTrendUpdates();
            }

            // This call is outside the try, so an exception from it leaves DoWork and skips the
            // wait.
            this.RecalculateBackfillStatus();

            bool stateChanged = origState != this.State;

            // Pacing between passes: the engine sleeps for UpdateInterval on every pass that ends
            // in VerifyConnections, including one that just fell back there after an error, and on
            // a pass that stays in BuildOutputPoints. A pass that changes to any other state runs
            // the next pass at once.
            if (this.State == TransferState.VerifyConnections || (!stateChanged && this.State == TransferState.BuildOutputPoints))
            {
                this.StopSignal.Wait(this.Configuration.UpdateInterval);
            }
            else if (!stateChanged && this.State == TransferState.CachePreviousTagValuesOrWait)
            {
                // A pass that stays in CachePreviousTagValuesOrWait waits the fixed 10 second
                // tagCreationDelay instead of UpdateInterval. Both waits return early once Join
                // sets StopSignal.
                this.StopSignal.Wait(tagCreationDelay);
            }
        }

        /// <summary>
        ///     Called to gracefully ask a running thread to exit.
        /// </summary>
        public virtual void Join()
        {
            // This only sets the signal and does not wait for the worker to finish. A wait in
            // progress in DoWork returns at once.
            this.StopSignal.Set();
        }

        /// <summary>
        ///     Called when the JaldeMex.HistorianConnector.Service service is requested to Stop.
        /// </summary>
        public virtual void OnStop()
        {
            // This closes both connections but does not set StopSignal.
            this.CloseConnections();
        }

        /// <summary>
        ///     Dispose of this instance and the objects it uses.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            // The finalizer does not run after an explicit Dispose.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        ///     Executes the State Machine that has the main work of this software.
        /// </summary>
        protected abstract void ExecuteStateMachine();

        /// <summary>
        ///     Executes the State Machine that runs the Backfill algorithm.
        /// </summary>
        protected abstract void RecalculateBackfillStatus();

        /// <summary>
        ///     Validates the reader and writers connection state(s).
        /// </summary>
        protected virtual void CheckConnections()
        {
            this.Logger.LogTrace(Resource.Log_TrendEngine_CheckConnectionsIn);

            // In VerifyConnections there is nothing to fall back from. In any other state, either
            // connection not being Open forces the fallback.
            if (this.State != TransferState.VerifyConnections)
            {
                if (this.Reader.State != System.Data.ConnectionState.Open || this.Writer.State != System.Data.ConnectionState.Open)
                {
                    this.UpdateTransferState(TransferState.VerifyConnections);
                }
            }

            this.Logger.LogTrace(Resource.Log_TrendEngine_CheckConnectionsOut);
        }

        /// <summary>
        ///     Opens the reader and writers.
        /// </summary>
        protected virtual void OpenConnections()
        {
            this.Logger.LogTrace(Resource.Log_TrendEngine_OpenConnectionsIn);

            if (this.Reader.State != System.Data.ConnectionState.Open)
            {
                this.Logger.LogInfo(Resource.Log_TrendEngine_OpeningReader);
                this.Reader.Open();

                if (this.Reader.State == System.Data.ConnectionState.Open)
                {
                    this.Logger.LogInfo(Resource.Log_TrendEngine_ReaderNowOpen);
                }
            }

            if (this.Writer.State != System.Data.ConnectionState.Open)
            {
                this.Logger.LogInfo(Resource.Log_TrendEngine_OpeningWriter);
                this.Writer.Open();

                if (this.Writer.State == System.Data.ConnectionState.Open)
                {
                    this.Logger.LogInfo(Resource.Log_TrendEngine_WriterNowOpen);

                    // Tag target keys are cleared only when the writer has just gone from not Open
                    // to Open. Reopening only the reader keeps them.
                    this.TagManager.ClearTrendTagTargetKeys();
                }
            }

            // The state moves to VerifyTags only when both connections are Open. Otherwise it is
            // left unchanged.
            if (this.WriterState == System.Data.ConnectionState.Open && this.ReaderState == System.Data.ConnectionState.Open)
            {
                this.UpdateTransferState(TransferState.VerifyTags);
            }

            this.Logger.LogTrace(Resource.Log_TrendEngine_OpenConnectionsIn);
        }

        /// <summary>
        ///     Closes the reader and writer.
        /// </summary>
        protected virtual void CloseConnections()
        {
            this.Logger.LogTrace(Resource.Log_TrendEngine_CloseConnectionsIn);

            this.Reader.Close();
            this.Writer.Close();

            this.Logger.LogTrace(Resource.Log_TrendEngine_CloseConnectionOut);
        }

        /// <summary>
        ///     Updates the Transfer State of this instance and logs the change.
        /// </summary>
        /// <param name="state">The new Transfer State.</param>
        protected virtual void UpdateTransferState(TransferState state)
        {
            // A log entry is written only for a real change, with the old state before the new
            // one.
            if (this.State != state)
            {
                this.Logger.LogInfo(Resource.Log_TrendEngine_StateChanged, this.State, state);

                this.State = state;
            }
        }

        /// <summary>
        ///     Updates the Backfill status endpoints.
        /// </summary>
        /// <param name="backfillStatus">The collection of backfill status items for the points we are backfilling.</param>
        protected virtual void UpdateBackfillStatus(ReadOnlyCollection<BackfillStatusItem> backfillStatus)
        {
            // The given collection replaces the whole status. It is stored as passed, so readers
            // see whatever is in that instance.
            this.BackfillStatus = backfillStatus;
        }

        /// <summary>
        ///     Dispose of this instance and the objects it uses.
        /// </summary>
        /// <param name="disposing">True if we are called by Dispose, else False.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated Dispose calls do nothing after the first.
            if (this.disposed)
            {
                return;
            }

            if (disposing)
            {
                // StopSignal is disposed, so any later DoWork, Join or Initialize would use a
                // disposed event.
                if (this.StopSignal != null)
                {
                    this.StopSignal.Dispose();
                }

                // detach the event handlers
                this.Reader.StateChanged -= this.ReaderOnStateChanged;
                this.Writer.StateChanged -= this.WriterOnStateChanged;
            }

            this.disposed = true;
        }

        /// <summary>
        ///     Raised from a event handler for the Reader when it changed it's Connection State.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="connectionStateChangedEventArgs">The StatusChangedEventArgs with the Old and New Connection State.</param>
        private void ReaderOnStateChanged(object sender, ConnectionStateChangedEventArgs connectionStateChangedEventArgs)
        {
            // The event is raised again with this engine as the sender instead of the reader.
            if (this.ReaderStateChanged != null)
            {
                this.ReaderStateChanged(this, new ReaderConnectionStateChangedEventArgs { OldState = connectionStateChangedEventArgs.OldState, NewState = connectionStateChangedEventArgs.NewState });
            }
        }

        /// <summary>
        ///     Raised from a event handler for the Writer when it changed it's Connection State.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="connectionStateChangedEventArgs">The StatusChangedEventArgs with the Old and New Connection State.</param>
        private void WriterOnStateChanged(object sender, ConnectionStateChangedEventArgs connectionStateChangedEventArgs)
        {
            // The event is raised again with this engine as the sender instead of the writer.
            if (this.WriterStateChanged != null)
            {
                this.WriterStateChanged(this, new WriterConnectionStateChangedEventArgs { OldState = connectionStateChangedEventArgs.OldState, NewState = connectionStateChangedEventArgs.NewState });
            }
        }
    }
}
