using System;
using System.Diagnostics.CodeAnalysis;

namespace JaldeMex.HistorianConnector
{
    /// <summary>
    /// The quality bits follow the OPC standard, with HDA flags in the higher bits.
    /// </summary>
    [Serializable]
    [SuppressMessage("Microsoft.Usage", "CA2217:DoNotMarkEnumsWithFlags", Justification = "Enum atches OPC standard")]
    [SuppressMessage("Microsoft.Naming", "CA1714:FlagsEnumsShouldHavePluralNames", Justification = "The name is correct")]
    [Flags]
    [SuppressMessage("Microsoft.Design", "CA1008:EnumsShouldHaveZeroValue", Justification = "Enum matches OPC standard")]
    [SuppressMessage("Microsoft.Design", "CA1028:EnumStorageShouldBeInt32", Justification = "Uint is the correct underlying type")]
    public enum OpcQuality : uint
    {
        /// <summary>
        /// Compare the masked value rather than testing a flag. Because Bad is zero, HasFlag(Bad)
        /// is always true. For example, LocalOverride 0xD8 AND QualityMask gives 0xC0, which is
        /// Good.
        /// </summary>
        QualityMask = 0xC0,
        /// <summary>
        /// StatusMask keeps the quality together with the substatus. For example, LastUsable 0x44
        /// AND 0xFC gives 0x44, and 0x44 AND 0xC0 gives 0x40, which is Uncertain.
        /// </summary>
        StatusMask = 0xFC,
        /// <summary>
        /// The low two bits hold the limit field and lie outside StatusMask.
        /// </summary>
        LimitMask = 0x03,

        /* MASK:      1100 0000 */
        Bad = 0x00,
        Uncertain = 0x40,
        Good = 0xC0,

        /*
         * MASK:     1111 1100
         * Substatus for a "BAD" Quality value
         */
        ConfigError = 0x04,
        NotConnected = 0x08,
        DeviceFailure = 0x0C,
        SensorFailure = 0x10,
        LastKnown = 0x14,
        CommunicationFailure = 0x18,
        OutOfService = 0x1C,
        WaitingForInitialData = 0x20,

        /*
         * MASK:     1111 1100
         * Substatus for a "Uncertain" Quality value
         */
        LastUsable = 0x44,
        SensorCalibration = 0x50,
        EngineeringUnitsExceeded = 0x54,
        Subnormal = 0x58,

        /*
         * MASK:     1111 1100
         * Substatus for a "Good" Quality value
         */
        LocalOverride = 0xD8,

        /*
         *  OPC History Data Access  */

        /*
         * MASK:     11111100 00000000  (basic quality)
         *           00000011 11110000  (extended data)
         *           00000000 00001111  (extended data type)
         * Substatus for a "Bad", "Uncertain", or "Good" Quality values
         */
        OpcHdaExtraData = 0x00010000,       /* QualityExtraData:       Additional extra data         */
        OpcHdaInterpolated = 0x00020000,    /* QualityInterpolated:    Calculated from this data     */
        OpcHdaRaw = 0x00040000,             /* QualityRaw:             Raw data                      */
        OpcHdaCalculated = 0x00080000,      /* QualityCalculated:      Calculated from several ArchDataPoints   */
        OpcHdaNoBound = 0x00100000,         /* QualityNoBound:         No Data Bound                 */
        OpcHdaNoData = 0x00200000,          /* QualityNoData:          No Data Exists                */
        OpcHdaDataLost = 0x00400000,        /* QualityDataLost:        Data Lost                     */
        OpcHdaConversion = 0x00800000,      /* QualityConversionError: Data Type was changed         */
        OpcHdaPartial = 0x01000000          /* QualityPartial:         Not all aggregates calculated */
    }
}
