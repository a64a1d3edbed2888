namespace C1.Data.SchemaObjects
{
	/// <summary>
	/// A set of table views and the view relations between them.
	/// </summary>
	public abstract class Diagram
	{
		private string name = "";
		private TableViewCollection tableViews = new TableViewCollection();
		private ViewRelationCollection viewRelations = new ViewRelationCollection();

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public TableViewCollection TableViews { get { return tableViews; } }
		public ViewRelationCollection ViewRelations { get { return viewRelations; } }
	}

	/// <summary>
	/// The diagram a data set is built from; it adds itself to the schema's data set definitions.
	/// </summary>
	public class DataSetDef : Diagram
	{
		private FieldDefaults fieldDefaults;

		public DataSetDef(Schema schema)
		{
			if (schema != null)
				schema.DataSetDefs.Add(this);
		}

		public FieldDefaults FieldDefaults { get { return fieldDefaults; } set { fieldDefaults = value; } }
	}

	/// <summary>
	/// A view of a table inside a diagram; it adds itself to the diagram's table views.
	/// </summary>
	public class TableView
	{
		private string name = "";
		private string fillSort = "";
		private Diagram diagram;
		private Table table;
		private TableViewFieldCollection fields = new TableViewFieldCollection();
		private DataAccessModeEnum dataAccessMode;
		private bool readOnly;
		private bool allowAddNew;
		private bool allowDelete;

		public TableView(Diagram diagram, Table table)
		{
			this.diagram = diagram;
			Table = table;
			AllowAddNew = true;
			AllowDelete = true;
			if (diagram != null)
				diagram.TableViews.Add(this);
		}

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public TableViewFieldCollection Fields { get { return fields; } }
		public Table Table
		{
			get { return table; }
			set
			{
				Table old = table;
				table = value;
				if (old != value)
					OnTableChanged();
			}
		}

		internal virtual void OnTableChanged()
		{
		}

		public Diagram Diagram { get { return diagram; } }
		public DataAccessModeEnum DataAccessMode { get { return dataAccessMode; } set { dataAccessMode = value; } }
		public bool ReadOnly { get { return readOnly; } set { readOnly = value; } }
		public bool AllowAddNew { get { return allowAddNew; } set { allowAddNew = value; } }
		public bool AllowDelete { get { return allowDelete; } set { allowDelete = value; } }

		public string FillSort
		{
			get { return fillSort; }
			set { fillSort = value == null ? "" : value; }
		}
	}

	/// <summary>
	/// A view of a database table inside a composite table's definition.
	/// </summary>
	public class CompositeDefView : TableView
	{
		public CompositeDefView(CompositeTableDef def, Table table) : base(def, table)
		{
		}

		/// <summary>
		/// The view shows every field of its table.
		/// </summary>
		internal override void OnTableChanged()
		{
			Fields.Clear();
			if (Table == null)
				return;
			foreach (TableField f in Table.Fields)
			{
				TableViewField v = new TableViewField(this);
				v.Name = f.Name;
				v.TableField = f;
			}
		}
	}

	/// <summary>
	/// A relation between two table views of a diagram; it adds itself to the diagram's view
	/// relations.
	/// </summary>
	public class ViewRelation
	{
		private string name = "";
		private Relation relation;
		private TableView parent;
		private TableView child;
		private bool exposedInBinding;
		private bool getRowsEvent;

		public ViewRelation(Diagram diagram, Relation relation)
		{
			this.relation = relation;
			if (relation != null)
				name = relation.Name;
			if (diagram != null)
				diagram.ViewRelations.Add(this);
		}

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public TableView Parent { get { return parent; } set { parent = value; } }
		public TableView Child { get { return child; } set { child = value; } }
		public Relation Relation { get { return relation; } }
		public bool ExposedInBinding { get { return exposedInBinding; } set { exposedInBinding = value; } }
		public bool GetRowsEvent { get { return getRowsEvent; } set { getRowsEvent = value; } }
	}

	/// <summary>
	/// A view relation inside a composite table's definition: the join of two of its views.
	/// </summary>
	public class CompositeDefRelation : ViewRelation
	{
		public CompositeDefRelation(CompositeTableDef def, Relation relation) : base(def, relation)
		{
		}
	}
}
