/*
 * Bit masks for a 32-bit unsigned trend quality word: four bits each for value type, value quality
 * and last value quality, then one partial bit.
 */
namespace JaldeMex.Data.CitectClient.Native
{
    using System;
    using System.Diagnostics.CodeAnalysis;

    [Flags]
    [SuppressMessage("Microsoft.Design", "CA1028:EnumStorageShouldBeInt32", Justification = "Unsigned bit field")]
    public enum CitectTrendQualityMasks : uint
    {
        ValueTypeBit0 = 0x00000001,
        ValueTypeBit1 = 0x00000002,
        ValueTypeBit2 = 0x00000004,
        ValueTypeBit3 = 0x00000008,
        ValueQualityBit0 = 0x00000010,
        ValueQualityBit1 = 0x00000020,
        ValueQualityBit2 = 0x00000040,
        ValueQualityBit3 = 0x00000080,
        /// <summary>
        /// Bits 8 to 11. For example, (word &amp; 0xF00) &gt;&gt; 8 gives the last value quality
        /// field.
        /// </summary>
        LastValueQualityBit0 = 0x00000100,
        LastValueQualityBit1 = 0x00000200,
        LastValueQualityBit2 = 0x00000400,
        LastValueQualityBit3 = 0x00000800,
        PartialBit0 = 0x00001000
    }
}
