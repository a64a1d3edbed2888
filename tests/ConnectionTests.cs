using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Data;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using C1.Data.Express;
using C1.Data.SchemaObjects;
using Mono.Data.Sqlite;
using Xunit;

namespace C1.Data.Tests
{
	public class ConnectionTests
	{
		internal static SeltaTiaTable Attach(SeltaTiaConnection conn, string dbTableName)
		{
			SeltaTiaTable table = new SeltaTiaTable();
			table.ConnectionComponent = conn;
			table.DbTableName = dbTableName;
			return table;
		}

		internal static SeltaTiaConnection Connection(Db db)
		{
			SeltaTiaConnection conn = new SeltaTiaConnection();
			conn.ConnectionString = db.ConnectionString;
			return conn;
		}

		[Fact]
		public void SqlTableFillsFromItsStatement()
		{
			using (Db db = new Db())
			{
				SeltaTiaTable table = new SeltaTiaTable();
				table.ConnectionString = db.ConnectionString;
				table.SelectCommandText = "SELECT Name, City FROM Customers WHERE City IS NOT NULL";
				Assert.Equal("SqlTable", table.TableViewName);
				Assert.Equal(2, table.Fields.Count);
				Assert.Equal("City", table.Fields[1].DbFieldName);
				DataView rows = (DataView)TableTests.Rows(table);
				Assert.Equal(2, rows.Count);
				Assert.Equal("Oslo", rows[0]["City"]);

				// SQLite has no stored procedures: its command refuses the command type it is given.
				Assert.Throws<NotSupportedException>(() => table.SelectCommandType = CommandTypeEnum.Storedprocedure);
			}
		}

		[Fact]
		public void DataAdapterFillsAndUpdatesASqlTableOnly()
		{
			using (Db db = new Db())
			{
				SeltaTiaTable plain = TableTests.Table(db, "Customers");
				SqliteDataAdapter adapter = new SqliteDataAdapter("SELECT Id, Name FROM Customers", "Data Source=" + db.File);
				new SqliteCommandBuilder(adapter);
				Assert.Equal("SeltaTiaTable.DataAdapter property can be specified only if SeltaTiaTable.SelectCommandText is not empty.",
					Assert.Throws<C1DataException>(() => plain.DataAdapter = adapter).Message);

				SeltaTiaTable table = new SeltaTiaTable();
				table.ConnectionString = db.ConnectionString;
				table.SelectCommandText = "SELECT Id, Name FROM Customers";
				Assert.Throws<C1DataException>(() => table.DataAdapter = new NotADbDataAdapter());
				table.DataAdapter = adapter;
				DataView rows = (DataView)TableTests.Rows(table);
				Assert.Equal(3, rows.Count);
				rows[1]["Name"] = "Bea";
				rows[2].Delete();
				table.ExpressConnection.Update();
				Assert.Equal("Bea", db.Scalar("SELECT Name FROM Customers WHERE Id = ?", 2));
				Assert.Equal(2L, db.Scalar("SELECT COUNT(*) FROM Customers"));
				Assert.False(table.ExpressConnection.HasChanges());
			}
		}

		private class NotADbDataAdapter : IDbDataAdapter
		{
			public IDbCommand SelectCommand { get; set; }
			public IDbCommand InsertCommand { get; set; }
			public IDbCommand UpdateCommand { get; set; }
			public IDbCommand DeleteCommand { get; set; }
			public MissingMappingAction MissingMappingAction { get; set; }
			public MissingSchemaAction MissingSchemaAction { get; set; }
			public ITableMappingCollection TableMappings { get { return null; } }
			public DataTable[] FillSchema(DataSet dataSet, SchemaType schemaType) { return null; }
			public int Fill(DataSet dataSet) { return 0; }
			public IDataParameter[] GetFillParameters() { return null; }
			public int Update(DataSet dataSet) { return 0; }
		}

