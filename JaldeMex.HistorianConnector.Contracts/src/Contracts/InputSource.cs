/*
 * Chooses the input: trend, historian or all, with the fixed values 0 to 2.
 */
namespace JaldeMex.HistorianConnector.Contracts
{
	public enum InputSource
	{
		Trend				= 0,
		Historian			= 1,
		All					= 2,
	}
}
