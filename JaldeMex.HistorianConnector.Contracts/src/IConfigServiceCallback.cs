using System.ServiceModel;

namespace JaldeMex.HistorianConnector
{
    public interface IConfigServiceCallback
    {
        /// <summary>
        /// The service calls this on the client through the duplex channel, one way: the activity
        /// raises notifications inside service operations and on engine threads, and waits for no
        /// reply.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void Notify(ActivityNotificationEventArgs eventArgs);
    }
}
