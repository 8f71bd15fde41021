/*
 * Selects the data input: all, trend only, or historian only.
 */
namespace JaldeMex.HistorianConnector
{
    public enum InputSource
    {
        All,

        Trend,

        Historian
    }
}
