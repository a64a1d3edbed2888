using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using C1.Data.SchemaObjects;

namespace C1.Data.Express.Designers
{
	/// <summary>
	/// A component designer that adds the About verb.
	/// </summary>
	public class BaseFormAwareDesigner : ComponentDesigner
	{
		private DesignerVerb aboutVerb;

		protected BaseFormAwareDesigner()
		{
		}

		public override DesignerVerbCollection Verbs
		{
			get
			{
				DesignerVerbCollection verbs = base.Verbs;
				// The verb is created once, and the IndexOf check keeps repeated reads of Verbs
				// from adding it twice.
				if (aboutVerb == null)
					aboutVerb = new DesignerVerb(C1.Util.Localization.F.dq("About"), AboutBox);
				if (verbs.IndexOf(aboutVerb) == -1)
					verbs.Add(aboutVerb);
				return verbs;
			}
		}

		protected virtual void AboutBox(object sender, EventArgs e)
		{
			C1.Win.ProviderInfo.ShowAboutBox(Component);
		}
	}

	internal class Strings
	{
		internal static string ExpressTableComponentDesignerVerb_GetSchema { get { return C1.Util.Localization.F.dq("Get Schema..."); } }
		internal static string ExpressTableComponentDesignerVerb_EditFields { get { return C1.Util.Localization.F.dq("Edit Fields..."); } }
		internal static string ExpressTableComponentDesignerVerb_RefreshSchema { get { return C1.Util.Localization.F.dq("Refresh Schema"); } }
		internal static string GetSchemaWillResetTheSchema { get { return C1.Util.Localization.F.dq("Getting the schema replaces the fields of the table. Continue?"); } }
		internal static string SeltaTiaDialogTitle { get { return C1.Util.Localization.F.dq("SeltaTiaTable"); } }
		internal static string RefreshSchemaConfirmation { get { return C1.Util.Localization.F.dq("Read the table's schema from the database again?"); } }
		internal static string ErrorCannotRefreshSchema { get { return C1.Util.Localization.F.dq("The table has no schema to refresh."); } }
	}

	internal class GuiConstants
	{
		internal static readonly string TableNotSelected = C1.Util.Localization.F.dq("Please select the tables to join first.");
		internal static readonly string EditJoinCaption = C1.Util.Localization.F.dq("Edit Join");
		internal static readonly string MessageBoxCaption = C1.Util.Localization.F.dq("Composite Table Editor");
		internal static readonly string TableViewNotSelected = C1.Util.Localization.F.dq("Table view '{0}' has no table.");
		internal static readonly string RelationNotSelected = C1.Util.Localization.F.dq("A table view has no relation to its parent.");
		internal static readonly string TableViewNoJoins = C1.Util.Localization.F.dq("Table view '{0}' has no join to its parent.");
		internal static readonly string TableViewBadJoins = C1.Util.Localization.F.dq("A join of table view '{0}' lacks a field.");
		internal const string RelPrefix = "Relation";
		internal const string ViewRelPrefix = "ViewRelation";
		internal const int OneToMany = 0;
		internal const int MToOne = 1;
	}

	internal class ResourcesEx
	{
		internal static string AppName { get { return C1.Util.Localization.F.dq("Fields"); } }
		internal static string NewFieldNamePrefix { get { return "CalcField"; } }
	}

	internal class DataResources
	{
		internal const int Keys16 = 2;
		internal const int Fields16 = 3;
	}

	internal class Engine
	{
		/// <summary>
		/// A primary key, or a field a relation of the table's connection joins on.
		/// </summary>
		internal static bool IsKeyField(SeltaTiaField field)
		{
			if (field.PrimaryKey)
				return true;
			// Both sides of every join are checked, by database field name: a parent field of a
			// relation where the table is the parent, or a child field where it is the child.
			SeltaTiaRelationCollection relations = field.Table.ExpressConnection.Relations;
			for (int i = 0; i < relations.Count; i++)
				for (int j = 0; j < relations[i].Joins.Count; j++)
					if ((relations[i].ParentTable == field.Table && relations[i].Joins[j].ParentFieldName == field.DbFieldName)
						|| (relations[i].ChildTable == field.Table && relations[i].Joins[j].ChildFieldName == field.DbFieldName))
						return true;
			return false;
		}

		/// <summary>
		/// Opens the importer on the database tables of the table's definition it lacks.
		/// </summary>
		internal static void OpenImporterWithTableDef(SeltaTiaTable table, SchemaImporter importer)
		{
			ArrayList names = new ArrayList();
			// A plain table asks only for its own database table. A composite table asks for the
			// database tables of its DbTable views. Views on other kinds of table are ignored.
			CompositeTable ct = table.TableView.Table as CompositeTable;
			if (ct == null)
				names.Add(table.DbTableName);
			else
				foreach (TableView v in ct.CompositeTableDef.TableViews)
					if (v.Table is DbTable)
						names.Add(((DbTable)v.Table).DbTableName);
			// This walks backwards so RemoveAt does not shift names not yet checked.
			for (int i = names.Count - 1; i >= 0; i--)
				if (importer.InternalDataSet.Tables.Contains((string)names[i]))
					names.RemoveAt(i);
			// When the importer already holds every table, it is not opened again.
			if (names.Count > 0)
				importer.Open(table.InternalConnectionString, false, names);
		}
	}

