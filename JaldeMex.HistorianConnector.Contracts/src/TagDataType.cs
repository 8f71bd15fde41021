using System;

namespace JaldeMex.HistorianConnector
{
    /// <summary>
    /// The numbers are set explicitly and are not in variant order, so keep them when adding
    /// members.
    /// </summary>
    public enum TagDataType
    {
        /// <summary>
        /// VT_R8
        /// </summary>
        Double = 0,

        /// <summary>
        /// VT_VARIANT|VT_ARRAY for an array of VT_R8
        /// </summary>
        DoubleByteString = 1,

        /// <summary>
        /// Event has no matching variant type, unlike the other members.
        /// </summary>
        Event = 2,

        /// <summary>
        /// VT_R4
        /// </summary>
        Float = 3,

        /// <summary>
        /// VT_UI1
        /// </summary>
        Byte = 4,

        /// <summary>
        /// VT_I2
        /// </summary>
        Int16 = 5,

        /// <summary>
        /// VT_I4
        /// </summary>
        Int32 = 6,

        /// <summary>
        /// VT_VARIANT|VT_ARRAY for an array of VT_I1
        /// </summary>
        SingleByteString = 7,

        /// <summary>
        /// VT_UI2
        /// </summary>
        UInt16 = 8,

        /// <summary>
        /// VT_UI4
        /// </summary>
        UInt32 = 9,
        // The names the historian writer maps; a name that shares a value is the same type.
        Signed16 = Int16, Signed32 = Int32, UInt = UInt32, String = SingleByteString, WideString = DoubleByteString,
        Analog = 10,
        Boolean = 11,
        Int = 12,
    }
}
