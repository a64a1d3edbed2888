#region Using directives

using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using C1.Data;
using C1.Data.SchemaObjects;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using System.Data;

#endregion


namespace C1.Data.Express.Designers
{
	/// <summary>
	/// Design-time editor for the fields of a SeltaTiaTable. The list items' Tags hold the
	/// SeltaTiaField objects, and item order is kept equal to the table's field order, so one
	/// index addresses both.
	/// </summary>
	public class FieldsEditorForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.PropertyGrid propertyField;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button buttonUp;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Button buttonDown;
		private System.Windows.Forms.Button buttonAdd;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonRemove;
		private System.Windows.Forms.ListView listFields;
		private System.Windows.Forms.ImageList imageList1;
		private System.Windows.Forms.ColumnHeader columnName;
		private System.Windows.Forms.RadioButton radioDbField;
		private System.Windows.Forms.RadioButton radioCalculated;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.ComboBox comboTableName;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.ComboBox comboFieldName;
		private System.Windows.Forms.ContextMenu FieldListContextMenu;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.Button buttonAddCalcField;
		private System.Windows.Forms.MenuItem addField;
		private System.Windows.Forms.MenuItem menuItemCalculated;
		private System.Windows.Forms.MenuItem menuItemRemove;
		private System.ComponentModel.IContainer components;

		private SeltaTiaTable fTable;
		private SchemaImporter importer;
		/// <summary>
		/// While false, the radio and combo handlers run and write back into the selected field.
		/// While true, they return at once. Code that sets controls programmatically sets this
		/// first.
		/// </summary>
		private bool skipEvents;
		private System.Collections.ArrayList trackTables = new ArrayList();

