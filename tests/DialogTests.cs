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
							Ui.Click(f, "buttonOK");
						},
						"MessageBoxForm", Ui.Answer("OK", texts),
						"AddFieldsForm", (Action<Form>)delegate (Form f)
						{
							Select(Ui.Get<ListView>(f, "listBox"), "City");
							Ui.Click(f, "buttonOK");
						});
					Assert.Contains("Deleting a PrimaryKey field is not allowed.", (string)texts[0]);
					Assert.Equal(new[] { "Id", "Name", "City", "CalcField" }, Names(table));
					Assert.Equal("Name", table.Fields[3].DbFieldName);
					Assert.Equal("City", table.TableView.Fields[2].Name);

					Ui.Drive(() => FieldsEditorForm.Edit(table), "FieldsEditorForm", (Action<Form>)delegate (Form f)
					{
						Select(Ui.Get<ListView>(f, "listFields"), "Name");
						Ui.Click(f, "buttonRemove");
						Ui.Click(f, "buttonCancel");
					});
					Assert.Equal(new[] { "Id", "Name", "City", "CalcField" }, Names(table));
				}
			}
		}
	}
}
