using System;
using System.Xml;
using System.Xml.Serialization;
using System.Collections;
using C1.Data.SchemaObjects;
using C1.Data.Express.Internal;

namespace C1.Data.Express{
	#pragma warning disable 1591
	/// <summary>
	/// Represents a relation between tables, queries and extenders in SeltaTiaEngine.
	/// </summary>
	public class SeltaTiaRelation{
		#region Fields
		// Reference to SeltaTiaConnection component that owns this table.
		private SeltaTiaConnection			conn = null;
		
		// are we creating new relation?
		private bool						bCreating = false;

		// is the name of this relation changed by user?
		private bool						bIsNameChanged = false;

		// references
		private SeltaTiaTable				parentTable;		
		private SeltaTiaTable				childTable;

		// joins
		private string						parentTableView = "";		
		private string						childTableView = "";
		private string						relationName;
		private SeltaTiaJoinCollection		joins;
		private bool						bMasterDetail = true;

		// other dependent settings
		private bool						bEnforceConstraints;
		private ReferentialIntegrityRuleEnum	nUpdateRule;
		private ReferentialIntegrityRuleEnum	nDeleteRule;
		private bool						bGetRowsEvent;
		private bool						bSchemaRefreshed;
		#endregion

		// Constructor
		/// <summary>
		/// Creates new relation between data tables that belong to the same data model.
		/// </summary>
		public SeltaTiaRelation(SeltaTiaConnection conn){
			bCreating = true;
			this.conn = conn;

			// This registers the relation in conn.Relations and creates the joins collection. It
			// has to run before anything touches joins, because the deserialization path below
			// fills it through AddFromCondition.
			Constructor();

			// modify the underlying Relation
			SimpleRelation r = new SimpleRelation(this.conn.Schema);
			// The new relation starts with a unique placeholder name based on NewRelationName.
			// RenameRelation replaces it once tables are chosen, unless the user has set a name.
			r.Name = C1.Data.SchemaObjects.Schema.GetUniqueName(conn.Schema.Relations, ExpressMessages.NewRelationName + "_", ExpressMessages.NewRelationName );
			relationName = r.Name;
			nUpdateRule = r.UpdateCascadeRule;
			nDeleteRule = r.DeleteCascadeRule;
			bEnforceConstraints = r.EnforceConstraints;
		}

		// constructor used for initialization during deserialization
		internal SeltaTiaRelation(SeltaTiaConnection conn, string schemaRelName, string parentName, string childName){
			bCreating = false;
			this.conn = conn;
			Constructor();
			// The schema relation must already exist under this name. Here the object binds to it
			// instead of creating one, so names and rules are read back from the schema.
			this.relationName = schemaRelName;
			this.parentTable = FindTable(parentName);
			this.childTable = FindTable(childName);
			// support for deserialization
			// retrieve joins and constraint settings
			SimpleRelation rel = null;
			Relation schemaRel = conn.Schema.Relations[relationName];
			if(schemaRel is CompositeRelation){
				CompositeRelation compRel = schemaRel as CompositeRelation;
				if(compRel.ParentTableView != null) parentTableView = compRel.ParentTableView.Name;
				if(compRel.ChildTableView != null) childTableView = compRel.ChildTableView.Name;
				rel = compRel.SimpleRelation;
			}
			else{
				rel = schemaRel as SimpleRelation;
			}
			if(rel != null){
				// support for deserialization of Enforce constraints
				this.bEnforceConstraints = rel.EnforceConstraints;

				// support for deserialization of master-detail property
				bMasterDetail = false;
				for(int i=0; i<conn.Schema.DataSetDefs[0].ViewRelations.Count; i++)
				{
					ViewRelation viewRel = conn.Schema.DataSetDefs[0].ViewRelations[i];
					if(viewRel.Relation == schemaRel)
					{
                        this.bGetRowsEvent = viewRel.GetRowsEvent;
						this.bMasterDetail = viewRel.ExposedInBinding;
						break;
					}
				}
				nUpdateRule = rel.UpdateCascadeRule;
				nDeleteRule = rel.DeleteCascadeRule;
				for(int i=0; i<rel.Joins.Count; i++){
					// AddFromCondition sets the field names directly, so the joins are rebuilt
					// without calling SyncJoins. The schema joins are read, not rewritten.
					joins.AddFromCondition(rel.Joins[i]);
				}
			}
		}

