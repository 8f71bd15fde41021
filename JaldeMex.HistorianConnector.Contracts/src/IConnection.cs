using System;

namespace JaldeMex.HistorianConnector
{
    /// <summary>
    /// Base contract shared by every reader and writer connection.
    /// </summary>
    public interface IConnection
    {
		#region Events

        /// <summary>
        /// Raised whenever State changes, so listeners do not need to poll for it.
        /// </summary>
        event EventHandler<ConnectionStateChangedEventArgs> StateChanged;

		#endregion

		#region Properties

        System.Data.ConnectionState State { get; }

		#endregion

		#region Methods

        /// <summary>
        /// Opens connection to Historian.
        /// </summary>
        bool Open();

        /// <summary>
        /// Closes connection to Historian.
        /// </summary>
        void Close();

		#endregion
    }
}
