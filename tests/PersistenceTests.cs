using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Resources;
using System.Windows.Forms;
using C1.Data.Express;
using C1.Data.Express.Designers;
using C1.Data.SchemaObjects;
using Xunit;

namespace C1.Data.Tests
{
	public class PersistenceTests
	{
		/// <summary>
		/// Answers GetObject from a hashtable, so GetSchemaFromResources can read schema XML
		/// without a resource file.
		/// </summary>
		private class Resources : ResourceManager
		{
			public Hashtable Values = new Hashtable();
			public override object GetObject(string name) { return Values[name]; }
		}

		[Fact]
		public void DesignerWrittenSettingsRestoreSchemaTablesFieldsAndRelations()
		{
			using (Db db = new Db())
			{
				SeltaTiaConnection conn = ConnectionTests.Connection(db);
				SeltaTiaTable customers = ConnectionTests.Attach(conn, "Customers");
				SeltaTiaTable orders = ConnectionTests.Attach(conn, "Orders");
				customers.Fields[2].Name = "Town";
				RelationTests.Relate(conn, customers, orders).EnforceConstraints = true;
				Resources resources = new Resources();
				// The key is the component name plus ".SerializedSchemaXML", matching the
				// "connection1" passed to GetSchemaFromResources.
				resources.Values["connection1.SerializedSchemaXML"] = conn.SerializedSchemaXML;
				string relations = conn.SerializedRelations;

				SeltaTiaConnection conn2 = new SeltaTiaConnection();
				SeltaTiaTable customers2 = new SeltaTiaTable(), orders2 = new SeltaTiaTable();
				// This follows designer-written code: every component is in BeginInit before any
				// property is set. The relations are assigned before either table is attached, yet
				// after EndInit they point at orders2.
				conn2.BeginInit();
				customers2.BeginInit();
				orders2.BeginInit();
				conn2.ConnectionString = db.ConnectionString;
				conn2.SerializedSchemaXML = conn2.GetSchemaFromResources(resources, "connection1", null);
				conn2.SerializedRelations = relations;
				customers2.ConnectionComponent = conn2;
				// Tables are restored by schema table and view names, so the rename to "Town"
				// survives while the column is still City.
				customers2.SchemaTableName = customers.SchemaTableName;
				customers2.TableViewName = customers.TableViewName;
				orders2.ConnectionComponent = conn2;
				orders2.SchemaTableName = orders.SchemaTableName;
				orders2.TableViewName = orders.TableViewName;
				conn2.EndInit();
				customers2.EndInit();
				orders2.EndInit();

				Assert.Equal("Town", customers2.Fields[2].Name);
				Assert.Equal("City", customers2.Fields[2].DbFieldName);
				Assert.Equal("Customers", customers2.TableName);
				Assert.Equal(1, conn2.Relations.Count);
				Assert.Same(orders2, conn2.Relations[0].ChildTable);
				Assert.True(conn2.Relations[0].EnforceConstraints);
				Assert.Equal("Id", conn2.Relations[0].Joins[0].ParentFieldName);
				DataView rows = (DataView)TableTests.Rows(customers2);
				Assert.Equal("Oslo", rows[0]["Town"]);
				Assert.Equal(2, rows[0].CreateChildView("Customers - Orders").Count);
			}
		}

		[Fact]
		public void DesignTimeHelperSavesLoadsAndAttachesASchema()
		{
			using (Db db = new Db())
			{
				SeltaTiaConnection conn = ConnectionTests.Connection(db);
				SeltaTiaTable customers = ConnectionTests.Attach(conn, "Customers");
				SeltaTiaTable orders = ConnectionTests.Attach(conn, "Orders");
				SeltaTiaRelation rel = RelationTests.Relate(conn, customers, orders);
				SeltaTiaRelation second = RelationTests.Relate(conn, customers, orders);
				// Swap exchanges the relations at positions 0 and 1. The removal below leaves one
				// relation in the saved XML.
				SeltaTiaDesignTimeHelper.Swap(conn.Relations, 0, 1);
				Assert.Same(second, conn.Relations[0]);
				Assert.Equal("Orders", SeltaTiaDesignTimeHelper.ChildTableName(rel));
				Assert.False(SeltaTiaDesignTimeHelper.IsComposite(customers) || SeltaTiaDesignTimeHelper.IsSqlBased(customers));
				conn.Relations.RemoveAt(0);
				string xml = SeltaTiaDesignTimeHelper.SaveExpressSchemaToString(SeltaTiaDesignTimeHelper.Schema(conn));

				SeltaTiaConnection conn2 = ConnectionTests.Connection(db);
				SeltaTiaTable customers2 = ConnectionTests.Attach(conn2, "Customers");
				ConnectionTests.Attach(conn2, "Orders");
				// Loading alone only returns the schema. AttachToSchema then binds conn2's tables
				// and relations to it.
				Schema schema = SeltaTiaDesignTimeHelper.LoadSchemaFromString(conn2, xml);
				Assert.Equal(db.ConnectionString, schema.Connections[0].ConnectionString);
				SeltaTiaDesignTimeHelper.AttachToSchema(conn2, schema);
				Assert.Same(schema, SeltaTiaDesignTimeHelper.Schema(customers2));
				Assert.Equal(1, conn2.Relations.Count);
				Assert.Equal("Customers - Orders", conn2.Relations[0].SchemaRelationName);
				Assert.Same(customers2, conn2.Relations[0].ParentTable);
			}
		}