		/// <summary>
		/// The relation is added to the owning collection before joins exists. Nothing in
		/// AddRelation may read Joins.
		/// </summary>
		private void Constructor(){
			conn.Relations.AddRelation(this);
			joins = new SeltaTiaJoinCollection(this);
		}

		/// <summary>
		/// The table name match ignores case. Returns null when no table matches, so parentTable or
		/// childTable can stay null.
		/// </summary>
		private SeltaTiaTable FindTable(string tableName){
			for(int i=0; i<conn.ExpressTablesArray.Count; i++){
				SeltaTiaTable t = conn.ExpressTablesArray[i] as SeltaTiaTable;
				if(string.Compare(t.TableName, tableName, true) == 0)
					return t;
			}
			return null;
		}

		internal void RenameRelation(){
			// Automatic naming applies only to a relation created in this session whose name the
			// user never set. SchemaRelationName sets bIsNameChanged to stop it.
			if(bCreating && !bIsNameChanged)
			{
				// Sample name of the relation: [ParentTableName(ExpressView)] - [ChildTableName(ExpressView)]
				string relName = ParentTableName;
				if(MainParentTableName != "")	relName += "(" + MainParentTableName +")";
				if(relName == "")				relName = "<?>";
				relName += " - ";
		
				string temp = ChildTableName;
				if(MainChildTableName != "")	temp += "(" + MainChildTableName + ")";
				if(temp == "")					temp = "<?>";
				relName += temp;

				// check for existent name to avoid an exception
				Relation oldRel = conn.Schema.Relations[relationName];
				// The relation being renamed is passed in, and a clash gets a "_" suffix. Renaming
				// the schema relation and its view relation first keeps relationName matching both
				// for later lookups.
				relName = Schema.GetUniqueName(conn.Schema.Relations, relName + "_", relName, oldRel);
				// The view relation is found by the old name, so it is looked up before the
				// schema relation and relationName change.
				ViewRelation viewRelation = GetViewRelation();
				oldRel.Name = relName;

				// the view relation gets the same name
				if(viewRelation != null)
					viewRelation.Name = relName;

				relationName = relName;
			}
		}

		// Reloads joins and constraint settings from the schema relation once per designer
		// session; assigning the connection to the relation designer clears SchemaRefeshed.
		internal bool SchemaRefeshed{
			set{ bSchemaRefreshed = value; }
		}

		internal void LoadSchemaObjects(){
			SimpleRelation rel = GetSimpleRelation();
			if(bSchemaRefreshed || rel == null)
				return;
			joins.Clear();
			for(int i=0; i<rel.Joins.Count; i++)
				joins.AddFromCondition(rel.Joins[i]);
			bEnforceConstraints = rel.EnforceConstraints;
			nUpdateRule = rel.UpdateCascadeRule;
			nDeleteRule = rel.DeleteCascadeRule;
			bSchemaRefreshed = true;
		}

		// retrieving a relation to be updated
		internal SimpleRelation GetSimpleRelation(){
			Relation r = conn.Schema.Relations[relationName];
			if(r is CompositeRelation){
				return ((CompositeRelation)r).SimpleRelation;
			}
			else return r as SimpleRelation;
		}

