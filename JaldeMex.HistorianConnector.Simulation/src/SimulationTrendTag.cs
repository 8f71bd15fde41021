namespace JaldeMex.HistorianConnector.Simulation
{
    /// <summary>
    /// Plain data holder with no validation; scale values are not checked against each other.
    /// </summary>
    public class SimulationTrendTag : ITrendTag
    {
        #region Implementation of IBaseTag

        /// <summary>
        /// RAW tag name
        /// </summary>
        public string Tag { get; set; }

        /// <summary>
        /// InTouch cluster in which the tag is defined
        /// </summary>
        public string Cluster { get; set; }

        public string SourceName { get; set; }

        public string TargetName { get; set; }

        /// <summary>
        /// Simulation tag type
        /// </summary>
        public TagDataType DataType { get; set; }

        /// <summary>
        /// Description of what the tag represents
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Units applied across the range from EngineeringZeroScale to EngineeringFullScale.
        /// </summary>
        public string EngineeringUnits { get; set; }

        /// <summary>
        /// value at which Eng Units tag would represent 0%
        /// </summary>
        public double EngineeringZeroScale { get; set; }

        /// <summary>
        /// value at which Eng Units tag would represent 100%
        /// </summary>
        public double EngineeringFullScale { get; set; }

        #endregion
    }
}
