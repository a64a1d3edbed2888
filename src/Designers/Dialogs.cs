using System.Drawing;
using System.Windows.Forms;

namespace C1.Data.Express.Designers
{
	/// <summary>
	/// A dialog with OK and Cancel buttons under its controls.
	/// </summary>
	internal class DialogForm : Form
	{
		internal Button buttonOK = new Button();
		internal Button buttonCancel = new Button();

		protected DialogForm(string text, int height)
		{
			Text = text;
			ClientSize = new Size(320, height + 40);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterScreen;
			buttonOK.Text = "OK";
			buttonOK.DialogResult = DialogResult.OK;
			buttonOK.Location = new Point(150, height + 8);
			buttonCancel.Text = "Cancel";
			buttonCancel.DialogResult = DialogResult.Cancel;
			buttonCancel.Location = new Point(235, height + 8);
			Controls.Add(buttonOK);
			Controls.Add(buttonCancel);
			AcceptButton = buttonOK;
			CancelButton = buttonCancel;
		}

		internal static Label Label(Form form, string text, int y)
		{
			Label label = new Label();
			label.Text = text;
			label.SetBounds(8, y, 300, 16);
			form.Controls.Add(label);
			return label;
		}
	}

	/// <summary>
	/// Picks a parent field and a child field to join.
	/// </summary>
	internal class AddJoinForm : DialogForm
	{
		internal ComboBox comboParentFields = new ComboBox();
		internal ComboBox comboChildFields = new ComboBox();

		public AddJoinForm() : base("Add Join", 104)
		{
			Label(this, "Parent field:", 8);
			comboParentFields.SetBounds(8, 26, 300, 21);
			Label(this, "Child field:", 56);
			comboChildFields.SetBounds(8, 74, 300, 21);
			comboParentFields.DropDownStyle = comboChildFields.DropDownStyle = ComboBoxStyle.DropDownList;
			Controls.Add(comboParentFields);
			Controls.Add(comboChildFields);
		}

		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			// OK needs a field on both sides.
			e.Cancel = DialogResult == DialogResult.OK && (comboParentFields.SelectedItem == null || comboChildFields.SelectedItem == null);
			base.OnClosing(e);
		}
	}

	/// <summary>
	/// Picks a database table to add to a composite table, and how it joins its parent.
	/// </summary>
	internal class AddTableForm : DialogForm
	{
		internal ListBox comboBoxTableName = new ListBox();
		internal RadioButton Rbn1uM = new RadioButton();
		internal RadioButton RbnMu1 = new RadioButton();

		public AddTableForm() : base("Add Table", 200)
		{
			Label(this, "Table:", 8);
			comboBoxTableName.SetBounds(8, 26, 300, 130);
			Rbn1uM.Text = "1->M";
			Rbn1uM.SetBounds(8, 168, 100, 24);
			Rbn1uM.Checked = true;
			RbnMu1.Text = "M->1";
			RbnMu1.SetBounds(120, 168, 100, 24);
			Controls.Add(comboBoxTableName);
			Controls.Add(Rbn1uM);
			Controls.Add(RbnMu1);
		}

		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			e.Cancel = DialogResult == DialogResult.OK && comboBoxTableName.SelectedItem == null;
			base.OnClosing(e);
		}
	}

	/// <summary>
	/// Picks database fields, with their types, to add to a table.
	/// </summary>
	internal class AddFieldsForm : DialogForm
	{
		internal ListView listBox = new ListView();

		public AddFieldsForm() : base("Add Fields", 240)
		{
			listBox.SetBounds(8, 8, 300, 224);
			listBox.View = View.Details;
			listBox.FullRowSelect = true;
			listBox.Columns.Add("Field", 180, HorizontalAlignment.Left);
			listBox.Columns.Add("Type", 110, HorizontalAlignment.Left);
			Controls.Add(listBox);
		}
	}
}
