using System;
using System.Data;
using System.Data.OleDb;
using System.Data.OracleClient;
using System.Data.SqlClient;

namespace C1.Data.SchemaObjects
{
	/// <summary>
	/// SQL settings of a connection.
	/// </summary>
	public class SqlInfo
	{
		private bool alwaysEscapeNames = true;

		/// <summary>
		/// Whether table and field names are always quoted in generated SQL.
		/// </summary>
		public bool AlwaysEscapeNames
		{
			get { return alwaysEscapeNames; }
			set { alwaysEscapeNames = value; }
		}
	}

	/// <summary>
	/// A database connection of the schema; it adds itself to the schema's connections.
	/// </summary>
	public abstract class Connection : IDisposable
	{
		private string connectionString = "";
		private string name = "";
		private SqlInfo sqlInfo = new SqlInfo();
		private IDbConnection dbConnection;

		protected Connection(Schema schema)
		{
			if (schema != null)
				schema.Connections.Add(this);
		}

		/// <summary>
		/// A connection of the given type, added to the schema. The data engine and the bridge
		/// have no connection class here.
		/// </summary>
		public static Connection CreateConnection(Schema schema, ConnectionTypeEnum connectionType)
		{
			switch (connectionType)
			{
				case ConnectionTypeEnum.OleDb:
					return new C1OleDbConnection(schema);
				case ConnectionTypeEnum.SqlServer:
					return new C1SqlServerConnection(schema);
				case ConnectionTypeEnum.Oracle:
					return new C1OracleConnection(schema);
				case ConnectionTypeEnum.MSOracle:
					return new C1MSOracleConnection(schema);
				default:
					throw new NotSupportedException("Connection type not supported: " + connectionType);
			}
		}

		public string ConnectionString
		{
			get { return connectionString; }
			set { connectionString = value == null ? "" : value; }
		}

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public SqlInfo SqlInfo { get { return sqlInfo; } }
		public abstract ConnectionTypeEnum ConnectionType { get; }

		/// <summary>
		/// The connection that Open opened, or null.
		/// </summary>
		public IDbConnection DbConnection { get { return dbConnection; } }

		/// <summary>
		/// A new, closed provider connection on ConnectionString.
		/// </summary>
		public IDbConnection CreateDbConnection()
		{
			IDbConnection cn = NewDbConnection();
			cn.ConnectionString = connectionString;
			return cn;
		}

		protected abstract IDbConnection NewDbConnection();

		public void Open()
		{
			if (dbConnection == null)
				dbConnection = CreateDbConnection();
			if (dbConnection.State != ConnectionState.Open)
				dbConnection.Open();
		}

		public void Close()
		{
			if (dbConnection != null)
				dbConnection.Close();
		}

		public void Dispose()
		{
			if (dbConnection != null)
				dbConnection.Dispose();
			dbConnection = null;
		}

		/// <summary>
		/// A parameter of this connection's provider.
		/// </summary>
		public IDataParameter CreateParameter()
		{
			using (IDbConnection cn = NewDbConnection())
			using (IDbCommand cmd = cn.CreateCommand())
				return cmd.CreateParameter();
		}
	}

	public class C1OleDbConnection : Connection
	{
		public C1OleDbConnection() : base(null) { }
		public C1OleDbConnection(Schema schema) : base(schema) { }
		public override ConnectionTypeEnum ConnectionType { get { return ConnectionTypeEnum.OleDb; } }
		protected override IDbConnection NewDbConnection() { return new OleDbConnection(); }
	}

	public class C1SqlServerConnection : Connection
	{
		public C1SqlServerConnection() : base(null) { }
		public C1SqlServerConnection(Schema schema) : base(schema) { }
		public override ConnectionTypeEnum ConnectionType { get { return ConnectionTypeEnum.SqlServer; } }
		protected override IDbConnection NewDbConnection() { return new SqlConnection(); }
	}

	public class C1OracleConnection : Connection
	{
		public C1OracleConnection() : base(null) { }
		public C1OracleConnection(Schema schema) : base(schema) { }
		public override ConnectionTypeEnum ConnectionType { get { return ConnectionTypeEnum.Oracle; } }
		protected override IDbConnection NewDbConnection() { return new OracleConnection(); }
	}

	public class C1MSOracleConnection : Connection
	{
		public C1MSOracleConnection() : base(null) { }
		public C1MSOracleConnection(Schema schema) : base(schema) { }
		public override ConnectionTypeEnum ConnectionType { get { return ConnectionTypeEnum.MSOracle; } }
		protected override IDbConnection NewDbConnection() { return new OracleConnection(); }
	}
}
