namespace C1.Data.SchemaObjects
{
	/// <summary>
	/// A relation between two tables of the schema; it adds itself to the schema's relations.
	/// </summary>
	public abstract class Relation
	{
		private string name = "";
		private Table parent;
		private Table child;
		private Schema schema;

		protected Relation(Schema schema)
		{
			this.schema = schema;
			if (schema != null)
				schema.Relations.Add(this);
		}

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public Table Parent { get { return parent; } set { parent = value; } }
		public Table Child { get { return child; } set { child = value; } }
		internal Schema Schema { get { return schema; } }
	}

	/// <summary>
	/// A relation of parent and child fields joined pairwise.
	/// </summary>
	public class SimpleRelation : Relation
	{
		private JoinConditionCollection joins = new JoinConditionCollection();
		private ReferentialIntegrityRuleEnum updateCascadeRule;
		private ReferentialIntegrityRuleEnum deleteCascadeRule;
		private bool enforceConstraints;
		private bool overridable;

		public SimpleRelation(Schema schema) : base(schema)
		{
			Overridable = true;
		}

		public ReferentialIntegrityRuleEnum UpdateCascadeRule { get { return updateCascadeRule; } set { updateCascadeRule = value; } }
		public ReferentialIntegrityRuleEnum DeleteCascadeRule { get { return deleteCascadeRule; } set { deleteCascadeRule = value; } }
		public bool EnforceConstraints { get { return enforceConstraints; } set { enforceConstraints = value; } }
		public JoinConditionCollection Joins { get { return joins; } }
		public bool Overridable { get { return overridable; } set { overridable = value; } }
	}

	/// <summary>
	/// A relation with a composite table on one side: the views named on that side are the ones
	/// the inner simple relation joins.
	/// </summary>
	public class CompositeRelation : Relation
	{
		private TableView parentTableView;
		private TableView childTableView;
		private SimpleRelation simpleRelation;

		public CompositeRelation(Schema schema) : base(schema)
		{
		}

		public TableView ParentTableView { get { return parentTableView; } set { parentTableView = value; } }
		public TableView ChildTableView { get { return childTableView; } set { childTableView = value; } }
		public SimpleRelation SimpleRelation { get { return simpleRelation; } set { simpleRelation = value; } }
	}

	/// <summary>
	/// One pair of joined fields; it adds itself to its relation's joins.
	/// </summary>
	public class JoinCondition
	{
		private TableField parentField;
		private TableField childField;

		public JoinCondition(JoinConditionCollection owner)
		{
			if (owner != null)
				owner.Add(this);
		}

		public TableField ParentField { get { return parentField; } set { parentField = value; } }
		public TableField ChildField { get { return childField; } set { childField = value; } }

		public override string ToString()
		{
			return (ParentField == null ? "" : ParentField.Name) + " = " + (ChildField == null ? "" : ChildField.Name);
		}
	}
}
