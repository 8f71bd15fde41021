/*
 * Property read flags, one bit each, so they combine; NoScale | NoFormat gives 3.
 */
namespace JaldeMex.Data.CitectClient
{
    using System;

    [Flags]
    public enum PropertyFormatModes
    {
        None = 0x000,
        NoScale = 0x001,
        NoFormat = 0x002,
        Last = 0x004,
        RangeCheck = 0x008
    }
}
