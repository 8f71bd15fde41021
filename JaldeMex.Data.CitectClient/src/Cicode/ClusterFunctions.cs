using System;

namespace JaldeMex.Data.CitectClient.Cicode
{
    /// <summary>
    /// Builds the Cicode commands about clusters.
    /// </summary>
    public static class ClusterFunctions
    {
        /// <summary>Asks whether the cluster is active.</summary>
        public static CicodeCommandDefinition ClusterIsActive(string clusterName)
        {
            return new CicodeCommandDefinition("ClusterIsActive", new IConvertible[] { clusterName });
        }
    }
}
