namespace JaldeMex.HistorianConnector
{
	/// <summary>
	/// Gives the state of a tag on the archive side of the transfer.
	/// </summary>
	public enum TagStatus
	{
		Uninitialized,
		Pending,
		Succeeded,
		Failed,
		Reconfiguration,
		ReadyForDeletion,
		Deleted,
		// The names the engines, the writer and the managers use; names that share a value are
		// the same state seen from different parts.
		WaitingToBeCreated = Uninitialized, Unknown = Uninitialized, Configure = Uninitialized,
		ConfiguredAndValid = Succeeded, Ready = Succeeded, ValidKey = Succeeded, DataSent = Succeeded,
		ConfigurationError = Failed, Error = Failed,
		PendingUpdate = Reconfiguration, TagAlreadyExists = Reconfiguration, Updated = Reconfiguration,
		MarkedForDeletion = Deleted, SuccessfullyDeleted = Deleted, Removed = Deleted,
		NoMatch, NoLicense, NotFound, InvalidAlias
	}
}
