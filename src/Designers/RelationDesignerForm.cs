/*
 * A modal dialog for editing the relations of a SeltaTiaConnection: a list on the left shows each
 * relation, and the controls on the right edit whichever one is selected. Assigning ExpConnection
 * imports the schema of the connection's tables, fills the list, and selects the first relation.
 * Each editor handler writes its value straight into the selected SeltaTiaRelation and, in most
 * cases, calls LoadData to rebuild every control from the model. The _loaded flag is false while
 * LoadData or the ExpConnection setter writes to controls, so handlers ignore those programmatic
 * changes. OK validates every relation and keeps the dialog open on the first failure.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using C1.Data.SchemaObjects;
using System.Collections;

namespace C1.Data.Express.Designers
{
	using M = C1.Data.Express.ExpressMessages;
	
	public class RelationDesignerForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.ComboBox comboParent;
		private System.Windows.Forms.ComboBox comboChild;
		private System.Windows.Forms.ComboBox comboParentTable;
		private System.Windows.Forms.ComboBox comboChildTable;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Button buttonAdd;
		private System.Windows.Forms.Button buttonRemove;
		private System.Windows.Forms.ListView listRelations;
		private System.Windows.Forms.ListBox listJoins;
		private System.Windows.Forms.CheckBox checkRefInt;
		private System.Windows.Forms.CheckBox checkMD;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Button buttonAddJoin;
		private System.Windows.Forms.Button buttonEditJoin;
		private System.Windows.Forms.Button buttonRemoveJoin;
		private System.Windows.Forms.Label labelParentTable;
		private System.Windows.Forms.Label labelChildTable;
		private System.Windows.Forms.ToolTip toolTip;
		private System.Windows.Forms.ImageList imageList1;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ComboBox comboDeleteRule;
		private System.Windows.Forms.ComboBox comboUpdateRule;
		private System.Windows.Forms.TextBox textBoxName;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button buttonUp;
		private System.Windows.Forms.Button buttonDown;
		private System.Windows.Forms.ContextMenu contextMenu;
		private System.Windows.Forms.MenuItem menuItemAdd;
		private System.Windows.Forms.MenuItem menuItemDelete;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Connection whose tables feed the parent and child combos and whose Relations list is
		/// edited in place; set through ExpConnection.
		/// </summary>
		private SeltaTiaConnection _expressConn;
		/// <summary>
		/// Relation currently shown in the editors; null when nothing is selected, which disables
		/// all of them.
		/// </summary>
		private SeltaTiaRelation _relation;
		/// <summary>
		/// False while controls are being filled from code, so SelectedIndexChanged and
		/// CheckedChanged handlers return early instead of writing partial state back into
		/// _relation.
		/// </summary>
		private bool _loaded = false;

		public RelationDesignerForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}


        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(RelationDesignerForm));
            this.label1 = new System.Windows.Forms.Label();
            this.listRelations = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.contextMenu = new System.Windows.Forms.ContextMenu();
            this.menuItemAdd = new System.Windows.Forms.MenuItem();
            this.menuItemDelete = new System.Windows.Forms.MenuItem();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.comboParent = new System.Windows.Forms.ComboBox();
            this.comboChild = new System.Windows.Forms.ComboBox();
            this.labelParentTable = new System.Windows.Forms.Label();
            this.labelChildTable = new System.Windows.Forms.Label();
            this.comboParentTable = new System.Windows.Forms.ComboBox();
            this.comboChildTable = new System.Windows.Forms.ComboBox();
            this.label7 = new System.Windows.Forms.Label();
            this.listJoins = new System.Windows.Forms.ListBox();
            this.checkRefInt = new System.Windows.Forms.CheckBox();
            this.checkMD = new System.Windows.Forms.CheckBox();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonAdd = new System.Windows.Forms.Button();
            this.buttonRemove = new System.Windows.Forms.Button();
            this.buttonAddJoin = new System.Windows.Forms.Button();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.buttonEditJoin = new System.Windows.Forms.Button();
            this.buttonRemoveJoin = new System.Windows.Forms.Button();
            this.label8 = new System.Windows.Forms.Label();
            this.comboUpdateRule = new System.Windows.Forms.ComboBox();
            this.label9 = new System.Windows.Forms.Label();
            this.comboDeleteRule = new System.Windows.Forms.ComboBox();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.buttonUp = new System.Windows.Forms.Button();
            this.buttonDown = new System.Windows.Forms.Button();
            this.textBoxName = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(8, 8);
            this.label1.Name = "label1";
            this.label1.TabIndex = 1;
            this.label1.Text = "Relations:";
            // 
            // listRelations
            // 
            this.listRelations.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
            this.listRelations.ContextMenu = this.contextMenu;
            this.listRelations.FullRowSelect = true;
            this.listRelations.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.listRelations.HideSelection = false;
            this.listRelations.Location = new System.Drawing.Point(8, 24);
            this.listRelations.MultiSelect = false;
            this.listRelations.Name = "listRelations";
            this.listRelations.Size = new System.Drawing.Size(208, 352);
            this.listRelations.TabIndex = 1;
            this.listRelations.View = System.Windows.Forms.View.Details;
            this.listRelations.SelectedIndexChanged += new System.EventHandler(this.listRelations_SelectedIndexChanged);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "";
            this.columnHeader1.Width = 204;
            // 
            // contextMenu
            // 
            this.contextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItemAdd,
            this.menuItemDelete});
            this.contextMenu.Popup += new System.EventHandler(this.contextMenu_Popup);
            // 
            // menuItemAdd
            // 
            this.menuItemAdd.Index = 0;
            this.menuItemAdd.Text = "Add";
            this.menuItemAdd.Click += new System.EventHandler(this.buttonAdd_Click);
            // 
            // menuItemDelete
            // 
            this.menuItemDelete.Index = 1;
            this.menuItemDelete.Text = "Remove";
            this.menuItemDelete.Click += new System.EventHandler(this.buttonRemove_Click);
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(264, 56);
            this.label3.Name = "label3";
            this.label3.TabIndex = 4;
            this.label3.Text = "Parent:";
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(456, 56);
            this.label4.Name = "label4";
            this.label4.TabIndex = 5;
            this.label4.Text = "Child:";
            // 
            // comboParent
            // 
            this.comboParent.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboParent.Location = new System.Drawing.Point(264, 72);
            this.comboParent.Name = "comboParent";
            this.comboParent.Size = new System.Drawing.Size(184, 21);
            this.comboParent.TabIndex = 5;
            this.comboParent.SelectedIndexChanged += new System.EventHandler(this.comboParent_SelectedIndexChanged);
            // 
            // comboChild
            // 
            this.comboChild.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboChild.Location = new System.Drawing.Point(456, 72);
            this.comboChild.Name = "comboChild";
            this.comboChild.Size = new System.Drawing.Size(184, 21);
            this.comboChild.TabIndex = 6;
            this.comboChild.SelectedIndexChanged += new System.EventHandler(this.comboChild_SelectedIndexChanged);
            // 
            // labelParentTable
            // 
            this.labelParentTable.Location = new System.Drawing.Point(264, 104);
            this.labelParentTable.Name = "labelParentTable";
            this.labelParentTable.TabIndex = 8;
            this.labelParentTable.Text = "using fields of:";
            // 
            // labelChildTable
            // 
            this.labelChildTable.Location = new System.Drawing.Point(456, 104);
            this.labelChildTable.Name = "labelChildTable";
            this.labelChildTable.TabIndex = 9;
            this.labelChildTable.Text = "using fields of:";
            // 
            // comboParentTable
            // 
            this.comboParentTable.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboParentTable.Location = new System.Drawing.Point(264, 120);
            this.comboParentTable.Name = "comboParentTable";
            this.comboParentTable.Size = new System.Drawing.Size(184, 21);
            this.comboParentTable.TabIndex = 7;
            this.comboParentTable.SelectedIndexChanged += new System.EventHandler(this.comboParentTable_SelectedIndexChanged);
            // 
            // comboChildTable
            // 
            this.comboChildTable.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboChildTable.Location = new System.Drawing.Point(456, 120);
            this.comboChildTable.Name = "comboChildTable";
            this.comboChildTable.Size = new System.Drawing.Size(184, 21);
            this.comboChildTable.TabIndex = 8;
            this.comboChildTable.SelectedIndexChanged += new System.EventHandler(this.comboChildTable_SelectedIndexChanged);
            // 
            // label7
            // 
            this.label7.Location = new System.Drawing.Point(264, 160);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(64, 23);
            this.label7.TabIndex = 12;
            this.label7.Text = "Joins:";
            // 
            // listJoins
            // 
            this.listJoins.Location = new System.Drawing.Point(264, 176);
            this.listJoins.Name = "listJoins";
            this.listJoins.Size = new System.Drawing.Size(376, 95);
            this.listJoins.TabIndex = 9;
            this.listJoins.DoubleClick += new System.EventHandler(this.listJoins_DoubleClick);
            // 
            // checkRefInt
            // 
            this.checkRefInt.Location = new System.Drawing.Point(264, 344);
            this.checkRefInt.Name = "checkRefInt";
            this.checkRefInt.Size = new System.Drawing.Size(136, 24);
            this.checkRefInt.TabIndex = 15;
            this.checkRefInt.Text = "Enforce constraints";
            this.checkRefInt.CheckedChanged += new System.EventHandler(this.checkRefInt_CheckedChanged);
            // 
            // checkMD
            // 
            this.checkMD.Location = new System.Drawing.Point(408, 344);
            this.checkMD.Name = "checkMD";
            this.checkMD.TabIndex = 16;
            this.checkMD.Text = "Master-detail";
            this.checkMD.CheckedChanged += new System.EventHandler(this.checkMD_CheckedChanged);
            // 
            // buttonOK
            // 
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(504, 400);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.TabIndex = 17;
            this.buttonOK.Text = "OK";
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(584, 400);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.TabIndex = 18;
            this.buttonCancel.Text = "Cancel";
            // 
            // buttonAdd
            // 
            this.buttonAdd.Location = new System.Drawing.Point(24, 392);
            this.buttonAdd.Name = "buttonAdd";
            this.buttonAdd.TabIndex = 2;
            this.buttonAdd.Text = "Add";
            this.buttonAdd.Click += new System.EventHandler(this.buttonAdd_Click);
            // 
            // buttonRemove
            // 
            this.buttonRemove.Location = new System.Drawing.Point(120, 392);
            this.buttonRemove.Name = "buttonRemove";
            this.buttonRemove.TabIndex = 3;
            this.buttonRemove.Text = "Remove";
            this.buttonRemove.Click += new System.EventHandler(this.buttonRemove_Click);
            // 
            // buttonAddJoin
            // 
            this.buttonAddJoin.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.buttonAddJoin.Image = ((System.Drawing.Image)(resources.GetObject("buttonAddJoin.Image")));
            this.buttonAddJoin.ImageIndex = 1;
            this.buttonAddJoin.ImageList = this.imageList1;
            this.buttonAddJoin.Location = new System.Drawing.Point(644, 176);
            this.buttonAddJoin.Name = "buttonAddJoin";
            this.buttonAddJoin.Size = new System.Drawing.Size(24, 24);
            this.buttonAddJoin.TabIndex = 10;
            this.toolTip.SetToolTip(this.buttonAddJoin, "Add join");
            this.buttonAddJoin.Click += new System.EventHandler(this.buttonAddJoin_Click);
            // 
            // imageList1
            // 
            this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
            this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Magenta;
            // 
            // buttonEditJoin
            // 
            this.buttonEditJoin.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.buttonEditJoin.Image = ((System.Drawing.Image)(resources.GetObject("buttonEditJoin.Image")));
            this.buttonEditJoin.ImageIndex = 0;
            this.buttonEditJoin.ImageList = this.imageList1;
            this.buttonEditJoin.Location = new System.Drawing.Point(644, 200);
            this.buttonEditJoin.Name = "buttonEditJoin";
            this.buttonEditJoin.Size = new System.Drawing.Size(24, 24);
            this.buttonEditJoin.TabIndex = 11;
            this.toolTip.SetToolTip(this.buttonEditJoin, "Edit selected join");
            this.buttonEditJoin.Click += new System.EventHandler(this.buttonEditJoin_Click);
            // 
            // buttonRemoveJoin
            // 
            this.buttonRemoveJoin.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.buttonRemoveJoin.Image = ((System.Drawing.Image)(resources.GetObject("buttonRemoveJoin.Image")));
            this.buttonRemoveJoin.ImageIndex = 2;
            this.buttonRemoveJoin.ImageList = this.imageList1;
            this.buttonRemoveJoin.Location = new System.Drawing.Point(644, 224);
            this.buttonRemoveJoin.Name = "buttonRemoveJoin";
            this.buttonRemoveJoin.Size = new System.Drawing.Size(24, 24);
            this.buttonRemoveJoin.TabIndex = 12;
            this.toolTip.SetToolTip(this.buttonRemoveJoin, "Remove selected join");
            this.buttonRemoveJoin.Click += new System.EventHandler(this.buttonRemoveJoin_Click);
            // 
            // label8
            // 
            this.label8.Location = new System.Drawing.Point(264, 288);
            this.label8.Name = "label8";
            this.label8.TabIndex = 24;
            this.label8.Text = "Update rule:";
            // 
            // comboUpdateRule
            // 
            this.comboUpdateRule.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboUpdateRule.Items.AddRange(new object[] {
            "Cascade",
            "None",
            "Set default value",
            "Set null"});
            this.comboUpdateRule.Location = new System.Drawing.Point(264, 304);
            this.comboUpdateRule.Name = "comboUpdateRule";
            this.comboUpdateRule.Size = new System.Drawing.Size(136, 21);
            this.comboUpdateRule.TabIndex = 13;
            this.comboUpdateRule.SelectedIndexChanged += new System.EventHandler(this.comboUpdateRule_SelectedIndexChanged);
            // 
            // label9
            // 
            this.label9.Location = new System.Drawing.Point(408, 288);
            this.label9.Name = "label9";
            this.label9.TabIndex = 26;
            this.label9.Text = "Delete rule:";
            // 
            // comboDeleteRule
            // 
            this.comboDeleteRule.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboDeleteRule.Items.AddRange(new object[] {
            "Cascade",
            "None",
            "Set default value",
            "Set null"});
            this.comboDeleteRule.Location = new System.Drawing.Point(408, 304);
            this.comboDeleteRule.Name = "comboDeleteRule";
            this.comboDeleteRule.Size = new System.Drawing.Size(136, 21);
            this.comboDeleteRule.TabIndex = 14;
            this.comboDeleteRule.SelectedIndexChanged += new System.EventHandler(this.comboDeleteRule_SelectedIndexChanged);
            // 
            // buttonUp
            // 
            this.buttonUp.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.buttonUp.Image = ((System.Drawing.Image)(resources.GetObject("buttonUp.Image")));
            this.buttonUp.ImageIndex = 3;
            this.buttonUp.ImageList = this.imageList1;
            this.buttonUp.Location = new System.Drawing.Point(224, 24);
            this.buttonUp.Name = "buttonUp";
            this.buttonUp.Size = new System.Drawing.Size(24, 24);
            this.buttonUp.TabIndex = 30;
            this.toolTip.SetToolTip(this.buttonUp, "Move up");
            this.buttonUp.Click += new System.EventHandler(this.buttonUp_Click);
            // 
            // buttonDown
            // 
            this.buttonDown.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.buttonDown.Image = ((System.Drawing.Image)(resources.GetObject("buttonDown.Image")));
            this.buttonDown.ImageIndex = 4;
            this.buttonDown.ImageList = this.imageList1;
            this.buttonDown.Location = new System.Drawing.Point(224, 48);
            this.buttonDown.Name = "buttonDown";
            this.buttonDown.Size = new System.Drawing.Size(24, 24);
            this.buttonDown.TabIndex = 31;
            this.toolTip.SetToolTip(this.buttonDown, "Move down");
            this.buttonDown.Click += new System.EventHandler(this.buttonDown_Click);
            // 
            // textBoxName
            // 
            this.textBoxName.Location = new System.Drawing.Point(368, 30);
            this.textBoxName.Name = "textBoxName";
            this.textBoxName.Size = new System.Drawing.Size(192, 20);
            this.textBoxName.TabIndex = 4;
            this.textBoxName.Text = "";
            this.textBoxName.Validating += new System.ComponentModel.CancelEventHandler(this.textBoxName_Validating);
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(320, 32);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(48, 16);
            this.label2.TabIndex = 29;
            this.label2.Text = "Name:";
            // 
            // RelationDesignerForm
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(674, 431);
            this.Controls.Add(this.buttonDown);
            this.Controls.Add(this.buttonUp);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.textBoxName);
            this.Controls.Add(this.comboDeleteRule);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.comboUpdateRule);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.buttonRemoveJoin);
            this.Controls.Add(this.buttonEditJoin);
            this.Controls.Add(this.buttonAddJoin);
            this.Controls.Add(this.buttonRemove);
            this.Controls.Add(this.buttonAdd);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.checkMD);
            this.Controls.Add(this.checkRefInt);
            this.Controls.Add(this.listJoins);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.comboChildTable);
            this.Controls.Add(this.comboParentTable);
            this.Controls.Add(this.labelChildTable);
            this.Controls.Add(this.labelParentTable);
            this.Controls.Add(this.comboChild);
            this.Controls.Add(this.comboParent);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.listRelations);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RelationDesignerForm";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Relations";			
			this.ResumeLayout(false);
		}
		#endregion
				
		#region Methods

		/// <summary>
		/// Fills the parent and child combos with table names from ExpressTables, skipping entries
		/// that are not SeltaTiaTable, then imports schema for the underlying database objects. A
		/// composite table adds the names of all its views; for example, one with two views adds
		/// two names. A plain table adds only its DbTableName. SchemaHelper.ImportSchema then
		/// updates the connection from the opened importer.
		/// </summary>
		private void LoadSchema()
		{
			int num;
			SeltaTiaTable expTable;

			for(num = 0; num < _expressConn.ExpressTables.Count; num++)
			{
				expTable = _expressConn.ExpressTables[num] as SeltaTiaTable;

				if(expTable != null)
				{
					this.comboParent.Items.Add(expTable.TableName);
					this.comboChild.Items.Add(expTable.TableName);
				}
			}	

			SchemaImporter importer = new SchemaImporter(_expressConn.Schema, _expressConn.ConnectionType); 
			importer.IncludeTables = true;

			System.Collections.ArrayList views = new System.Collections.ArrayList();
			// Walks ExpressTablesArray, not ExpressTables, and casts without a null check, so each
			// entry is used as a SeltaTiaTable.
			for (int i = 0; i < _expressConn.ExpressTablesArray.Count; i++)
			{
				SeltaTiaTable expTableLocal = _expressConn.ExpressTablesArray[i] as SeltaTiaTable;

				if (expTableLocal.IsCompositeTable) 
				{
					C1.Data.SchemaObjects.CompositeTable cTable = (expTableLocal.SchemaDefinition.Tables[expTableLocal.SchemaTableName] as C1.Data.SchemaObjects.CompositeTable);

					for (int j = 0; j < cTable.CompositeTableDef.TableViews.Count; j++) 
					{
						views.Add(cTable.CompositeTableDef.TableViews[j].Name);
					}
				} 
				else 
				{
					views.Add(expTableLocal.DbTableName);
				}
			}
			importer.Open(_expressConn.ConnectionString, false, views);
			   
			SchemaHelper.ImportSchema(_expressConn, importer);
		}

		/// <summary>
		/// Rebuilds every editor from _relation and is the common refresh step after any change.
		/// With no relation, it disables and clears the editors. Otherwise it reloads the schema
		/// objects, selects the parent and child names, and fills the view combos only for
		/// composite tables. It also lists the joins and sets the button states. Because it starts
		/// by clearing _loaded, the control writes made here do not loop back through the handlers.
		/// </summary>
		private void LoadData()
		{
			_loaded = false;

			bool selected = _relation != null;
			this.comboParent.Enabled = selected;
			this.comboChild.Enabled = selected;
			this.comboParentTable.Enabled = selected;
			this.comboChildTable.Enabled = selected;
			this.checkMD.Enabled = selected;
			this.checkRefInt.Enabled = selected;
			this.comboUpdateRule.Enabled = selected;
			this.comboDeleteRule.Enabled = selected;
			this.textBoxName.Enabled = selected;
			this.buttonRemove.Enabled = selected;

			if(_relation == null)
			{
				this.buttonAddJoin.Enabled = false;
				this.buttonRemoveJoin.Enabled = false;
				this.buttonEditJoin.Enabled = false;

				this.textBoxName.Text = "";
				this.comboParent.SelectedIndex = -1;
				this.comboChild.SelectedIndex = -1;
				this.comboParentTable.Items.Clear();
				this.comboChildTable.Items.Clear();
				this.listJoins.Items.Clear();
				this.checkMD.Checked = false;
				this.checkRefInt.Checked = false;

				this.buttonUp.Enabled = false;
				this.buttonDown.Enabled = false;
			}
			else
			{
				// Up is enabled only when the selected item is not first, and Down only when it is
				// not last. In a list of 3, index 0 gives Up off and Down on.
				this.buttonUp.Enabled = (this.listRelations.SelectedItems.Count > 0) ? this.listRelations.SelectedItems[0].Index > 0 : false;
				this.buttonDown.Enabled = (this.listRelations.SelectedItems.Count > 0) ? this.listRelations.SelectedItems[0].Index < this.listRelations.Items.Count - 1 : false;

				_relation.LoadSchemaObjects();

				// A missing table maps to "", which IndexOf does not find, so the combo is left
				// with no selection (-1).
				this.comboParent.SelectedIndex = this.comboParent.Items.IndexOf(((_relation.ParentTable != null) ? _relation.ParentTable.TableName : "" ));
				this.comboChild.SelectedIndex = this.comboChild.Items.IndexOf(((_relation.ChildTable != null) ? _relation.ChildTable.TableName : "" ));

				this.comboParentTable.Enabled = ((_relation.ParentTable != null) ? _relation.ParentTable.IsCompositeTable : false);
				this.labelParentTable.Enabled = this.comboParentTable.Enabled;
				if(this.comboParentTable.Enabled)
				{
					this.LoadParentCT();
					this.comboParentTable.SelectedIndex = this.comboParentTable.Items.IndexOf(_relation.MainParentTableName);
				}
				else
				{
					this.comboParentTable.SelectedIndex = -1;
				}

				this.comboChildTable.Enabled = ((_relation.ChildTable != null) ? _relation.ChildTable.IsCompositeTable : false);
				this.labelChildTable.Enabled = this.comboChildTable.Enabled;
				if(this.comboChildTable.Enabled)
				{
					this.LoadChildCT();
					this.comboChildTable.SelectedIndex = this.comboChildTable.Items.IndexOf(_relation.MainChildTableName);
				}
				else
				{
					this.comboChildTable.SelectedIndex = -1;
				}

				// Each join is shown as "Parent.field = Child.field", with join i in the list at
				// index i, which the edit and remove handlers rely on.
				this.listJoins.Items.Clear();
				for(int i = 0; i < _relation.Joins.Count; i++)
				{
					this.listJoins.Items.Add(_relation.ParentTableName + "." + _relation.Joins[i].ParentFieldName + " = " + _relation.ChildTableName + "." + _relation.Joins[i].ChildFieldName);
				}

				// Adding a join needs both tables chosen and, for each composite table, a chosen
				// view, because CreateAddJoinForm reads its fields from that view.
				this.buttonAddJoin.Enabled = (this.comboParent.SelectedIndex != -1) && ((this.comboParentTable.Enabled ? (this.comboParentTable.SelectedIndex > -1) : true) && (this.comboChild.SelectedIndex!= -1) && (this.comboChildTable.Enabled ? this.comboChildTable.SelectedIndex > -1 : true)) ? true : false;
				if ( this.listJoins.Items.Count > 0 )
				{
					// A fresh load always selects the first join, so callers that need another
					// selection must set it again after LoadData.
					this.listJoins.SelectedIndex = 0;
				}
				this.buttonEditJoin.Enabled = this.listJoins.SelectedIndex > -1;
				this.buttonRemoveJoin.Enabled = this.listJoins.SelectedIndex > -1;

				this.checkMD.Checked = _relation.MasterDetail;
				this.checkRefInt.Checked = _relation.EnforceConstraints;

				// The enum value is used directly as the combo index, so the four items must stay
				// in the same order as ReferentialIntegrityRuleEnum's values.
				this.comboUpdateRule.SelectedIndex = (int)_relation.UpdateRule;
				this.comboDeleteRule.SelectedIndex = (int)_relation.DeleteRule;

				this.textBoxName.Text = _relation.SchemaRelationName;

				// Keeps the list caption in step with the schema name, which may change after
				// LoadSchemaObjects.
				if ( this.listRelations.SelectedItems.Count == 1 )
				{				
					this.listRelations.SelectedItems[0].Text = _relation.SchemaRelationName;
				}
			}
			
			_loaded = true;
		}

		/// <summary>
		/// Builds the join dialog with the parent fields in comboParentFields and the child fields in
		/// comboChildFields. Returns null when either table is unset or its field source cannot be
		/// found, so callers must check for null before showing it. jIndex -1 means a new join;
		/// otherwise the fields of that join are preselected.
		/// </summary>
		AddJoinForm CreateAddJoinForm(int jIndex)
		{
			AddJoinForm f = new AddJoinForm();

			if(_relation.ParentTable != null)
			{
				Table t = null;

				if(_relation.ParentTable.IsCompositeTable)
				{
					CompositeTable ct = (_relation.ParentTable.SchemaDefinition.Tables[_relation.ParentTable.SchemaTableName] as CompositeTable);

					TableView tView = ct.CompositeTableDef.TableViews[_relation.MainParentTableName];
					if ( tView != null ) 
					{
						t = tView.Table;
					}
				}
				else
				{
					t = _relation.ParentTable.SchemaDefinition.Tables[_relation.ParentTable.SchemaTableName];
				}

				if ( t == null ) 
				{
					return null;
				}

				for(int i = 0; i < t.Fields.Count; i++)
				{					
					f.comboParentFields.Items.Add(t.Fields[i].Name);
				}
			}
			else
			{
				return null;
			}

			if(_relation.ChildTable != null)
			{
				Table t = null;

				if(_relation.ChildTable.IsCompositeTable)
				{
					CompositeTable ct = (_relation.ChildTable.SchemaDefinition.Tables[_relation.ChildTable.SchemaTableName] as CompositeTable);

					TableView tView = ct.CompositeTableDef.TableViews[_relation.MainChildTableName];
					if ( tView != null ) 
					{
						t = tView.Table;
					}
				}
				else
				{
					t = _relation.ChildTable.SchemaDefinition.Tables[_relation.ChildTable.SchemaTableName];
				}

				if ( t == null )
				{
					return null;
				}

				for(int i = 0; i < t.Fields.Count; i++)
				{					
					f.comboChildFields.Items.Add(t.Fields[i].Name);
				}
			}
			else
			{
				return null;
			}

			// Preselects the edited join's fields. A field name not found in the table leaves that
			// combo unselected (-1).
			if(jIndex > -1)
			{
				f.comboParentFields.SelectedIndex = f.comboParentFields.Items.IndexOf(_relation.Joins[jIndex].ParentFieldName);
				f.comboChildFields.SelectedIndex = f.comboChildFields.Items.IndexOf(_relation.Joins[jIndex].ChildFieldName);
			}	

			return f;
		}

		/// <summary>
		/// Lists the view names of the parent composite table in comboParentTable. For a plain or
		/// unset parent table it leaves the combo empty.
		/// </summary>
		void LoadParentCT()
		{
			if(_relation == null) return;

			comboParentTable.Items.Clear();			

			CompositeTable ct = null;
			if((_relation.ParentTable != null)&&(_relation.ParentTable.IsCompositeTable))
			{
				ct = (_relation.ParentTable.SchemaDefinition.Tables[_relation.ParentTable.SchemaTableName] as CompositeTable);
			}

			if(ct == null) return;

			for ( int i = 0; i < ct.CompositeTableDef.TableViews.Count; i++ )
			{
				comboParentTable.Items.Add(ct.CompositeTableDef.TableViews[i].Name); 
			}
		}

		/// <summary>
		/// Lists the view names of the child composite table in comboChildTable, mirroring
		/// LoadParentCT.
		/// </summary>
		void LoadChildCT()
		{
			if(_relation == null) return;
			
			comboChildTable.Items.Clear();

			CompositeTable ct = null;
			if((_relation.ChildTable != null)&&(_relation.ChildTable.IsCompositeTable))
			{
				ct = (_relation.ChildTable.SchemaDefinition.Tables[_relation.ChildTable.SchemaTableName] as CompositeTable);
			}

			if(ct == null) return;

			for ( int i = 0; i < ct.CompositeTableDef.TableViews.Count; i++ )
			{
				comboChildTable.Items.Add(ct.CompositeTableDef.TableViews[i].Name); 
			}
		}

		void ShowMessage(string message)
		{
			MessageBox.Show(message, M.mConnectionName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}

		/// <summary>
		/// Checks every relation on the connection, not just the selected one, and stops at the
		/// first failure. It reports that failure by name in a warning box. The rules are: both
		/// tables set, a view chosen for each composite table, and at least one join.
		/// </summary>
		bool Validate()
		{
			for(int i = 0; i < _expressConn.Relations.Count; i++)
			{
				SeltaTiaRelation rxpr = _expressConn.Relations[i];

				// 1) parent and child table should be specified
				if(rxpr.ParentTable == null || rxpr.ChildTable == null)
				{
					this.ShowMessage(string.Format(M.mSelParAndChildTable, rxpr.SchemaRelationName));
					return false;
				}

				// 2) parent table name should be specified if it's composite table
				if((rxpr.ParentTable != null)&&(rxpr.ParentTable.IsCompositeTable)&&(rxpr.MainParentTableName == ""))
				{
					this.ShowMessage(string.Format(M.mSelCTInRelation, rxpr.SchemaRelationName));
					return false;
				}

				// 3) child table name should be specified if it's composite table
				if((rxpr.ChildTable != null)&&(rxpr.ChildTable.IsCompositeTable)&&(rxpr.MainChildTableName == ""))
				{
					this.ShowMessage(string.Format(M.mSelCTInRelation, rxpr.SchemaRelationName));
					return false;
				}

				// 4) relation should have a join
				if(rxpr.Joins.Count == 0)
				{
					this.ShowMessage(string.Format(M.mNoJoinInRelation, rxpr.SchemaRelationName));
					return false;
				}				
			}

			return true;	
		}

		#endregion

		#region Handlers

		/// <summary>
		/// Creates a relation on the connection and adds a list item that carries it in Tag.
		/// Selecting that item runs listRelations_SelectedIndexChanged, which loads it into the
		/// editors.
		/// </summary>
		private void buttonAdd_Click(object sender, System.EventArgs e)
		{
			_relation = new SeltaTiaRelation(_expressConn);
			ListViewItem lItem = listRelations.Items.Add(_relation.ToString());
			lItem.Tag = _relation;
			lItem.Selected = true;
		}	

		/// <summary>
		/// Looks up the chosen name among the connection's tables and makes that table the parent.
		/// If no name matches, ParentTable is left unchanged. LoadData then refreshes the view
		/// combo and join button for the new table.
		/// </summary>
		private void comboParent_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if(!_loaded) return;

			for(int i = 0; i < _expressConn.ExpressTablesArray.Count; i++)
			{
				SeltaTiaTable exTable = _expressConn.ExpressTablesArray[i] as SeltaTiaTable;

				if(exTable != null && exTable.TableName == comboParent.SelectedItem.ToString())
				{
					_relation.ParentTable = exTable;
					break;
				}
			}
			LoadData();
		}	

		private void comboChild_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if(!_loaded) return;

			for(int i = 0; i < _expressConn.ExpressTablesArray.Count; i++)
			{				
				SeltaTiaTable exTable = _expressConn.ExpressTablesArray[i] as SeltaTiaTable;

				if(exTable.TableName == comboChild.SelectedItem.ToString())
				{
					_relation.ChildTable = exTable;
					break;
				}
			}
			LoadData();
		}	

		/// <summary>
		/// The only place the selection moves _relation to another relation; the relation object
		/// comes from the item's Tag.
		/// </summary>
		private void listRelations_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if(this.listRelations.SelectedItems.Count == 0)
				_relation = null;
			else
				_relation = this.listRelations.SelectedItems[0].Tag as SeltaTiaRelation;

			LoadData();
		}

		/// <summary>
		/// Records which view of the composite parent table supplies the join fields.
		/// </summary>
		private void comboParentTable_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if(!_loaded) return;

			_relation.MainParentTableName = comboParentTable.SelectedItem.ToString();
			LoadData();
		}

		private void comboChildTable_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if(!_loaded) return;

			_relation.MainChildTableName = comboChildTable.SelectedItem.ToString();
			LoadData();
		}
	
		/// <summary>
		/// Opens the join dialog for a new join. Nothing is added if either table or its field
		/// source is missing (f is null) or the user cancels. Forms shown with ShowDialog are not
		/// disposed on close, so f is disposed here.
		/// </summary>
		private void buttonAddJoin_Click(object sender, System.EventArgs e)
		{
			if(_relation == null) return;

			AddJoinForm f = CreateAddJoinForm(-1);

			if(f != null && f.ShowDialog() == DialogResult.OK)
			{
				_relation.Joins.Add(f.comboParentFields.SelectedItem.ToString(), f.comboChildFields.SelectedItem.ToString());
				LoadData();
			}
			if(f != null) f.Dispose();
		}

		/// <summary>
		/// Removes the same index from the connection's Relations and from the list. This relies on
		/// both keeping the same order, which the up/down handlers preserve by swapping both.
		/// Selecting the new first item reloads the editors through the selection handler. When the
		/// list becomes empty, nothing is selected, so LoadData is called directly.
		/// </summary>
		private void buttonRemove_Click(object sender, System.EventArgs e)
		{
			if(listRelations.SelectedItems.Count == 0) return;

			int index = _expressConn.Relations.IndexOf(_relation);
			if(index > -1)
			{
				_expressConn.Relations.RemoveAt(index);
				listRelations.Items.RemoveAt(index);
				if(listRelations.Items.Count > 0)
				{
					listRelations.Items[0].Selected = true;
				}
				else
				{
					_relation = null;
					LoadData();
				}
			}
		}


		private void checkRefInt_CheckedChanged(object sender, System.EventArgs e)
		{
			if(!_loaded) return;

			_relation.EnforceConstraints = checkRefInt.Checked;
			LoadData();
		}

		/// <summary>
		/// jIndex is kept because LoadData selects the first join; restoring it keeps the edited
		/// join selected.
		/// </summary>
		private void buttonEditJoin_Click(object sender, System.EventArgs e)
		{
			int jIndex = listJoins.SelectedIndex;
			if(jIndex == -1) return;

			AddJoinForm f = CreateAddJoinForm(listJoins.SelectedIndex);

			if (f != null && f.ShowDialog() == DialogResult.OK)
			{
				_relation.Joins[listJoins.SelectedIndex].ParentFieldName = f.comboParentFields.SelectedItem.ToString();
				_relation.Joins[listJoins.SelectedIndex].ChildFieldName = f.comboChildFields.SelectedItem.ToString();

				LoadData();
				listJoins.SelectedIndex = jIndex;
			}
			if(f != null) f.Dispose();
		}

		/// <summary>
		/// Removes the join at the list's selected index, which matches its position in
		/// _relation.Joins because LoadData lists them in order.
		/// </summary>
		private void buttonRemoveJoin_Click(object sender, System.EventArgs e)
		{
			if(listJoins.SelectedItem == null) return;
			_relation.Joins.RemoveAt(listJoins.SelectedIndex);
			LoadData();
		}	

		private void checkMD_CheckedChanged(object sender, System.EventArgs e)
		{
			if(!_loaded || _relation == null) return;

			_relation.MasterDetail = checkMD.Checked;
			LoadData();
		}

		/// <summary>
		/// Unlike the other editors, the rule combos store their value without calling LoadData,
		/// since no other control depends on it.
		/// </summary>
		private void comboDeleteRule_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if(!_loaded || _relation == null) return;

			_relation.DeleteRule = (ReferentialIntegrityRuleEnum)comboDeleteRule.SelectedIndex;
		}

		private void comboUpdateRule_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if(!_loaded || _relation == null) return;

			_relation.UpdateRule = (ReferentialIntegrityRuleEnum)comboUpdateRule.SelectedIndex;
		}

		/// <summary>
		/// The OK button's DialogResult would close the dialog; resetting it to None keeps the
		/// dialog open when validation fails.
		/// </summary>
		private void buttonOK_Click(object sender, System.EventArgs e)
		{
			if(!this.Validate())
				this.DialogResult = DialogResult.None;		
		}

		/// <summary>
		/// Reuses the Edit button's handler; that handler ignores its sender and event arguments,
		/// so passing null is fine.
		/// </summary>
		private void listJoins_DoubleClick(object sender, System.EventArgs e)
		{
			if(this.listJoins.SelectedIndex > -1)
				this.buttonEditJoin_Click(null, null);
		}

		/// <summary>
		/// Commits the name when focus leaves the box rather than on every keystroke, and updates
		/// the list caption to match.
		/// </summary>
		private void textBoxName_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if(!_loaded || _relation == null) return;

			_relation.SchemaRelationName = this.textBoxName.Text;

			if ( this.listRelations.SelectedItems.Count == 1 )
			{				
				this.listRelations.SelectedItems[0].Text = _relation.SchemaRelationName;
			}
		}

		/// <summary>
		/// Swaps the relation with the one above it in both the model and the list. For index 2, a
		/// copy of item 2 is inserted at 1, which pushes the original to 3. The copy takes Tag and
		/// ImageIndex from 3, and item 3 is then removed. Selecting the copy reloads the editors.
		/// </summary>
		private void buttonUp_Click(object sender, System.EventArgs e)
		{
			if(this.listRelations.SelectedItems.Count == 0) return;

			int index = this.listRelations.SelectedIndices[0];
			if(index == 0) return;

			_expressConn.Relations.SwapRelations(index, index - 1);
			ListViewItem lItem = this.listRelations.Items.Insert(index - 1, this.listRelations.Items[index].Text);
			lItem.Tag =  this.listRelations.Items[index + 1].Tag;
			lItem.ImageIndex = this.listRelations.Items[index + 1].ImageIndex;
			this.listRelations.Items.RemoveAt(index + 1);
			lItem.Selected = true;
		}

		/// <summary>
		/// Mirror of buttonUp_Click. For index 2, a copy of item 3 is inserted at 2, so the
		/// selected item moves to 3 and the copy's source moves to 4. The copy takes Tag and
		/// ImageIndex from 4, and item 4 is then removed. Item 3, the originally selected relation,
		/// is then selected.
		/// </summary>
		private void buttonDown_Click(object sender, System.EventArgs e)
		{
			if(this.listRelations.SelectedItems.Count == 0 || this.listRelations.SelectedIndices[0] == this.listRelations.Items.Count -1) return;

			int index = this.listRelations.SelectedIndices[0];

			_expressConn.Relations.SwapRelations(index, index + 1);
			ListViewItem lItem = this.listRelations.Items.Insert(index, this.listRelations.Items[index + 1].Text);
			lItem.Tag =  this.listRelations.Items[index + 2].Tag;
			lItem.ImageIndex = this.listRelations.Items[index + 2].ImageIndex;
			this.listRelations.Items.RemoveAt(index + 2);
			this.listRelations.Items[index + 1].Selected = true;
		}

		/// <summary>
		/// Delete in the menu follows the Remove button, which LoadData enables only while a
		/// relation is selected. Add stays enabled.
		/// </summary>
		private void contextMenu_Popup(object sender, System.EventArgs e)
		{
			this.menuItemDelete.Enabled = this.buttonRemove.Enabled;
		}

		#endregion
    
		#region Public

		/// <summary>
		/// Setting the connection drives the whole dialog setup: it imports the schema, lists each
		/// relation by its schema name with the relation in Tag, and chooses the first one.
		/// </summary>
		internal SeltaTiaConnection ExpConnection
		{
			get
			{
				return this._expressConn;
			}
			set
			{
				_loaded = false;

				_expressConn = value;				

				LoadSchema();

				this.listRelations.Items.Clear();

				for(int i = 0; i < value.Relations.Count; i++)
				{
					SeltaTiaRelation r = value.Relations[i];
					// Clears the flag on every relation when the dialog opens.
					r.SchemaRefeshed = false;

					ListViewItem lItem = this.listRelations.Items.Add(r.SchemaRelationName);
					lItem.Tag = value.Relations[i];
				}

				// With items present, selecting the first goes through
				// listRelations_SelectedIndexChanged, which calls LoadData. With none, no
				// selection occurs, so LoadData runs here to disable the editors.
				if(this.listRelations.Items.Count > 0)
				{
					_relation = this.listRelations.Items[0].Tag as SeltaTiaRelation;
					this.listRelations.Items[0].Selected = true;
				}
				else
				{
					_relation = null;
					LoadData();
				}

				_loaded = true;
			}
		}
		#endregion
	}
}
