namespace C1.Data.SchemaObjects
{
	/// <summary>
	/// The kind of database a schema connection reaches.
	/// </summary>
	public enum ConnectionTypeEnum
	{
		OleDb = 0,
		SqlServer = 1,
		Oracle = 2,
		MSOracle = 3,
		C1DataEngine = 4,
		Bridge = 5
	}

	/// <summary>
	/// How a field gets its value on insert.
	/// </summary>
	public enum AutoIncrementEnum
	{
		None = 0,
		UseDataSourceDefaultValue = 1
	}

	/// <summary>
	/// How a field takes part in the SET clause of an update.
	/// </summary>
	public enum FieldUpdateSetModeEnum
	{
		SetNotNull = 0,
		ReadOnly = 1
	}

	/// <summary>
	/// How a table view fetches its rows.
	/// </summary>
	public enum DataAccessModeEnum
	{
		Static = 0
	}

	/// <summary>
	/// A database table read by name, or one made from a SQL statement (Virtual).
	/// </summary>
	public enum DataModeEnum
	{
		Table = 0,
		Virtual = 1
	}

	/// <summary>
	/// What a change of a parent row does to its child rows.
	/// </summary>
	public enum ReferentialIntegrityRuleEnum
	{
		Cascade = 0,
		None = 1,
		SetDefault = 2,
		SetNull = 3
	}
}