		[Fact]
		public void TablesShareOneConnectionAndDetach()
		{
			using (Db db = new Db())
			{
				SeltaTiaConnection conn = Connection(db);
				SeltaTiaTable customers = Attach(conn, "Customers");
				SeltaTiaTable orders = Attach(conn, "Orders");
				Assert.Same(conn, customers.ExpressConnection);
				Assert.Equal(2, conn.ExpressTables.Count);
				Assert.Equal(3, conn.Schema.Tables["Orders"].Fields.Count);
				conn.Fill();
				Assert.Equal(3, TableTests.Rows(customers).Count);
				Assert.Equal(3, TableTests.Rows(orders).Count);

				orders.ConnectionComponent = null;
				Assert.Equal(1, conn.ExpressTables.Count);
				Assert.Null(conn.Schema.Tables["Orders"]);
				Assert.Equal(3, orders.Fields.Count);
				Assert.NotNull(orders.SchemaDefinition.Tables["Orders"]);
			}
		}

		[Fact]
		public void TablesReachTheDatabaseThroughANewConnectionType()
		{
			using (Db db = new Db())
			{
				SeltaTiaConnection conn = Connection(db);
				SeltaTiaTable customers = Attach(conn, "Customers");
				conn.ConnectionType = ConnectionTypeEnum.SqlServer;
				Assert.IsType<C1SqlServerConnection>(conn.Schema.Connections[0]);
				conn.ConnectionType = ConnectionTypeEnum.OleDb;
				conn.ConnectionString = db.ConnectionString;
				Assert.Equal(1, conn.Schema.Connections.Count);
				conn.Fill();
				Assert.Equal(3, TableTests.Rows(customers).Count);
			}
		}

		[Fact]
		public void RemovingTheConnectionFromADesignerHostDetachesItsTables()
		{
			using (Db db = new Db())
			using (DesignSurface surface = new DesignSurface(typeof(Form)))
			{
				IDesignerHost host = (IDesignerHost)surface.GetService(typeof(IDesignerHost));
				// The host takes a removed component's site before it reports the removal, so the
				// other connection on the form is the one that hears it.
				SeltaTiaConnection conn = Connection(db), other = Connection(db);
				host.Container.Add(conn, "connection1");
				host.Container.Add(other, "connection2");
				SeltaTiaTable table = Attach(conn, "Customers"), table2 = Attach(other, "Orders");
				host.Container.Add(table, "table1");
				host.Container.Add(table2, "table2");
				host.DestroyComponent(conn);
				Assert.Null(table.ConnectionComponent);
				Assert.Equal(0, conn.ExpressTables.Count);
				host.DestroyComponent(table2);
				Assert.Equal(0, other.ExpressTables.Count);
			}
		}

		[Fact]
		public void WriteXmlAndReadXmlGiveTheSameRows()
		{
			using (Db db = new Db())
			{
				SeltaTiaConnection conn = Connection(db);
				Attach(conn, "Customers");
				conn.Fill();
				string file = db.File + ".xml";
				conn.WriteXml(file);
				MemoryStream stream = new MemoryStream();
				conn.WriteXml(stream);
				StringWriter text = new StringWriter();
				conn.WriteXml(new XmlTextWriter(text));
				db.Exec("DELETE FROM Customers WHERE Id = ?", 3);

				foreach (Action<SeltaTiaConnection> read in new Action<SeltaTiaConnection>[] {
					c => c.ReadXml(file), c => c.ReadXml(new MemoryStream(stream.ToArray())), c => c.ReadXml(XmlReader.Create(new StringReader(text.ToString()))) })
				{
					SeltaTiaConnection other = Connection(db);
					SeltaTiaTable copy = Attach(other, "Customers");
					read(other);
					DataView rows = (DataView)TableTests.Rows(copy);
					Assert.Equal(3, rows.Count);
					Assert.Equal("Rome", rows[2]["City"]);
				}
				File.Delete(file);
			}
		}
	}
}