		[Fact]
		public void ConnectionListsTablesAndBindingContextReachesTheDataSet()
		{
			using (Db db = new Db())
			{
				SeltaTiaConnection conn = ConnectionTests.Connection(db);
				SeltaTiaTable customers = ConnectionTests.Attach(conn, "Customers");
				SeltaTiaTable orders = ConnectionTests.Attach(conn, "Orders");
				RelationTests.Relate(conn, customers, orders);
				Assert.True(((IListSource)conn).ContainsListCollection);
				IList tables = conn.GetList();
				PropertyDescriptorCollection props = ((ITypedList)tables).GetItemProperties(null);
				Assert.NotNull(props["Customers"]);
				Assert.NotNull(props["Orders"]);
				// The "table.relation" path yields the child rows of the current customer; the
				// first one has 2 orders.
				CurrencyManager children = (CurrencyManager)new BindingContext()[conn, "Customers.Customers - Orders"];
				Assert.Equal(2, children.Count);

				BindingContext context = new BindingContext();
				conn.BindingContext = context;
				Assert.Same(context, conn.DataSet.BindingContext);
			}
		}

		[Fact]
		public void LeavingAChangedRowCommitsItAndARefusedRowRaisesUpdateError()
		{
			using (Db db = new Db())
			{
				SeltaTiaTable table = TableTests.Table(db, "Customers");
				BindingContext context = new BindingContext();
				table.ExpressConnection.BindingContext = context;
				CurrencyManager cm = (CurrencyManager)context[table];
				((DataRowView)cm.Current)["City"] = "Bergen";
				// Moving off the edited row ends the edit and writes the change to the database at
				// once.
				cm.Position = 1;
				Assert.Equal("Bergen", db.Scalar("SELECT City FROM Customers WHERE Id = ?", 1));

				ArrayList errors = new ArrayList();
				table.UpdateError += delegate (object s, System.IO.ErrorEventArgs e) { errors.Add(e.GetException()); };
				// The row added here is refused when it is left. The failure reaches UpdateError
				// once instead of being thrown from the position change.
				cm.AddNew();
				((DataRowView)cm.Current)["City"] = "Nowhere";
				cm.Position = 0;
				Assert.Equal(1, errors.Count);
				Assert.Equal(3L, db.Scalar("SELECT COUNT(*) FROM Customers"));
			}
		}

		[Fact]
		public void ExecutionModeDecidesWhenANestedActionRuns()
		{
			using (Db db = new Db())
			{
				SeltaTiaTable table = TableTests.Table(db, "Customers");
				SeltaTiaConnection conn = table.ExpressConnection;
				ArrayList events = new ArrayList();
				conn.BeforeFill += delegate { events.Add("fill"); conn.Update(); };
				conn.AfterFill += delegate { events.Add("filled"); };
				conn.BeforeUpdate += delegate { events.Add("update"); };
				((DataView)TableTests.Rows(table))[0]["City"] = "Bergen";
				// Drops any events raised while the rows were read, so only the Fill below is
				// recorded.
				events.Clear();
				// In Deferred mode the Update called inside BeforeFill is held until the Fill
				// finishes, so "update" follows "filled".
				Assert.Equal(ExecutionModeEnum.Deferred, conn.ExecutionMode);
				conn.Fill();
				Assert.Equal("fill,filled,update", string.Join(",", (string[])events.ToArray(typeof(string))));

				events.Clear();
				// Immediate runs the nested Update inside the Fill. Each push needs a matching
				// pop, which restores Deferred.
				conn.PushExecutionMode(ExecutionModeEnum.Immediate);
				Assert.Equal(ExecutionModeEnum.Immediate, conn.ExecutionMode);
				conn.Fill();
				conn.PopExecutionMode();
				Assert.Equal("fill,update,filled", string.Join(",", (string[])events.ToArray(typeof(string))));
				Assert.Equal(ExecutionModeEnum.Deferred, conn.ExecutionMode);
			}
		}
	}
}
