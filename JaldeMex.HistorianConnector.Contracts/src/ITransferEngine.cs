using System;
using System.Collections.Generic;

namespace JaldeMex.HistorianConnector
{
    /// <summary>
    /// Transfer engine contract: it exposes its TransferState, the reader and writer connection
    /// states with an event for each change, and backfill status items; Initialize, DoWork, Join
    /// and OnStop are its lifecycle methods.
    /// </summary>
    public interface ITransferEngine : IDisposable
    {
		#region Events

        event EventHandler<TransferStateChangedEventArgs> TransferStateChanged;

        event EventHandler<ReaderConnectionStateChangedEventArgs> ReaderStateChanged;

        event EventHandler<WriterConnectionStateChangedEventArgs> WriterStateChanged;

		#endregion

		#region Properties

        /// <summary>
        /// Several TransferState names share a value, so a State equal to Stopped is also equal to
        /// Uninitialized.
        /// </summary>
        TransferState State { get; }

        System.Data.ConnectionState ReaderState { get; }

        System.Data.ConnectionState WriterState { get; }

        IReadOnlyCollection<BackfillStatusItem> BackfillStatus { get; }

		#endregion

		#region Methods

        void Initialize();

        void DoWork();

        void Join();

        void OnStop();

		#endregion
    }
}