		// removing and recreating a relation to be updated
		internal Relation RecreateRelation(){
			// remove
			Relation r = conn.Schema.Relations[relationName];
			// The old schema relation is removed first, so the new one can reuse relationName.
			Internal.SeltaTiaServices.RemoveRelation(r);
			// create
			CompositeRelation compRel = null;
			// A composite wrapper is built when either side is a composite table. It keeps
			// relationName and holds an inner SimpleRelation.
			if((ParentTable != null && ParentTable.IsCompositeTable) || (ChildTable != null && ChildTable.IsCompositeTable)){
				compRel = new CompositeRelation(conn.Schema);
				compRel.Name = relationName;
				if(ParentTable != null) compRel.Parent = conn.Schema.Tables[ParentTable.SchemaTableName];
				if(ChildTable != null) compRel.Child = conn.Schema.Tables[ChildTable.SchemaTableName];
				// composite table names
				if(MainParentTableName != "" && compRel.Parent is CompositeTable){
					CompositeTable ct = compRel.Parent as CompositeTable;
					compRel.ParentTableView = ct.CompositeTableDef.TableViews[MainParentTableName];
				}
				if(MainChildTableName != "" && compRel.Child is CompositeTable){
					CompositeTable ct = compRel.Child as CompositeTable;
					compRel.ChildTableView = ct.CompositeTableDef.TableViews[MainChildTableName];
				}
			}
			SimpleRelation newRel = new SimpleRelation(conn.Schema);
			// In the composite case the inner SimpleRelation needs its own name, since the wrapper
			// already holds relationName.
			newRel.Name = (compRel != null) ?
				C1.Data.SchemaObjects.Schema.GetUniqueName(conn.Schema.Relations, ExpressMessages.NewRelationName + "_", relationName)
				: relationName;
			// When a composite table view is chosen, the inner relation links that view's
			// underlying table rather than the composite table itself.
			newRel.Parent = (compRel!=null && compRel.ParentTableView != null) ?
				compRel.ParentTableView.Table : (ParentTable!=null) ? ParentTable.TableView.Table : null;
			newRel.Child = (compRel!=null && compRel.ChildTableView != null) ?
				compRel.ChildTableView.Table : (ChildTable!=null) ? ChildTable.TableView.Table : null;
			// assign
			Relation newRelation = null;
			if(compRel != null)
			{
				newRelation = compRel;
				compRel.SimpleRelation = newRel;
			}
			else{
				newRelation = newRel;
			}
			// Joins are always cleared, so changing either table or main table name drops every
			// join. Field names of the old tables would not match the new ones.
			this.joins.Clear();
			newRel.EnforceConstraints = bEnforceConstraints;
			newRel.UpdateCascadeRule = UpdateRule;
			newRel.DeleteCascadeRule = DeleteRule;
			// relationName now follows the outer relation, which is the composite one when
			// present. UpdateViewRelation looks it up by this name.
			relationName = newRelation.Name;
			UpdateViewRelation();
			RenameRelation();
			return newRelation;
		}

		// update joins (called after a change in any SeltaTiaJoin item)
		internal void SyncJoins(){
			// Schema joins are rebuilt from scratch after every change to a SeltaTiaJoin. The
			// schema list always mirrors this collection in order.
			SimpleRelation rel = GetSimpleRelation();
			rel.Joins.Clear();
			for(int i=0; i<Joins.Count; i++){
				JoinCondition j = new JoinCondition(rel.Joins);
				// A field is resolved only when that side's table is set, so joins can be defined
				// before a table is chosen.
				if(rel.Parent != null)	j.ParentField = rel.Parent.Fields[Joins[i].ParentFieldName];
				if(rel.Child != null)	j.ChildField = rel.Child.Fields[Joins[i].ChildFieldName];
			}
		}
		
		private ViewRelation GetViewRelation(){
			for(int i=0; i<conn.Schema.DataSetDefs[0].ViewRelations.Count; i++){
				Relation r = conn.Schema.DataSetDefs[0].ViewRelations[i].Relation;
				if(r != null && r.Name == this.relationName)
					return conn.Schema.DataSetDefs[0].ViewRelations[i];
			}
			return null;
		}

		private void RemoveViewRelation(){
			for(int i=0; i< conn.Schema.DataSetDefs[0].ViewRelations.Count; i++){
				Relation r = conn.Schema.DataSetDefs[0].ViewRelations[i].Relation;
				if(r != null && r.Name == this.relationName){
					conn.Schema.DataSetDefs[0].ViewRelations.RemoveAt(i);
					break;
				}
			}
		}

