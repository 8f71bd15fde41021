/*
 * Trend value kinds, numbered 0 to 3 from None to MultipleRaw.
 */
namespace JaldeMex.Data.CitectClient.Native
{
    public enum CitectTrendValueType
    {
        None,
        Interpolated,
        SingleRaw,
        MultipleRaw
    }
}
