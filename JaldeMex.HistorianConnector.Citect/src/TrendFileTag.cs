/*
 * A plain, mutable data holder that implements ITrendTag, carrying tag, cluster, source and target
 * names, data type, description and engineering units with their zero and full scale values, and
 * no logic.
 */
using JaldeMex.HistorianConnector;

namespace JaldeMex.HistorianConnector.Citect
{
    public class TrendFileTag : ITrendTag
    {
        public string Tag { get; set; }
        public string Cluster { get; set; }
        public string SourceName { get; set; }
        public string TargetName { get; set; }
        public TagDataType DataType { get; set; }
        public string Description { get; set; }
        public string EngineeringUnits { get; set; }
        public double EngineeringZeroScale { get; set; }
        public double EngineeringFullScale { get; set; }
    }
}