		internal void UpdateViewRelation(){
			ViewRelation view = GetViewRelation();
			Relation rel = conn.Schema.Relations[this.relationName];
			// A new view relation is wired to the table views whose Table is the same object as
			// the relation's parent or child.
			if(view == null){
				view = new ViewRelation(conn.Schema.DataSetDefs[0], rel);
				// not very pretty code, but controls the dependency between Relation and ViewRelation
				for(int i=0; i<conn.Schema.DataSetDefs[0].TableViews.Count; i++){
					TableView tableView = conn.Schema.DataSetDefs[0].TableViews[i];
					if(tableView.Table == rel.Parent) view.Parent = tableView;
					if(tableView.Table == rel.Child) view.Child = tableView;
				}
			}
			// The view name is made unique among view relations, leaving out this view itself. It
			// can gain a suffix when another view already uses relationName.
			view.Name = C1.Data.SchemaObjects.Schema.GetUniqueName(conn.Schema.DataSetDefs[0].ViewRelations, this.relationName + "_", this.relationName, view);
			view.ExposedInBinding = this.bMasterDetail;
			view.GetRowsEvent = this.bGetRowsEvent;
		}

		#region Properties
		// Properties
		internal string ParentTableName{
			get{ return (this.parentTable == null) ? "" : this.parentTable.TableName; }
		}
		internal bool IsNew
		{
			get{ return bCreating; }
			set{ bCreating = value; }
		}
		
		/// <summary>
		/// Reference to SeltaTiaTable component that must be used as parent in a relation.
		/// </summary>
		public SeltaTiaTable ParentTable{
			get{ return this.parentTable; }
			// Only tables owned by the same connection are accepted. A null value is allowed and
			// clears the side.
			set{ if(value != null && value.ConnectionComponent != conn)
					 throw new Exception(ExpressMessages.TableFromOtherConnectionMessage);		// No tables from another Owner can be assigned to this relation property
				this.parentTable = value;
				// Recreating the schema relation also clears all joins. Set the tables before
				// adding joins.
				RecreateRelation();	// performed to not re-write logics in two places
			}
		}
		
		/// <summary>
		/// Represents a name of a table view that is used as a parent   table in SeltaTiaTable.
		/// </summary>
		/// <remarks><b>MainParentTableName</b> property is used to support &quot;many-to-many&quot;
		/// relations. If you assign a name that is not a table view of the composite parent
		/// table an exception will be thrown.
		/// </remarks>
		public string MainParentTableName {
			get{ return this.parentTableView; }
			// The name is stored only for a composite parent and must match one of its table views
			// exactly, or an exception is thrown. For a non-composite or null parent the value is
			// ignored, but the relation is still recreated.
			set{	if(this.ParentTable!=null && this.ParentTable.IsCompositeTable){
						bool isItFound = false;
						CompositeTable ct = this.ParentTable.SchemaDefinition.Tables[ParentTable.SchemaTableName] as CompositeTable;
						// check property value
						for(int i=0; i< ct.CompositeTableDef.TableViews.Count; i++)
							if(ct.CompositeTableDef.TableViews[i].Name == value){this.parentTableView = value; isItFound = true; break;}
						if(!isItFound) throw new Exception(ExpressMessages.TableNotInCompositeMessage);
					}
					RecreateRelation();	// performed to not re-write logics in two places
			}
		}

		internal string ChildTableName{
			get{ return (this.childTable == null) ? "" : this.childTable.TableName; }
		}

		/// <summary>
		/// Reference to SeltaTiaTable component that must be used as child in a relation.
		/// </summary>
		public SeltaTiaTable ChildTable{
			get{ return this.childTable; }
			set{ if(value != null && value.ConnectionComponent != conn)
					 throw new Exception(ExpressMessages.TableFromOtherConnectionMessage);		// No tables from another Owner can be assigned to this relation property
				 this.childTable = value;
				RecreateRelation();	// performed to not re-write logics in two places
			}
		}

