using System.Collections;
using C1.Data.SchemaObjects;
using Xunit;

namespace C1.Data.Tests
{
	public class SchemaImporterTests
	{
		[Fact]
		public void ImportsTablesFieldsKeysAndRelations()
		{
			using (Db db = new Db())
			{
				Schema schema = new Schema();
				SchemaImporter importer = new SchemaImporter(schema, ConnectionTypeEnum.OleDb);
				importer.IncludeTables = true;

				// A null table list lists every table. Columns are not read yet, so Customers has
				// none.
				importer.Open(db.ConnectionString, true, null);
				Assert.Equal(new[] { "Customers", "Orders" }, Names(importer.Tables));
				Assert.Equal(0, importer.InternalDataSet.Tables["Customers"].Columns.Count);

				SchemaImporter chosen = new SchemaImporter(new Schema(), ConnectionTypeEnum.OleDb);
				chosen.IncludeTables = true;
				// A given list limits Tables to the names in it.
				chosen.Open(db.ConnectionString, false, new ArrayList { "Orders" });
				Assert.Equal(new[] { "Orders" }, Names(chosen.Tables));

				importer = new SchemaImporter(schema, ConnectionTypeEnum.OleDb);
				importer.IncludeTables = true;
				importer.Open(db.ConnectionString);
				importer.SelectedTables.Add("Customers");
				importer.SelectedTables.Add("Orders");
				// Import(true) also brings relations, named "parent - child"; Import(false) brings
				// none.
				importer.Import(true);

				DbTable customers = (DbTable)schema.Tables["Customers"];
				Assert.Equal("Customers", customers.DbTableName);
				DbTableField id = (DbTableField)customers.Fields["Id"];
				Assert.True(id.PrimaryKey);
				// The auto-increment key is read-only in the data source, so its UpdateSet is
				// ReadOnly.
				Assert.Equal(AutoIncrementEnum.UseDataSourceDefaultValue, id.AutoIncrement);
				Assert.True(id.DataSourceReadOnly);
				Assert.Equal(FieldUpdateSetModeEnum.ReadOnly, id.UpdateSet);
				Assert.Equal(typeof(long), id.Type);
				DbTableField name = (DbTableField)customers.Fields["Name"];
				Assert.Equal(40, name.MaxLength);
				Assert.False(name.AllowDbNull);
				Assert.False(name.PrimaryKey || name.DataSourceReadOnly);
				Assert.Equal(typeof(string), name.Type);
				Assert.True(((DbTableField)customers.Fields["City"]).AllowDbNull);
				Assert.Equal(typeof(decimal), schema.Tables["Orders"].Fields["Amount"].Type);

				SimpleRelation rel = (SimpleRelation)schema.Relations["Customers - Orders"];
				Assert.Same(customers, rel.Parent);
				Assert.Same(schema.Tables["Orders"], rel.Child);
				Assert.Equal(1, rel.Joins.Count);
				Assert.Same(id, rel.Joins[0].ParentField);
				Assert.Equal("CustomerId", rel.Joins[0].ChildField.Name);
			}
		}

		[Fact]
		public void ImportWithoutRelationsAndStructureOfOneTable()
		{
			using (Db db = new Db())
			{
				Schema schema = new Schema();
				SchemaImporter importer = new SchemaImporter(schema, ConnectionTypeEnum.OleDb);
				importer.IncludeTables = true;
				importer.Open(db.ConnectionString);
				importer.SelectedTables.Add("Customers");
				importer.SelectedTables.Add("Orders");
				importer.Import(false);
				Assert.Equal(0, schema.Relations.Count);

				DbTable t = new DbTable(new Schema(), null);
				// Fills the given table's fields in column order.
				importer.ImportTableStructure(t, "Orders");
				Assert.Equal(new[] { "OrderId", "CustomerId", "Amount" }, new[] { t.Fields[0].Name, t.Fields[1].Name, t.Fields[2].Name });
			}
		}

		[Fact]
		public void OpenWithCredentialsMasksThePassword()
		{
			using (Db db = new Db())
			{
				SchemaImporter importer = new SchemaImporter(new Schema(), ConnectionTypeEnum.OleDb);
				importer.IncludeTables = true;
				importer.UserId = "sa";
				importer.Password = "secret";
				string connStr = db.ConnectionString;
				// Credentials and the timeout are appended to the string passed by ref, with the
				// password shown only as asterisks.
				importer.Open(ref connStr, 15);
				Assert.Equal(db.ConnectionString + ";User ID=sa;Password=******;Connection Timeout=15", connStr);
				Assert.Equal(2, importer.Tables.Count);
			}
		}

		/// <summary>
		/// Copies a StringCollection into an array so Assert.Equal can compare it with an array.
		/// </summary>
		private static string[] Names(System.Collections.Specialized.StringCollection names)
		{
			string[] result = new string[names.Count];
			names.CopyTo(result, 0);
			return result;
		}
	}
}