	internal class SchemaHelper
	{
		/// <summary>
		/// Brings the connection's schema tables up to date with the tables the importer opened.
		/// </summary>
		internal static void ImportSchema(SeltaTiaConnection connection, SchemaImporter importer)
		{
			foreach (string name in importer.Tables)
				Internal.SeltaTiaServices.RefreshSimpleTable(connection.Schema, importer, name);
		}
	}

	internal class DesignerServices
	{
		/// <summary>
		/// Tells the designer host that the table's schema changed, so it is written again.
		/// </summary>
		internal static void UpdateSchemaObject(SeltaTiaTable table)
		{
			// A table with no site is not in a designer, so nothing is notified.
			IComponentChangeService service = table.Site == null ? null : (IComponentChangeService)table.Site.GetService(typeof(IComponentChangeService));
			if (service != null)
				service.OnComponentChanged(table, null, null, null);
		}
	}

	/// <summary>
	/// Opens the relation designer on the connection whose Relations property is edited; Cancel
	/// leaves the relations as they were.
	/// </summary>
	public class SeltaTiaRelationsEditor : UITypeEditor
	{
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.Modal;
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			// Only a connection instance can be edited. Any other context returns the value
			// untouched.
			SeltaTiaConnection connection = context == null ? null : context.Instance as SeltaTiaConnection;
			if (connection == null)
				return value;
			// What the dialog may change: the schema relations and view relations, with the
			// settings it edits in place, and the connection's relations, rebuilt from these.
			Schema schema = connection.Schema;
			string names = connection.SerializedRelations;
			ArrayList relations = new ArrayList(), views = new ArrayList();
			foreach (Relation r in schema.Relations)
			{
				SimpleRelation s = r as SimpleRelation;
				// A non-simple relation saves only its name. The joins are copied into a new list
				// because restoring clears s.Joins before adding the saved joins back; saving the
				// live collection would restore no joins.
				relations.Add(s == null ? new object[] { r, r.Name }
					: new object[] { r, r.Name, s.EnforceConstraints, s.UpdateCascadeRule, s.DeleteCascadeRule, new ArrayList(s.Joins) });
			}
			// Only the first data set definition's view relations are saved and restored.
			foreach (ViewRelation v in schema.DataSetDefs[0].ViewRelations)
				views.Add(new object[] { v, v.Name, v.ExposedInBinding, v.GetRowsEvent });
			using (RelationDesignerForm form = new RelationDesignerForm())
			{
				form.ExpConnection = connection;
				IWindowsFormsEditorService service = provider == null ? null : (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
				// Without the editor service, the form is shown as a standalone modal dialog.
				DialogResult result = service != null ? service.ShowDialog(form) : form.ShowDialog();
				if (result == DialogResult.OK)
				{
					// On OK the dialog's in-place edits stay. The same value is returned because
					// the relations were changed in place.
					context.OnComponentChanged();
					return value;
				}
			}
			// Any result other than OK falls through to here. The original relation objects go
			// back, so references to them elsewhere still hold.
			connection.Relations.Clear();
			schema.Relations.Clear();
			foreach (object[] saved in relations)
			{
				Relation r = (Relation)saved[0];
				schema.Relations.Add(r);
				r.Name = (string)saved[1];
				SimpleRelation s = r as SimpleRelation;
				if (s == null)
					continue;
				s.EnforceConstraints = (bool)saved[2];
				s.UpdateCascadeRule = (ReferentialIntegrityRuleEnum)saved[3];
				s.DeleteCascadeRule = (ReferentialIntegrityRuleEnum)saved[4];
				s.Joins.Clear();
				foreach (JoinCondition j in (ArrayList)saved[5])
					s.Joins.Add(j);
			}
			// Any view relation the dialog added is dropped here. Only the saved ones come back.
			schema.DataSetDefs[0].ViewRelations.Clear();
			foreach (object[] saved in views)
			{
				ViewRelation v = (ViewRelation)saved[0];
				schema.DataSetDefs[0].ViewRelations.Add(v);
				v.Name = (string)saved[1];
				v.ExposedInBinding = (bool)saved[2];
				v.GetRowsEvent = (bool)saved[3];
			}
			// This must come after the schema relations are restored, because the connection's
			// relations are rebuilt from them.
			connection.SerializedRelations = names;
			connection.RestoreSerializedRelations();
			return value;
		}
	}
}

namespace C1.Data.Designer.Common
{
	using System.Windows.Forms;

	internal class ComCtrlServices
	{
		/// <summary>
		/// Whether the node already has a child branch of the kind whose image index is level.
		/// </summary>
		internal static bool BrunchingExists(TreeView tree, int level, TreeNode node)
		{
			// Only direct children are checked. Their image index is compared with level.
			foreach (TreeNode child in node.Nodes)
				if (child.ImageIndex == level)
					return true;
			return false;
		}
	}
}