		/// <summary>
		/// Represents a name of a table view that is used as a child table in SeltaTiaTable.
		/// </summary>
		/// <remarks><b>MainChildTableName</b> property is used to support &quot;many-to-many&quot;
		/// relations. If you assign a name that is not a table view of the composite child
		/// table an exception will be thrown.
		/// </remarks>
		public string MainChildTableName {
			get{ return this.childTableView; }
			// The same rules as MainParentTableName apply here for the child side.
			set{	if(this.ChildTable!=null && this.ChildTable.IsCompositeTable){
						bool isItFound = false;
						CompositeTable ct = this.ChildTable.SchemaDefinition.Tables[ChildTable.SchemaTableName] as CompositeTable;
						// check property value
						for(int i=0; i< ct.CompositeTableDef.TableViews.Count; i++)
							if(ct.CompositeTableDef.TableViews[i].Name == value){this.childTableView = value; isItFound = true; break;}
						if(!isItFound) throw new Exception(ExpressMessages.TableNotInCompositeMessage);
					}
					RecreateRelation();	// performed to not re-write logics in two places
			}
		}
		

		// join properties
		/// <summary>
		/// Gets collection of joins between two fields.
		/// </summary>
		/// <remarks><b>SeltaTiaJoinCollection</b> class defines a collection of joins
		/// between two fields. Each join is a pair of key fields from both tables that
		/// participate in a relation. In this case, join is neccessary because joined
		/// fields have different names.<p>
		/// You can define <b>Joins</b> collection by using the property editor, or the
		/// Add method of <b>SeltaTiaJoinCollection</b> class by your own from the code
		/// in runtime.
		/// </p><para><b>Using example for joining tables by key field named <i>ID</i> of one
		/// table and <i>ParentID</i> of another table.</b></para>
		/// <para>&#160;&#160;&#160;&#160;&#160; Dim Connection As SeltaTiaConnection</para>
		/// <para>&#160;&#160;&#160;&#160;&#160; Dim Relation As SeltaTiaRelation</para>
		/// <para>&#160;</para>
		/// <para>&#160;&#160;&#160;&#160;&#160; Connection = New SeltaTiaConnection()</para>
		/// <para>&#160;&#160;&#160;&#160;&#160; .......</para>
		/// <para>&#160;</para>
		/// <para>&#160;&#160;&#160;&#160;&#160; Relation = Connection.Relations.Add()</para>
		/// <para>&#160;&#160;&#160;&#160;&#160; Relation.ParentTable = Connection.ExpressTables(0)</para>
		/// <para>&#160;&#160;&#160;&#160;&#160; Relation.ChildTable = Connection.ExpressTables(1)</para>
		///
		/// <para>&#160;</para>
		/// <para><b>ID</b> field belongs to table with index 0</para>
		/// <para><b>ParentID</b> field belongs to table with index 1</para>
		/// <para>&#160;&#160;&#160;&#160;&#160; ...</para>
		/// <para>&#160;&#160;&#160;&#160;&#160; Relation.Joins.Add(&quot;ID&quot;,&quot;ParentID&quot;)</para>
		/// <para>&#160;</para>
		/// <para>&#160;&#160;&#160;&#160;&#160; ...</para>
		/// 
		/// <para>&#160;</para>
		/// </remarks>
		public SeltaTiaJoinCollection Joins{
			get{ return this.joins; }
		}

