/*
 * Reads table, column, primary-key and foreign-key metadata from a SQL Server, Oracle or OLE DB
 * source into an internal DataSet, then turns chosen tables from it into schema tables, fields and
 * relations. An Open overload opens a short-lived connection, runs GetSqlSchema, GetOracleSchema
 * or GetOleDbSchema according to the connection type given to the constructor, and closes it
 * again. Each reader adds one DataTable per accepted table, stores column facts as
 * ExtendedProperties keys, fills PrimaryKey arrays and records foreign keys as RelInfo entries in
 * _hashtable. Import must run after Open: it builds a DbTable for each name in SelectedTables and,
 * on request, relations from the RelInfo entries. FormatTablePositions then walks the tables
 * Import created.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Text;
using System.Collections.Specialized;
using C1.Data.SchemaObjects;

namespace C1.Data
{
	/// <summary>
	/// Summary description for SchemaImporter.
	/// </summary>
	public class SchemaImporter
	{
		#region Private fields
		/// <summary>
		/// Target schema: Import builds DbTable objects against it and searches its Tables when
		/// wiring relations.
		/// </summary>
		Schema _schema;
		/// <summary>
		/// Buffer returned by Tables; the same collection object is cleared and refilled from
		/// _dataSet on every read of that property.
		/// </summary>
		StringCollection _tables;
		/// <summary>
		/// Names that Import turns into DbTable objects; nothing in this class adds to it, so
		/// Import creates nothing until entries are added through SelectedTables.
		/// </summary>
		StringCollection _selectedTables;

		/// <summary>
		/// Appended to the connection string by Open(ref string, int) and compared with table
		/// owners in the OLE DB reader.
		/// </summary>
		string _userId;
		ConnectionTypeEnum _connType;
		string _connStr;
		string _password;
		/// <summary>
		/// One DataTable per accepted database table; column metadata sits in ExtendedProperties
		/// under NativeDbType, ReadOnly, RowIdentity, Precision, Scale, MaxLength and Nullable,
		/// which AssignFieldProperties reads back with exact unboxing casts.
		/// </summary>
		DataSet _dataSet;
		/// <summary>
		/// Assigned to every DbTable Import creates; the schema readers use their own connection
		/// opened inside Open, not this one.
		/// </summary>
		Connection _conn = null;

		/// <summary>
		/// RelInfo entries keyed by relation name; the OLE DB reader merges into existing keys, the
		/// SQL Server and Oracle readers add new ones.
		/// </summary>
		private Hashtable _hashtable = new Hashtable();
		/// <summary>
		/// DbTable objects from the most recent Import, in SelectedTables order;
		/// FormatTablePositions walks this list.
		/// </summary>
		private ArrayList _tblList = new ArrayList();
		#endregion
		
		#region Constructors

		/// <summary>
		/// Create a new instance of <see cref="SchemaImporter"/>.
		/// </summary>
		public SchemaImporter(Schema schema ,ConnectionTypeEnum connectionType)
        
		{
			// Fixed for the importer's lifetime; it chooses both the connection class and the
			// schema reader in Open.
			_connType = connectionType;
			_schema = schema;
			_tables = new StringCollection();
			_selectedTables = new StringCollection();
			_dataSet = new DataSet("internalUseOnly");
		}
		#endregion

		#region Public Properties
		public string ConnectionString
		{
			get
			{
				return _connStr;
			}
			set
			{
				_connStr = value;
			}
		}

		public string UserId
		{
			get
			{
				return _userId;
			}
			set
			{
				_userId = value;
			}
		}

		/// <summary>
		/// Exposes the live DataSet, so callers see tables added by any later Open call.
		/// </summary>
		public DataSet InternalDataSet
		{
			get
			{
				return _dataSet;
			}
		}

		public string Password
		{
			get
			{
				return _password;
			}
			set
			{
				_password = value;
			}
		}

		public Connection Connection
		{
			get
			{
				return _conn;
			}
			set
			{
				_conn = value;
			}
		}

		public void Open(string connStrText)
        	
		{
			// Full import: names, columns, keys and relations of every accepted table.
			Open(connStrText, false, null);
		}

		/// <summary>
		/// With tableNamesOnly true only empty DataTables are created and the onlyTheseTables
		/// filter is ignored; with a non-null onlyTheseTables only listed names (exact,
		/// case-sensitive match) are read, and relations are skipped.
		/// </summary>
		public void Open(string connStrText, bool tableNamesOnly,  ArrayList onlyTheseTables)
        	
		{
			Connection conn;
			// Any connection type other than the three listed falls back to OLE DB.
			switch (_connType)
			{
				case ConnectionTypeEnum.SqlServer:
					conn = new C1SqlServerConnection();
					break;
				case ConnectionTypeEnum.Oracle:
					conn = new C1OracleConnection();
					break;

				case ConnectionTypeEnum.MSOracle:
					conn = new C1MSOracleConnection();
					break;

				default:
					conn = new C1OleDbConnection();
					break;
			}

			conn.ConnectionString = connStrText;
			// Opened before the try, so the finally below closes and disposes the connection even
			// when a schema reader throws.
			conn.Open();

			try
			{
				// Oracle and MSOracle share one reader, which works only through IDbConnection.
				switch (_connType)
				{
					case ConnectionTypeEnum.SqlServer:
						GetSqlSchema(conn, tableNamesOnly, onlyTheseTables);
						break;
					case ConnectionTypeEnum.Oracle:
					case ConnectionTypeEnum.MSOracle:

						GetOracleSchema(conn, tableNamesOnly, onlyTheseTables);
						break;
					default:
						GetOleDbSchema(conn, tableNamesOnly, onlyTheseTables);
						break;
				}
			}
			finally
			{
				conn.Close();
				conn.Dispose();
			}
		}

		/// <summary>
		/// connStr is passed by ref and gets back the added parts with the password replaced by
		/// asterisks, a form fit for display; the real password goes only into tmp, which is used
		/// to connect.
		/// </summary>
		public void Open(ref string connStr, int connTimeout)
        	
		{
			// Upper-cased copy is used only for the presence checks, so "user id=" in any letter
			// case counts as already present.
			string connStrUpper = connStr.ToUpper();
			string tmp = connStr;

			// User ID is appended only when the string lacks it and UserId is non-null and
			// non-empty.
			if (connStrUpper.IndexOf("USER ID=") == -1 && _userId != "" && _userId != null)
			{
				tmp += ";User ID=" + _userId;
				connStr += ";User ID=" + _userId;
			}
			if (connStrUpper.IndexOf("PASSWORD=") == -1 && _password != "" && _password != null)
			{
				tmp += ";Password=" + _password;
				connStr += ";Password=";
				// One asterisk per character, e.g. password "abc" gives ";Password=***" in connStr
				// while tmp carries ";Password=abc".
				for (int i=0;i<_password.Length;i++)
					connStr += "*";
			}
			// A negative timeout leaves the string unchanged; zero or more is appended, e.g. 30
			// gives ";Connection Timeout=30".
			if (connStrUpper.IndexOf("CONNECTION TIMEOUT=") == -1 && connTimeout >= 0)
			{
				tmp += ";Connection Timeout=" + connTimeout.ToString();
				connStr += ";Connection Timeout=" + connTimeout.ToString();
			}

			// Runs a full import with the completed string.
			Open(tmp);
		}

		/// <summary>
		/// Rebuilt from _dataSet on each read, so it lists tables from every Open call so far.
		/// </summary>
		public StringCollection Tables
		{
			get
			{
				_tables.Clear();
				for (int i=0;i<_dataSet.Tables.Count;i++)
				{
					_tables.Add(_dataSet.Tables[i].TableName);
				}
				return _tables;
			}
		}
		public StringCollection SelectedTables
		{
			get
			{
				return _selectedTables;
			}
		}
		#endregion

		#region Private Methods

		/// <summary>
		/// The three object types whose inclusion HasDesiredType decides through the Include flags.
		/// </summary>
		static StringCollection _availableTypes;

		static SchemaImporter()
		{
			_availableTypes = new StringCollection();
			_availableTypes.Add("TABLE");
			_availableTypes.Add("VIEW");
			_availableTypes.Add("ALIAS");
		}

		/// <summary>
		/// All false by default, so unless a caller sets them HasDesiredType accepts only LINK
		/// entries; the Oracle reader checks only IncludeViews.
		/// </summary>
		private bool _includeTables, _includeViews, _includeAliases;

		public bool IncludeTables
		{
			get
			{
				return _includeTables;
			}
			set
			{
				_includeTables = value;
			}
		}

		public bool IncludeViews
		{
			get
			{
				return _includeViews;
			}
			set
			{
				_includeViews = value;
			}
		}

		public bool IncludeAliases
		{
			get
			{
				return _includeAliases;
			}
			set
			{
				_includeAliases = value;
			}
		}

		/// <summary>
		/// Type strings are compared exactly and case-sensitively: system types are always
		/// rejected, TABLE, VIEW and ALIAS follow their flags, LINK is always accepted, and any
		/// other type such as "SYNONYM" is rejected.
		/// </summary>
		private bool HasDesiredType(string tblType)
		{
			// never want system tables
			if (tblType == "SYSTEM TABLE" || tblType == "SYSTEM VIEW" || tblType == "ACCESS TABLE")
				return false;

			// want if type selected from UI
			if (_availableTypes.IndexOf(tblType) != -1)
			{
				if (tblType == "TABLE" && _includeTables)
					return true;
				else if (tblType == "VIEW" && _includeViews)
					return true;
				else if (tblType == "ALIAS" && _includeAliases)
					return true;
				else
					return false;
			}

			// hacks for x-DB support
			if (tblType == "LINK")
				return true;

			return false;
		}

		/// <summary>
		/// Reads the OLE DB Tables rowset, filters its rows, then reads the Columns rowset per
		/// table, the Primary_Keys rowset, and, when no table filter is given, the Foreign_Keys
		/// rowset. It returns quietly, leaving the DataSet as it is, when the connection is not OLE
		/// DB or required rowset columns are absent.
		/// </summary>
		private void GetOleDbSchema(Connection conn, bool tableNamesOnly, ArrayList onlyTheseTables)
		{
			OleDbConnection cn = conn.DbConnection as OleDbConnection;
			if (cn == null)
				return;

			// fill tables
			System.Data.DataTable schema = cn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[0]);
			// TABLE_NAME and TABLE_TYPE are required; schema and catalog columns are optional.
			int indName = schema.Columns.IndexOf("TABLE_NAME");
			if (indName < 0)
				return;
			int indType = schema.Columns.IndexOf("TABLE_TYPE");
			if (indType < 0)
				return;

			// fill catalogs and schemas
			bool hasCats = true, hasSchs = true;
			// Becomes true only when UserId is among the owners and more than one distinct owner
			// exists; e.g. owners SCOTT and HR with UserId SCOTT make it true, so rows owned by HR
			// are skipped below.
			bool oracleIsAdministrator = false;

			int indSchs = schema.Columns.IndexOf("TABLE_SCHEMA");
			if (indSchs < 0)
				hasSchs = false;
			int indCats = schema.Columns.IndexOf("TABLE_CATALOG");
			if (indCats < 0)
				hasCats = false;

			// find out whether if this is admin user
			bool oneOwner = true;
			string firstOwner = "";
			// Null and empty owner values are ignored, so they neither start nor break the
			// single-owner run.
			if (hasSchs)
			{
				for (int i = 0; i<schema.Rows.Count; i++)
				{
					object val = schema.Rows[i][indSchs];

					if (val != null && !Convert.IsDBNull(val))
					{
						string s = val.ToString();
						if (s != "")
						{
							if (firstOwner == "")
								firstOwner = s;
							else if (s != firstOwner)
								oneOwner = false;
							if (s == _userId)
								oracleIsAdministrator = true;
						}
					}
				}
			}

			// an administrator sees more than one owner
			if (oneOwner)
				oracleIsAdministrator = false;

			// add descriptive info: tables and columns
			for (int i=0;i<schema.Rows.Count;i++)
			{
				string tblName = schema.Rows[i][indName].ToString();
				// Trailing '\0' characters are trimmed from every name before it is used as a
				// DataTable name or lookup key.
				DelTrailBackSlashes(ref tblName);
				string tblType = schema.Rows[i][indType].ToString();
				string tblSchema = "";
				bool hasSch = false;
				if (hasSchs)
				{
					object val = schema.Rows[i][indSchs];
					// A null or empty schema or catalog leaves that part of the column restriction
					// unset below.
					hasSch = val != null && !Convert.IsDBNull(val);
					if (hasSch)
						tblSchema = val.ToString();

					if (tblSchema == "")
						hasSch = false;
				}
				string tblCat = "";
				bool hasCat = false;
				if (hasCats)
				{
					object val = schema.Rows[i][indCats];
					hasCat = val != null && !Convert.IsDBNull(val);
					if (hasCat)
						tblCat = val.ToString();
					if (tblCat == "")
						hasCat = false;
				}

				// With several owners, rows owned by anyone but the user are dropped; rows with no
				// schema are kept.
				if (oracleIsAdministrator && _userId != null && _userId != "" &&
					tblSchema != "" && tblSchema != _userId)
					continue;

				if (HasDesiredType(tblType))
				{
					// tableNamesOnly overrides the filter; otherwise a null list accepts every
					// table.
					if (tableNamesOnly || onlyTheseTables == null || onlyTheseTables.IndexOf(tblName.ToString()) != -1)
					{
						// The first row with a given name wins; later rows with the same name,
						// e.g. from another schema, add nothing.
						if (!_dataSet.Tables.Contains(tblName))
						{
							System.Data.DataTable t = _dataSet.Tables.Add(tblName);
							if (!tableNamesOnly)
							{
								// Restrictions follow the Columns rowset order catalog, schema,
								// table; null entries leave that part open.
								object[] restrictions = new object[3];
								restrictions[2] = tblName;
								if (hasCat)
									restrictions[0] = tblCat;
								if (hasSch)
									restrictions[1] = tblSchema;
								System.Data.DataTable tbl = cn.GetOleDbSchemaTable(OleDbSchemaGuid.Columns, restrictions);
								for (int j=0;j<tbl.Rows.Count;j++)
								{
									// The column name is read by position from the fourth rowset
									// column.
									string colName = tbl.Rows[j][3].ToString();
									DelTrailBackSlashes(ref colName);
									DataColumn col = t.Columns.Add(colName);
									// dt stays 0 when DATA_TYPE is absent; the column then keeps
									// its default string type, gets no NativeDbType, and matches
									// no case of the switch below.
									OleDbType dt = 0;
									int typeIndex = tbl.Columns.IndexOf("DATA_TYPE");
									if (typeIndex > -1)
									{
										dt = (OleDbType)Convert.ToInt32(tbl.Rows[j][typeIndex]);
										System.Type typ = SchemaObjects.FieldTypes.OleDbTypeToStdType(dt);
										// Types mapped to object become string so the DataTable
										// column gets a concrete type.
										if (typ == typeof(object))
											typ = typeof(string);
										col.DataType = typ;
										// Stored as a boxed int because AssignFieldProperties
										// unboxes it with an int cast.
										col.ExtendedProperties["NativeDbType"] = (int)dt;
									}
									int flagsIndex = tbl.Columns.IndexOf("COLUMN_FLAGS");
									if (flagsIndex > -1)
									{
										// A flags value with neither 0x4 nor 0x8 set, e.g. 0x60,
										// marks the column ReadOnly; either 0x100 or 0x200 marks
										// RowIdentity.
										long flags = Convert.ToInt32(tbl.Rows[j][flagsIndex]);
										if ((flags & (0x4|0x8)) == 0)
											col.ExtendedProperties["ReadOnly"] = true;
										if ((flags & 0x100) != 0 || (flags & 0x200) != 0)
											col.ExtendedProperties["RowIdentity"] = true;
									}
									// Precision and Scale are stored only for these types, as
									// boxed bytes to match the byte casts in
									// AssignFieldProperties.
									switch (dt)
									{
										case OleDbType.Numeric:
										case OleDbType.VarNumeric:
										case OleDbType.Decimal:
										case OleDbType.DBTimeStamp:
											int precIndex = tbl.Columns.IndexOf("NUMERIC_PRECISION");
											if (precIndex > -1)
											{
												object val = tbl.Rows[j][precIndex];
												if (val != null && !val.Equals(Convert.DBNull))
													col.ExtendedProperties["Precision"] = Convert.ChangeType(val, typeof(byte));
											}
											
											int scaleIndex = tbl.Columns.IndexOf("NUMERIC_SCALE");
											if (scaleIndex > -1)
											{
												object val = tbl.Rows[j][scaleIndex];
												if (val != null && !val.Equals(Convert.DBNull))
													col.ExtendedProperties["Scale"] = Convert.ChangeType(val, typeof(byte));
											}
											break;
									}
									int sizeIndex = tbl.Columns.IndexOf("CHARACTER_MAXIMUM_LENGTH");
									if (sizeIndex > -1)
									{
										object val = tbl.Rows[j][sizeIndex];
										if (val != null && !val.Equals(Convert.DBNull))
										{
											// A length that does not convert to int, e.g.
											// 4294967295, throws and is stored as Int32.MaxValue
											// instead.
											try
											{
												col.ExtendedProperties["MaxLength"] = Convert.ChangeType(val, typeof(int));
											}
											catch
											{
												col.ExtendedProperties["MaxLength"] = Int32.MaxValue;
											}
										}
									}
									int nullIndex = tbl.Columns.IndexOf("IS_NULLABLE");
									if (nullIndex > -1)
									{
										object val = tbl.Rows[j][nullIndex];
										if (val != null && !val.Equals(Convert.DBNull))
											col.ExtendedProperties["Nullable"] = Convert.ChangeType(val, typeof(bool));
									}
								}
							}
						}
					}
				}
			}

			if (tableNamesOnly)
				return;

			// Rows are cleared so that if the Primary_Keys call throws, schema still refers to
			// this now empty table and the key loop runs zero times.
			schema.Clear();
			
			// assign primary keys
			try
			{
				schema = cn.GetOleDbSchemaTable(OleDbSchemaGuid.Primary_Keys, new object[]{});
			}
			catch
			{
				// Always succceed to get all tables ready anyway...
			}
			int iTab = schema.Columns.IndexOf("TABLE_NAME");
			int iCol = schema.Columns.IndexOf("COLUMN_NAME");
			// Without both name columns no primary keys are set.
			if (iTab > -1 && iCol > -1)
			{
				for (int i=0;i<schema.Rows.Count;i++)
				{
					string tblName = schema.Rows[i][iTab].ToString();
					DelTrailBackSlashes(ref tblName);

					// Rows of tables that were not accepted, or whose column is absent from the
					// DataTable, are skipped.
					if (_dataSet.Tables.IndexOf(tblName) > -1)
					{
						string colName = schema.Rows[i][iCol].ToString();
						DelTrailBackSlashes(ref colName);
						DataColumn c = _dataSet.Tables[tblName].Columns[colName];
						if (c != null)
						{
							// Appends one column per key row, e.g. PrimaryKey [Id] plus column
							// Line becomes [Id, Line], so key order follows rowset order.
							int length = _dataSet.Tables[tblName].PrimaryKey.GetLength(0);
							DataColumn[] cols = new DataColumn[length + 1];
							Array.Copy(_dataSet.Tables[tblName].PrimaryKey, 0, cols, 0, length);
							cols[length] = c;
							_dataSet.Tables[tblName].PrimaryKey = cols;
						}
					}
				}
			}

			// assign relations
			if (onlyTheseTables != null)
				return;
			// Reached only when onlyTheseTables is null; clearing again means a failing
			// Foreign_Keys call leaves an empty table and, lacking the PK_ and FK_ columns,
			// returns below.
			schema.Clear();

			try
			{
				schema = cn.GetOleDbSchemaTable(OleDbSchemaGuid.Foreign_Keys, new object[]{});
			}
			catch
			{
				// Always succceed to get all tables ready anyway...
			}
			int iPkTbl = schema.Columns.IndexOf("PK_TABLE_NAME");
			int iPkCol = schema.Columns.IndexOf("PK_COLUMN_NAME");
			int iFkTbl = schema.Columns.IndexOf("FK_TABLE_NAME");
			int iFkCol = schema.Columns.IndexOf("FK_COLUMN_NAME");
			
			if (iPkTbl < 0 || iPkCol < 0 || iFkTbl < 0 || iFkCol < 0)
				return;

			for (int i=0;i<schema.Rows.Count;i++)
			{
				string valPkTbl = schema.Rows[i][iPkTbl].ToString();
				DelTrailBackSlashes(ref valPkTbl);
				string valFkTbl = schema.Rows[i][iFkTbl].ToString();
				DelTrailBackSlashes(ref valFkTbl);
				string valPkCol = schema.Rows[i][iPkCol].ToString();
				DelTrailBackSlashes(ref valPkCol);
				string valFkCol = schema.Rows[i][iFkCol].ToString();
				DelTrailBackSlashes(ref valFkCol);

				// Both tables must be in the DataSet and both columns present, otherwise the row
				// is ignored.
				if ( _dataSet.Tables.IndexOf(valFkTbl) > -1 && _dataSet.Tables.IndexOf(valPkTbl) > -1)
				{
					DataColumn c1 = _dataSet.Tables[valFkTbl].Columns[valFkCol];
					DataColumn c2 = _dataSet.Tables[valPkTbl].Columns[valPkCol];

					if (c1 != null && c2 != null)
					{
						// Keyed by "Parent - Child", so every foreign-key row between the same two
						// tables joins one RelInfo: two rows A.Id to B.AId and A.Code to B.ACode
						// give "A - B" with two column pairs.
						string relName = valPkTbl + " - " + valFkTbl;
						RelInfo r = _hashtable[relName] as	RelInfo;
						if (r == null)
						{
							r = new RelInfo(relName);
							r.parentTbl = valPkTbl;
							r.childTbl = valFkTbl;
							_hashtable.Add(relName, r);
						}
						r.parentCols.Add(c2.ColumnName);
						r.childCols.Add(c1.ColumnName);
					}
				}
			}
		}

		/// <summary>
		/// Describes one relation by database table and column names; parentCols[k] pairs with
		/// childCols[k], and Import joins them by that index.
		/// </summary>
		private class RelInfo
		{
			internal string relName = "";
			internal string parentTbl = "";
			internal string childTbl = "";
			internal StringCollection parentCols = new StringCollection();
			internal StringCollection childCols = new StringCollection();

			internal RelInfo(string relName)
			{
				this.relName = relName;
			}
		}

		/// <summary>
		/// Removes trailing '\0' characters and reports whether any were present; e.g. "Orders\0\0"
		/// becomes "Orders", while an empty string is left unchanged and gives false.
		/// </summary>
		private static bool DelTrailBackSlashes(ref string s)
		{
			if (s.Length != 0 && s[s.Length-1] == 0)
			{
				s = s.TrimEnd('\0', '\0');
				return true;
			}
			return false;
		}

		/// <summary>
		/// Reads SQL Server metadata through INFORMATION_SCHEMA: table names filtered by owner and
		/// type, column facts from a schema-only query per table, primary keys, and, when no table
		/// filter is given, foreign keys paired column by column.
		/// </summary>
		private void GetSqlSchema(Connection conn, bool tableNamesOnly, ArrayList onlyTheseTables)
		{
			SqlConnection cn = conn.DbConnection as SqlConnection;
			if (cn == null)
				return;

			SqlCommand cmd = cn.CreateCommand();
			cmd.CommandText = "SELECT USER_NAME()";
			// A NULL or non-string result becomes "", which turns the owner filter below off.
			string userName = cmd.ExecuteScalar() as string;
			if (userName == null) 
				userName = "";
			cmd.Dispose();
			
			cmd = cn.CreateCommand();
			// Ordering by type then name adds base tables before views, each group alphabetically.
			cmd.CommandText = "SELECT TABLE_SCHEMA,TABLE_NAME,TABLE_TYPE FROM INFORMATION_SCHEMA.TABLES ORDER BY TABLE_TYPE,TABLE_NAME";
			SqlDataReader reader = cmd.ExecuteReader();
			while (reader.Read())
			{
				string owner = reader.GetString(0);
				string tableName = reader.GetString(1);
				string tableType = reader.GetString(2);
				
				// INFORMATION_SCHEMA reports "BASE TABLE", renamed to the vocabulary
				// HasDesiredType uses.
				if (tableType == "BASE TABLE")
					tableType = "TABLE";

				if (HasDesiredType(tableType))
				{
					// Only objects whose schema equals the current user name are kept, e.g. user
					// dbo sees only dbo objects.
					if (userName == "" || userName == owner)
					{
						if (tableNamesOnly || onlyTheseTables == null || onlyTheseTables.IndexOf(tableName) != -1)
						{
							if (!_dataSet.Tables.Contains(tableName))
								_dataSet.Tables.Add(tableName);
						}
					}
				}
			}
			reader.Close();
			cmd.Dispose();

			if (tableNamesOnly)
				return;

			SqlCommand cmd3 = cn.CreateCommand();
			foreach (DataTable t in _dataSet.Tables)
			{
				// Closing brackets are doubled inside the bracket quoting, e.g. Order]Items
				// becomes [Order]]Items].
				cmd3.CommandText = "SELECT * FROM [" + t.TableName.Replace("]", "]]") + "]";
				// SchemaOnly returns column metadata without rows; the reader is closed at once so
				// the next command on this connection can run.
				SqlDataReader reader2 = cmd3.ExecuteReader(CommandBehavior.SchemaOnly);
				DataTable cols = reader2.GetSchemaTable();
				reader2.Close();
				foreach (DataRow r in cols.Rows)
				{
					DataColumn c = t.Columns.Add((string)r["ColumnName"] , (System.Type)r["DataType"]);
					object val;
					val = r["ColumnSize"];
					if (val != null && !val.Equals(Convert.DBNull))
					{
						try
						{
							c.ExtendedProperties["MaxLength"] = Convert.ChangeType(val, typeof(int));
						}
						catch
						{
							c.ExtendedProperties["MaxLength"] = Int32.MaxValue;
						}
					}
					val = r["NumericPrecision"];
					if (val != null && !val.Equals(Convert.DBNull))
					{
						byte precision = (byte)Convert.ChangeType(val, typeof(byte));
						// A reported precision of 255 is stored as 0, e.g. 18 stays 18.
						c.ExtendedProperties["Precision"] = precision == 255 ? (byte)0 : precision;
					}
					val = r["NumericScale"];
					if (val != null && !val.Equals(Convert.DBNull))
					{
						byte scale = (byte)Convert.ChangeType(val, typeof(byte));
						c.ExtendedProperties["Scale"] = scale == 255 ? (byte)0 : scale;
					}
					val = r["AllowDBNull"];
					if (val != null && !val.Equals(Convert.DBNull))
						c.ExtendedProperties["Nullable"] = Convert.ChangeType(val, typeof(bool));

					val = r["ProviderType"];
					if (val != null && !val.Equals(Convert.DBNull))
						c.ExtendedProperties["NativeDbType"] = Convert.ChangeType(val, typeof(int));

					val = r["IsIdentity"];
					// IsIdentity true sets RowIdentity, which AssignFieldProperties turns into
					// read-only and auto-increment.
					if (val != null && !val.Equals(Convert.DBNull) && (bool)Convert.ChangeType(val, typeof(bool)) == true)
						c.ExtendedProperties["RowIdentity"] = true;
					val = r["IsReadOnly"];
					if (val != null && !val.Equals(Convert.DBNull) && (bool)Convert.ChangeType(val, typeof(bool)) == true)
						c.ExtendedProperties["ReadOnly"] = true;
				}
			}
			cmd3.Dispose();

			// primary keys
			SqlCommand cmd2 = cn.CreateCommand();
			// cmd2 and cmd4 are built once and re-run with a new parameter value per table;
			// SqlClient's Prepare needs the declared size of variable-length parameters, hence the
			// 128.
			cmd2.CommandText = "SELECT CONSTRAINT_NAME,CONSTRAINT_TYPE FROM INFORMATION_SCHEMA.TABLE_CONSTRAINTS WHERE TABLE_NAME = @TableName";
			SqlParameter parTblName = new SqlParameter("@TableName", SqlDbType.NVarChar, 128);
			cmd2.Parameters.Add(parTblName);

			SqlCommand cmd4 = cn.CreateCommand();
			cmd4.CommandText = "SELECT COLUMN_NAME,CONSTRAINT_NAME FROM INFORMATION_SCHEMA.KEY_COLUMN_USAGE WHERE TABLE_NAME = @TableName";
			SqlParameter parTblName2 = new SqlParameter("@TableName", SqlDbType.NVarChar, 128);
			cmd4.Parameters.Add(parTblName2);

			bool prepared1 = false, prepared2 = false;

			foreach(DataTable t in _dataSet.Tables)
			{
				// Prepared on the first table only; the flags keep later iterations from preparing
				// again.
				if (!prepared1)
				{
					cmd2.Prepare();
					prepared1 = true;
				}
				string pkConstraintName = "";
				parTblName.Value = t.TableName;
				SqlDataReader reader2 = cmd2.ExecuteReader();
				while (reader2.Read())
				{
					string cName = reader2.GetString(0);
					string cType = reader2.GetString(1);
					// The first PRIMARY KEY constraint found is used; other constraint types are
					// passed over.
					if (cType == "PRIMARY KEY")
					{
						pkConstraintName = cName;
						break;
					}
				}
				reader2.Close();

				// columns
				if (!prepared2)
				{
					cmd4.Prepare();
					prepared2 = true;
				}
				parTblName2.Value = t.TableName;
				SqlDataReader reader3 = cmd4.ExecuteReader();
				while (reader3.Read())
				{
					string cName = reader3.GetString(0);
					string cConstraintName = reader3.GetString(1);
					// Only columns of that constraint that exist in the DataTable join the key, in
					// the order the query returns them.
					if (cConstraintName == pkConstraintName && t.Columns.Contains(cName))
					{
						DataColumn c = t.Columns[cName];
						int length = t.PrimaryKey.GetLength(0);
						DataColumn[] cols = new DataColumn[length + 1];
						Array.Copy(t.PrimaryKey, 0, cols, 0, length);
						cols[length] = c;
						t.PrimaryKey = cols;
					}
				}
				reader3.Close();
			}
			cmd4.Dispose();
			cmd2.Dispose();

			// relations
			if (onlyTheseTables == null)
			{
				// Parallel lists: at each index, a foreign-key constraint name and the name of the
				// unique or primary constraint it references.
				ArrayList ConstraintNameFKs = new ArrayList();
				ArrayList ConstraintNamePKs = new ArrayList();
				SqlCommand cmd6 = cn.CreateCommand();
				cmd6.CommandText = "SELECT T.CONSTRAINT_NAME,R.UNIQUE_CONSTRAINT_NAME FROM INFORMATION_SCHEMA.TABLE_CONSTRAINTS T JOIN INFORMATION_SCHEMA.REFERENTIAL_CONSTRAINTS R ON (T.CONSTRAINT_NAME = R.CONSTRAINT_NAME) WHERE T.CONSTRAINT_TYPE = 'FOREIGN KEY'";
				SqlDataReader reader6 = cmd6.ExecuteReader();
				while (reader6.Read())
				{
					ConstraintNameFKs.Add(reader6.GetString(0));
					ConstraintNamePKs.Add(reader6.GetString(1));
				}
				reader6.Close();
				cmd6.Dispose();


				SqlCommand cmd5 = cn.CreateCommand();
				// One query per foreign key fetches the columns of both the foreign key and its
				// referenced constraint; rows from all keys accumulate in the four parallel lists
				// below.
				cmd5.CommandText = "SELECT CONSTRAINT_NAME,TABLE_NAME,COLUMN_NAME,ORDINAL_POSITION FROM INFORMATION_SCHEMA.KEY_COLUMN_USAGE WHERE CONSTRAINT_NAME = @ForeignKey OR CONSTRAINT_NAME = @PrimaryKey";
				SqlParameter pCName1 = new SqlParameter("@ForeignKey", SqlDbType.VarChar, 256);
				SqlParameter pCName2 = new SqlParameter("@PrimaryKey", SqlDbType.VarChar, 256);
				cmd5.Parameters.Add(pCName1);
				cmd5.Parameters.Add(pCName2);

				bool prepared = false;
				

				ArrayList constraintNames = new ArrayList();
				ArrayList tableNames = new ArrayList();
				ArrayList colNames = new ArrayList();
				ArrayList colOrders = new ArrayList();

				int index;
				for (index = 0; index < ConstraintNameFKs.Count; index++)
				{
					if (!prepared)
					{
						cmd5.Prepare();
						prepared = true;
					}
					pCName1.Value = ConstraintNameFKs[index];
					pCName2.Value = ConstraintNamePKs[index];
					SqlDataReader reader5 = cmd5.ExecuteReader();

					while (reader5.Read())
					{
						constraintNames.Add(reader5.GetString(0));
						tableNames.Add(reader5.GetString(1));
						colNames.Add(reader5.GetString(2));
						// ORDINAL_POSITION is stored as a boxed int so colOrders[i].Equals(j) can
						// match the int j.
						colOrders.Add(reader5.GetInt32(3));
					}
					reader5.Close();
				}
				cmd5.Dispose();

				// Pairs columns by ordinal: for j = 1, 2, ... it finds the foreign-key row and
				// referenced row with that position and stops when either is missing; a two-column
				// key gives pairs for j=1 and j=2 and ends at j=3.
				for (index = 0; index < ConstraintNameFKs.Count; index++)
				{
					// Named by the foreign key's index, "0", "1" and so on, so names are unique
					// within one call.
					RelInfo r = new RelInfo(index.ToString());
					string fkName = ConstraintNameFKs[index].ToString();
					string pkName = ConstraintNamePKs[index].ToString();
					int j = 1;
					
					// find out table names
					while (true)
					{
						int fkColOrd = -1, pkColOrd = -1;
						for (int i=0;fkColOrd == -1 && i<constraintNames.Count;i++)
						{
							if (constraintNames[i].Equals(fkName) && colOrders[i].Equals(j))
								fkColOrd = i;
						}
						if (fkColOrd != -1)
						{
							for (int i=0;pkColOrd == -1 && i<constraintNames.Count;i++)
							{
								if (constraintNames[i].Equals(pkName) && colOrders[i].Equals(j))
									pkColOrd = i;
							}
						}
						if (fkColOrd == -1 || pkColOrd == -1) break;

						// get foreign key table name
						string valFkTableName = tableNames[fkColOrd].ToString();
						r.childTbl = valFkTableName;
						// A missing table or column ends the walk; pairs gathered for earlier
						// ordinals are kept.
						if (!_dataSet.Tables.Contains(valFkTableName)) break;
						DataTable t1 = _dataSet.Tables[valFkTableName];
						// get foreign key column name
						string valFkColumnName = colNames[fkColOrd].ToString();
						if (!t1.Columns.Contains(valFkColumnName)) break;

						// get primary key table name
						string valPkTableName = tableNames[pkColOrd].ToString();
						r.parentTbl = valPkTableName;
						if (!_dataSet.Tables.Contains(valPkTableName)) break;
						DataTable t2 = _dataSet.Tables[valPkTableName];
						// get primary key column name
						string valPkColumnName = colNames[pkColOrd].ToString();
						if (!t2.Columns.Contains(valPkColumnName)) break;
						
						r.parentCols.Add(valPkColumnName);
						r.childCols.Add(valFkColumnName);
						j ++;
					}
					// Only relations with at least one column pair are recorded.
					if (r.parentCols.Count > 0)
					{
						_hashtable.Add(r.relName, r);
					}
				}
			}
		}

		/// <summary>
		/// Reads Oracle metadata through the USER_ dictionary views, which list objects owned by
		/// the connected user, in the same steps as the SQL Server reader but through
		/// IDbConnection.
		/// </summary>
		private void GetOracleSchema(Connection conn, bool tableNamesOnly, ArrayList onlyTheseTables)
		{
			IDbConnection cn = conn.DbConnection;
			if (cn == null)
				return;

			IDbCommand cmd;
			cmd = cn.CreateCommand();
			// Tables from USER_TABLES are added without consulting IncludeTables; only views are
			// gated below.
			cmd.CommandText = "SELECT TABLE_NAME FROM USER_TABLES ORDER BY TABLE_NAME";
			IDataReader reader = cmd.ExecuteReader();
			while (reader.Read())
			{
				string tableName = reader.GetString(0);
				if (tableNamesOnly || onlyTheseTables == null || onlyTheseTables.IndexOf(tableName) != -1)
				{
					if (!_dataSet.Tables.Contains(tableName))
						_dataSet.Tables.Add(tableName);
				}
			}
			reader.Close();

			// True exactly when IncludeViews is set.
			if (HasDesiredType("VIEW"))
			{
				cmd.CommandText = "SELECT VIEW_NAME FROM USER_VIEWS ORDER BY VIEW_NAME";
				reader = cmd.ExecuteReader();
				while (reader.Read())
				{
					string viewName = reader.GetString(0);
					if (tableNamesOnly || onlyTheseTables == null || onlyTheseTables.IndexOf(viewName) != -1)
					{
						if (!_dataSet.Tables.Contains(viewName))
							_dataSet.Tables.Add(viewName);
					}
				}
				reader.Close();
			}

			cmd.Dispose();

			if (tableNamesOnly)
				return;

			IDbCommand cmd3 = cn.CreateCommand();
			foreach (DataTable t in _dataSet.Tables)
			{
				// Double quotes are doubled inside the quoting, e.g. a"b becomes "a""b".
				cmd3.CommandText = "SELECT * FROM \"" + t.TableName.Replace("\"", "\"\"") + "\"";
				IDataReader reader2 = cmd3.ExecuteReader(CommandBehavior.SchemaOnly);
	
				DataTable cols = reader2.GetSchemaTable();
				reader2.Close();
				foreach (DataRow r in cols.Rows)
				{
					DataColumn c = t.Columns.Add((string)r["ColumnName"] , (System.Type)r["DataType"]);
					object val;
					val = r["ColumnSize"];
					if (val != null && !val.Equals(Convert.DBNull))
					{
						try
						{
							c.ExtendedProperties["MaxLength"] = Convert.ChangeType(val, typeof(int));
						}
						catch
						{
							c.ExtendedProperties["MaxLength"] = Int32.MaxValue;
						}
					}
					val = r["NumericPrecision"];
					if (val != null && !val.Equals(Convert.DBNull))
					{
						byte precision = (byte)Convert.ChangeType(val, typeof(byte));
						c.ExtendedProperties["Precision"] = precision == 255 ? (byte)0 : precision;
					}
					val = r["NumericScale"];
					if (val != null && !val.Equals(Convert.DBNull))
					{
						byte scale = (byte)Convert.ChangeType(val, typeof(byte));
						c.ExtendedProperties["Scale"] = scale == 255 ? (byte)0 : scale;
					}
					val = r["AllowDBNull"];
					if (val != null && !val.Equals(Convert.DBNull))
						c.ExtendedProperties["Nullable"] = Convert.ChangeType(val, typeof(bool));

					val = r["ProviderType"];
					if (val != null && !val.Equals(Convert.DBNull))
						c.ExtendedProperties["NativeDbType"] = Convert.ChangeType(val, typeof(int));

					// IsReadOnly is read only when the provider's schema table has it; this reader
					// sets no RowIdentity.
					if (cols.Columns.Contains("IsReadOnly"))
					{
						val = r["IsReadOnly"];
						if (val != null && !val.Equals(Convert.DBNull) && (bool)Convert.ChangeType(val, typeof(bool)) == true)
							c.ExtendedProperties["ReadOnly"] = true;
					}
				}
			}
			cmd3.Dispose();

			// primary keys
			IDbCommand cmd2 = cn.CreateCommand();
			// Takes the table's constraint of type 'P'; the parameter is bound by the name "p1"
			// without the colon.
			cmd2.CommandText = "SELECT CONSTRAINT_NAME FROM USER_CONSTRAINTS WHERE TABLE_NAME = :p1 AND CONSTRAINT_TYPE = 'P'";
			// Parameters come from the Connection wrapper so they match the underlying provider.
			IDataParameter par1 = conn.CreateParameter();
			par1.ParameterName = "p1";
			cmd2.Parameters.Add(par1);

			IDbCommand cmd4 = cn.CreateCommand();
			cmd4.CommandText = "SELECT COLUMN_NAME,CONSTRAINT_NAME FROM USER_CONS_COLUMNS WHERE TABLE_NAME = :p1";
			IDataParameter par2 = conn.CreateParameter();
			par2.ParameterName = "p1";
			cmd4.Parameters.Add(par2);

			bool prepared1 = false;
			bool prepared2 = false;
			foreach (DataTable t in _dataSet.Tables)
			{
				if (!prepared1)
				{
					cmd2.Prepare();
					prepared1 = true;
				}
				string name = "";
				par1.Value = t.TableName;
				IDataReader reader2 = cmd2.ExecuteReader();
				while (reader2.Read())
				{
					// Only the first returned constraint name is used.
					name = reader2.GetString(0);
					break;
				}
				reader2.Close();

				if (!prepared2)
				{
					cmd4.Prepare();
					prepared2 = true;
				}
				par2.Value = t.TableName;
				IDataReader reader3 = cmd4.ExecuteReader();
				while (reader3.Read())
				{
					string colName = reader3.GetString(0);
					string cConstraintName = reader3.GetString(1);
					if (cConstraintName == name && t.Columns.Contains(colName))
					{
						DataColumn c = t.Columns[colName];
						int length = t.PrimaryKey.GetLength(0);
						DataColumn[] cols = new DataColumn[length + 1];
						Array.Copy(t.PrimaryKey, 0, cols, 0, length);
						cols[length] = c;
						t.PrimaryKey = cols;
					}
				}
				reader3.Close();
			}
			cmd4.Dispose();
			cmd2.Dispose();

			// relations
			if (onlyTheseTables == null)
			{
				ArrayList ConstraintNameFKs = new ArrayList();
				ArrayList ConstraintNamePKs = new ArrayList();
				IDbCommand cmd6 = cn.CreateCommand();
				// OWNER = R_OWNER keeps only foreign keys whose referenced constraint belongs to
				// the same owner.
				cmd6.CommandText = "SELECT CONSTRAINT_NAME,R_CONSTRAINT_NAME FROM USER_CONSTRAINTS WHERE CONSTRAINT_TYPE = 'R' AND OWNER = R_OWNER";
				IDataReader reader6 = cmd6.ExecuteReader();
				while (reader6.Read())
				{
					ConstraintNameFKs.Add(reader6.GetString(0));
					ConstraintNamePKs.Add(reader6.GetString(1));
				}
				reader6.Close();
				cmd6.Dispose();


				IDbCommand cmd5 = cn.CreateCommand();
				cmd5.CommandText = "SELECT CONSTRAINT_NAME,TABLE_NAME,COLUMN_NAME,POSITION FROM USER_CONS_COLUMNS WHERE CONSTRAINT_NAME = :p1 OR CONSTRAINT_NAME = :p2";
				IDataParameter pCName1 = conn.CreateParameter();
				IDataParameter pCName2 = conn.CreateParameter();
				pCName1.ParameterName = "p1";
				pCName2.ParameterName = "p2";
				cmd5.Parameters.Add(pCName1);
				cmd5.Parameters.Add(pCName2);

				bool prepared = false;
				

				ArrayList constraintNames = new ArrayList();
				ArrayList tableNames = new ArrayList();
				ArrayList colNames = new ArrayList();
				ArrayList colOrders = new ArrayList();

				int index;
				for (index = 0; index < ConstraintNameFKs.Count; index++)
				{
					if (!prepared)
					{
						cmd5.Prepare();
						prepared = true;
					}
					pCName1.Value = ConstraintNameFKs[index];
					pCName2.Value = ConstraintNamePKs[index];
					IDataReader reader5 = cmd5.ExecuteReader();

					while (reader5.Read())
					{
						constraintNames.Add(reader5.GetString(0));
						tableNames.Add(reader5.GetString(1));
						colNames.Add(reader5.GetString(2));
						// POSITION arrives as decimal and is converted to int, because a boxed
						// decimal never Equals the boxed int j in the pairing loop below.
						colOrders.Add(Convert.ChangeType(reader5.GetDecimal(3), typeof(int)));
					}
					reader5.Close();
				}
				cmd5.Dispose();

				for (index = 0; index < ConstraintNameFKs.Count; index++)
				{
					// Named by index, as in the SQL Server reader.
					RelInfo r = new RelInfo(index.ToString());
					string fkName = ConstraintNameFKs[index].ToString();
					string pkName = ConstraintNamePKs[index].ToString();
					int j = 1;
					
					// find out table names
					while (true)
					{
						int fkColOrd = -1, pkColOrd = -1;
						for (int i=0;fkColOrd == -1 && i<constraintNames.Count;i++)
						{
							if (constraintNames[i].Equals(fkName) && colOrders[i].Equals(j))
								fkColOrd = i;
						}
						if (fkColOrd != -1)
						{
							for (int i=0;pkColOrd == -1 && i<constraintNames.Count;i++)
							{
								if (constraintNames[i].Equals(pkName) && colOrders[i].Equals(j))
									pkColOrd = i;
							}
						}
						if (fkColOrd == -1 || pkColOrd == -1) break;

						// get foreign key table name
						string valFkTableName = tableNames[fkColOrd].ToString();
						r.childTbl = valFkTableName;
						if (!_dataSet.Tables.Contains(valFkTableName)) break;
						DataTable t1 = _dataSet.Tables[valFkTableName];
						// get foreign key column name
						string valFkColumnName = colNames[fkColOrd].ToString();
						if (!t1.Columns.Contains(valFkColumnName)) break;

						// get primary key table name
						string valPkTableName = tableNames[pkColOrd].ToString();
						r.parentTbl = valPkTableName;
						if (!_dataSet.Tables.Contains(valPkTableName)) break;
						DataTable t2 = _dataSet.Tables[valPkTableName];
						// get primary key column name
						string valPkColumnName = colNames[pkColOrd].ToString();
						if (!t2.Columns.Contains(valPkColumnName)) break;
						
						r.parentCols.Add(valPkColumnName);
						r.childCols.Add(valFkColumnName);
						j ++;
					}

					if (r.parentCols.Count > 0)
						_hashtable.Add(r.relName, r);
				}
			}
		}

		#endregion

		#region Public Methods
		/// <summary>
		/// Uses the DataSet and RelInfo entries from a prior Open; tables and relations are built
		/// only for names in SelectedTables.
		/// </summary>
		public void Import(bool createRelationships)
		{
			_tblList.Clear();

			// create the tables
			for (int i=0;i<SelectedTables.Count;i++)
			{
				DbTable t = new DbTable(_schema, null);

				// Name comes from Schema.GetUniqueName for this schema, while DbTableName keeps
				// the exact database name that relations are matched against.
				t.Name = Schema.GetUniqueName(_schema.Tables, SelectedTables[i] + "_", SelectedTables[i], null);
				t.DbTableName = SelectedTables[i];
				t.Connection = _conn;

				ImportTableStructure(t, SelectedTables[i]);
				_tblList.Add(t);
			}

			// create the relations
			if (!createRelationships)
				return;

			// A relation is created only when both its parent and child tables are selected;
			// Hashtable enumeration order is unspecified, so relations may be created in any
			// order.
			foreach (RelInfo r in _hashtable.Values)
			{
				if ((SelectedTables.IndexOf(r.childTbl) > -1) && (SelectedTables.IndexOf(r.parentTbl) > -1))
				{
					SimpleRelation rel = new SimpleRelation(_schema);

					// Searches every non-composite table in the schema by DbTableName, including
					// tables that existed before this call; if several share a database name, the
					// last one wins.
					for (int i = 0; i < _schema.Tables.Count; i++)
					{
						if (! (_schema.Tables[i] is CompositeTable))
						{
							DbTable tbl = (DbTable)_schema.Tables[i];
							if (tbl.DbTableName == r.parentTbl)
								rel.Parent = tbl;
							if (tbl.DbTableName == r.childTbl)
								rel.Child = tbl;
						}

					}

					// Built from the schema table names, e.g. parent Customers and child Orders
					// give "Customers - Orders".
					if (rel.Parent != null)
						rel.Name = rel.Parent.Name;
					if (rel.Child != null)
					{
						if (rel.Name != "")
							rel.Name = rel.Name + " - " + rel.Child.Name;
						else
							rel.Name = rel.Child.Name;
					}
					// Pairs columns by index up to the shorter list; fields are looked up by
					// column name on each side.
					for (int k=0;k<r.parentCols.Count && k<r.childCols.Count;k++)
					{
						JoinCondition j = new JoinCondition(rel.Joins);
						string p = r.parentCols[k];
						string ch = r.childCols[k];
						j.ParentField = rel.Parent.Fields[p];
						j.ChildField = rel.Child.Fields[ch];
					}

					
				}

			}
		}
		/// <summary>
		/// Finds the DataTable by exact name and adds one DbTableField per column in column order;
		/// an unknown name adds nothing.
		/// </summary>
		public void ImportTableStructure(DbTable t, string tblName)
		{
			for (int i=0;i<_dataSet.Tables.Count;i++)
			{
				if (_dataSet.Tables[i].TableName == tblName)
				{
					// create the fields
					for (int j=0;j<_dataSet.Tables[i].Columns.Count;j++)
					{
						DataColumn dc = _dataSet.Tables[i].Columns[j];

						DbTableField field = new DbTableField(t);
						AssignFieldProperties(field, dc);
					}
					break;
				}
			}
		}

		/// <summary>
		/// Copies a DataColumn's name, type and ExtendedProperties onto a field; the casts require
		/// the boxed types the readers store: int for NativeDbType and MaxLength, byte for
		/// Precision and Scale, bool for Nullable.
		/// </summary>
		public void AssignFieldProperties(DbTableField f, DataColumn dataColumn)
        	
		{
			f.Name = dataColumn.ColumnName;
			f.DbFieldName = dataColumn.ColumnName;
			f.Type = dataColumn.DataType;

			if (dataColumn.ExtendedProperties.ContainsKey("NativeDbType"))
				f.NativeDbType = (int)dataColumn.ExtendedProperties["NativeDbType"];

			// Primary-key membership is tested by reference against the DataTable's PrimaryKey
			// array.
			int ind = Array.IndexOf(dataColumn.Table.PrimaryKey, dataColumn);
			f.PrimaryKey = ind > -1;

			// Either ReadOnly or RowIdentity makes the field read-only; RowIdentity also makes it
			// auto-increment.
			if (dataColumn.ExtendedProperties.ContainsKey("ReadOnly") || dataColumn.ExtendedProperties.ContainsKey("RowIdentity"))
			{
				f.DataSourceReadOnly = true;
				f.UpdateSet = FieldUpdateSetModeEnum.ReadOnly;
			}
			if (dataColumn.ExtendedProperties.ContainsKey("RowIdentity"))
				f.AutoIncrement = AutoIncrementEnum.UseDataSourceDefaultValue;
			if (dataColumn.ExtendedProperties.ContainsKey("Precision"))
				f.Precision = (byte)dataColumn.ExtendedProperties["Precision"];
			if (dataColumn.ExtendedProperties.ContainsKey("Scale"))
				f.Scale = (byte)dataColumn.ExtendedProperties["Scale"];
			if (dataColumn.ExtendedProperties.ContainsKey("MaxLength"))
				f.MaxLength = (int)dataColumn.ExtendedProperties["MaxLength"];
			if (dataColumn.ExtendedProperties.ContainsKey("Nullable"))
				f.AllowDbNull = (bool)dataColumn.ExtendedProperties["Nullable"];
		}

		/// <summary>
		/// Walks the imported tables along the relations of the schema,
		/// stacking the related tables group by group.
		/// </summary>
		/// <param name="x">Starting X position for the chain of tables</param>
		/// <param name="y">Starting Y position for the chain of tables</param>
        public void FormatTablePositions(int x, int y)
        {
            // tblList is the current group, tblList2 every table already grouped, and tblList3 the
            // group being built in a pass.
            ArrayList tblList = new ArrayList();
            ArrayList tblList2 = new ArrayList();

            // Step sizes per group (x) and per table within a group (y).
            const int horizontalShift = 190;
            const int verticalShift = 150;

			// find a table that is not the child of any relation
            for (int i=0;i<_tblList.Count;i++)
            {
                // parent is true when t is the Child of some relation; the first table with no
                // such relation starts the walk, and if none exists the lists stay empty and the
                // walk ends after one pass.
                Table t = (Table)_tblList[i];
                bool parent = false;
                for (int j=0;j<_schema.Relations.Count;j++)
                    if (_schema.Relations[j].Child == t)
                    {
                        parent = true;
                        break;
                    }
                if (!parent)
                {
                    tblList2.Add(t);
                    tblList.Add(t);
                    break;
                }
            }

            int x1 = x;
            ArrayList tblList3;
            // Example: relations A parent of B and B parent of C, start A; pass one finds B, pass
            // two finds C, pass three finds nothing and the loop ends.
            do
            {
                // x1 advances one step per pass, and y1 restarts at y for each group.
                x1 = x1 + horizontalShift;
                int y1 = y;
				// layout gloups of tables
                bool found = true;
                tblList3 = new ArrayList();
                while (found)
                {
                    found = false;
					// look through all the relations
                    for (int i=0;i<_schema.Relations.Count;i++)
                    {
                        // A relation qualifies when one end is in the current group and the other
                        // is neither grouped earlier nor in the new group; if both ends qualify,
                        // the second test wins.
                        Table tblFirst = _schema.Relations[i].Child;
                        Table tblSecond = _schema.Relations[i].Parent;
                        Table tblMove = null;
						// try to find a relation that has on of its tables already in a table group and the other table not in any table group yet
                        if (tblList.IndexOf(tblSecond) > -1 && tblList2.IndexOf(tblFirst) == -1 && tblList3.IndexOf(tblFirst) == -1)
                            tblMove = tblFirst;
                        if (tblList.IndexOf(tblFirst) > -1 && tblList2.IndexOf(tblSecond) == -1 && tblList3.IndexOf(tblSecond) == -1)
                            tblMove = tblSecond;
						// done finding the new table that connects two stacks
                        if (tblMove != null)
                        {
                            // After each addition the scan restarts from the first relation, and
                            // y1 grows one step per added table.
                            tblList3.Add(tblMove);
                            y1 = y1 + verticalShift;
                            found = true;
                            break;
                        }
                    }
                }
                // The new group replaces the current one and joins the grouped set, so each pass
                // reaches only tables linked to the previous group.
                tblList.Clear();

				// copy the new stack into the original collection
                for (int i=0;i<tblList3.Count;i++)
                {
                    tblList.Add(tblList3[i]);
                    tblList2.Add(tblList3[i]);
                }
            } while (tblList3.Count != 0);
        }

		#endregion
	}
}
