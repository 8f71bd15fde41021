/*
 * Settable descriptions of the source: node name, application name, provider system name and its
 * Version.
 */
using System;

namespace JaldeMex.HistorianConnector
{
    public interface IDataSourceFields
    {
		#region Properties

        string NodeName { get; set; }

        string ApplicationName { get; set; }

        string ProviderSystemName { get; set; }

        Version ProviderSystemVersion { get; set; }

		#endregion
    }
}
