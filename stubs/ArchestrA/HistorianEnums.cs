// Stand-in for the Wonderware historian client API (ArchestrA): keeps tags in memory and appends
// written values and events to text files. Not the real client.
namespace ArchestrA
{
    /// <summary>
    /// Kind of values a value list holds.
    /// </summary>
    public enum HistorianDataCategory
    {
        Storable
    }

    /// <summary>
    /// Data type of a tag or of a value.
    /// </summary>
    public enum HistorianDataType
    {
        Analog,
        Signed16,
        Signed32,
        Float,
        Double,
        String,
        WideString,
        Boolean,
        Integer,
        UnsignedInt
    }

    /// <summary>
    /// How <see cref="HistorianAccess.ExecuteSqlCommand" /> runs a query.
    /// </summary>
    public enum HistorianSqlExecuteOption
    {
        /// <summary>
        /// Rows come back in the data table.
        /// </summary>
        ReadOnly,

        /// <summary>
        /// The first value of the first row comes back as a number in numRecords.
        /// </summary>
        ExecuteScalar
    }

    /// <summary>
    /// Kind of connection to open.
    /// </summary>
    public enum HistorianConnectionType
    {
        ProcessConnection,
        AlarmInsqlConnection
    }
}
