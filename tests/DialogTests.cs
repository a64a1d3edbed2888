using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Data;
using System.Windows.Forms;
using C1.Data.Express;
using C1.Data.Express.Designers;
using Xunit;

namespace C1.Data.Tests
{
	public class DialogTests
	{
		private static void Select(ListView list, string text)
		{
			foreach (ListViewItem item in list.Items)
				item.Selected = item.Text == text;
		}

		private static string[] Names(SeltaTiaTable table)
		{
			string[] names = new string[table.Fields.Count];
			for (int i = 0; i < names.Length; i++)
				names[i] = table.Fields[i].Name;
			return names;
		}

		[Fact]
		public void FieldsEditorAddsRemovesMovesAndBindsFields()
		{
			using (Db db = new Db())
			{
				IDesignerHost host;
				using (DesignSurface surface = Ui.Surface(out host))
				{
					SeltaTiaTable table = TableTests.Table(db, "Customers");
					host.Container.Add(table, "table1");
					ArrayList texts = new ArrayList();
					Ui.Drive(() => FieldsEditorForm.Edit(table),
						"FieldsEditorForm", (Action<Form>)delegate (Form f)
						{
							ListView list = Ui.Get<ListView>(f, "listFields");
							Select(list, "Id");
							Ui.Click(f, "buttonRemove");
							Select(list, "City");
							Ui.Click(f, "buttonRemove");
							Ui.Click(f, "buttonAddCalcField");
							Ui.Click(f, "buttonAdd");
							Select(list, "City");
							Ui.Click(f, "buttonUp");
							Select(list, "CalcField");
							Ui.Get<RadioButton>(f, "radioDbField").Checked = true;
							ComboBox fields = Ui.Get<ComboBox>(f, "comboFieldName");
							fields.SelectedIndex = fields.Items.IndexOf("Name");
							Select(list, "Id");
							Ui.Click(f, "buttonDown");
							Select(list, "Name");
							Ui.Click(f, "buttonRemove");
							Ui.Click(f, "buttonOK");
						},
						"MessageBoxForm", Ui.Answer("OK", texts),
						"AddFieldsForm", (Action<Form>)delegate (Form f)
						{
							Select(Ui.Get<ListView>(f, "listBox"), "City");
							Ui.Click(f, "buttonOK");
						});
					Assert.Contains("Deleting a PrimaryKey field is not allowed.", (string)texts[0]);
					Assert.Equal(new[] { "Id", "City", "CalcField" }, Names(table));
					Assert.Equal("Name", table.Fields[2].DbFieldName);
					Assert.Equal("City", table.TableView.Fields[1].Name);

					Ui.Drive(() => FieldsEditorForm.Edit(table), "FieldsEditorForm", (Action<Form>)delegate (Form f)
					{
						Select(Ui.Get<ListView>(f, "listFields"), "City");
						Ui.Get<RadioButton>(f, "radioCalculated").Checked = true;
						Assert.Equal("", table.Fields[1].DbFieldName);
						Ui.Click(f, "buttonRemove");
						Ui.Click(f, "buttonCancel");
					});
					Assert.Equal(new[] { "Id", "City", "CalcField" }, Names(table));
				}
			}
		}
		private static void Pick(Form f, string combo, string item)
		{
			ComboBox box = Ui.Get<ComboBox>(f, combo);
			box.SelectedIndex = box.Items.IndexOf(item);
		}

		private static Action<Form> AddTable(string name, bool oneToMany)
		{
			return delegate (Form f)
			{
				ListBox tables = Ui.Get<ListBox>(f, "comboBoxTableName");
				tables.SelectedIndex = tables.Items.IndexOf(name);
				Ui.Get<RadioButton>(f, oneToMany ? "Rbn1uM" : "RbnMu1").Checked = true;
				Ui.Click(f, "buttonOK");
			};
		}

		private static Action<Form> Join(string parent, string child)
		{
			return delegate (Form f)
			{
				Pick(f, "comboParentFields", parent);
				Pick(f, "comboChildFields", child);
				Ui.Click(f, "buttonOK");
			};
		}

