namespace JaldeMex.Data.Orm
{
	public enum TimeConversionMethod
	{
		/// <summary>
		/// Количество секунд и миллисекунд от 1970-01-01 00:00:00 UTC
		/// </summary>
		SecondsAndMillisSinceUnixEpoch,

		/// <summary>
		/// Количество секунд от 1970-01-01 00:00:00 UTC
		/// </summary>
		SecondsSinceUnixEpoch,

		/// <summary>
		/// The storage layout of this option and the next is not described by their names alone.
		/// </summary>
		SeparateDateAndTime,
		FileTimeUtc,
	}
}
