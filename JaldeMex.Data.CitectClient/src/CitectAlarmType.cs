/*
 * Enumerates alarm kinds. Digital is 0 and each later member counts up by one, ending at
 * TimeStampedAnalog with 7.
 */
namespace JaldeMex.Data.CitectClient
{
    using System.Diagnostics.CodeAnalysis;

    public enum CitectAlarmType
    {
        /// <summary>
        /// Set to -1 so it never equals any of the numbered kinds.
        /// </summary>
        Unknown = -1,
        Digital = 0,
        Analog,
        Advanced,
        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Multi", Justification = "This is the name of the alarm type")]
        MultiDigital,
        ArgyleAnalog,
        TimeStamped,
        TimeStampedDigital,
        TimeStampedAnalog
    }
}
