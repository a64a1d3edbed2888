namespace C1.Data.SchemaObjects
{
	/// <summary>
	/// A relation between two tables of the schema; it adds itself to the schema's relations.
	/// </summary>
	public abstract class Relation
	{
		private string name = "";

		protected Relation(Schema schema)
		{
			Schema = schema;
			if (schema != null)
				schema.Relations.Add(this);
		}

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public Table Parent { get; set; }
		public Table Child { get; set; }
		internal Schema Schema { get; private set; }
	}

	/// <summary>
	/// A relation of parent and child fields joined pairwise.
	/// </summary>
	public class SimpleRelation : Relation
	{
		private JoinConditionCollection joins = new JoinConditionCollection();

		public SimpleRelation(Schema schema) : base(schema)
		{
			Overridable = true;
		}

		public ReferentialIntegrityRuleEnum UpdateCascadeRule { get; set; }
		public ReferentialIntegrityRuleEnum DeleteCascadeRule { get; set; }
		public bool EnforceConstraints { get; set; }
		public JoinConditionCollection Joins { get { return joins; } }
		public bool Overridable { get; set; }
	}

	/// <summary>
	/// A relation with a composite table on one side: the views named on that side are the ones
	/// the inner simple relation joins.
	/// </summary>
	public class CompositeRelation : Relation
	{
		public CompositeRelation(Schema schema) : base(schema)
		{
		}

		public TableView ParentTableView { get; set; }
		public TableView ChildTableView { get; set; }
		public SimpleRelation SimpleRelation { get; set; }
	}

	/// <summary>
	/// One pair of joined fields; it adds itself to its relation's joins.
	/// </summary>
	public class JoinCondition
	{
		public JoinCondition(JoinConditionCollection owner)
		{
			if (owner != null)
				owner.Add(this);
		}

		public TableField ParentField { get; set; }
		public TableField ChildField { get; set; }

		public override string ToString()
		{
			return (ParentField == null ? "" : ParentField.Name) + " = " + (ChildField == null ? "" : ChildField.Name);
		}
	}
}
