using System;
using System.Data;
using C1.Data.Express;
using C1.Data.SchemaObjects;
using Xunit;

namespace C1.Data.Tests
{
	public class FieldTests
	{
		[Fact]
		public void RenameRefusesEmptyAndDuplicateNames()
		{
			using (Db db = new Db())
			{
				SeltaTiaTable table = TableTests.Table(db, "Customers");
				SeltaTiaField name = table.Fields[1];
				// A name of only white space counts as empty and is refused with the same message
				// as "".
				Assert.Equal("Please specify non-empty field name", Assert.Throws<Exception>(() => name.Name = " ").Message);
				Assert.Equal("Field name is not unique", Assert.Throws<Exception>(() => name.Name = "id").Message);
				// Renaming changes only the view field; DbFieldName stays "Name", so the database
				// column is untouched while the rows come out under the new name.
				name.Name = "FullName";
				Assert.Equal("FullName", table.TableView.Fields[1].Name);
				Assert.Equal("Name", name.DbFieldName);
				Assert.Equal("Ann", ((DataView)TableTests.Rows(table))[0]["FullName"]);
			}
		}

		[Fact]
		public void RemoveRefusesTheOnlyPrimaryKey()
		{
			using (Db db = new Db())
			{
				SeltaTiaTable table = TableTests.Table(db, "Customers");
				// Field 0 is the table's only primary key, so removing it is refused.
				Assert.Equal("Deleting a PrimaryKey field is not allowed.", Assert.Throws<Exception>(() => table.Fields.RemoveAt(0)).Message);
				table.Fields.RemoveAt(2);
				Assert.Equal(2, table.Fields.Count);
				// Making Name a key first lets the old key go; after that Name is the only key and
				// is refused in turn.
				table.Fields[1].PrimaryKey = true;
				table.Fields.RemoveAt(0);
				Assert.Equal("Name", table.Fields[0].Name);
				Assert.Equal("Deleting a PrimaryKey field is not allowed.", Assert.Throws<Exception>(() => table.Fields.RemoveAt(0)).Message);
				Assert.Null(table.TableView.Fields["City"]);
				// With Id and City removed, the filled table keeps just one column.
				Assert.Equal(1, ((DataView)TableTests.Rows(table)).Table.Columns.Count);
			}
		}

		[Fact]
		public void CalculatedAndBoundFieldsWriteThroughToTheSchema()
		{
			using (Db db = new Db())
			{
				SeltaTiaTable table = TableTests.Table(db, "Customers");
				SeltaTiaField calc = new SeltaTiaField(table);
				calc.Name = "Note";
				calc.Type = typeof(int);
				// A field with no database column is calculated: DbFieldName is empty and each row
				// holds DBNull for it.
				Assert.Equal("", calc.DbFieldName);
				Assert.False(calc.ReadOnly);
				calc.ReadOnly = true;
				Assert.True(calc.ReadOnly);
				// DbFieldName must name an existing column of the table.
				Assert.Equal("Invalid field name", Assert.Throws<Exception>(() => calc.DbFieldName = "Bogus").Message);
				DataView rows = (DataView)TableTests.Rows(table);
				Assert.Equal(typeof(int), rows.Table.Columns["Note"].DataType);
				Assert.Equal(DBNull.Value, rows[0]["Note"]);

				// Binding to City takes the table and the type from the schema, replacing the int
				// set above.
				calc.DbFieldName = "City";
				Assert.Equal("Customers", calc.DbTableName);
				Assert.Equal(typeof(string).FullName, calc.DataType);
				SeltaTiaField name = table.Fields[1];
				name.MaxLength = 50;
				name.ReadOnly = true;
				name.UpdateIgnore = true;
				// The view field's setters write through to the schema field of the same name.
				DbTableField schemaField = (DbTableField)table.SchemaDefinition.Tables["Customers"].Fields["Name"];
				Assert.Equal(50, schemaField.MaxLength);
				Assert.True(schemaField.ReadOnly);
				Assert.True(schemaField.UpdateIgnore);
			}
		}

		[Fact]
		public void TableNameIsUniqueNotEmptyAndFollowsDbTableNameUntilRenamed()
		{
			using (Db db = new Db())
			{
				SeltaTiaConnection conn = new SeltaTiaConnection();
				conn.ConnectionString = db.ConnectionString;
				SeltaTiaTable customers = new SeltaTiaTable();
				customers.ConnectionComponent = conn;
				customers.DbTableName = "Customers";
				SeltaTiaTable orders = new SeltaTiaTable();
				orders.ConnectionComponent = conn;
				orders.DbTableName = "Orders";
				Assert.Equal("Orders", orders.TableName);
				orders.DbTableName = "Customers";
				// A second table mapped to Customers gets a numbered name, "Customers_1".
				Assert.Equal("Customers_1", orders.TableName);

				Assert.Equal("Table name is not unique", Assert.Throws<Exception>(() => orders.TableName = "Customers").Message);
				Assert.Equal("Please specify non-empty table name", Assert.Throws<Exception>(() => orders.TableName = "").Message);
				orders.TableName = "Clients";
				// After an explicit rename, changing DbTableName no longer changes TableName.
				orders.DbTableName = "Orders";
				Assert.Equal("Clients", orders.TableName);
				Assert.Equal("Clients", orders.TableView.Name);
			}
		}
	}
}
