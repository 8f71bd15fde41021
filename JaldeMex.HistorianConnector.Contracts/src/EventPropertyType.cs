/*
 * Lists the data types an event property can hold, from Blob to UnsignedShort.
 */
using System;

namespace JaldeMex.HistorianConnector
{
    /// <summary>
    /// Based on GDSDatatype.h
    /// </summary>
    public enum EventPropertyType
    {
        /// <summary>
        /// Each value is set explicitly from 0 to 20, so reordering the members leaves every number
        /// unchanged.
        /// </summary>
        Blob = 0,
        Boolean = 1,
        Byte = 2,
        Date = 3,
        DateTime = 4,
        Decimal = 5,
        Double = 6,
        Duration = 7,
        Float = 8,
        Guid = 9,
        Hex = 10,
        Int = 11,
        Integer = 12,
        Long = 13,
        Short = 14,
        String = 15,
        Time = 16,
        UnsignedByte = 17,
        UnsignedInt = 18,
        UnsignedLong = 19,
        UnsignedShort= 20
    }
}
