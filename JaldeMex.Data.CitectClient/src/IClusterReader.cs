/*
 * Declares cluster lookups: listing cluster names, listing the active ones, and testing whether
 * one named cluster is active.
 */
namespace JaldeMex.Data.CitectClient
{
    using System.Collections.Generic;

    public interface IClusterReader
    {
        IReadOnlyCollection<string> ReadClusters();

        IReadOnlyCollection<string> FindActiveClusters();

        IReadOnlyCollection<string> FindActiveClusters(string cluster);

        bool IsClusterActive(string cluster);
    }
}
