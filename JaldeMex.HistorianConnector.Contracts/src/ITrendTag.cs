/*
 * Adds to the base tag a data type, a description, engineering units, and a zero scale and a full
 * scale as doubles.
 */
namespace JaldeMex.HistorianConnector
{
    /// <summary>
    /// READ ONLY from Citect
    /// </summary>
    public interface ITrendTag : IBaseTag
    {
        #region Properties

        TagDataType DataType { get; }

        string Description { get; }

        string EngineeringUnits { get; }

        double EngineeringZeroScale { get; }

        double EngineeringFullScale { get; }

        #endregion
    }
}
