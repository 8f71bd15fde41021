/*
 * Common tag identity: the tag name, the cluster, and the source and target names.
 */
namespace JaldeMex.HistorianConnector
{
    public interface IBaseTag
    {
        #region Properties

        string Tag { get; }

        string Cluster { get; }

        string SourceName { get; }

        string TargetName { get; }

        #endregion
    }
}
