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
		private bool readOnly;

		protected Table(Schema schema)
		{
			this.schema = schema;
			if (schema != null)
				schema.Tables.Add(this);
		}

		public TableFieldCollection Fields { get { return fields; } }
		public bool ReadOnly { get { return readOnly; } set { readOnly = value; } }
		public Schema Schema { get { return schema; } }
	}

	/// <summary>
	/// A database table, or a table made from a SQL statement (DataMode Virtual).
	/// </summary>
	public class DbTable : Table
	{
		private string selectCommandText = "";
		private string dbTableName = "";
		private IDbDataAdapter dataAdapter;
		private Connection connection;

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

		public IDbDataAdapter DataAdapter { get { return dataAdapter; } set { dataAdapter = value; } }
		public Connection Connection { get { return connection; } set { connection = value; } }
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
			def = new CompositeTableDef();
		}

		public CompositeTableDef CompositeTableDef { get { return def; } }
	}

	/// <summary>
	/// The views and view relations of a composite table.
	/// </summary>
	public class CompositeTableDef : Diagram
	{
		internal CompositeTableDef()
		{
		}
	}
}
