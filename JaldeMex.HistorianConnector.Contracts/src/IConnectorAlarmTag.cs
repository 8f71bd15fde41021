/*
 * An alarm tag plus its target key, its target status and a settable flag for events.
 */
namespace JaldeMex.HistorianConnector
{
    public interface IConnectorAlarmTag : IAlarmTag
    {
        #region Properties

        uint TargetKey { get; }

        TagStatus TargetStatus { get; }

        bool HasEvents { get; set; }

        #endregion
    }
}
