/*
 * Client for the config service contract that adds Open, an IsOpened flag, disposal and a Notified
 * event.
 */
using System;

namespace JaldeMex.HistorianConnector
{
    public interface IConfigServiceClient : IDisposable, IConfigServiceContract
    {
		#region Events

        event EventHandler<ActivityNotificationEventArgs> Notified;

		#endregion

		#region Properties

        bool IsOpened { get; }

		#endregion

		#region Methods

        void Open();

		#endregion
    }
}
