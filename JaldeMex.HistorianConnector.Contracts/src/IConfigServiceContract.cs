/*
 * Duplex WCF contract for reading and writing config keys, starting and stopping the activity, and
 * handling notifications, either through callback registration or by fetching them with
 * GetNotifications.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.ServiceModel;

namespace JaldeMex.HistorianConnector
{
    /// <summary>
    /// Required sessions mean the binding must support sessions, which the duplex callback channel
    /// needs; with a binding that has no sessions, the service host fails when it opens.
    /// </summary>
    [ServiceContract(
        CallbackContract = typeof(IConfigServiceCallback),
        SessionMode = SessionMode.Required)]
    public interface IConfigServiceContract
    {
        [OperationContract]
        string ReadConfig(string key);

        [OperationContract]
        bool WriteConfig(string key, string value);

        [OperationContract]
        bool StartActivity();

        [OperationContract]
        bool StopActivity();

        [OperationContract]
        void RegisterCallback();

        [OperationContract]
        void UnregisterCallback();

        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "Must be a method for WCF")]
        [OperationContract]
        IEnumerable<ActivityNotificationEventArgs> GetNotifications();
    }
}