		/// <summary>
		/// Defines MasterDetail property for this <see cref="SeltaTiaRelation"/> object
		/// </summary>
		/// <remarks>It indicates whether the relation is exposed in DataBinding or not</remarks>
		public bool MasterDetail{
			get{ return bMasterDetail; }
			// The flag is saved and the view relation is created if needed, so binding exposure
			// stays in step with the schema.
			set{ bMasterDetail = value; UpdateViewRelation(); }
		}		
		/// <summary>
		/// Gets or sets whether the constraints of the relation are enforced.
		/// </summary>
		public bool EnforceConstraints{
			get{ return this.bEnforceConstraints;}
			// The schema relation is updated at once. A composite relation's inner SimpleRelation
			// receives the value.
			set{ this.bEnforceConstraints = value; this.GetSimpleRelation().EnforceConstraints = this.bEnforceConstraints;}
		}
		/// <summary>
		/// Gets or sets whether the view relation raises the GetRows event.
		/// </summary>
		public bool GetRowsEvent{
			get{ return this.bGetRowsEvent;}
			set{ this.bGetRowsEvent = value; UpdateViewRelation(); }
		}
		/// <summary>
		/// Gets or sets the cascade rule applied when related fields are updated.
		/// </summary>
		public ReferentialIntegrityRuleEnum UpdateRule{			// cascade update related fields
			get{ return this.nUpdateRule; }
			set{ this.nUpdateRule = value; this.GetSimpleRelation().UpdateCascadeRule = this.nUpdateRule; }
		}
		/// <summary>
		/// Gets or sets the cascade rule applied when a parent row is deleted.
		/// </summary>
		public ReferentialIntegrityRuleEnum DeleteRule{			// cascade delete rows in child table when referenced row in master table is deleted
			get{ return this.nDeleteRule; }
			set{ this.nDeleteRule = value; this.GetSimpleRelation().DeleteCascadeRule = this.nDeleteRule; }
		}
		/// <summary>
		/// Gets or sets the name of the underlying schema relation.
		/// </summary>
		public string SchemaRelationName {
			get{ return this.relationName; }
			set{ 
				// Assigning the current name does nothing. Any other name stops automatic naming,
				// even if the unique-name step turns it back into the current name.
				if(value != this.relationName){
					this.bIsNameChanged = true;
					//unify name
					Relation oldRel = conn.Schema.Relations[this.relationName];
					// The stored name may differ from the one assigned. For example, "Rel" gives
					// "Rel_" plus a suffix when "Rel" is already taken.
					value = C1.Data.SchemaObjects.Schema.GetUniqueName(conn.Schema.Relations, value + "_", value, oldRel);

					oldRel.Name = value;
					this.relationName = value;
					UpdateViewRelation();
				}
			}
		}
		
		/// <summary>
		/// Reference to SeltaTiaConnection component that owns this relation.
		/// </summary>
		public SeltaTiaConnection ConnectionComponent{
			get{ return this.conn; }
		}
		#endregion
	}








	/// <summary>
	/// Defines a join between two fields.
	/// </summary>
	/// <remarks><para><b>SeltaTiaJoin</b> class stores information about join between
	/// parent and child field in a relation.
	/// </para> 
	///  <para>Note that you must use <see cref="SeltaTiaRelation.Joins"/> collection
	/// property to add a join information to relation manually.
	/// </para>
	/// </remarks>
	public class SeltaTiaJoin{
		private SeltaTiaJoinCollection joinColl;
		internal string parentFieldName = "";
		internal string childFieldName = "";

		/// <summary>
		/// The owner is required. Both setters call back into it to resync the schema joins.
		/// </summary>
		public SeltaTiaJoin(SeltaTiaJoinCollection owner){
			this.joinColl = owner;
		}
		/// <summary>
		/// Defines the parent field for join called ParentFieldName.
		/// </summary>
		/// <remarks>This field must belong to the parent table in relation.
		/// <para>&#160;</para>
		/// <para>&#160;</para>
		/// </remarks>
		public string ParentFieldName{
			get{return parentFieldName;}
			// Every assignment rebuilds all schema joins through the owning relation.
			set{ parentFieldName = value; this.joinColl.RefreshRelation();}
		}
		/// <summary>
		/// Defines the child field for join called ChildFieldName.
		/// </summary>
		/// <remarks>This field must belong to the child table in relation<p>For example, take
		/// a look to example that belongs to <see cref="SeltaTiaRelation.Joins"/>.</p>
		/// <para>&#160;</para>
		/// </remarks>
		public string ChildFieldName{
			get{return childFieldName;}
			set{ childFieldName = value; this.joinColl.RefreshRelation(); }
		}
	}

	/// <summary>
	/// Represents a collection of <see cref="SeltaTiaRelation"/> objects.
	/// </summary>
	/// <remarks><para><b>SeltaTiaRelationCollection</b> contains zero, one
	/// or more SeltaTiaRelation objects. This collection is used for representing
	/// all relations that creates data model together with SeltaTiaTable,
	/// SeltaTiaQuery and other data objects.
	/// </para> 
	/// <para>Note that this collection is auto-populated by SeltaTiaConnection component
	/// during <see langword="Design-Time"/> and <see langword="Run-Time"/>.</para>
	/// <para>You can work with this collection during <see langword="Run-Time"/> through 
	/// its appropriate methods and properties.
	/// </para>
	/// </remarks>
	public class SeltaTiaRelationCollection : CollectionBase{
		private SeltaTiaConnection conn;

