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
				if (aboutVerb == null)
					aboutVerb = new DesignerVerb("About", AboutBox);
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
		internal static string ExpressTableComponentDesignerVerb_GetSchema { get { return "Get Schema..."; } }
		internal static string ExpressTableComponentDesignerVerb_EditFields { get { return "Edit Fields..."; } }
		internal static string ExpressTableComponentDesignerVerb_RefreshSchema { get { return "Refresh Schema"; } }
		internal static string GetSchemaWillResetTheSchema { get { return "Getting the schema replaces the fields of the table. Continue?"; } }
		internal static string SeltaTiaDialogTitle { get { return "SeltaTiaTable"; } }
		internal static string RefreshSchemaConfirmation { get { return "Read the table's schema from the database again?"; } }
		internal static string ErrorCannotRefreshSchema { get { return "The table has no schema to refresh."; } }
	}

	internal class GuiConstants
	{
		internal const string TableNotSelected = "Please select the tables to join first.";
		internal const string EditJoinCaption = "Edit Join";
		internal const string MessageBoxCaption = "Composite Table Editor";
		internal const string TableViewNotSelected = "Table view '{0}' has no table.";
		internal const string RelationNotSelected = "A table view has no relation to its parent.";
		internal const string TableViewNoJoins = "Table view '{0}' has no join to its parent.";
		internal const string TableViewBadJoins = "A join of table view '{0}' lacks a field.";
		internal const string RelPrefix = "Relation";
		internal const string ViewRelPrefix = "ViewRelation";
		internal const int OneToMany = 0;
		internal const int MToOne = 1;
	}

	internal class ResourcesEx
	{
		internal static string AppName { get { return "Fields"; } }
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
			CompositeTable ct = table.TableView.Table as CompositeTable;
			if (ct == null)
				names.Add(table.DbTableName);
			else
				foreach (TableView v in ct.CompositeTableDef.TableViews)
					if (v.Table is DbTable)
						names.Add(((DbTable)v.Table).DbTableName);
			for (int i = names.Count - 1; i >= 0; i--)
				if (importer.InternalDataSet.Tables.Contains((string)names[i]))
					names.RemoveAt(i);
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
			IComponentChangeService service = table.Site == null ? null : (IComponentChangeService)table.Site.GetService(typeof(IComponentChangeService));
			if (service != null)
				service.OnComponentChanged(table, null, null, null);
		}
	}

	/// <summary>
	/// Opens the relation designer on the connection whose Relations property is edited.
	/// </summary>
	public class SeltaTiaRelationsEditor : UITypeEditor
	{
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.Modal;
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			SeltaTiaConnection connection = context == null ? null : context.Instance as SeltaTiaConnection;
			if (connection == null)
				return value;
			using (RelationDesignerForm form = new RelationDesignerForm())
			{
				form.ExpConnection = connection;
				IWindowsFormsEditorService service = provider == null ? null : (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
				DialogResult result = service != null ? service.ShowDialog(form) : form.ShowDialog();
				if (result == DialogResult.OK)
					context.OnComponentChanged();
			}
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
			foreach (TreeNode child in node.Nodes)
				if (child.ImageIndex == level)
					return true;
			return false;
		}
	}
}
