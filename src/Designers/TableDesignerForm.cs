/*
 * Edits a composite table as a tree of table views: each node's Tag holds a TableView, and each
 * edge stands for a view relation that wraps a schema SimpleRelation with its join list. The Table
 * property must be set before the form is shown, because its setter fills the tree and every
 * handler reads kTable.CompositeTableDef directly. ShowDesignerDialog sets it, imports the
 * database schema first, and shows the form modally. The handlers change TableViews, ViewRelations
 * and joins in place, and OK runs Validate before the dialog may close. A node's icon index
 * records the relation direction, and GetCurrentRelation reads it back to decide whether parent
 * and child fields are shown swapped.
 */
namespace C1.Data.Express.Designers
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;

	public class TableDesignerForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ContextMenu treeViewMenu;
		private System.Windows.Forms.MenuItem menuAddView;
		private System.Windows.Forms.MenuItem menuAddChildView1toM;
		private System.Windows.Forms.MenuItem menuAddChildViewMto1;
		private System.Windows.Forms.TreeView treeTables;
		private System.Windows.Forms.ListBox listJoins;
		private System.Windows.Forms.ImageList imageList1;
		private System.Windows.Forms.Button buttonAddJoin;
		private System.Windows.Forms.Button buttonRemoveJoin;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.MenuItem menuDeleteTable;
		private System.Windows.Forms.CheckBox checkReadOnly;
		private System.Windows.Forms.MenuItem menuClear;
		private System.Windows.Forms.ImageList imageList2;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.Button buttonEditJoin;
		private System.Windows.Forms.Button buttonAddView;
		private System.Windows.Forms.Button buttonDeleteView;
		private System.Windows.Forms.Button buttonAllowUpdate;
		private System.Windows.Forms.CheckBox checkRefInt;
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Cleared while treeTables_AfterSelect loads the check boxes, so that their CheckedChanged
		/// handlers do not write the loaded values back into the view or relation.
		/// </summary>
		private bool FAllow;

		/// <summary>
		/// The composite table being edited; the tree, the join list and the menus are all built
		/// from its CompositeTableDef and its Schema.
		/// </summary>
		private C1.Data.SchemaObjects.CompositeTable kTable = null;
		/// <summary>
		/// Read by buttonOK_Click to decide whether the schema object is updated on OK.
		/// </summary>
		private SeltaTiaTable kETable = null;
		private SchemaImporter kImporter = null;

		public TableDesignerForm()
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
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(TableDesignerForm));
			this.buttonCancel = new System.Windows.Forms.Button();
			this.buttonOK = new System.Windows.Forms.Button();
			this.treeTables = new System.Windows.Forms.TreeView();
			this.treeViewMenu = new System.Windows.Forms.ContextMenu();
			this.menuAddView = new System.Windows.Forms.MenuItem();
			this.menuAddChildView1toM = new System.Windows.Forms.MenuItem();
			this.menuAddChildViewMto1 = new System.Windows.Forms.MenuItem();
			this.menuDeleteTable = new System.Windows.Forms.MenuItem();
			this.menuClear = new System.Windows.Forms.MenuItem();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.listJoins = new System.Windows.Forms.ListBox();
			this.label1 = new System.Windows.Forms.Label();
			this.buttonAddJoin = new System.Windows.Forms.Button();
			this.imageList2 = new System.Windows.Forms.ImageList(this.components);
			this.buttonRemoveJoin = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.checkReadOnly = new System.Windows.Forms.CheckBox();
			this.buttonEditJoin = new System.Windows.Forms.Button();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.buttonAddView = new System.Windows.Forms.Button();
			this.buttonDeleteView = new System.Windows.Forms.Button();
			this.buttonAllowUpdate = new System.Windows.Forms.Button();
			this.checkRefInt = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(360, 360);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.TabIndex = 11;
			this.buttonCancel.Text = "Cancel";
			// 
			// buttonOK
			// 
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.Location = new System.Drawing.Point(280, 360);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.TabIndex = 10;
			this.buttonOK.Text = "OK";
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// treeTables
			// 
			this.treeTables.ContextMenu = this.treeViewMenu;
			this.treeTables.HideSelection = false;
			this.treeTables.ImageList = this.imageList1;
			this.treeTables.Location = new System.Drawing.Point(8, 24);
			this.treeTables.Name = "treeTables";
			this.treeTables.ShowLines = false;
			this.treeTables.ShowPlusMinus = false;
			this.treeTables.Size = new System.Drawing.Size(392, 176);
			this.treeTables.TabIndex = 1;
			this.treeTables.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeTables_AfterSelect);
			this.treeTables.BeforeCollapse += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeTables_BeforeCollapse);
			// 
			// treeViewMenu
			// 
			this.treeViewMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						 this.menuAddView,
																						 this.menuAddChildView1toM,
																						 this.menuAddChildViewMto1,
																						 this.menuDeleteTable,
																						 this.menuClear});
			this.treeViewMenu.Popup += new System.EventHandler(this.GenericMenuPopup);
			// 
			// menuAddView
			// 
			this.menuAddView.Index = 0;
			this.menuAddView.Text = "Insert top-level table";
			// 
			// menuAddChildView1toM
			// 
			this.menuAddChildView1toM.Index = 1;
			this.menuAddChildView1toM.Text = "Add child table with one-to-many (1->M) relation";
			// 
			// menuAddChildViewMto1
			// 
			this.menuAddChildViewMto1.Index = 2;
			this.menuAddChildViewMto1.Text = "Add child table with many-to-one (M->1) relation";
			// 
			// menuDeleteTable
			// 
			this.menuDeleteTable.Index = 3;
			this.menuDeleteTable.Shortcut = System.Windows.Forms.Shortcut.Del;
			this.menuDeleteTable.ShowShortcut = false;
			this.menuDeleteTable.Text = "Delete table";
			this.menuDeleteTable.Click += new System.EventHandler(this.menuDeleteTable_Click);
			// 
			// menuClear
			// 
			this.menuClear.Index = 4;
			this.menuClear.Text = "Clear all";
			this.menuClear.Click += new System.EventHandler(this.menuClear_Click);
			// 
			// imageList1
			// 
			this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
			this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Magenta;
			// 
			// listJoins
			// 
			this.listJoins.Location = new System.Drawing.Point(8, 264);
			this.listJoins.Name = "listJoins";
			this.listJoins.Size = new System.Drawing.Size(392, 82);
			this.listJoins.TabIndex = 6;
			this.listJoins.DoubleClick += new System.EventHandler(this.listJoins_DoubleClick);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 248);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(368, 23);
			this.label1.TabIndex = 5;
			this.label1.Text = "Selected table is connected with parent using the following joins:";
			// 
			// buttonAddJoin
			// 
			this.buttonAddJoin.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.buttonAddJoin.Image = ((System.Drawing.Bitmap)(resources.GetObject("buttonAddJoin.Image")));
			this.buttonAddJoin.ImageIndex = 2;
			this.buttonAddJoin.ImageList = this.imageList2;
			this.buttonAddJoin.Location = new System.Drawing.Point(408, 264);
			this.buttonAddJoin.Name = "buttonAddJoin";
			this.buttonAddJoin.Size = new System.Drawing.Size(24, 23);
			this.buttonAddJoin.TabIndex = 7;
			this.buttonAddJoin.Text = "+";
			this.toolTip1.SetToolTip(this.buttonAddJoin, "Add join");
			this.buttonAddJoin.Click += new System.EventHandler(this.buttonAddJoin_Click);
			// 
			// imageList2
			// 
			this.imageList2.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
			this.imageList2.ImageSize = new System.Drawing.Size(16, 16);
			this.imageList2.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList2.ImageStream")));
			this.imageList2.TransparentColor = System.Drawing.Color.Magenta;
			// 
			// buttonRemoveJoin
			// 
			this.buttonRemoveJoin.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.buttonRemoveJoin.Image = ((System.Drawing.Bitmap)(resources.GetObject("buttonRemoveJoin.Image")));
			this.buttonRemoveJoin.ImageIndex = 0;
			this.buttonRemoveJoin.ImageList = this.imageList2;
			this.buttonRemoveJoin.Location = new System.Drawing.Point(408, 313);
			this.buttonRemoveJoin.Name = "buttonRemoveJoin";
			this.buttonRemoveJoin.Size = new System.Drawing.Size(24, 23);
			this.buttonRemoveJoin.TabIndex = 9;
			this.toolTip1.SetToolTip(this.buttonRemoveJoin, "Remove selected join");
			this.buttonRemoveJoin.Click += new System.EventHandler(this.buttonRemoveJoin_Click);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 8);
			this.label2.Name = "label2";
			this.label2.TabIndex = 0;
			this.label2.Text = "Table structure:";
			// 
			// checkReadOnly
			// 
			this.checkReadOnly.Location = new System.Drawing.Point(24, 208);
			this.checkReadOnly.Name = "checkReadOnly";
			this.checkReadOnly.Size = new System.Drawing.Size(168, 24);
			this.checkReadOnly.TabIndex = 4;
			this.checkReadOnly.Text = "Selected table is &read only";
			this.checkReadOnly.CheckedChanged += new System.EventHandler(this.checkReadOnly_CheckedChanged);
			// 
			// buttonEditJoin
			// 
			this.buttonEditJoin.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.buttonEditJoin.Image = ((System.Drawing.Bitmap)(resources.GetObject("buttonEditJoin.Image")));
			this.buttonEditJoin.ImageIndex = 1;
			this.buttonEditJoin.ImageList = this.imageList2;
			this.buttonEditJoin.Location = new System.Drawing.Point(408, 288);
			this.buttonEditJoin.Name = "buttonEditJoin";
			this.buttonEditJoin.Size = new System.Drawing.Size(24, 24);
			this.buttonEditJoin.TabIndex = 8;
			this.toolTip1.SetToolTip(this.buttonEditJoin, "Edit selected join");
			this.buttonEditJoin.Click += new System.EventHandler(this.buttonEditJoin_Click);
			// 
			// buttonAddView
			// 
			this.buttonAddView.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.buttonAddView.Image = ((System.Drawing.Bitmap)(resources.GetObject("buttonAddView.Image")));
			this.buttonAddView.ImageIndex = 3;
			this.buttonAddView.ImageList = this.imageList2;
			this.buttonAddView.Location = new System.Drawing.Point(408, 24);
			this.buttonAddView.Name = "buttonAddView";
			this.buttonAddView.Size = new System.Drawing.Size(24, 24);
			this.buttonAddView.TabIndex = 2;
			this.toolTip1.SetToolTip(this.buttonAddView, "Add table");
			this.buttonAddView.Click += new System.EventHandler(this.buttonAddView_Click);
			// 
			// buttonDeleteView
			// 
			this.buttonDeleteView.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.buttonDeleteView.Image = ((System.Drawing.Bitmap)(resources.GetObject("buttonDeleteView.Image")));
			this.buttonDeleteView.ImageIndex = 0;
			this.buttonDeleteView.ImageList = this.imageList2;
			this.buttonDeleteView.Location = new System.Drawing.Point(408, 50);
			this.buttonDeleteView.Name = "buttonDeleteView";
			this.buttonDeleteView.Size = new System.Drawing.Size(24, 24);
			this.buttonDeleteView.TabIndex = 3;
			this.toolTip1.SetToolTip(this.buttonDeleteView, "Remove selected table");
			this.buttonDeleteView.Click += new System.EventHandler(this.menuDeleteTable_Click);
			// 
			// checkRefInt
			// 
			this.checkRefInt.Location = new System.Drawing.Point(216, 208);
			this.checkRefInt.Name = "checkRefInt";
			this.checkRefInt.Size = new System.Drawing.Size(192, 24);
			this.checkRefInt.TabIndex = 5;
			this.checkRefInt.Text = "En&force constraints for joins";
			this.checkRefInt.CheckedChanged += new System.EventHandler(this.checkRefInt_CheckedChanged);
			// 
			// TableDesignerForm
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(442, 391);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.checkRefInt,
																		  this.buttonDeleteView,
																		  this.buttonAddView,
																		  this.buttonEditJoin,
																		  this.buttonRemoveJoin,
																		  this.buttonAddJoin,
																		  this.listJoins,
																		  this.label1,
																		  this.treeTables,
																		  this.buttonOK,
																		  this.buttonCancel,
																		  this.label2,
																		  this.checkReadOnly});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "TableDesignerForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Composite Table Editor";
			this.Load += new System.EventHandler(this.TableDesignerForm_Load);
			this.ResumeLayout(false);

		}

		/// <summary>
		/// The list is filled in the relation's Joins order, so a list index is also a Joins index;
		/// buttonRemoveJoin_Click and buttonEditJoin_Click depend on this. The list stays empty for
		/// the root node or when nothing is selected.
		/// </summary>
		private void RefreshJoins()
		{
			listJoins.Items.Clear();
			bool needSwap = false;
			C1.Data.SchemaObjects.SimpleRelation rels = GetCurrentRelation(ref needSwap);
			if (rels == null)
				return;
			for (int i = 0; i < rels.Joins.Count; i++)
			{
				listJoins.Items.Add(FormatJoin(rels.Joins[i], needSwap));
			}
		}

		private C1.Data.SchemaObjects.SimpleRelation GetCurrentRelation()
		{
			bool needSwap = false;
			return GetCurrentRelation(ref needSwap);
		}

		/// <summary>
		/// Finds the view relation whose Parent and Child are the selected node's parent view and
		/// view. It returns null for no selection, for the root, or for no match.
		/// </summary>
		private C1.Data.SchemaObjects.SimpleRelation GetCurrentRelation(ref bool needSwap)
		{
			if (treeTables.SelectedNode == null || treeTables.SelectedNode.Parent == null)
				return null;
			C1.Data.SchemaObjects.TableView current = (C1.Data.SchemaObjects.TableView)treeTables.SelectedNode.Tag;
			C1.Data.SchemaObjects.TableView parent = (C1.Data.SchemaObjects.TableView)treeTables.SelectedNode.Parent.Tag;
			// MToOne marks a node whose schema relation runs against the tree, so the tree parent
			// is the relation's child table; callers then swap the field roles.
			needSwap = (treeTables.SelectedNode.ImageIndex == GuiConstants.MToOne);
			for (int i = 0; i < kTable.CompositeTableDef.ViewRelations.Count; i++)
			{
				C1.Data.SchemaObjects.ViewRelation rel = kTable.CompositeTableDef.ViewRelations[i];
				if (rel.Parent == parent && rel.Child == current)
				{
					return ((C1.Data.SchemaObjects.SimpleRelation)rel.Relation);
				}
			}
			return null;
		}

		/// <summary>
		/// Without a swap the join's own ToString is used. With a swap the child field is printed
		/// first and a missing side shows "&lt;?&gt;", so a join with only a parent field P shows
		/// as "&lt;?&gt; = P".
		/// </summary>
		private string FormatJoin(C1.Data.SchemaObjects.JoinCondition join, bool needSwap)
		{
			if (join == null)
				return "";
			if (!needSwap)
				return join.ToString();
			string s = "";
			if (join.ChildField != null)
				s += join.ChildField.ToString();
			else
				s += "<?>";
			s += " = ";
			if (join.ParentField != null)
				s += join.ParentField.ToString();
			else
				s += "<?>";
			return s;
		}

		/// <summary>
		/// Only the first view that is not the child of any view relation becomes the single
		/// top-level node, and its subtree is added recursively. Any other views with no parent
		/// relation are not shown.
		/// </summary>
		private void RefillTree()
		{
			treeTables.Nodes.Clear();
			C1.Data.SchemaObjects.TableView tv = null;
			TreeNode node = null;
			for (int i = 0; i < kTable.CompositeTableDef.TableViews.Count; i++)
			{
				C1.Data.SchemaObjects.TableView item = kTable.CompositeTableDef.TableViews[i];
				bool isRoot = true;
				for (int j = 0; j < kTable.CompositeTableDef.ViewRelations.Count; j++)
				{
					if (kTable.CompositeTableDef.ViewRelations[j].Child == item)
					{
						isRoot = false;
						break;
					}
				}
				if (isRoot)
				{
					tv = item;
					node = treeTables.Nodes.Add(tv.Name);
					node.Tag = tv;
					node.ImageIndex = GuiConstants.OneToMany;
					node.SelectedImageIndex = GuiConstants.OneToMany;
					break;
				}
			}
			if (node != null)
				AddChilds(node);
			// Everything stays expanded, because treeTables_BeforeCollapse cancels every collapse
			// and the plus/minus glyphs are hidden.
			treeTables.ExpandAll();
		}

		/// <summary>
		/// Adds a node for each view relation whose parent is this node's view, then recurses into
		/// it; this assumes the view relations form a tree.
		/// </summary>
		private void AddChilds(TreeNode parent)
		{
			C1.Data.SchemaObjects.TableView tv = (C1.Data.SchemaObjects.TableView)parent.Tag;
			for (int i = 0; i < kTable.CompositeTableDef.ViewRelations.Count; i++)
			{
				C1.Data.SchemaObjects.ViewRelation rel = kTable.CompositeTableDef.ViewRelations[i];
				if (rel.Parent == tv)
				{
					TreeNode node = parent.Nodes.Add(rel.Child.Name);
					node.Tag = rel.Child;
					// If the parent view's table is the schema relation's parent table, the edge
					// is 1->M; otherwise the tree runs against the relation, and the MToOne icon
					// tells GetCurrentRelation to swap.
					if (rel.Parent.Table == rel.Relation.Parent)
					{
						node.ImageIndex = GuiConstants.OneToMany;
					}
					else
					{
						node.ImageIndex = GuiConstants.MToOne;
					}
					node.SelectedImageIndex = node.ImageIndex;
					AddChilds(node);
				}
			}
		}

		private void ShowMsg(string text)
		{
			MessageBox.Show(text, GuiConstants.MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}

		/// <summary>
		/// Stops at the first problem and shows one warning for it. Every view needs a table. Every
		/// view relation needs a relation with at least one join, and each join needs both fields.
		/// The cast assumes every view relation wraps a SimpleRelation.
		/// </summary>
		private bool Validate()
		{
			string msg = "";
			for (int i = 0; i < kTable.CompositeTableDef.TableViews.Count; i++)
			{
				C1.Data.SchemaObjects.TableView tv = kTable.CompositeTableDef.TableViews[i];
				if (tv.Table == null)
				{
					msg = string.Format(GuiConstants.TableViewNotSelected, tv.Name);
					ShowMsg(msg);
					return false;
				}
			}
			for (int i = 0; i < kTable.CompositeTableDef.ViewRelations.Count; i++)
			{
				C1.Data.SchemaObjects.ViewRelation rel = kTable.CompositeTableDef.ViewRelations[i];
				if (rel.Relation == null)
				{
					msg = GuiConstants.RelationNotSelected;
					ShowMsg(msg);
					return false;
				}
				C1.Data.SchemaObjects.SimpleRelation simpleRel = (C1.Data.SchemaObjects.SimpleRelation)rel.Relation;
				if (simpleRel.Joins.Count == 0)
				{
					msg = string.Format(GuiConstants.TableViewNoJoins, rel.Child.Name);
					ShowMsg(msg);
					return false;
				}
				for (int j = 0; j < simpleRel.Joins.Count; j++)
				{
					C1.Data.SchemaObjects.JoinCondition join = simpleRel.Joins[j];
					if (join.ChildField == null || join.ParentField == null)
					{
						msg = string.Format(GuiConstants.TableViewBadJoins, rel.Child.Name);
						ShowMsg(msg);
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Creates a view of the named schema table. When a parent node is given, it also creates a
		/// SimpleRelation and a view relation linking the new view to the parent view. With no
		/// parent, the view becomes a top-level node.
		/// </summary>
		private void AddChildView(TreeNode parent, string tabName, bool oneToMany)
		{
			C1.Data.SchemaObjects.TableView tv = new C1.Data.SchemaObjects.CompositeDefView(kTable.CompositeTableDef, null);
			// Many-to-one children start read-only; a one-to-many child starts editable.
			tv.ReadOnly = !oneToMany;
			tv.Name = C1.Data.SchemaObjects.Schema.GetUniqueName(kTable.CompositeTableDef.TableViews, tabName + "_", tabName);
			tv.Table = (C1.Data.SchemaObjects.Table)kTable.Schema.Tables[tabName];
			TreeNode node = new TreeNode(tv.Name);
			node.Tag = tv;
			if (parent != null)
			{
				C1.Data.SchemaObjects.SimpleRelation rel = new C1.Data.SchemaObjects.SimpleRelation(kTable.Schema);
				rel.Name = C1.Data.SchemaObjects.Schema.GetUniqueName(kTable.Schema.Relations, GuiConstants.RelPrefix + "_", GuiConstants.RelPrefix, null);
				// For 1->M the parent view's table is the relation parent. For M->1 the new table
				// is the relation parent, which is the case AddChilds later detects and marks
				// MToOne.
				if (oneToMany)
				{
					rel.Parent = ((C1.Data.SchemaObjects.TableView)parent.Tag).Table;
					rel.Child = tv.Table;
				}
				else
				{
					rel.Child = ((C1.Data.SchemaObjects.TableView)parent.Tag).Table;
					rel.Parent = tv.Table;
				}
				rel.Overridable = true;
				C1.Data.SchemaObjects.ViewRelation viewRel = new C1.Data.SchemaObjects.CompositeDefRelation(kTable.CompositeTableDef, rel);
				viewRel.Parent = (C1.Data.SchemaObjects.TableView)parent.Tag;
				viewRel.Child = tv;
				viewRel.Name = C1.Data.SchemaObjects.Schema.GetUniqueName(kTable.CompositeTableDef.ViewRelations, GuiConstants.ViewRelPrefix + "_", GuiConstants.ViewRelPrefix, null);
			}
			node.ImageIndex = oneToMany ? GuiConstants.OneToMany : GuiConstants.MToOne;
			node.SelectedImageIndex = node.ImageIndex;
			if (parent != null)
			{
				parent.Nodes.Add(node);
			}
			else
			{
				treeTables.Nodes.Add(node);
			}
			// Selecting the new node raises AfterSelect, which refreshes the join list and the
			// check boxes for it.
			treeTables.SelectedNode = node;
		}

		/// <summary>
		/// Offers each DbTable in the schema that no view already uses under its database table
		/// name. The check compares view names, so a view that got a suffixed unique name does not
		/// hide its table. Either target may be null, so one call fills only a menu or only a list.
		/// </summary>
		private void FillViewsMenu(MenuItem item, ListBox listBox)
		{
			for (int i = 0; i < kTable.Schema.Tables.Count; i++)
			{
				if (kTable.Schema.Tables[i] is C1.Data.SchemaObjects.DbTable)
				{
					C1.Data.SchemaObjects.DbTable tab = (C1.Data.SchemaObjects.DbTable)kTable.Schema.Tables[i];
					bool Skip = false;
					for (int j = 0; j < kTable.CompositeTableDef.TableViews.Count; j++)
					{
						C1.Data.SchemaObjects.TableView tv = kTable.CompositeTableDef.TableViews[j];
						if (tv.Name == tab.DbTableName)
						{
							Skip = true;
							break;
						}
					}
					if (!Skip)
					{
						if (item != null)
						{
							MenuItem submenu = item.MenuItems.Add(tab.DbTableName);
							submenu.Click += new EventHandler(viewNameMenu_Click);
						}
						if (listBox != null)
						{
							listBox.Items.Add(tab.DbTableName);
						}
					}
				}
			}
		}

		/// <summary>
		/// The direction depends on which submenu holds the clicked item: only M-&gt;1 items give
		/// false. Items under "Insert top-level table" exist only while the tree is empty, so the
		/// selected node is null there and the view becomes top-level.
		/// </summary>
		void viewNameMenu_Click(object sender, System.EventArgs e)
		{
			bool oneToMany = true;
			for (int i = 0; i < menuAddChildViewMto1.MenuItems.Count; i++)
			{
				if (menuAddChildViewMto1.MenuItems[i] == sender)
				{
					oneToMany = false;
					break;
				}
			}
			AddChildView(treeTables.SelectedNode, ((MenuItem)sender).Text, oneToMany);
		}

		/// <summary>
		/// Removes all descendants of the given node, but not the node itself, deepest first. For
		/// each one it drops its view and the view relation linking it to its parent. The loop runs
		/// backwards because node.Remove shifts the later siblings down.
		/// </summary>
		private void DeleteSubTree(TreeNode tree)
		{
			for (int i = tree.Nodes.Count - 1; i >= 0; i--)
			{
				TreeNode node = tree.Nodes[i];
				DeleteSubTree(node);
				C1.Data.SchemaObjects.TableView tv = (C1.Data.SchemaObjects.TableView)node.Tag;
				int oldIndex = kTable.CompositeTableDef.TableViews.IndexOf(tv);
				if (oldIndex > -1)
				{
					kTable.CompositeTableDef.TableViews.RemoveAt(oldIndex);
				}
				RemoveViewRelations(tv);
				node.Remove();
			}
		}

		/// <summary>
		/// Removes the view relation that joins a removed view to its parent, so none is left
		/// naming it.
		/// </summary>
		private void RemoveViewRelations(C1.Data.SchemaObjects.TableView tv)
		{
			// Walks backwards so that RemoveAt does not shift an entry that has not been checked
			// yet.
			for (int i = kTable.CompositeTableDef.ViewRelations.Count - 1; i >= 0; i--)
				if (kTable.CompositeTableDef.ViewRelations[i].Child == tv)
					kTable.CompositeTableDef.ViewRelations.RemoveAt(i);
		}


		//*************************************************
		//*************** control members *****************
		//*************************************************
		
		public SchemaImporter Importer
		{
			get { return kImporter; }
			set { kImporter = value; }
		}
		
		public SeltaTiaTable ExpressTable
		{
			get { return kETable; }
			set { kETable = value; }
		}

		/// <summary>
		/// Edits a copy of the table's composite table, or a new one, over every table of the
		/// database; OK hands it to the table and gives its name back.
		/// </summary>
		public static bool ShowDesignerDialog(SeltaTiaTable table, ref object tableName)
		{
			// The importer opens the table's connection and imports its tables into the schema, so
			// Schema.Tables holds the database tables the menus and AddTableForm offer.
			C1.Data.SchemaObjects.Schema schema = table.SchemaDefinition;
			SchemaImporter importer = new SchemaImporter(schema, table.ConnectionType);
			importer.IncludeTables = true;
			importer.Open(table.InternalConnectionString);
			SchemaHelper.ImportSchema(table.ExpressConnection, importer);
			C1.Data.SchemaObjects.CompositeTable ct = table.IsCompositeTable
				? (C1.Data.SchemaObjects.CompositeTable)Internal.SeltaTiaServices.CopyTable(table.TableView.Table, schema)
				: new C1.Data.SchemaObjects.CompositeTable(schema);
			// The name is made unique against the schema's tables; ct itself is passed along to
			// the name helper.
			ct.Name = C1.Data.SchemaObjects.Schema.GetUniqueName(schema.Tables, "CompositeTable_", "CompositeTable", ct);
			using (TableDesignerForm form = new TableDesignerForm())
			{
				form.Importer = importer;
				form.ExpressTable = table;
				form.Table = ct;
				if (form.ShowDialog() != DialogResult.OK)
				{
					// On cancel the connection's unused schema elements are removed, and the table
					// is left as it was.
					Internal.SeltaTiaServices.RemoveUnusedSchemaElements(table.ExpressConnection);
					return false;
				}
			}
			// The table's fields are rebuilt from its views' fields, as Refresh Schema does.
			ct.Fields.Clear();
			foreach (C1.Data.SchemaObjects.TableView view in ct.CompositeTableDef.TableViews)
				SeltaTiaTableComponentDesigner.AddCompositeFields(ct, view);
			// The edited composite table is set on the table, whose fields are then retrieved and
			// refreshed; tableName returns the final name.
			SeltaTiaDesignTimeHelper.SetCompositeTable(table, ct);
			Internal.SeltaTiaServices.RetrieveFields(table);
			table.RefreshFields();
			tableName = ct.Name;
			return true;
		}

		/// <summary>
		/// The setter rebuilds the tree at once, so the value must not be null, and it must be set
		/// before the form loads.
		/// </summary>
		public C1.Data.SchemaObjects.CompositeTable Table
		{
			get { return kTable; }
			set
			{
				kTable = value;
				RefillTree();
			}
		}


		//*************************************************
		//************** control handlers *****************
		//*************************************************

		private void GenericMenuPopup(object sender, System.EventArgs e)
		{
			// clears previous items
			menuAddView.MenuItems.Clear();
			// The submenus are rebuilt on every popup so that they reflect the views present now;
			// clearing first stops items from piling up.
			menuAddChildView1toM.MenuItems.Clear();
			menuAddChildViewMto1.MenuItems.Clear();
			// fills views list
			FillViewsMenu(menuAddView, null);
			FillViewsMenu(menuAddChildView1toM, null);
			FillViewsMenu(menuAddChildViewMto1, null);
			// enable/disable
			bool hasTree = (treeTables.Nodes.Count > 0);
			menuClear.Enabled = hasTree;
			menuDeleteTable.Enabled = (treeTables.SelectedNode != null);
			// A top-level table can only be inserted into an empty tree, because RefillTree shows
			// a single root.
			menuAddView.Enabled = !hasTree;
			if (hasTree && (treeTables.SelectedNode != null))
			{
				// A 1->M child is offered only when the shared BrunchingExists helper returns
				// false for the selected node; M->1 children are always offered when a node is
				// selected.
				menuAddChildView1toM.Enabled = !Designer.Common.ComCtrlServices.BrunchingExists(treeTables, 0, treeTables.SelectedNode);
				menuAddChildViewMto1.Enabled = true;
			}
			else
			{
				menuAddChildView1toM.Enabled = false;
				menuAddChildViewMto1.Enabled = false;
			}
		}

		/// <summary>
		/// Adds a join to the relation between the selected node and its parent, so the root and an
		/// empty selection are ignored. Both views must already have a table.
		/// </summary>
		private void buttonAddJoin_Click(object sender, System.EventArgs e)
		{
			if (treeTables.SelectedNode == null)
				return;
			TreeNode parentNode = treeTables.SelectedNode.Parent;
			if (parentNode == null)
				return;
			AddJoinForm dlg = new AddJoinForm();
			// fill combos
			C1.Data.SchemaObjects.TableView tvChild = (C1.Data.SchemaObjects.TableView)treeTables.SelectedNode.Tag;
			C1.Data.SchemaObjects.TableView tvParent = null;
			C1.Data.SchemaObjects.DbTable dbChild = (C1.Data.SchemaObjects.DbTable)tvChild.Table;
			if (dbChild == null || parentNode == null || ((C1.Data.SchemaObjects.TableView)parentNode.Tag).Table == null)
			{
				MessageBox.Show(GuiConstants.TableNotSelected);
				return;
			}
			int i;
			for (i = 0; i < dbChild.Fields.Count; i++)
			{
				dlg.comboChildFields.Items.Add(((C1.Data.SchemaObjects.Field)dbChild.Fields[i]).Name);
			}
			tvParent = (C1.Data.SchemaObjects.TableView)parentNode.Tag;
			C1.Data.SchemaObjects.DbTable dbParent = (C1.Data.SchemaObjects.DbTable)tvParent.Table;
			for (i = 0; i < dbParent.Fields.Count; i++)
			{
				dlg.comboParentFields.Items.Add(((C1.Data.SchemaObjects.Field)dbParent.Fields[i]).Name);
			}
			if (dlg.ShowDialog() == DialogResult.OK)
			{
				// The local names are crossed, but the result is this: the field picked under the
				// parent heading belongs to the parent view's table, and the field picked under
				// the child heading belongs to the selected view's table.
				string childField = dlg.comboParentFields.SelectedItem.ToString();
				string parentField = dlg.comboChildFields.SelectedItem.ToString();
				bool needSwap = false;
				C1.Data.SchemaObjects.SimpleRelation rels = GetCurrentRelation(ref needSwap);
				C1.Data.SchemaObjects.JoinCondition join = new C1.Data.SchemaObjects.JoinCondition(rels.Joins);
				// When the tree runs against the relation, the selected view's table is the
				// relation parent, so its field becomes ParentField; otherwise it becomes
				// ChildField.
				if (needSwap)
				{
					join.ParentField = tvChild.Table.Fields[parentField];
					join.ChildField = tvParent.Table.Fields[childField];
				}
				else
				{
					join.ParentField = tvParent.Table.Fields[childField];
					join.ChildField = tvChild.Table.Fields[parentField];
				}
				RefreshJoins();
			}
			dlg.Dispose();
		}

		private void treeTables_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			// FAllow is cleared for the whole update. Without this, setting Checked below would
			// write the loaded values straight back into the view and the relation.
			FAllow = false;
			checkReadOnly.Enabled = true;
			RefreshJoins();
			checkReadOnly.Checked = ((C1.Data.SchemaObjects.TableView)e.Node.Tag).ReadOnly;
			label1.Enabled = (e.Node.Parent != null);
			buttonAddJoin.Enabled = label1.Enabled;
			buttonRemoveJoin.Enabled = label1.Enabled;
			buttonEditJoin.Enabled = label1.Enabled;
			checkReadOnly.Enabled = (e.Node != null);
			buttonDeleteView.Enabled = (e.Node != null);
			// The enforce box is cleared first so that the root, which has no relation, shows
			// unchecked; a child then shows its relation's EnforceConstraints value.
			checkRefInt.Checked = false;
			checkRefInt.Enabled = (e.Node.Parent != null);
			C1.Data.SchemaObjects.SimpleRelation rel = GetCurrentRelation();
			if (rel != null)
				checkRefInt.Checked = rel.EnforceConstraints;
			FAllow = true;
		}

		/// <summary>
		/// Clears the tree together with both collections, leaving an empty composite table; with
		/// nothing selected, the selection-dependent controls are disabled.
		/// </summary>
		private void menuClear_Click(object sender, System.EventArgs e)
		{
			treeTables.Nodes.Clear();
			kTable.CompositeTableDef.TableViews.Clear();
			kTable.CompositeTableDef.ViewRelations.Clear();
			if (treeTables.SelectedNode == null)
			{
				checkReadOnly.Enabled = false;
				checkRefInt.Enabled = false;
				buttonDeleteView.Enabled = false;
				label1.Enabled = false;
				buttonAddJoin.Enabled = buttonRemoveJoin.Enabled = buttonEditJoin.Enabled = false;
			}
		}

		/// <summary>
		/// buttonOK already carries DialogResult.OK, so the dialog closes unless validation fails;
		/// setting None keeps it open so the user can fix the problem shown in the warning.
		/// </summary>
		private void buttonOK_Click(object sender, System.EventArgs e)
		{
			if (Validate())
			{
				if (kETable.CanUpdateSchema)
					DesignerServices.UpdateSchemaObject(kETable);
			}
			else
				this.DialogResult = DialogResult.None;
		}

		private void checkReadOnly_CheckedChanged(object sender, System.EventArgs e)
		{
			if (!FAllow)
				return;
			if (treeTables.SelectedNode == null)
				return;
			C1.Data.SchemaObjects.TableView tv = (C1.Data.SchemaObjects.TableView)treeTables.SelectedNode.Tag;
			tv.ReadOnly = checkReadOnly.Checked;
		}

		/// <summary>
		/// Shared by the context menu, which has the Del shortcut, and by buttonDeleteView. It
		/// removes the descendants first, then the selected node, its view and the view relation to
		/// its parent.
		/// </summary>
		private void menuDeleteTable_Click(object sender, System.EventArgs e)
		{
			if (treeTables.SelectedNode == null)
				return;
			// The view is read before the node is removed, because after Remove the TreeView may
			// select another node or none.
			C1.Data.SchemaObjects.TableView tv = (C1.Data.SchemaObjects.TableView)treeTables.SelectedNode.Tag;
			DeleteSubTree(treeTables.SelectedNode);
			treeTables.SelectedNode.Remove();
			kTable.CompositeTableDef.TableViews.RemoveAt(kTable.CompositeTableDef.TableViews.IndexOf(tv));
			RemoveViewRelations(tv);
			// When no node is left selected, the controls that need a selection are disabled.
			if (treeTables.SelectedNode == null)
			{
				checkReadOnly.Enabled = false;
				checkRefInt.Enabled = false;
				buttonDeleteView.Enabled = false;
				label1.Enabled = false;
				buttonAddJoin.Enabled = buttonRemoveJoin.Enabled = buttonEditJoin.Enabled = false;
			}
		}

		private void buttonRemoveJoin_Click(object sender, System.EventArgs e)
		{
			if (listJoins.SelectedItem == null)
				return;
			C1.Data.SchemaObjects.SimpleRelation rel = GetCurrentRelation();
			if (rel == null)
				return;
			// This is correct because RefreshJoins lists the joins in Joins order, so the selected
			// index is the same join's index.
			rel.Joins.RemoveAt(listJoins.SelectedIndex);
			RefreshJoins();
		}

		/// <summary>
		/// Lets the user change both fields of the selected join. With needSwap, the combo under
		/// the parent heading lists the relation child's fields, which belong to the tree parent's
		/// table, and it is preselected with the join's ChildField. The combo under the child
		/// heading shows the relation parent's fields. The values are written back the same way.
		/// </summary>
		private void buttonEditJoin_Click(object sender, System.EventArgs e)
		{
			if (listJoins.SelectedItem == null)
				return;
			bool needSwap = false;
			C1.Data.SchemaObjects.SimpleRelation rel = GetCurrentRelation(ref needSwap);
			if (rel == null)
				return;
			C1.Data.SchemaObjects.JoinCondition join = rel.Joins[listJoins.SelectedIndex];
			AddJoinForm dlg = new AddJoinForm();
			dlg.Text = GuiConstants.EditJoinCaption;
			if (needSwap)
			{
				for (int i = 0; i < rel.Child.Fields.Count; i++)
				{
					dlg.comboParentFields.Items.Add(((C1.Data.SchemaObjects.Field)rel.Child.Fields[i]).Name);
				}
				for (int i = 0; i < rel.Parent.Fields.Count; i++)
				{
					dlg.comboChildFields.Items.Add(((C1.Data.SchemaObjects.Field)rel.Parent.Fields[i]).Name);
				}
				dlg.comboParentFields.SelectedIndex = dlg.comboParentFields.Items.IndexOf(join.ChildField.Name);
				dlg.comboChildFields.SelectedIndex = dlg.comboChildFields.Items.IndexOf(join.ParentField.Name);
			}
			else
			{
				for (int i = 0; i < rel.Parent.Fields.Count; i++)
				{
					dlg.comboParentFields.Items.Add(((C1.Data.SchemaObjects.Field)rel.Parent.Fields[i]).Name);
				}
				for (int i = 0; i < rel.Child.Fields.Count; i++)
				{
					dlg.comboChildFields.Items.Add(((C1.Data.SchemaObjects.Field)rel.Child.Fields[i]).Name);
				}
				dlg.comboParentFields.SelectedIndex = dlg.comboParentFields.Items.IndexOf(join.ParentField.Name);
				dlg.comboChildFields.SelectedIndex = dlg.comboChildFields.Items.IndexOf(join.ChildField.Name);
			}
			if (dlg.ShowDialog() == DialogResult.OK)
			{
				if (needSwap)
				{
					join.ParentField = rel.Parent.Fields[dlg.comboChildFields.SelectedItem.ToString()];
					join.ChildField = rel.Child.Fields[dlg.comboParentFields.SelectedItem.ToString()];
				}
				else
				{
					join.ParentField = rel.Parent.Fields[dlg.comboParentFields.SelectedItem.ToString()];
					join.ChildField = rel.Child.Fields[dlg.comboChildFields.SelectedItem.ToString()];
				}
				RefreshJoins();
			}
			dlg.Dispose();
		}

		/// <summary>
		/// With a non-empty tree but no selection there is no parent to attach to, so nothing
		/// happens. An empty tree gets a top-level view.
		/// </summary>
		private void buttonAddView_Click(object sender, System.EventArgs e)
		{
			if (treeTables.SelectedNode == null && treeTables.Nodes.Count > 0)
				return;
			AddTableForm dlg = new AddTableForm();
			FillViewsMenu(null, dlg.comboBoxTableName);
			if (treeTables.SelectedNode != null)
			{
				// The 1->M option is offered only when BrunchingExists returns false, as in
				// GenericMenuPopup; otherwise M->1 is preselected.
				dlg.Rbn1uM.Enabled = !Designer.Common.ComCtrlServices.BrunchingExists(treeTables, 0, treeTables.SelectedNode);
				if (dlg.Rbn1uM.Enabled)
				{
					dlg.Rbn1uM.Checked = true;
				}
				else
				{
					dlg.RbnMu1.Checked = true;
				}
			}
			// For the first view both direction buttons are disabled, and its ReadOnly follows
			// whatever state Rbn1uM.Checked already holds.
			if (treeTables.Nodes.Count == 0)
			{
				dlg.Rbn1uM.Enabled = false;
				dlg.RbnMu1.Enabled = false;
			}
			if (dlg.ShowDialog() == DialogResult.OK)
			{
				AddChildView(treeTables.SelectedNode, dlg.comboBoxTableName.SelectedItem.ToString(), dlg.Rbn1uM.Checked);
			}
			dlg.Dispose();
		}

		private void treeTables_BeforeCollapse(object sender, System.Windows.Forms.TreeViewCancelEventArgs e)
		{
			e.Cancel = true;
		}

		/// <summary>
		/// Selecting the root raises AfterSelect, which sets up the controls; with an empty tree
		/// the selection-dependent controls are disabled.
		/// </summary>
		private void TableDesignerForm_Load(object sender, System.EventArgs e)
		{
			if (treeTables.Nodes.Count > 0)
				treeTables.SelectedNode = treeTables.Nodes[0];
			if (treeTables.SelectedNode == null)
			{
				checkReadOnly.Enabled = false;
				checkRefInt.Enabled = false;
				buttonDeleteView.Enabled = false;
				label1.Enabled = false;
			}
			this.BringToFront();
		}

		/// <summary>
		/// This is ignored while AfterSelect loads the box, and for the root, which has no relation
		/// to change.
		/// </summary>
		private void checkRefInt_CheckedChanged(object sender, System.EventArgs e)
		{
			if (!FAllow)
				return;
			if (treeTables.SelectedNode == null)
				return;
			if (treeTables.SelectedNode.Parent == null)
				return;
			C1.Data.SchemaObjects.SimpleRelation rel = GetCurrentRelation();
			if (rel != null)
				rel.EnforceConstraints = checkRefInt.Checked;
		}

		/// <summary>
		/// The edit handler takes its selection from the list and the tree, not from its arguments,
		/// so null arguments are enough.
		/// </summary>
		private void listJoins_DoubleClick(object sender, System.EventArgs e)
		{
			if (listJoins.SelectedIndex > -1)
				buttonEditJoin_Click(null, null);
		}
	}
}
