using System.Threading;
using JaldeMex.HistorianConnector.Properties;
using LogManager = JaldeMex.Diagnostics.LogManager;

namespace JaldeMex.HistorianConnector
{
    /// <summary>
    /// Initiates a transfer engine that implements
    /// a worker thread to call the engine.
    /// </summary>
    /// <remarks>
    /// The user of this class is treated as a client
    /// of the HistorianConnector. The only public members
    /// are used to start or stop activity. No other held
    /// dependent objects are exposed.
    /// </remarks>
    public class ThreadedTransferEngine
    {
        #region Member Fields

        private readonly JaldeMex.Diagnostics.ILogger logger;
        private readonly ITransferEngine engine;
        private Thread workerThread;
        /// <summary>
        /// Written by Stop and read by the worker loop without synchronisation or volatile, so the
        /// worker may not see the change right away.
        /// </summary>
        private bool shutdown;

        #endregion Member Fields

        #region Constructors

        /// <summary>Initializes a new instance of the ThreadedTransferEngine class.</summary>
        /// <param name="engine">The type of engine that will execute its DoWork method.</param>
        /// <param name="description">A name used for logging in association with the engine.</param>
        public ThreadedTransferEngine(ITransferEngine engine, string description) {
            ThrowHelper.ThrowIfArgumentNull(engine, "engine");
            ThrowHelper.ThrowIfArgumentNullOrWhiteSpace(description, "description");

            logger = LogManager.GetLogger(description);
            // A started .NET Thread cannot be started again, so Start makes a new one each time.
            workerThread = new Thread(DoWork);
            ActivityState = ActivityState.Stopped;
            this.engine = engine;
        }

        #endregion Constructors

        #region Instance Properties

        /// <summary>Gets the activity state of the current active worker process.</summary>
        public ActivityState ActivityState { get; private set; }

        #endregion Instance Properties

        #region Methods

        /// <summary>Initiate start of the worker thread.</summary>
        /// <returns>True when started, otherwise false.</returns>
        public bool Start() {
            // A second call while the thread runs does nothing and reports true.
            if (!workerThread.IsAlive) {
                logger.LogInfo(Resource.Log_StartingThread);
                ActivityState = ActivityState.Starting;
                // Cleared before the thread starts so the loop does not exit immediately after a
                // previous Stop.
                shutdown = false;
                workerThread = new Thread(DoWork);
                workerThread.Start();
            }

            return workerThread.IsAlive;
        }

        /// <summary>Initiate stop of the worker thread.</summary>
        public void Stop() {
            logger.LogInfo(Resource.Log_ThreadStopRequestReceived);
            ActivityState = ActivityState.Stopping;
            shutdown = true;

            // The engine is joined first so its own work stops before waiting on the worker loop.
            engine.Join();
            // Blocks the caller until the loop sees the shutdown flag and OnStop returns.
            workerThread.Join();

            ActivityState = ActivityState.Stopped;
        }

        #endregion Methods

        #region Internal Methods

        /// <summary>Delegate for the worker thead to run</summary>
        private void DoWork() {
            logger.LogInfo(Resource.Log_ThreadRunning);
            // The state is set before Initialize, so Running is reported even while the engine is
            // still setting up.
            ActivityState = ActivityState.Running;
            engine.Initialize();
            // A do-while loop, so the engine always runs at least one DoWork pass, even if Stop
            // was already requested.
            do {
                engine.DoWork();
            }
            while (!shutdown);
            // OnStop runs only after a normal loop exit; an exception from Initialize or DoWork
            // ends the thread without calling it.
            engine.OnStop();
            logger.LogInfo(Resource.Log_ThreadStopped);
        }

        #endregion Internal Methods
    }
}