		// Constructor
		public SeltaTiaRelationCollection(SeltaTiaConnection connection){
			conn = connection;
		}
		/// <summary>
		/// Happens when some items in collection was removed.
		/// </summary>
		protected override void OnRemoveComplete(int idex,Object value){
			// Removing an item also deletes its schema relation. The relation must still be named
			// in the schema at this point.
			SeltaTiaRelation rel = value as SeltaTiaRelation;
			// remove the underlying schema relation
			Internal.SeltaTiaServices.RemoveRelation(rel.ConnectionComponent.Schema.Relations[rel.SchemaRelationName]);
		}

		/// <summary>
		/// Creates new <see cref="SeltaTiaRelation"/> object and adds it to this collection.
		/// </summary>
		public SeltaTiaRelation Add(){
			// The constructor adds the relation to this collection itself, so Add must not add it
			// again.
			return new SeltaTiaRelation(conn);
		}
		
		/// <summary>
		/// Only relation constructors call this. It adds the item without creating a schema
		/// relation.
		/// </summary>
		internal void AddRelation(SeltaTiaRelation relation){
			base.List.Add(relation);
		}

		/// <summary>
		/// Returns the index of this <see cref="SeltaTiaRelation"/> object in this collection.
		/// </summary>
		public int IndexOf(SeltaTiaRelation relation){
			return base.List.IndexOf(relation);
		}

		/// <summary>
		/// Clears the collection. 
		/// </summary>
		public void Clear(){
			while(this.Count > 0) this.RemoveAt(0); 
		}

		/// <summary>
		/// Swapping through the indexer changes order only. No remove happens, so the schema
		/// relations stay in place.
		/// </summary>
		internal void SwapRelations(int index1, int index2){
			object temp = this.List[index1];
			this.List[index1] = this.List[index2];
			this.List[index2] = temp;
		}

		/// <summary>
		/// Gets the <see cref="SeltaTiaRelation"/> object at a particular index in this collection.
		/// </summary>
		public SeltaTiaRelation this[int index]{ get{ return (SeltaTiaRelation)List[index]; } }
	}

	/// <summary>
	/// Represents a collection of <see cref="SeltaTiaJoin"/> objects.
	/// </summary>
	/// <remarks><para><b>SeltaTiaJoinCollection</b> contains zero, one
	/// or more SeltaTiaJoin objects. This collection is used for representing
	/// all joins between key fields that creates data model together with 
	/// <see cref="SeltaTiaRelation"/>.
	/// </para>
	/// <para>You can work with this collection through existing its methods and
	/// properties implemented in CollectionBase standard class. The special methods
	/// for working with collection added to <b>SeltaTiaJoinCollection</b> class.
	/// </para>
	/// </remarks>
	public class SeltaTiaJoinCollection : CollectionBase{
		private SeltaTiaRelation relation;

		// Constructor
		public SeltaTiaJoinCollection(SeltaTiaRelation relation){
			this.relation = relation;
		}
		/// <summary>
		/// Adds new <see cref="SeltaTiaJoin"/> object to this collection.
		/// </summary>
		/// <remarks><para>Note that you only need to define parent and child key field.
		/// </para></remarks>
		public void Add(string parentFieldName, string childFieldName){
			// The property setters resync while the join is not yet in the list. The
			// RefreshRelation after adding it is what brings it into the schema.
			SeltaTiaJoin join = new SeltaTiaJoin(this);
			join.ParentFieldName = parentFieldName;
			join.ChildFieldName = childFieldName;
			base.List.Add(join);
			this.RefreshRelation();
		}

		/// <summary>
		/// Fields are assigned directly to skip SyncJoins, which would rewrite the schema relation
		/// being read. A missing schema field becomes an empty name.
		/// </summary>
		internal void AddFromCondition(JoinCondition joinSchema){
			SeltaTiaJoin join = new SeltaTiaJoin(this);
			join.parentFieldName = (joinSchema.ParentField != null) ? joinSchema.ParentField.Name : "";
			join.childFieldName	 = (joinSchema.ChildField != null)  ? joinSchema.ChildField.Name : "";
			base.List.Add(join);
		}

