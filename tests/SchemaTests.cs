using System.IO;
using System.Text;
using C1.Data.SchemaObjects;
using Xunit;

namespace C1.Data.Tests
{
	public class SchemaTests
	{
		[Fact]
		public void SaveAndLoadGiveTheSameModelBack()
		{
			Schema schema = new Schema();
			schema.IsExpress = true;
			Connection cn = Connection.CreateConnection(schema, ConnectionTypeEnum.OleDb);
			cn.Name = "Connection_1";
			cn.ConnectionString = "Data Source=x.db";
			DbTable parent = Table(schema, "Customers", cn, "Id", "Name");
			DbTable child = Table(schema, "Orders", cn, "OrderId", "CustomerId");
			((DbTableField)parent.Fields[0]).AutoIncrement = AutoIncrementEnum.UseDataSourceDefaultValue;
			SimpleRelation rel = new SimpleRelation(schema);
			rel.Name = "Customers - Orders";
			rel.Parent = parent;
			rel.Child = child;
			rel.DeleteCascadeRule = ReferentialIntegrityRuleEnum.SetNull;
			JoinCondition join = new JoinCondition(rel.Joins);
			join.ParentField = parent.Fields[0];
			join.ChildField = child.Fields["CustomerId"];

			// A composite table over parent and child views joined by rel, with one field mapped
			// to the parent's Name.
			CompositeTable ct = new CompositeTable(schema);
			ct.Name = "CompositeTable";
			TableView pv = new CompositeDefView(ct.CompositeTableDef, parent);
			pv.Name = "Customers";
			TableViewField pvf = pv.Fields["Name"];
			TableView cv = new CompositeDefView(ct.CompositeTableDef, child);
			cv.Name = "Orders";
			ViewRelation dr = new CompositeDefRelation(ct.CompositeTableDef, rel);
			dr.Parent = pv;
			dr.Child = cv;
			CompositeTableField cf = new CompositeTableField(ct);
			cf.Name = "Name";
			cf.TableViewField = pvf;
			CompositeRelation crel = new CompositeRelation(schema);
			crel.Name = "Composite";
			crel.Parent = ct;
			crel.ParentTableView = pv;
			crel.SimpleRelation = rel;

			DataSetDef def = new DataSetDef(schema);
			def.Name = "DataSetDef_1";
			// Calc has only a type. Bound takes its type (string) from the composite field it
			// points at.
			TableView view = new TableView(def, ct);
			view.Name = "Composite view";
			view.FillSort = "Name";
			TableViewField calc = new TableViewField(view);
			calc.Name = "Calc";
			calc.Type = typeof(int);
			TableViewField bound = new TableViewField(view);
			bound.Name = "Bound";
			bound.TableField = cf;
			ViewRelation vr = new ViewRelation(def, crel);
			vr.Child = view;
			vr.ExposedInBinding = true;

			string text = Save(schema);
			// Trailing NUL characters are appended, and Load must still read the text. Saving the
			// loaded schema must give the same text.
			Schema loaded = Schema.Load(new MemoryStream(Encoding.UTF8.GetBytes(text + "\0\0")));
			Assert.Equal(text, Save(loaded));

			Assert.True(loaded.IsExpress);
			CompositeTable lct = (CompositeTable)loaded.Tables["CompositeTable"];
			TableViewField lbound = loaded.DataSetDefs[0].TableViews[0].Fields["Bound"];
			// References come back as the same loaded objects, not as copies.
			Assert.Same(lct.Fields[0], lbound.TableField);
			Assert.Same(loaded.Tables["Customers"].Fields["Name"], lct.CompositeTableDef.TableViews[0].Fields["Name"].TableField);
			// A view over the parent shows both of its fields, Id and Name.
			Assert.Equal(2, lct.CompositeTableDef.TableViews[0].Fields.Count);
			Assert.Equal(typeof(string), lbound.Type);
			Assert.Equal(typeof(int), loaded.DataSetDefs[0].TableViews[0].Fields["Calc"].Type);
			Assert.Same(loaded.Relations[0], ((CompositeRelation)loaded.Relations["Composite"]).SimpleRelation);
			Assert.Same(loaded.Connections[0], ((DbTable)loaded.Tables[0]).Connection);
			Assert.Equal(ReferentialIntegrityRuleEnum.SetNull, ((SimpleRelation)loaded.Relations[0]).DeleteCascadeRule);
		}

		[Fact]
		public void GetUniqueNameNumbersClashesAndLeavesOutTheItemRenamed()
		{
			Schema schema = new Schema();
			DbTable a = new DbTable(schema, null);
			a.Name = "T";
			DbTable b = new DbTable(schema, null);
			b.Name = "T_1";
			// A free base name is returned as is. Otherwise the first unused number is used: with
			// T and T_1 taken, the result is T_2.
			Assert.Equal("U", Schema.GetUniqueName(schema.Tables, "U_", "U"));
			Assert.Equal("T_2", Schema.GetUniqueName(schema.Tables, "T_", "T"));
			// Passing a leaves it out of the check, so renaming it to its own name keeps "T".
			Assert.Equal("T", Schema.GetUniqueName(schema.Tables, "T_", "T", a));
			Assert.Null(schema.Tables["missing"]);
			Assert.Throws<System.NotSupportedException>(() => Connection.CreateConnection(schema, ConnectionTypeEnum.Bridge));
			// A null name gives null rather than an exception.
			Assert.Null(schema.Tables[(string)null]);
		}

		/// <summary>
		/// Every field is made a string.
		/// </summary>
		private static DbTable Table(Schema schema, string name, Connection cn, params string[] fields)
		{
			DbTable t = new DbTable(schema, null);
			t.Name = name;
			t.DbTableName = name;
			t.Connection = cn;
			foreach (string f in fields)
			{
				DbTableField field = new DbTableField(t);
				field.Name = f;
				field.Type = typeof(string);
			}
			return t;
		}

		private static string Save(Schema schema)
		{
			MemoryStream stream = new MemoryStream();
			schema.Save(stream);
			// The saved bytes are decoded as UTF-8 so that saves can be compared as text.
			return Encoding.UTF8.GetString(stream.ToArray());
		}
	}
}
