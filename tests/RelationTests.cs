using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using C1.Data.Express;
using C1.Data.SchemaObjects;
using Xunit;

namespace C1.Data.Tests
{
	public class RelationTests
	{
		/// <summary>
		/// Joins parent Id to child CustomerId. Both tables must belong to conn, or setting them
		/// throws.
		/// </summary>
		internal static SeltaTiaRelation Relate(SeltaTiaConnection conn, SeltaTiaTable parent, SeltaTiaTable child)
		{
			SeltaTiaRelation rel = conn.Relations.Add();
			rel.ParentTable = parent;
			rel.ChildTable = child;
			rel.Joins.Add("Id", "CustomerId");
			return rel;
		}

		[Fact]
		public void RelationJoinsTablesOfOneConnectionAndOffersTheChildList()
		{
			using (Db db = new Db())
			{
				SeltaTiaConnection conn = ConnectionTests.Connection(db);
				SeltaTiaTable customers = ConnectionTests.Attach(conn, "Customers");
				SeltaTiaTable orders = ConnectionTests.Attach(conn, "Orders");
				SeltaTiaRelation rel = conn.Relations.Add();
				// A relation without tables gets the name "NewRelation". Once both tables are set,
				// it is renamed "parent - child".
				Assert.Equal("NewRelation", rel.SchemaRelationName);
				Assert.Equal("SeltaTiaTable belongs to a different SeltaTiaConnection.",
					Assert.Throws<Exception>(() => rel.ParentTable = TableTests.Table(db, "Customers")).Message);
				rel.ParentTable = customers;
				rel.ChildTable = orders;
				rel.Joins.Add("Id", "CustomerId");
				Assert.Equal("Customers - Orders", rel.SchemaRelationName);
				SimpleRelation schemaRel = (SimpleRelation)conn.Schema.Relations["Customers - Orders"];
				Assert.Same(conn.Schema.Tables["Customers"].Fields["Id"], schemaRel.Joins[0].ParentField);

				DataView rows = (DataView)TableTests.Rows(customers);
				Assert.Equal(2, rows[0].CreateChildView("Customers - Orders").Count);
				// The child list shows as a row property named after the relation; MasterDetail
				// false removes it.
				Assert.Contains(TypeDescriptor.GetProperties(rows[0]).Find("Customers - Orders", false).PropertyType.Name, new[] { "IBindingList", "DataView" });

				rel.MasterDetail = false;
				rows = (DataView)TableTests.Rows(customers);
				Assert.Null(TypeDescriptor.GetProperties(rows[0]).Find("Customers - Orders", false));

				SeltaTiaRelation second = Relate(conn, customers, orders);
				// A second relation between the same tables gets the suffix "_1". Setting it to a
				// name already taken keeps "_1".
				Assert.Equal("Customers - Orders_1", second.SchemaRelationName);
				second.SchemaRelationName = "Customers - Orders";
				Assert.Equal("Customers - Orders_1", second.SchemaRelationName);
				// Removing a relation or a join also removes it from the schema.
				conn.Relations.RemoveAt(1);
				Assert.Null(conn.Schema.Relations["Customers - Orders_1"]);
				rel.Joins.RemoveAt(0);
				Assert.Equal(0, schemaRel.Joins.Count);
			}
		}

		[Fact]
		public void EnforcedConstraintsApplyTheRules()
		{
			using (Db db = new Db())
			{
				SeltaTiaConnection conn = ConnectionTests.Connection(db);
				SeltaTiaTable customers = ConnectionTests.Attach(conn, "Customers");
				SeltaTiaTable orders = ConnectionTests.Attach(conn, "Orders");
				SeltaTiaRelation rel = Relate(conn, customers, orders);
				rel.EnforceConstraints = true;
				rel.DeleteRule = ReferentialIntegrityRuleEnum.Cascade;
				rel.UpdateRule = ReferentialIntegrityRuleEnum.None;
				DataView parents = (DataView)TableTests.Rows(customers);
				DataView children = (DataView)TableTests.Rows(orders);
				// With constraints enforced and UpdateRule None, changing a parent key that has
				// children throws.
				Assert.Throws<InvalidConstraintException>(() => parents[0]["Id"] = 9L);
				// Cascade deletes Ann's 2 orders with her, leaving 1 of the 3.
				parents[0].Delete();
				Assert.Equal(1, children.Count);

				rel.DeleteRule = ReferentialIntegrityRuleEnum.SetNull;
				// Fill reloads the deleted rows. SetNull keeps the child row and clears its
				// CustomerId.
				conn.Fill();
				parents = (DataView)TableTests.Rows(customers);
				children = (DataView)TableTests.Rows(orders);
				parents[1].Delete();
				Assert.Equal(3, children.Count);
				Assert.Equal(DBNull.Value, children[2]["CustomerId"]);
			}
		}

		[Fact]
		public void GetRowsEventRaisesGetChildRows()
		{
			using (Db db = new Db())
			{
				SeltaTiaConnection conn = ConnectionTests.Connection(db);
				SeltaTiaTable customers = ConnectionTests.Attach(conn, "Customers");
				SeltaTiaTable orders = ConnectionTests.Attach(conn, "Orders");
				SeltaTiaRelation rel = Relate(conn, customers, orders);
				conn.Fill();
				C1DataRow ann = conn.DbTables["Customers"].Rows[0];
				Assert.Equal(2, ann.GetChildRows(rel.SchemaRelationName).Count);
				ArrayList mine = new ArrayList();
				string asked = null;
				// The handler sees the row and the default list (Ann's 2 orders) and replaces that
				// list.
				conn.GetChildRows += delegate (object s, GetListEventArgs e) { asked = (string)e.Row["Name"] + " " + e.List.Count; e.List = mine; };
				Assert.Same(ann, ((C1DataRow)ann.GetChildRows(rel.SchemaRelationName)[0]).GetParentRow(rel.SchemaRelationName));
				// The handler is only consulted once GetRowsEvent is true; before that the default
				// rows come back.
				rel.GetRowsEvent = true;
				Assert.Same(mine, ann.GetChildRows(rel.SchemaRelationName));
				Assert.Equal("Ann 2", asked);
			}
		}
	}
}
