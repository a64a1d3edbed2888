using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using C1.Data.Express;
using C1.Data.Express.Designers;
using Xunit;

namespace C1.Data.Tests
{
	public class DesignerTests
	{
		[Fact]
		public void TableDesignerVerbsRun()
		{
			using (Db db = new Db())
			{
				IDesignerHost host;
				using (DesignSurface surface = Ui.Surface(out host))
				{
					SeltaTiaTable table = TableTests.Table(db, "Customers");
					host.Container.Add(table, "table1");
					IDesigner designer = host.GetDesigner(table);
					Assert.IsType<SeltaTiaTableComponentDesigner>(designer);
					ArrayList names = new ArrayList();
					foreach (DesignerVerb v in designer.Verbs)
						names.Add(v.Text);
					Assert.Equal(new object[] { "About", "Get Schema...", "Edit Fields...", "Refresh Schema" }, names.ToArray());

					ArrayList texts = new ArrayList();
					db.Exec("ALTER TABLE Customers ADD COLUMN Phone VARCHAR(20)");
					Ui.Drive(() => designer.Verbs[3].Invoke(), "MessageBoxForm", Ui.Answer("Yes", texts));
					Assert.Equal(4, table.Fields.Count);
					Assert.Equal("Phone", table.Fields[3].Name);
					Assert.Equal(20, table.Fields[3].MaxLength);

					Ui.Drive(() => designer.Verbs[2].Invoke(), "FieldsEditorForm", (Action<Form>)delegate (Form f)
					{
						Ui.Get<ListView>(f, "listFields").Items[3].Selected = true;
						Ui.Click(f, "buttonRemove");
						Ui.Click(f, "buttonOK");
					});
					Assert.Equal(3, table.Fields.Count);
					Ui.Drive(() => designer.Verbs[1].Invoke(), "MessageBoxForm", Ui.Answer("Yes", texts), "TableDesignerForm", (Action<Form>)(f => Ui.Click(f, "buttonCancel")));
					Assert.False(table.IsCompositeTable);
					Assert.Equal(3, table.Fields.Count);

					// A table gone from the database is not refreshed: the warning shows and the fields stay.
					db.Exec("ALTER TABLE Customers RENAME TO Clients");
					Ui.Drive(() => designer.Verbs[3].Invoke(), "MessageBoxForm", Ui.Answer("Yes", texts), "MessageBoxForm", Ui.Answer("OK", texts));
					Assert.Contains("The table has no schema to refresh.", (string)texts[texts.Count - 1]);
					Assert.Equal(3, table.Fields.Count);
				}
			}
		}

		[Fact]
		public void ViewDesignerAndDisposedTableDetachingItsViews()
		{
			using (Db db = new Db())
			{
				IDesignerHost host;
				using (DesignSurface surface = Ui.Surface(out host))
				{
					SeltaTiaTable table = TableTests.Table(db, "Customers");
					host.Container.Add(table, "table1");
					SeltaTiaView view = new SeltaTiaView();
					host.Container.Add(view, "view1");
					IDesigner designer = host.GetDesigner(view);
					Assert.IsType<SeltaTiaViewComponentDesigner>(designer);
					Assert.Equal("About", designer.Verbs[0].Text);
					view.SetExpressTable(table);
					table.Dispose();
					Assert.Null(view.ExpressTable);
				}
			}
		}
	}
}
