// Stand-in for the System.Data.OleDb classes this library uses (OleDbConnection, OleDbSchemaGuid).
// Mono's OLE DB provider throws NotImplementedException, so these internal types win over
// System.Data's inside C1.Data (warning CS0436) and hand the work to SQLite through
// Mono.Data.Sqlite: "Provider=...;Data Source=<file>" opens that SQLite file.
using System.Data.Common;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	/// <summary>
	/// The schema rowsets GetOleDbSchemaTable answers, under their OLE DB identifiers.
	/// </summary>
	internal sealed class OleDbSchemaGuid
	{
		public static readonly Guid Tables = new Guid("c8b52229-5cf3-11ce-ade5-00aa0044773d");
		public static readonly Guid Columns = new Guid("c8b52214-5cf3-11ce-ade5-00aa0044773d");
		public static readonly Guid Primary_Keys = new Guid("c8b522c5-5cf3-11ce-ade5-00aa0044773d");
		public static readonly Guid Foreign_Keys = new Guid("c8b522c4-5cf3-11ce-ade5-00aa0044773d");
	}

	/// <summary>
	/// An OLE DB style connection over a SQLite file.
	/// </summary>
	internal sealed class OleDbConnection : DbConnection
	{
		private string connectionString = "";
		private string provider = "";
		private string dataSource = "";
		private SqliteConnection inner = new SqliteConnection();

		public OleDbConnection()
		{
		}

		public override string ConnectionString
		{
			get { return connectionString; }
			set
			{
				// Only the data source reaches SQLite: User ID, Password and timeouts mean nothing
				// to a file, and SQLite would take a password as an encryption key.
				DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
				builder.ConnectionString = value == null ? "" : value;
				object val;
				provider = builder.TryGetValue("Provider", out val) ? val.ToString() : "";
				dataSource = builder.TryGetValue("Data Source", out val) ? val.ToString() : "";
				connectionString = value == null ? "" : value;
				inner.ConnectionString = dataSource == "" ? "" : "Data Source=" + dataSource;
			}
		}

		public string Provider { get { return provider; } }
		public override string DataSource { get { return dataSource; } }
		public override string Database { get { return "main"; } }
		public override string ServerVersion { get { return inner.ServerVersion; } }
		public override ConnectionState State { get { return inner.State; } }
		public override void ChangeDatabase(string databaseName) { inner.ChangeDatabase(databaseName); }
		public override void Open() { inner.Open(); }
		public override void Close() { inner.Close(); }

		protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
		{
			return inner.BeginTransaction(isolationLevel);
		}

		protected override DbCommand CreateDbCommand()
		{
			return inner.CreateCommand();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				inner.Dispose();
			base.Dispose(disposing);
		}

		/// <summary>
		/// Answers the Tables, Columns, Primary_Keys and Foreign_Keys rowsets from SQLite's
		/// catalog. A Columns restriction names the table at position 2.
		/// </summary>
		public DataTable GetOleDbSchemaTable(Guid schema, object[] restrictions)
		{
			DataTable result = new DataTable();
			string only = restrictions != null && restrictions.Length > 2 && restrictions[2] != null ? restrictions[2].ToString() : null;
			if (schema == OleDbSchemaGuid.Tables)
			{
				AddColumns(result, "TABLE_CATALOG", "TABLE_SCHEMA", "TABLE_NAME", "TABLE_TYPE");
				foreach (DataRow r in Query("SELECT name, type FROM sqlite_master WHERE type IN ('table','view') ORDER BY name", null).Rows)
				{
					string name = (string)r[0];
					string type = name.StartsWith("sqlite_") ? "SYSTEM TABLE" : ((string)r[1]).ToUpper();
					result.Rows.Add(DBNull.Value, DBNull.Value, name, type);
				}
			}
			else if (schema == OleDbSchemaGuid.Columns)
			{
				AddColumns(result, "TABLE_CATALOG", "TABLE_SCHEMA", "TABLE_NAME", "COLUMN_NAME", "DATA_TYPE", "COLUMN_FLAGS",
					"IS_NULLABLE", "CHARACTER_MAXIMUM_LENGTH", "NUMERIC_PRECISION", "NUMERIC_SCALE");
				foreach (string table in TableNames(only))
				{
					DataTable info = TableInfo(table);
					int keyCount = info.Select("pk > 0").Length;
					foreach (DataRow c in info.Rows)
					{
						string declared = c["type"].ToString().ToUpper();
						Match size = Regex.Match(declared, @"\(\s*(\d+)\s*(?:,\s*(\d+)\s*)?\)");
						OleDbType type = TypeOf(declared);
						bool rowId = keyCount == 1 && Convert.ToInt32(c["pk"]) == 1 && declared == "INTEGER";
						object length = DBNull.Value, precision = DBNull.Value, scale = DBNull.Value;
						if (size.Success && type == OleDbType.VarWChar)
							length = long.Parse(size.Groups[1].Value);
						if (size.Success && type == OleDbType.Decimal)
						{
							precision = int.Parse(size.Groups[1].Value);
							scale = size.Groups[2].Success ? int.Parse(size.Groups[2].Value) : 0;
						}
						result.Rows.Add(DBNull.Value, DBNull.Value, table, c["name"], (int)type, rowId ? 0x104 : 0x4,
							Convert.ToInt32(c["notnull"]) == 0 && !rowId, length, precision, scale);
					}
				}
			}
			else if (schema == OleDbSchemaGuid.Primary_Keys)
			{
				AddColumns(result, "TABLE_NAME", "COLUMN_NAME", "ORDINAL");
				foreach (string table in TableNames(only))
					foreach (DataRow c in TableInfo(table).Select("pk > 0", "pk"))
						result.Rows.Add(table, c["name"], c["pk"]);
			}
			else if (schema == OleDbSchemaGuid.Foreign_Keys)
			{
				AddColumns(result, "PK_TABLE_NAME", "PK_COLUMN_NAME", "FK_TABLE_NAME", "FK_COLUMN_NAME", "ORDINAL");
				foreach (string table in TableNames(only))
				{
					foreach (DataRow k in Query("SELECT \"table\", \"from\", \"to\", seq FROM pragma_foreign_key_list(@t) ORDER BY id, seq", table).Rows)
					{
						string parent = k[0].ToString();
						object to = k[2];
						// A reference without columns points at the parent's primary key.
						if (to == DBNull.Value || to == null)
						{
							DataRow[] keys = TableInfo(parent).Select("pk > 0", "pk");
							int seq = Convert.ToInt32(k[3]);
							to = seq < keys.Length ? keys[seq]["name"] : DBNull.Value;
						}
						result.Rows.Add(parent, to, table, k[1], Convert.ToInt32(k[3]) + 1);
					}
				}
			}
			else
				throw new ArgumentException("Schema rowset not supported: " + schema);
			return result;
		}

		private static void AddColumns(DataTable table, params string[] names)
		{
			foreach (string name in names)
				table.Columns.Add(name, typeof(object));
		}

		private DataTable Query(string sql, string table)
		{
			using (SqliteCommand cmd = inner.CreateCommand())
			{
				cmd.CommandText = sql;
				if (table != null)
					cmd.Parameters.Add(new SqliteParameter("@t", table));
				DataTable result = new DataTable();
				// Read by hand: SQLite gives no column metadata for a pragma's rows.
				using (IDataReader reader = cmd.ExecuteReader())
				{
					for (int i = 0; i < reader.FieldCount; i++)
						result.Columns.Add(reader.GetName(i), typeof(object));
					object[] values = new object[reader.FieldCount];
					while (reader.Read())
					{
						reader.GetValues(values);
						result.Rows.Add(values);
					}
				}
				return result;
			}
		}

		private string[] TableNames(string only)
		{
			if (only != null)
				return new string[] { only };
			DataTable t = Query("SELECT name FROM sqlite_master WHERE type IN ('table','view') AND name NOT LIKE 'sqlite_%' ORDER BY name", null);
			string[] names = new string[t.Rows.Count];
			for (int i = 0; i < names.Length; i++)
				names[i] = (string)t.Rows[i][0];
			return names;
		}

		private DataTable TableInfo(string table)
		{
			return Query("SELECT name, type, \"notnull\", pk FROM pragma_table_info(@t)", table);
		}

		/// <summary>
		/// SQLite's affinity rules, in their order, mapped to OLE DB types.
		/// </summary>
		private static OleDbType TypeOf(string declared)
		{
			if (declared.Contains("INT"))
				return OleDbType.BigInt;
			if (declared.Contains("CHAR") || declared.Contains("CLOB") || declared.Contains("TEXT"))
				return OleDbType.VarWChar;
			if (declared == "" || declared.Contains("BLOB"))
				return OleDbType.VarBinary;
			if (declared.Contains("REAL") || declared.Contains("FLOA") || declared.Contains("DOUB"))
				return OleDbType.Double;
			if (declared.Contains("BOOL"))
				return OleDbType.Boolean;
			if (declared.Contains("DATE") || declared.Contains("TIME"))
				return OleDbType.DBTimeStamp;
			return OleDbType.Decimal;
		}
	}
}
