/*
 * Enumerates alarm conditions with fixed values. Unknown is 0, so a default-initialised value
 * reads as Unknown.
 */
namespace JaldeMex.Data.CitectClient
{
    using System.Diagnostics.CodeAnalysis;

    public enum CitectCondition
    {
        Unknown = 0,

        Limit = 1,

        RateOfChange = 2,

        Deviation = 3,

        Discrete = 4,

        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Multi", Justification = "This is the correct name.")]
        MultiDigital = 5
    }
}
