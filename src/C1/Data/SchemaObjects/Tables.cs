using System.Data;

namespace C1.Data.SchemaObjects
{
	public abstract class BaseTable
	{
		private string name = "";

		public string Name
		{
			get { return name; }
			set { name = value; }
		}
	}

	/// <summary>
	/// A table of the schema; it adds itself to the schema's tables.
	/// </summary>
	public abstract class Table : BaseTable
	{
		private Schema schema;
		private TableFieldCollection fields = new TableFieldCollection();

		protected Table(Schema schema)
		{
			this.schema = schema;
			if (schema != null)
				schema.Tables.Add(this);
		}

		public TableFieldCollection Fields { get { return fields; } }
		public bool ReadOnly { get; set; }
		public Schema Schema { get { return schema; } }
	}

	/// <summary>
	/// A database table, or a table made from a SQL statement (DataMode Virtual).
	/// </summary>
	public class DbTable : Table
	{
		private string selectCommandText = "";
		private string dbTableName = "";

		/// <param name="schema">The schema the table joins.</param>
		/// <param name="owner">Unused; callers pass null.</param>
		public DbTable(Schema schema, object owner) : base(schema)
		{
		}

		public string SelectCommandText
		{
			get { return selectCommandText; }
			set { selectCommandText = value == null ? "" : value; }
		}

		public DataModeEnum DataMode
		{
			get { return selectCommandText.Trim() == "" ? DataModeEnum.Table : DataModeEnum.Virtual; }
		}

		public string DbTableName
		{
			get { return dbTableName; }
			set { dbTableName = value == null ? "" : value; }
		}

		public IDbDataAdapter DataAdapter { get; set; }
		public Connection Connection { get; set; }
	}

	/// <summary>
	/// A table made of several tables joined: its definition holds their views and the view
	/// relations that join them.
	/// </summary>
	public class CompositeTable : Table
	{
		private CompositeTableDef def;

		public CompositeTable(Schema schema) : base(schema)
		{
			def = new CompositeTableDef(this);
		}

		public CompositeTableDef CompositeTableDef { get { return def; } }
	}

	/// <summary>
	/// The views and view relations of a composite table.
	/// </summary>
	public class CompositeTableDef : Diagram
	{
		private CompositeTable table;

		internal CompositeTableDef(CompositeTable table)
		{
			this.table = table;
		}

		public CompositeTable CompositeTable { get { return table; } }
	}
}
