namespace JaldeMex.Data.CitectClient
{
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Defines the data types supported by the C-API.
    /// </summary>
    public enum CitectDataType
    {
        /// <summary>
        /// The datatype is empty
        /// </summary>
        Empty,
        
        /// <summary>
        /// NULL
        /// </summary>
        Null,

        /// <summary>
        /// 16-bit signed integer
        /// </summary>
        Int16,

        /// <summary>
        /// 32-bit signed integer
        /// </summary>
        Int32,

        /// <summary>
        /// 32-bit floating point number
        /// </summary>
        Single,

        /// <summary>
        /// 64-bit floating point number
        /// </summary>
        Double,

        /// <summary>
        /// Currency
        /// </summary>
        Currency,

        /// <summary>
        /// Date and/or Time value
        /// </summary>
        Date,

        /// <summary>
        /// Null terminated character string in shared memory
        /// </summary>
        BString,

        /// <summary>
        /// COM IDispatch interface pointer
        /// </summary>
        Dispatch,

        /// <summary>
        /// (SCODE) 32-bit error code
        /// </summary>
        Error,

        /// <summary>
        /// Boolean (True, False) variable, not supported as output from Cicode API functions.
        /// </summary>
        Bool,

        /// <summary>
        /// Indeterminate type. Not supported as output from Cicode API functions.
        /// </summary>
        Variant,

        /// <summary>
        /// COM IUnknown interface pointer
        /// </summary>
        Unknown,

        /// <summary>
        /// Decimal.
        /// </summary>
        Decimal,

        /// <summary>
        /// 8-bit Unsigned character.
        /// </summary>
        UChar = 17,

        /// <summary>
        /// SafeArray
        /// </summary>
        Array = 0x2000,

        /// <summary>
        /// A reference passing mechanism that allows an array of bytes in shared memory to be passed directly to a Cicode function, without converting from a variant, or making a temporary copy. For internal use.
        /// </summary>
        ByteReference = 0x4000,

        /// <summary>
        /// 8-bit character
        /// </summary>
        Char = 16,

        /// <summary>
        /// 16-bit unsigned integer
        /// </summary>
        UInt16 = 18,

        /// <summary>
        /// 32-bit unsigned integer
        /// </summary>
        UInt32,

        /// <summary>
        /// 64-bit signed integer.
        /// </summary>
        Int64,

        /// <summary>
        /// 64-bit unigned integer.
        /// </summary>
        UInt64,

        /// <summary>
        /// Guid.
        /// </summary>
        Guid = 72,

        /// <summary>
        /// SafeArray that contains all elements with a zero lower bound, and an unbounded upper bound.
        /// </summary>
        Vector = 0x1000,
        
        /// <summary>
        /// Reserved
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1700:DoNotNameEnumValuesReserved", Justification = "Reserved value")]
        Reserved = 0x8000,

        // old values that Citect developed
        // These don't really fit into the data types above but are needed 

        /// <summary>
        /// Array of type Char
        /// </summary>
        Bytes = 0x80,

        /// <summary>
        /// Array of Char that is zero terminated and is a valid string
        /// </summary>
        String = 0x81,

        /// <summary>
        /// A type similar to a wchar_t * array, ie a pointer to an array of 2 byte unicode characters.
        /// </summary>
        WideString = 0x82,

        /// <summary>
        /// A fixed point floating value. not implemented.
        /// </summary>
        Numeric = 0x83,

        /// <summary>
        /// A user defined type that gives pointer to the properties, not implemented.
        /// </summary>
        UserDefined = 0x84,

        // from cic_encode.h
        DatabaseDate = 0x85,
        /// <summary>
        /// Database date, time and timestamp types continue the 0x80-based sequence from 0x85
        /// through 0x87, above all of the plain variant type codes.
        /// </summary>
        DatabaseTime = 0x86,
        /// <summary>
        /// Array, Vector, ByteReference and Reserved are single high bits (0x1000 to 0x8000), so
        /// they can be combined with a base type code; for example Array with Int32 is 0x2003. The
        /// 0x80-based codes sit below those bits and must not collide with them. Char is declared
        /// out of order but keeps its explicit value of 16, between Decimal and UChar, and UInt16
        /// restarts the implicit count at 18, so UInt32 is 19, Int64 is 20 and UInt64 is 21. Adding
        /// a member without an explicit value would follow whichever member sits above it, not the
        /// highest value.
        /// </summary>
        DatabaseTimestamp = 0x87
    }
}
