using System;
using System.Data;
using C1.Data.Express;
using C1.Data.Express.Designers;
using C1.Data.SchemaObjects;
using Xunit;

namespace C1.Data.Tests
{
	public class CompositeTests
	{
		/// <summary>
		/// Customers joined to their Orders, as the composite table editor builds it.
		/// </summary>
		internal static CompositeTable Composite(Db db, SeltaTiaTable table)
		{
			Schema schema = table.SchemaDefinition;
			SchemaImporter importer = new SchemaImporter(schema, ConnectionTypeEnum.OleDb);
			importer.IncludeTables = true;
			importer.Connection = schema.Connections[0];
			importer.Open(db.ConnectionString);
			importer.SelectedTables.Add("Customers");
			importer.SelectedTables.Add("Orders");
			importer.Import(false);
			CompositeTable ct = new CompositeTable(schema);
			ct.Name = "CompositeTable";
			TableView customers = new CompositeDefView(ct.CompositeTableDef, schema.Tables["Customers"]);
			customers.Name = "Customers";
			TableView orders = new CompositeDefView(ct.CompositeTableDef, schema.Tables["Orders"]);
			orders.Name = "Orders";
			SimpleRelation rel = new SimpleRelation(schema);
			rel.Name = "Rel";
			rel.Parent = customers.Table;
			rel.Child = orders.Table;
			JoinCondition join = new JoinCondition(rel.Joins);
			join.ParentField = rel.Parent.Fields["Id"];
			join.ChildField = rel.Child.Fields["CustomerId"];
			ViewRelation vr = new CompositeDefRelation(ct.CompositeTableDef, rel);
			vr.Parent = customers;
			vr.Child = orders;
			return ct;
		}

		[Fact]
		public void CompositeTableFillsThroughItsJoins()
		{
			using (Db db = new Db())
			{
				SeltaTiaTable table = new SeltaTiaTable();
				table.ConnectionString = db.ConnectionString;
				CompositeTable ct = Composite(db, table);
				SeltaTiaDesignTimeHelper.SetCompositeTable(table, ct);
				Assert.True(table.IsCompositeTable);
				Assert.Equal("CompositeTable", table.TableViewName);
				SeltaTiaField name = new SeltaTiaField(table), amount = new SeltaTiaField(table);
				name.Name = "Name";
				amount.Name = "Amount";
				name.DbTableName = "Customers";
				name.DbFieldName = "Name";
				amount.DbTableName = "Orders";
				amount.DbFieldName = "Amount";
				Assert.Equal("Orders", amount.DbTableName);
				Assert.Equal("Invalid table name", Assert.Throws<Exception>(() => amount.DbTableName = "Bogus").Message);
				Assert.Equal("Invalid field name", Assert.Throws<Exception>(() => amount.DbFieldName = "Bogus").Message);
				amount.DbFieldName = "Amount";

				DataView rows = (DataView)TableTests.Rows(table);
				rows.Sort = "Name, Amount";
				Assert.Equal(4, rows.Count);
				Assert.Equal("Ann", rows[0]["Name"]);
				Assert.Equal(10.5m, rows[0]["Amount"]);
				Assert.Equal(DBNull.Value, rows[3]["Amount"]);

				// Written to each writable view: the new customer's key goes on to its new order.
				DataRow ann = rows[0].Row, bob = rows[2].Row, cid = rows[3].Row;
				ann["Amount"] = 11m;
				bob.Delete();
				DataRowView dan = rows.AddNew();
				dan["Name"] = "Dan";
				dan["Amount"] = 5m;
				dan.EndEdit();
				table.ExpressConnection.Update();
				Assert.Equal(1L, db.Scalar("SELECT COUNT(*) FROM Orders WHERE OrderId = ? AND Amount = ?", 1, 11));
				Assert.Equal(0L, db.Scalar("SELECT (SELECT COUNT(*) FROM Orders WHERE CustomerId = ?) + (SELECT COUNT(*) FROM Customers WHERE Id = ?)", 2, 2));
				Assert.Equal(1L, db.Scalar("SELECT COUNT(*) FROM Orders o JOIN Customers c ON c.Id = o.CustomerId WHERE c.Name = ? AND o.Amount = ?", "Dan", 5));

				ct.CompositeTableDef.TableViews["Customers"].ReadOnly = true;
				cid["Name"] = "Cy";
				table.ExpressConnection.Update();
				Assert.Equal("Cid", db.Scalar("SELECT Name FROM Customers WHERE Id = ?", 3));
				Assert.False(table.ExpressConnection.HasChanges());
			}
		}

		[Fact]
		public void MainTableNamesPickTheSubTablesOfACompositeSide()
		{
			using (Db db = new Db())
			{
				SeltaTiaConnection conn = ConnectionTests.Connection(db);
				SeltaTiaTable composite = new SeltaTiaTable();
				composite.ConnectionComponent = conn;
				SeltaTiaDesignTimeHelper.SetCompositeTable(composite, Composite(db, composite));
				composite.TableName = "Composite";
				SeltaTiaTable orders = ConnectionTests.Attach(conn, "Orders");
				SeltaTiaRelation rel = conn.Relations.Add();
				rel.ParentTable = composite;
				rel.ChildTable = orders;
				Assert.Equal("Table does not belong to the composite table.", Assert.Throws<Exception>(() => rel.MainParentTableName = "Bogus").Message);
				rel.MainParentTableName = "Customers";
				rel.Joins.Add("Id", "CustomerId");
				Assert.Equal("Composite(Customers) - Orders", rel.SchemaRelationName);
				CompositeRelation schemaRel = (CompositeRelation)conn.Schema.Relations[rel.SchemaRelationName];
				Assert.Equal("Customers", schemaRel.ParentTableView.Name);
				Assert.Same(conn.Schema.Tables["Customers"], schemaRel.SimpleRelation.Parent);
				Assert.Equal(1, schemaRel.SimpleRelation.Joins.Count);
			}
		}
	}
}
