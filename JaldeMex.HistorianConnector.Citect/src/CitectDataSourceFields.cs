/*
 * Holds the node name, application name and provider system name and version as freely settable
 * fields exposed through IDataSourceFields.
 */
namespace JaldeMex.HistorianConnector.Citect
{
	using System;

	public class CitectDataSourceFields : IDataSourceFields
	{
		public string NodeName { get; set; }

		public string ApplicationName { get; set; }
		
		public string ProviderSystemName { get; set; }
		
		public Version ProviderSystemVersion { get; set; }
	}
}
