using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using C1.Data.Express;
using C1.Data.SchemaObjects;
using Xunit;

namespace C1.Data.Tests
{
	public class TableTests
	{
		/// <summary>
		/// Sets the connection string before DbTableName, since a name is looked up in the database
		/// when it is set and an unknown one throws.
		/// </summary>
		internal static SeltaTiaTable Table(Db db, string name)
		{
			SeltaTiaTable table = new SeltaTiaTable();
			table.ConnectionString = db.ConnectionString;
			table.DbTableName = name;
			return table;
		}

		internal static IList Rows(SeltaTiaTable table)
		{
			// Reads the rows through IListSource, the same list a bound control gets; the tests
			// use it as a DataView.
			return ((IListSource)table).GetList();
		}

		[Fact]
		public void DbTableNameImportsTheTable()
		{
			using (Db db = new Db())
			{
				SeltaTiaTable table = Table(db, "Customers");
				Assert.Equal("Customers", table.DbTableName);
				Assert.Equal("Customers", table.TableName);
				Assert.Equal(3, table.Fields.Count);
				DbTable schemaTable = (DbTable)table.SchemaDefinition.Tables[table.SchemaTableName];
				Assert.Equal("Customers", schemaTable.DbTableName);

				Schema schema = table.SchemaDefinition;
				// A rejected name throws and leaves the schema and the previous name as they were.
				Exception e = Assert.Throws<Exception>(() => table.DbTableName = "Missing");
				Assert.Equal("Invalid database table name", e.Message);
				Assert.Equal(1, schema.Tables.Count);
				Assert.Equal("Customers", table.DbTableName);
			}
		}

		[Fact]
		public void FillHonoursFilterSortAndEvents()
		{
			using (Db db = new Db())
			{
				SeltaTiaTable table = Table(db, "Customers");
				table.FillFilter = "City IS NOT NULL";
				table.FillSort = "Name DESC";
				ArrayList events = new ArrayList();
				table.ExpressConnection.BeforeFill += delegate { events.Add("conn before"); };
				table.ExpressConnection.AfterFill += delegate { events.Add("conn after"); };
				table.BeforeFill += delegate { events.Add("table before"); };
				table.AfterFill += delegate { events.Add("table after"); };
				table.AfterGenerateSql += delegate (object s, ExpressGenerateSqlEventArgs e) { events.Add(e.Sql); };
				table.ExpressConnection.Fill();
				IList rows = Rows(table);
				Assert.Equal(2, rows.Count);
				Assert.Equal("Cid", ((DataRowView)rows[0])["Name"]);
				// Table events wrap the connection's. The filter is parenthesised into WHERE and
				// the sort is appended as given.
				Assert.Equal(string.Join(" / ", new string[] { "table before", "conn before", "SELECT [Id], [Name], [City] FROM [Customers] WHERE (City IS NOT NULL) ORDER BY Name DESC", "table after", "conn after" }), string.Join(" / ", (string[])events.ToArray(typeof(string))));

				// Replacing e.Sql overrides the generated statement, so only the row with a null
				// City comes back.
				table.BeforeGenerateSql += delegate (object s, ExpressGenerateSqlEventArgs e) { e.Sql = "SELECT Id, Name, City FROM Customers WHERE City IS NULL"; };
				table.ExpressConnection.Fill();
				Assert.Equal("Bob", ((DataRowView)Rows(table)[0])["Name"]);
				Assert.Equal(1, Rows(table).Count);
			}
		}
	}
}