		[Fact]
		public void CompositeTableEditorBuildsViewsAndJoins()
		{
			using (Db db = new Db())
			{
				IDesignerHost host;
				using (DesignSurface surface = Ui.Surface(out host))
				{
					SeltaTiaTable table = new SeltaTiaTable();
					table.ConnectionString = db.ConnectionString;
					host.Container.Add(table, "table1");
					ArrayList texts = new ArrayList();
					object name = table.DbTableName;
					Ui.Drive(() => Assert.True(TableDesignerForm.ShowDesignerDialog(table, ref name)),
						"TableDesignerForm", (Action<Form>)delegate (Form f)
						{
							Ui.Click(f, "buttonAddView");
							Ui.Click(f, "buttonAddView");
							Ui.Click(f, "buttonOK");
							Ui.Click(f, "buttonAddJoin");
							Ui.Get<CheckBox>(f, "checkReadOnly").Checked = true;
							Ui.Get<CheckBox>(f, "checkRefInt").Checked = true;
							Ui.Click(f, "buttonOK");
						},
						"AddTableForm", AddTable("Customers", true),
						"AddTableForm", AddTable("Orders", true),
						"MessageBoxForm", Ui.Answer("OK", texts),
						"AddJoinForm", Join("Id", "CustomerId"));
					Assert.Contains("Table view 'Orders' has no join to its parent.", (string)texts[0]);
					Assert.Equal("CompositeTable", name);
					Assert.True(table.IsCompositeTable);
					C1.Data.SchemaObjects.CompositeTable ct = (C1.Data.SchemaObjects.CompositeTable)table.TableView.Table;
					Assert.Equal(2, ct.CompositeTableDef.TableViews.Count);
					Assert.True(ct.CompositeTableDef.TableViews["Orders"].ReadOnly);
					C1.Data.SchemaObjects.SimpleRelation rel = (C1.Data.SchemaObjects.SimpleRelation)ct.CompositeTableDef.ViewRelations[0].Relation;
					Assert.True(rel.EnforceConstraints);
					Assert.Equal("Id = CustomerId", rel.Joins[0].ToString());
					table.ExpressConnection.Fill();
					DataView rows = (DataView)TableTests.Rows(table);
					rows.Sort = "Name, Amount";
					Assert.Equal(4, rows.Count);
					Assert.Equal(10.5m, rows[0]["Amount"]);
					Assert.Equal("Oslo", rows[0]["City"]);

					Ui.Drive(() => Assert.False(TableDesignerForm.ShowDesignerDialog(table, ref name)),
						"TableDesignerForm", (Action<Form>)delegate (Form f)
						{
							TreeView tree = Ui.Get<TreeView>(f, "treeTables");
							tree.SelectedNode = tree.Nodes[0].Nodes[0];
							Ui.Get<MenuItem>(f, "menuDeleteTable").PerformClick();
							Assert.Equal(0, tree.Nodes[0].Nodes.Count);
							Assert.Equal(0, ((TableDesignerForm)f).Table.CompositeTableDef.ViewRelations.Count);
							Ui.Get<MenuItem>(f, "menuClear").PerformClick();
							Assert.Equal(0, Ui.Get<TreeView>(f, "treeTables").Nodes.Count);
							Ui.Click(f, "buttonCancel");
						});
					Assert.Same(ct, table.TableView.Table);
					Assert.Equal(2, ct.CompositeTableDef.TableViews.Count);
				}
			}
		}

		private class Context : ITypeDescriptorContext
		{
			public object Instance { get; set; }
			public bool Changed;
			public IContainer Container { get { return null; } }
			public PropertyDescriptor PropertyDescriptor { get { return null; } }
			public bool OnComponentChanging() { return true; }
			public void OnComponentChanged() { Changed = true; }
			public object GetService(Type serviceType) { return null; }
		}

		[Fact]
		public void RelationDesignerEditsTheConnectionsRelations()
		{
			using (Db db = new Db())
			{
				SeltaTiaConnection conn = ConnectionTests.Connection(db);
				ConnectionTests.Attach(conn, "Customers");
				ConnectionTests.Attach(conn, "Orders");
				Context context = new Context();
				context.Instance = conn;
				ArrayList texts = new ArrayList();
				Action<Form> relate = delegate (Form f)
				{
					Ui.Click(f, "buttonAdd");
					Pick(f, "comboParent", "Customers");
					Pick(f, "comboChild", "Orders");
				};
				Ui.Drive(() => new SeltaTiaRelationsEditor().EditValue(context, null, conn.Relations),
					"RelationDesignerForm", (Action<Form>)delegate (Form f)
					{
						relate(f);
						Ui.Click(f, "buttonOK");
						Ui.Click(f, "buttonAddJoin");
						Ui.Get<CheckBox>(f, "checkMD").Checked = false;
						Ui.Get<CheckBox>(f, "checkRefInt").Checked = true;
						Ui.Get<ComboBox>(f, "comboDeleteRule").SelectedIndex = 3;
						Ui.Get<TextBox>(f, "textBoxName").Text = "CustOrders";
						f.ValidateChildren();
						relate(f);
						Ui.Click(f, "buttonAddJoin");
						Ui.Click(f, "buttonUp");
						Ui.Click(f, "buttonOK");
					},
					"MessageBoxForm", Ui.Answer("OK", texts),
					"AddJoinForm", Join("Id", "CustomerId"),
					"AddJoinForm", Join("Id", "CustomerId"));
				Assert.Contains("has no join", (string)texts[0]);
				Assert.True(context.Changed);
				Assert.Equal(2, conn.Relations.Count);
				SeltaTiaRelation moved = conn.Relations[1];
				Assert.Equal("CustOrders", moved.SchemaRelationName);
				Assert.False(moved.MasterDetail);
				Assert.True(moved.EnforceConstraints);
				Assert.Equal(C1.Data.SchemaObjects.ReferentialIntegrityRuleEnum.SetNull, moved.DeleteRule);
				Assert.Equal("CustomerId", conn.Relations[0].Joins[0].ChildFieldName);

				// A taken name is stored unique and shown so; Cancel leaves the relations as they were.
				string first = conn.Relations[0].SchemaRelationName;
				int schemaRelations = conn.Schema.Relations.Count;
				Ui.Drive(() => new SeltaTiaRelationsEditor().EditValue(context, null, conn.Relations),
					"RelationDesignerForm", (Action<Form>)delegate (Form f)
					{
						Ui.Get<TextBox>(f, "textBoxName").Text = "CustOrders";
						f.ValidateChildren();
						Assert.Equal("CustOrders_1", Ui.Get<ListView>(f, "listRelations").Items[0].Text);
						relate(f);
						Ui.Click(f, "buttonCancel");
					});
				Assert.Equal(2, conn.Relations.Count);
				Assert.Equal(schemaRelations, conn.Schema.Relations.Count);
				Assert.Equal(first, conn.Relations[0].SchemaRelationName);
				Assert.Equal("CustomerId", conn.Relations[0].Joins[0].ChildFieldName);
				Assert.True(conn.Relations[1].EnforceConstraints);
				Assert.Equal("CustOrders", conn.Schema.DataSetDefs[0].ViewRelations[conn.Relations[1].SchemaRelationName].Name);
			}
		}
	}
}