		/// <summary>
		/// Removes <see cref="SeltaTiaJoin"/> object at a particular index from this
		///  collection.
		/// </summary>
		public void RemoveAt(int index){
			// The schema joins are rebuilt after removal so they keep matching the list order.
			base.List.RemoveAt(index);
			this.RefreshRelation();
		}

		internal void RefreshRelation(){
			this.relation.SyncJoins();
		}

		/// <summary>
		/// Gets <see cref="SeltaTiaJoin"/> object at a particular index in this collection.
		/// </summary>
		public SeltaTiaJoin this[int index]{ get{ return (SeltaTiaJoin)List[index]; } }
	}













	/// <summary>
	/// Represents serialized data for <see cref="SeltaTiaRelation"/> class
	/// </summary>
	/// <remarks>This class stores serialized scheme data about relation between tables in <see cref="SeltaTiaConnection"/></remarks>
	public class SerializedExpressRelation{
		/// <summary>
		/// The fields start empty rather than null, so an object that was never set still holds
		/// strings.
		/// </summary>
		private string relationName = "";
		private string parentName = "";
		private string childName = "";
		/// <summary>
		/// Creates new instance of <see cref="SerializedExpressRelation"/> class
		/// </summary>
		public SerializedExpressRelation(){}

		/// <summary>
		/// Gets or sets name of the relation
		/// </summary>
		[XmlAttribute]
		public string RelationName{
			get{ return this.relationName; }
			set{ this.relationName = value; }
		}
		/// <summary>
		/// Gets or sets the name of the parent table
		/// </summary>
		[XmlAttribute]
		public string ParentName{
			get{ return this.parentName; }
			set{ this.parentName = value; }
		}
		/// <summary>
		/// Gets or sets the name of the child table 
		/// </summary>
		[XmlAttribute]
		public string ChildName{
			get{ return this.childName; }
			set{ this.childName = value; }
		}
	}
	/// <summary>
	/// Represents serialized collection of relations
	/// </summary>
	public class SerializedExpressRelationCollection : CollectionBase{
		/// <summary>
		/// Creates new instance of class
		/// </summary>
		public SerializedExpressRelationCollection(){}
		/// <summary>
		/// Adds new item to the collection
		/// </summary>
		/// <param name="obj">Item to add</param>
		public void Add(SerializedExpressRelation obj){
			// Items are added without checks. Duplicate or null entries are kept as given.
			this.List.Add(obj);	
		}
		/// <summary>
		/// Gets the item by index
		/// </summary>
		public SerializedExpressRelation this[int index]{
			get{ return (SerializedExpressRelation)this.List[index]; }
		}
	}
	/// <summary>
	/// Represents the relations data for serialization
	/// </summary>
	public class SerializedExpressRelations{
		private SerializedExpressRelationCollection relations;

		/// <summary>
		/// Creates new instance of <see cref="SerializedExpressRelations"/>  by existing instance of <see cref="SerializedExpressRelationCollection"/>
		/// </summary>
		/// <param name="relations"><see cref="SerializedExpressRelationCollection"/> instance to store in the object for serialization</param>
		public SerializedExpressRelations(SerializedExpressRelationCollection relations){
			// The given collection is held as is, not copied.
			this.relations = relations;
		}
		/// <summary>
		/// Creates new instance of <see cref="SerializedExpressRelations"/> 
		/// </summary>
		public SerializedExpressRelations(){}
		/// <summary>
		/// Gets or sets collection of <see cref="SerializedExpressRelation"/> instances
		/// </summary>
		/// <remarks>this property identifies that the object stores collection of serialized relations in the <see cref="SeltaTiaConnection"/></remarks>
		[C1.Util.Xml.Serialization.CollectionElementType(typeof(SerializedExpressRelation))]
		public SerializedExpressRelationCollection Relations{
			// The parameterless constructor leaves this null until XML deserialization or a caller
			// sets it.
			get{ return relations; }
			set{ this.relations = value; }
		}
	}
	#pragma warning restore 1591
}
