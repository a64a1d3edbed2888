namespace C1.Data
{
	/// <summary>
	/// How SelectCommandText is read.
	/// </summary>
	public enum CommandTypeEnum
	{
		Text = 0,
		Storedprocedure = 1
	}

	/// <summary>
	/// The states of a row, with the values of System.Data.DataRowState.
	/// </summary>
	public enum DataRowStateEnum
	{
		Unchanged = 2,
		Added = 4,
		Deleted = 8,
		Modified = 16
	}

	/// <summary>
	/// The outcome of a data set event; a handler may set it to stop the action.
	/// </summary>
	public enum DataSetEventStatusEnum
	{
		Ok = 0,
		Cancel = 1,
		Error = 2
	}

	/// <summary>
	/// The outcome of a row event: Skip leaves the row out, Cancel stops the update.
	/// </summary>
	public enum RowEventStatusEnum
	{
		Ok = 0,
		Skip = 1,
		Cancel = 2,
		Error = 3
	}

	/// <summary>
	/// The outcome of a row's SQL statement.
	/// </summary>
	public enum SqlResultStatusEnum
	{
		Success = 0,
		Failure = 1
	}

	/// <summary>
	/// Whether an action started while another one raises its events runs after that one
	/// (Deferred) or at once (Immediate).
	/// </summary>
	public enum ExecutionModeEnum
	{
		Deferred = 0,
		Immediate = 1
	}
}