		public FieldsEditorForm()
		{
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FieldsEditorForm));
			this.label1 = new System.Windows.Forms.Label();
			this.listFields = new System.Windows.Forms.ListView();
			this.columnName = new System.Windows.Forms.ColumnHeader();
			this.FieldListContextMenu = new System.Windows.Forms.ContextMenu();
			this.menuItemCalculated = new System.Windows.Forms.MenuItem();
			this.addField = new System.Windows.Forms.MenuItem();
			this.menuItemRemove = new System.Windows.Forms.MenuItem();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.buttonUp = new System.Windows.Forms.Button();
			this.buttonDown = new System.Windows.Forms.Button();
			this.buttonAdd = new System.Windows.Forms.Button();
			this.buttonRemove = new System.Windows.Forms.Button();
			this.propertyField = new System.Windows.Forms.PropertyGrid();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.radioDbField = new System.Windows.Forms.RadioButton();
			this.radioCalculated = new System.Windows.Forms.RadioButton();
			this.label3 = new System.Windows.Forms.Label();
			this.comboTableName = new System.Windows.Forms.ComboBox();
			this.label4 = new System.Windows.Forms.Label();
			this.comboFieldName = new System.Windows.Forms.ComboBox();
			this.buttonAddCalcField = new System.Windows.Forms.Button();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.TabIndex = 0;
			this.label1.Text = "Fields:";
			// 
			// listFields
			// 
			this.listFields.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom;
			this.listFields.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						 this.columnName});
			this.listFields.ContextMenu = this.FieldListContextMenu;
			this.listFields.FullRowSelect = true;
			this.listFields.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.listFields.HideSelection = false;
			this.listFields.Location = new System.Drawing.Point(8, 24);
			this.listFields.MultiSelect = false;
			this.listFields.Name = "listFields";
			this.listFields.Size = new System.Drawing.Size(224, 408);
			this.listFields.SmallImageList = this.imageList1;
			this.listFields.TabIndex = 1;
			this.listFields.View = System.Windows.Forms.View.Details;
			this.listFields.KeyDown += new System.Windows.Forms.KeyEventHandler(this.listFields_KeyDown);
			this.listFields.SelectedIndexChanged += new System.EventHandler(this.listFields_SelectedIndexChanged);
			// 
			// columnName
			// 
			this.columnName.Width = 158;
			// 
			// FieldListContextMenu
			// 
			this.FieldListContextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																								  this.addField,
																								  this.menuItemRemove});
			this.FieldListContextMenu.Popup += new System.EventHandler(this.OnContextMenuPopup);
			// 
			// addField
			// 
			this.addField.Index = 0;
			this.addField.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					 this.menuItemCalculated});
			this.addField.Text = "Add field";
			// 
			// menuItemCalculated
			// 
			this.menuItemCalculated.Index = 0;
			this.menuItemCalculated.Text = "Calculated";
			this.menuItemCalculated.Click += new System.EventHandler(this.buttonAddCalcField_Click);
			// 
			// menuItemRemove
			// 
			this.menuItemRemove.Index = 1;
			this.menuItemRemove.Text = "Remove";
			this.menuItemRemove.Click += new System.EventHandler(this.buttonRemove_Click);
			// 
			// imageList1
			// 
			this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
			this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Magenta;
			// 
			// buttonUp
			// 
			this.buttonUp.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.buttonUp.Image = ((System.Drawing.Bitmap)(resources.GetObject("buttonUp.Image")));
			this.buttonUp.ImageIndex = 0;
			this.buttonUp.ImageList = this.imageList1;
			this.buttonUp.Location = new System.Drawing.Point(240, 104);
			this.buttonUp.Name = "buttonUp";
			this.buttonUp.Size = new System.Drawing.Size(24, 24);
			this.buttonUp.TabIndex = 5;
			this.toolTip1.SetToolTip(this.buttonUp, "Move up");
			this.buttonUp.Click += new System.EventHandler(this.buttonUp_Click);
			// 
			// buttonDown
			// 
			this.buttonDown.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.buttonDown.Image = ((System.Drawing.Bitmap)(resources.GetObject("buttonDown.Image")));
			this.buttonDown.ImageIndex = 1;
			this.buttonDown.ImageList = this.imageList1;
			this.buttonDown.Location = new System.Drawing.Point(240, 129);
			this.buttonDown.Name = "buttonDown";
			this.buttonDown.Size = new System.Drawing.Size(24, 24);
			this.buttonDown.TabIndex = 6;
			this.toolTip1.SetToolTip(this.buttonDown, "Move down");
			this.buttonDown.Click += new System.EventHandler(this.buttonDown_Click);
			// 
			// buttonAdd
			// 
			this.buttonAdd.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.buttonAdd.Image = ((System.Drawing.Bitmap)(resources.GetObject("buttonAdd.Image")));
			this.buttonAdd.ImageIndex = 6;
			this.buttonAdd.ImageList = this.imageList1;
			this.buttonAdd.Location = new System.Drawing.Point(240, 24);
			this.buttonAdd.Name = "buttonAdd";
			this.buttonAdd.Size = new System.Drawing.Size(24, 23);
			this.buttonAdd.TabIndex = 2;
			this.toolTip1.SetToolTip(this.buttonAdd, "Add DB field");
			this.buttonAdd.Click += new System.EventHandler(this.buttonAdd_Click);
			// 
			// buttonRemove
			// 
			this.buttonRemove.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.buttonRemove.Image = ((System.Drawing.Bitmap)(resources.GetObject("buttonRemove.Image")));
			this.buttonRemove.ImageIndex = 4;
			this.buttonRemove.ImageList = this.imageList1;
			this.buttonRemove.Location = new System.Drawing.Point(240, 73);
			this.buttonRemove.Name = "buttonRemove";
			this.buttonRemove.Size = new System.Drawing.Size(24, 23);
			this.buttonRemove.TabIndex = 4;
			this.toolTip1.SetToolTip(this.buttonRemove, "Remove selected field");
			this.buttonRemove.Click += new System.EventHandler(this.buttonRemove_Click);
			// 
			// propertyField
			// 
			this.propertyField.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Top) 
				| System.Windows.Forms.AnchorStyles.Right) 
				| System.Windows.Forms.AnchorStyles.Bottom)));
			this.propertyField.CommandsVisibleIfAvailable = true;
			this.propertyField.HelpVisible = false;
			this.propertyField.LargeButtons = false;
			this.propertyField.LineColor = System.Drawing.SystemColors.ScrollBar;
			this.propertyField.Location = new System.Drawing.Point(280, 160);
			this.propertyField.Name = "propertyField";
			this.propertyField.Size = new System.Drawing.Size(270, 272);
			this.propertyField.TabIndex = 11;
			this.propertyField.Text = "propertyGrid1";
			this.propertyField.ToolbarVisible = false;
			this.propertyField.ViewBackColor = System.Drawing.SystemColors.Window;
			this.propertyField.ViewForeColor = System.Drawing.SystemColors.WindowText;
			this.propertyField.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this.propertyField_PropertyValueChanged);
			// 
			// buttonOK
			// 
			this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.Location = new System.Drawing.Point(392, 440);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.TabIndex = 12;
			this.buttonOK.Text = "OK";
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(472, 440);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.TabIndex = 13;
			this.buttonCancel.Text = "Cancel";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(280, 144);
			this.label2.Name = "label2";
			this.label2.TabIndex = 9;
			this.label2.Text = "Properties:";
			// 
			// radioDbField
			// 
			this.radioDbField.Location = new System.Drawing.Point(280, 16);
			this.radioDbField.Name = "radioDbField";
			this.radioDbField.TabIndex = 7;
			this.radioDbField.TabStop = true;
			this.radioDbField.Text = "&DB field";
			this.radioDbField.CheckedChanged += new System.EventHandler(this.radioDbField_CheckedChanged);
			// 
			// radioCalculated
			// 
			this.radioCalculated.Location = new System.Drawing.Point(400, 16);
			this.radioCalculated.Name = "radioCalculated";
			this.radioCalculated.Size = new System.Drawing.Size(120, 24);
			this.radioCalculated.TabIndex = 8;
			this.radioCalculated.TabStop = true;
			this.radioCalculated.Text = "&Calculated field";
			this.radioCalculated.CheckedChanged += new System.EventHandler(this.radioCalculated_CheckedChanged);
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(280, 48);
			this.label3.Name = "label3";
			this.label3.TabIndex = 12;
			this.label3.Text = "DB table name:";
			// 
			// comboTableName
			// 
			this.comboTableName.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboTableName.Location = new System.Drawing.Point(280, 64);
			this.comboTableName.Name = "comboTableName";
			this.comboTableName.Size = new System.Drawing.Size(272, 21);
			this.comboTableName.TabIndex = 9;
			this.comboTableName.SelectedIndexChanged += new System.EventHandler(this.comboTableName_SelectedIndexChanged);
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(280, 96);
			this.label4.Name = "label4";
			this.label4.TabIndex = 14;
			this.label4.Text = "DB field name:";
			// 
			// comboFieldName
			// 
			this.comboFieldName.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboFieldName.Location = new System.Drawing.Point(280, 112);
			this.comboFieldName.Name = "comboFieldName";
			this.comboFieldName.Size = new System.Drawing.Size(272, 21);
			this.comboFieldName.TabIndex = 10;
			this.comboFieldName.SelectedIndexChanged += new System.EventHandler(this.comboFieldName_SelectedIndexChanged);
			// 
			// buttonAddCalcField
			// 
			this.buttonAddCalcField.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.buttonAddCalcField.Image = ((System.Drawing.Bitmap)(resources.GetObject("buttonAddCalcField.Image")));
			this.buttonAddCalcField.ImageIndex = 5;
			this.buttonAddCalcField.ImageList = this.imageList1;
			this.buttonAddCalcField.Location = new System.Drawing.Point(240, 48);
			this.buttonAddCalcField.Name = "buttonAddCalcField";
			this.buttonAddCalcField.Size = new System.Drawing.Size(24, 24);
			this.buttonAddCalcField.TabIndex = 3;
			this.toolTip1.SetToolTip(this.buttonAddCalcField, "Add calculated field");
			this.buttonAddCalcField.Click += new System.EventHandler(this.buttonAddCalcField_Click);
			// 
			// FieldsEditorForm
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(560, 469);
			this.Controls.Add(this.buttonAddCalcField);
			this.Controls.Add(this.comboFieldName);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.comboTableName);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.radioCalculated);
			this.Controls.Add(this.radioDbField);
			this.Controls.Add(this.propertyField);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.buttonRemove);
			this.Controls.Add(this.buttonAdd);
			this.Controls.Add(this.buttonDown);
			this.Controls.Add(this.buttonUp);
			this.Controls.Add(this.listFields);
			this.Controls.Add(this.label1);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(480, 300);
			this.Name = "FieldsEditorForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Fields";
			this.Load += new System.EventHandler(this.FieldsEditorForm_Load);
			this.ResumeLayout(false);

		}
		#endregion

		//--------------------------------------------------------
		internal static void Edit(SeltaTiaTable table)
		{
			// The change service tells the designer the table was modified, but only when the
			// dialog is confirmed.
			IComponentChangeService service = table.Site.GetService(typeof(IComponentChangeService)) as IComponentChangeService;
			
			FieldsEditorForm dlg = new FieldsEditorForm();
			
			// Snapshot of the current field layout, taken before the dialog can change anything,
			// so Cancel can copy it back over the live table view.
			C1.Data.SchemaObjects.TableView undoTableView = new TableView(table.TableView.Diagram, null);
			Internal.SeltaTiaServices.CopyTableView(table.TableView, undoTableView);

			dlg.Table = table;
			if (dlg.ShowDialog() == DialogResult.Cancel)
			{
				C1.Data.SchemaObjects.TableView tableView = table.TableView;
				Internal.SeltaTiaServices.CopyTableView(undoTableView, tableView);
				table.RefreshFields();
			}
			else
			{
				service.OnComponentChanged(table, null, null, null);
			}
			dlg.Dispose();

			table.RefreshFields();
			// The undo snapshot is removed from its diagram's table views whichever button closed
			// the dialog.
			undoTableView.Diagram.TableViews.RemoveAt(undoTableView.Diagram.TableViews.IndexOf(undoTableView));
		}
		// Select first field in list
		private void FieldsEditorForm_Load(object sender, System.EventArgs e)
		{
			// Selecting the first field fills the property grid and the DB combos for it.
			if (listFields.Items.Count>0)
				listFields.Items[0].Selected = true;
		}
		// Selected item in list was changed
		private void listFields_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (listFields.SelectedItems.Count==1)
			{
				// Select field
				propertyField.SelectedObject = listFields.SelectedItems[0].Tag;
				// Move down button status
				buttonDown.Enabled = listFields.SelectedIndices[0]<listFields.Items.Count-1 && 
					listFields.Items.Count>1;
				// Move up button status
				buttonUp.Enabled = listFields.SelectedIndices[0]>0 && 
					listFields.Items.Count>1;
				// Select field type
				skipEvents = true;
				SeltaTiaField field = propertyField.SelectedObject as SeltaTiaField;
				// Show values of existing fields
				if (field.DbTableName==null||field.DbTableName=="")
				{
					comboTableName.Enabled = false;
					comboTableName.SelectedIndex = -1;
					comboFieldName.Enabled = false;
					comboFieldName.SelectedIndex = -1;
					radioCalculated.Checked = true;
				}
				else
				{
					// The table can be changed only in implicit composite mode. Otherwise the
					// single table is fixed.
					comboTableName.Enabled = fTable.IsCompositeTable;
					comboFieldName.Enabled = true;
					comboTableName.SelectedIndex = comboTableName.Items.IndexOf(field.DbTableName);
					comboFieldName.Items.Clear();
					System.Data.DataTable table = importer.InternalDataSet.Tables[field.DbTableName];
					if (table!=null)
					{
						for (int i=0; i<table.Columns.Count; i++)
						{
							comboFieldName.Items.Add(table.Columns[i].ColumnName);
						}
					}
					comboFieldName.SelectedIndex = comboFieldName.Items.IndexOf(field.DbFieldName);
					radioDbField.Checked = true;
				}
				// Key fields cannot be turned into calculated fields, and for primary keys the DB
				// combos are locked the same way.
				radioCalculated.Enabled = !Engine.IsKeyField(field);
				if (field.PrimaryKey)
				{
					comboTableName.Enabled = radioCalculated.Enabled;
					comboFieldName.Enabled = radioCalculated.Enabled;
				}
				else
				{
					skipEvents = false;
				}
			}
		}
		// Move up button has been clicked
		private void buttonUp_Click(object sender, System.EventArgs e)
		{
			if (listFields.SelectedItems.Count == 0 || listFields.SelectedIndices[0] == 0)
				return;
			int index = listFields.SelectedIndices[0];
			// The table's fields are swapped first, and the list is then rebuilt to match.
			fTable.TableView.Fields.Swap(index, index-1);
			// Swap items
			ListViewItem lw = listFields.Items.Insert(index-1, listFields.Items[index].Text);
			lw.Tag = listFields.Items[index+1].Tag;
			lw.ImageIndex = listFields.Items[index+1].ImageIndex;
			listFields.Items.RemoveAt(index+1);
			lw.Selected = true;
		}
		// Add button has been clicked
		private void buttonAdd_Click(object sender, System.EventArgs e)
		{
			// Show new window
			AddFieldsForm form = new AddFieldsForm();
			// Open importer
			Engine.OpenImporterWithTableDef(fTable, importer);
			// Get list of fields
			C1.Data.SchemaObjects.CompositeTable table = null;

			if (fTable.IsCompositeTable)
			{
				table = fTable.SchemaDefinition.Tables[fTable.SchemaTableName] as CompositeTable;
			}
			
			// Assign fields
			if (fTable.IsCompositeTable)
			{
				// With more than one joined table view, names are qualified as "View.Field" to
				// tell same-named columns apart.
				for (int i=0; i<table.CompositeTableDef.TableViews.Count; i++)
				{
					C1.Data.SchemaObjects.TableView tableView = table.CompositeTableDef.TableViews[i];
					for (int j=0; j<tableView.Fields.Count; j++)
					{
						if (!C1DataSchemaManager.IsHiddenRelatedField(tableView.Fields[j]))
						{
							string name = table.CompositeTableDef.TableViews.Count > 1 ?
								tableView.Name + "." + tableView.Fields[j].Name:
								tableView.Fields[j].Name;
							ListViewItem lwItem = form.listBox.Items.Add(name);
							lwItem.SubItems.Add(tableView.Fields[j].DataType);
							lwItem.Tag = tableView.Fields[j].TableField;
						}
					}
				}
			}
			else
			{
				C1.Data.SchemaObjects.DbTable inforTable = fTable.SchemaDefinition.Tables[fTable.SchemaTableName] as DbTable;
				for (int i=0; i<inforTable.Fields.Count; i++)
				{
                    ListViewItem lwItem = form.listBox.Items.Add(inforTable.Fields[i].Name);
                    lwItem.SubItems.Add(inforTable.Fields[i].DataType);
                    lwItem.Tag = inforTable.Fields[i];
                }
			}
			// OK button was pressed
			if (form.ShowDialog() == DialogResult.OK)
			{
				// Add to existing list of fields selected fields
				for (int i=0; i<form.listBox.SelectedItems.Count; i++)
				{
					SeltaTiaField f = new SeltaTiaField(fTable);
					C1.Data.SchemaObjects.TableField selectedField = form.listBox.SelectedItems[i].Tag as C1.Data.SchemaObjects.TableField;
					f.DbTableName = selectedField.Table.Name;
					f.DbFieldName = selectedField.Name;
					// Set field name
					f.Name = C1.Data.SchemaObjects.Schema.GetUniqueName(fTable.Fields, f.DbFieldName + "_", f.DbFieldName);
					ListViewItem item = listFields.Items.Add(f.Name);
					item.Tag = f;
					// The key icon is shown for primary-key fields and the plain field icon for
					// all others.
					item.ImageIndex = f.PrimaryKey?DataResources.Keys16:DataResources.Fields16;
					item.Selected = true;
				}
			}
			form.Dispose();
		}
		// Move down button has been clicked
		private void buttonDown_Click(object sender, System.EventArgs e)
		{
			if (listFields.SelectedItems.Count == 0 || listFields.SelectedIndices[0] == listFields.Items.Count-1)
				return;
			int index = listFields.SelectedIndices[0];
			fTable.TableView.Fields.Swap(index, index+1);

			// Swap items
			ListViewItem lw = listFields.Items.Insert(index, listFields.Items[index+1].Text);
			lw.Tag = listFields.Items[index+2].Tag;
			lw.ImageIndex = listFields.Items[index+2].ImageIndex;
			listFields.Items.RemoveAt(index+2);
			listFields.Items[index+1].Selected = true;
		}
		// Remove button has been clicked
		private void buttonRemove_Click(object sender, System.EventArgs e)
		{
			if (listFields.SelectedItems.Count == 0)
				return;
			
			int index = listFields.SelectedIndices[0];
			// Remove field from the list
			SeltaTiaField field = (SeltaTiaField)listFields.Items[index].Tag;
			try
			{
				// The field is removed from the table before the list. If this throws, the list
				// item stays and the two still match.
				fTable.Fields.RemoveAt(index);
				listFields.Items.RemoveAt(index);
				// Select next field 
				if (listFields.Items.Count>index)
				{
					listFields.Items[index].Selected = true;
				}
				else if(listFields.Items.Count>0)
				{
					listFields.Items[0].Selected = true;
				}
				else
				{
					// No items left
					propertyField.SelectedObject = null;
				}
			}
			catch(Exception exc)
			{
				MessageBox.Show(exc.Message, ResourcesEx.AppName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
		}
		// Handle keydown event for field list
		private void listFields_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// Process DEL key
			if (e.KeyCode == Keys.Delete && listFields.SelectedItems.Count == 1)
				buttonRemove_Click(null, null);
		}
		// Handle PropertyValueChanged event
		private void propertyField_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
		{
			// A rename in the property grid is mirrored into the list text.
			if (e.ChangedItem.PropertyDescriptor.Name == "Name")
			{
				string text = e.ChangedItem.Value.ToString();
				// Update field name in the list field
				if (listFields.SelectedItems.Count == 1)
					listFields.SelectedItems[0].Text = text;

			}
		}
		// Table name for DB field has been changed
		private void comboTableName_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (skipEvents)
				return;
			// Update table name in field definition
			SeltaTiaField field = listFields.SelectedItems[0].Tag as SeltaTiaField;
			field.DbTableName = comboTableName.SelectedItem.ToString();

			// Fill list of fields
			bool tmpFlag = skipEvents;
			comboFieldName.Items.Clear();
			System.Data.DataTable table = importer.InternalDataSet.Tables[field.DbTableName];
			if (table!=null)
			{
				for (int i=0; i<table.Columns.Count; i++)
				{
					comboFieldName.Items.Add(table.Columns[i].ColumnName);
				}
			}
			comboFieldName.SelectedIndex = -1;

			skipEvents = tmpFlag;
		}
		// Add calculate field
		private void buttonAddCalcField_Click(object sender, System.EventArgs e)
		{
			skipEvents = true;
			// Add calculated field
			SeltaTiaField expField = new SeltaTiaField(fTable);
			expField.Name = C1.Data.SchemaObjects.Schema.GetUniqueName(fTable.Fields, 
				ResourcesEx.NewFieldNamePrefix+"_", ResourcesEx.NewFieldNamePrefix);
			// New calculated fields start as strings.
			expField.Type = typeof(System.String);
			ListViewItem item = listFields.Items.Add(expField.Name);
			item.Tag = expField;
			item.ImageIndex = DataResources.Fields16;
			item.Selected = true;
			// Set initial DB values to the field definition
			expField.DbTableName = "";
			skipEvents = false;
		}
		private void radioDbField_CheckedChanged(object sender, System.EventArgs e)
		{
			if (skipEvents)
				return;
			SeltaTiaField field = listFields.SelectedItems[0].Tag as SeltaTiaField;

			if (fTable.IsCompositeTable)
			{
				comboTableName.Enabled = true;
			}
			else
			{
				// In single-table mode, entry 0 is the only table.
				comboTableName.SelectedIndex = 0;
			}

			comboFieldName.Enabled = true;
			if (comboTableName.SelectedItem == null)
				return;
			// Fill list of fields
			comboFieldName.Items.Clear();
			System.Data.DataTable table = importer.InternalDataSet.Tables[comboTableName.SelectedItem.ToString()];
			if (table!=null)
			{
				for (int i=0; i<table.Columns.Count; i++)
				{
					comboFieldName.Items.Add(table.Columns[i].ColumnName);
				}
			}
		}
		private void radioCalculated_CheckedChanged(object sender, System.EventArgs e)
		{
			if (skipEvents)
				return;
			SeltaTiaField field = listFields.SelectedItems[0].Tag as SeltaTiaField;
			// Clear DB values
			field.DbTableName = "";
			field.DbFieldName = "";
			// Update UI
			bool tmpFlag = skipEvents;
			// The combo reset below skips the combo handlers.
			skipEvents = true;
			comboTableName.Enabled = fTable.IsCompositeTable && !radioCalculated.Checked;
			comboFieldName.Enabled = !radioCalculated.Checked;

			comboTableName.SelectedIndex = -1;
			comboFieldName.SelectedIndex = -1;

			skipEvents = tmpFlag;
		}
		private void comboFieldName_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (skipEvents)
				return;
			
			SeltaTiaField field = listFields.SelectedItems[0].Tag as SeltaTiaField;
			field.DbFieldName = comboFieldName.SelectedItem.ToString();
			propertyField.Refresh();
		}
		// Fill context menu
		private void OnContextMenuPopup(object sender, System.EventArgs e)
		{
			// Fill tables if empty
			if (addField.MenuItems.Count == 1 && importer.InternalDataSet.Tables.Count>0)
			{
				addField.MenuItems.Add("-");
				for (int i=0 ; i<importer.InternalDataSet.Tables.Count; i++)
				{
					System.Data.DataTable table = importer.InternalDataSet.Tables[i];
					System.Windows.Forms.MenuItem tableMenu = addField.MenuItems.Add(table.TableName);
					for (int j=0 ; j<table.Columns.Count; j++)
					{
						tableMenu.MenuItems.Add(table.Columns[j].ColumnName, 
							new System.EventHandler(this.menuItemField_Click));
					}
				}
			}
			menuItemRemove.Enabled = listFields.SelectedItems.Count > 0;
		}
		// Handle click event on the field from context menu
		private void menuItemField_Click(object sender, System.EventArgs e)
		{
			System.Windows.Forms.MenuItem field = sender as System.Windows.Forms.MenuItem;
			string fieldName = field.Text;
			// The parent menu item's text is the table name, as set up in OnContextMenuPopup.
			string tableName = (field.Parent as System.Windows.Forms.MenuItem).Text;
			
			// Add field to the list 
			SeltaTiaField expField = new SeltaTiaField(fTable);
			// Assign table name for field
			expField.DbTableName = tableName;
			expField.DbFieldName = fieldName;
			// Create field name
			expField.Name = C1.Data.SchemaObjects.Schema.GetUniqueName(fTable.Fields, expField.DbFieldName + "_", expField.DbFieldName);
			ListViewItem item = listFields.Items.Add(expField.Name);
			item.Tag = expField;
			item.ImageIndex = expField.PrimaryKey?DataResources.Keys16:DataResources.Fields16;
			item.Selected = true;
		}
		public SeltaTiaTable Table
		{
			get{return fTable;}
			// Must be set before ShowDialog. It fills the list, opens the schema importer for the
			// tracked tables and loads the combo boxes, then sets skipEvents to false.
			set 
			{
				skipEvents = true;
				fTable = value;
				// Fill list of fields
				for (int i=0; i<fTable.Fields.Count; i++)
				{
					ListViewItem item = listFields.Items.Add(fTable.Fields[i].Name);
					item.Tag = fTable.Fields[i];
					item.ImageIndex = fTable.Fields[i].PrimaryKey?DataResources.Keys16:DataResources.Fields16;
				}

				// Fill comboboxes with table and field names for DB fields
				importer = new SchemaImporter(fTable.SchemaDefinition, fTable.ConnectionType);
				importer.IncludeTables = true;
				// Implicitly related tables
				if (fTable.IsCompositeTable)
				{
					C1.Data.SchemaObjects.CompositeTable table = fTable.TableView.Table as C1.Data.SchemaObjects.CompositeTable;
					for (int i=0; i<table.CompositeTableDef.TableViews.Count; i++)
					{
						string tableName = table.CompositeTableDef.TableViews[i].Name;
						comboTableName.Items.Add(tableName);
						trackTables.Add(tableName);
					}
					// The importer loads schema only for the names in trackTables, and
					// InternalDataSet is later looked up by those names.
					importer.Open(fTable.ConnectionString, false, this.trackTables);
				}
				// Single database table
				else
				{
					comboTableName.Items.Add(fTable.DbTableName);
					comboTableName.SelectedIndex = 0;
					comboTableName.Enabled = false;
					trackTables.Add(fTable.DbTableName);
					importer.Open(fTable.ConnectionString, false, this.trackTables);
					System.Data.DataTable dataTable = importer.InternalDataSet.Tables[fTable.DbTableName];
					// The table has no schema, so only calculated fields can be added.
					if (dataTable == null)
					{
						radioCalculated.Checked = true;
						radioDbField.Enabled = false;
						this.buttonAdd.Enabled = false;
					}
					else
					{
						for (int i=0; i<dataTable.Columns.Count; i++)
						{
							comboFieldName.Items.Add(dataTable.Columns[i].ColumnName);
						}
					}
				}
			
				if (listFields.Items.Count<2)
				{
					buttonUp.Enabled = false;
					buttonDown.Enabled = false;
				}
				skipEvents = false;
			}
		}
	}
}
