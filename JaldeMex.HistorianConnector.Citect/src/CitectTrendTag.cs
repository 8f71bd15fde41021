namespace JaldeMex.HistorianConnector.Citect
{
	using Data.CitectClient;
	using Data.Orm;
	
	/// <summary>
	/// Only the alias-mapped fields are read through the ORM; SourceName, TargetName and DataType
	/// are marked Ignore and must be filled in by the caller.
	/// </summary>
	public class CitectTrendTag : BasicTag, ITrendTag
	{
		/// <summary>
		/// Gets or sets the name of this tag on the source system.
		/// </summary>
		[Ignore]
		public string SourceName { get; set; }

		/// <summary>
		/// Gets or sets the name of this tag on the target system.
		/// </summary>
		[Ignore]
		public string TargetName { get; set; }

		/// <summary>
		/// Gets or sets the data type of the tag.
		/// </summary>
		[Ignore]
		public TagDataType DataType { get; set; }

		/// <summary>
		/// Gets or sets a comment associated with this tag.
		/// </summary>
		[Alias("COMMENT")]
		public string Description { get; set; }
		
		/// <summary>
		/// Gets or sets the engineering units for this tag.
		/// </summary>
		[Alias("ENG_UNITS")]
		public string EngineeringUnits { get; set; }

		/// <summary>
		/// Gets or sets the zero scale in engineering units for this tag.
		/// </summary>
		[Alias("ENG_ZERO")]
		public double EngineeringZeroScale { get; set; }
		
		/// <summary>
		/// Gets or sets the full scale in engineering units for this tag.
		/// </summary>
		[Alias("ENG_FULL")]
		public double EngineeringFullScale { get; set; }
	}
}
