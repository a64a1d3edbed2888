using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using C1.Data.Internal;
using C1.Data.SchemaObjects;

namespace C1.Data
{
	/// <summary>
	/// The data of a schema's data set definition: one table per table view, filled from the
	/// database with generated SQL and written back with parameterized statements. Rows, change
	/// tracking, relations, XML and binding lists are those of a System.Data.DataSet.
	/// </summary>
	public class C1DataSet : Component, ISupportInitialize, IListSource
	{
		private string componentKey;
		private IComponent owner;
		private C1SchemaDef schemaDef;
		private Schema schema;
		private string dataSetDefName;
		private DataSet ds = new DataSet();
		private C1DataTableCollection tables = new C1DataTableCollection();
		private string builtSignature;
		private bool filled;
		private bool fillOnRequest = true;
		private bool caseSensitive = true;
		private CultureInfo locale = CultureInfo.CurrentCulture;
		private bool initializing;
		private BindingContext bindingContext;
		private ArrayList sources = new ArrayList();
		private Stack modes = new Stack();
		private int actionDepth;
		private Queue deferred = new Queue();
		private bool wAppInfoEnabled;
		private bool changeInProgress;

		public event FillEventHandler BeforeFill;
		public event FillEventHandler AfterFill;
		public event DataSetEventHandler UpdateError;
		public event DataSetEventHandler Error;

		protected C1DataSet(string key, IComponent owner)
		{
			componentKey = key;
			this.owner = owner;
		}

		public IComponent Owner { get { return owner; } }
		protected bool WAppInfoEnabled { get { return wAppInfoEnabled; } set { wAppInfoEnabled = value; } }

		public C1SchemaDef SchemaDef
		{
			get { return schemaDef; }
			set { schemaDef = value; }
		}

		/// <summary>
		/// The schema definition once a schema is set, else null.
		/// </summary>
		protected C1SchemaDef SchemaDefComp { get { return schema == null ? null : schemaDef; } }

		protected void SetSchema(Schema schema)
		{
			this.schema = schema;
			if (schemaDef != null)
				schemaDef.SetSchema(schema);
		}

		/// <summary>
		/// The name of the data set definition the tables come from.
		/// </summary>
		public string DataSetDef
		{
			get { return dataSetDefName; }
			set { dataSetDefName = value; }
		}

		public BindingContext BindingContext
		{
			get { return bindingContext; }
			set
			{
				bindingContext = value;
				foreach (BaseDataTableSource source in sources)
					source.TraceNavigation(value);
			}
		}

		public C1DataTableCollection Tables
		{
			get
			{
				EnsureStructure();
				return tables;
			}
		}

		public bool FillOnRequest
		{
			get { return fillOnRequest; }
			set { fillOnRequest = value; }
		}

		public bool CaseSensitive
		{
			get { return caseSensitive; }
			set { caseSensitive = value; ds.CaseSensitive = value; }
		}

		public CultureInfo Locale
		{
			get { return locale; }
			set { locale = value; ds.Locale = value; }
		}

		public bool ChangeInProgress { get { return changeInProgress; } set { changeInProgress = value; } }

		public ExecutionModeEnum ExecutionMode
		{
			// With nothing pushed the mode is Deferred. Modes nest, and a pop on an empty stack is
			// ignored.
			get { return modes.Count == 0 ? ExecutionModeEnum.Deferred : (ExecutionModeEnum)modes.Peek(); }
		}

		public void PushExecutionMode(ExecutionModeEnum mode)
		{
			modes.Push(mode);
		}

		public void PopExecutionMode()
		{
			if (modes.Count > 0)
				modes.Pop();
		}

		public void BeginInit()
		{
			initializing = true;
		}

		public void EndInit()
		{
			initializing = false;
		}

		internal Schema CurrentSchema
		{
			// A schema held by the schema definition takes precedence over one given through
			// SetSchema.
			get { return schemaDef != null && schemaDef.Schema != null ? schemaDef.Schema : schema; }
		}

		internal Diagram CurrentDef
		{
			get
			{
				Schema s = CurrentSchema;
				if (s == null || s.DataSetDefs.Count == 0)
					return null;
				for (int i = 0; i < s.DataSetDefs.Count; i++)
					if (s.DataSetDefs[i].Name == dataSetDefName)
						return s.DataSetDefs[i];
				// When no definition has the DataSetDef name, the first definition is used.
				return s.DataSetDefs[0];
			}
		}

		internal void AddSource(BaseDataTableSource source)
		{
			// A source added twice keeps one entry, so it is told of a context change once.
			if (!sources.Contains(source))
				sources.Add(source);
		}

		internal void RemoveSource(BaseDataTableSource source)
		{
			sources.Remove(source);
		}

		private BaseDataTableSource SourceOf(string viewName)
		{
			// The first source registered for the view name wins.
			foreach (BaseDataTableSource source in sources)
				if (source.TableViewName == viewName)
					return source;
			return null;
		}

		#region Structure

		/// <summary>
		/// Builds the tables and relations again when the schema's data set definition has changed
		/// since they were built, or were never built.
		/// </summary>
		internal void EnsureStructure()
		{
			// Between BeginInit and EndInit properties arrive in any order, so nothing is built;
			// Tables returns whatever was built last.
			if (initializing)
				return;
			// The signature holds object identities and field and relation settings, so swapping
			// the schema or renaming a field rebuilds.
			if (builtSignature == null || builtSignature != Signature(CurrentSchema, CurrentDef))
				RefreshStructure();
		}

		internal void Invalidate()
		{
			builtSignature = null;
		}

		/// <summary>
		/// Builds a table for each table view of the data set definition, a column for each of its
		/// fields and a relation for each view relation offered to binding.
		/// </summary>
		protected virtual void RefreshStructure()
		{
			Schema s = CurrentSchema;
			Diagram def = CurrentDef;
			// A rebuild replaces the whole DataSet: rows, pending changes and DataViews handed out
			// earlier are dropped, and filled is reset so the next request fills again.
			ds = new DataSet(def == null ? "C1DataSet" : def.Name);
			ds.CaseSensitive = caseSensitive;
			ds.Locale = locale;
			tables = new C1DataTableCollection();
			filled = false;
			builtSignature = Signature(s, def);
			if (def == null)
				return;
			foreach (TableView view in def.TableViews)
			{
				DataTable dt = ds.Tables.Add(view.Name);
				ArrayList keys = new ArrayList();
				foreach (TableViewField f in view.Fields)
				{
					DataColumn col = dt.Columns.Add(f.Name, f.Type);
					// Only these field types get a temporary counter; other types keep no
					// automatic value.
					if (f.AutoIncrement == AutoIncrementEnum.UseDataSourceDefaultValue && IsInteger(f.Type))
					{
						// New rows count down from -1 until the database gives their values.
						col.AutoIncrement = true;
						// New rows get -1, -2 and so on until ReadIdentity writes the database's
						// value over them after the insert.
						col.AutoIncrementSeed = -1;
						col.AutoIncrementStep = -1;
					}
					col.ReadOnly = f.ReadOnly;
					if (f.PrimaryKey)
						keys.Add(col);
				}
				// The key makes view rows unique; duplicate keys from a Fill fail when DoFill
				// turns constraints back on.
				if (keys.Count > 0)
					dt.PrimaryKey = (DataColumn[])keys.ToArray(typeof(DataColumn));
				if (view.Table is CompositeTable)
					AddHiddenColumns(view, dt, ((CompositeTable)view.Table).CompositeTableDef);
				tables.Add(new C1DataTable(this, view, dt));
			}
			foreach (ViewRelation vr in def.ViewRelations)
				AddRelation(vr);
		}

		/// <summary>
		/// Each sub-table's key and join fields that the composite table shows no field for get a
		/// hidden column, so that its rows can be found and joined when they are written.
		/// </summary>
		private static void AddHiddenColumns(TableView view, DataTable dt, CompositeTableDef def)
		{
			foreach (TableView part in def.TableViews)
				foreach (TableViewField vf in part.Fields)
				{
					// A field is a join field when it takes this part's side of a join in any
					// relation touching the part.
					bool join = false;
					foreach (ViewRelation r in def.ViewRelations)
						if (SimpleOf(r.Relation) != null && (r.Parent == part || r.Child == part))
							foreach (JoinCondition j in SimpleOf(r.Relation).Joins)
								join |= r.Parent == part ? j.ParentField == vf.Target : j.ChildField == vf.Target;
					// Only database fields that are keys or join fields get a hidden column, and
					// only if the view does not already show them.
					if (!(vf.Target is DbTableField) || !vf.PrimaryKey && !join || BoundColumn(Bound(view, dt, part), vf.Target) != null)
						continue;
					// The column is named part.field, e.g. Orders.CustomerId, which keeps it apart
					// from the view's own field names.
					DataColumn col = dt.Columns.Add(part.Name + "." + vf.Name, vf.Type);
					// Hidden keeps the column out of the XML that WriteXml produces.
					col.ColumnMapping = MappingType.Hidden;
					// FillTable and Bound find these columns by this "Part" property.
					col.ExtendedProperties["Part"] = vf;
				}
		}

		private static bool IsInteger(Type t)
		{
			return t == typeof(int) || t == typeof(long) || t == typeof(short) || t == typeof(decimal);
		}

		private void AddRelation(ViewRelation vr)
		{
			SimpleRelation rel = SimpleOf(vr.Relation);
			// A relation with a missing end or no joins is left out of the set without an error.
			if (vr.Parent == null || vr.Child == null || rel == null || rel.Joins.Count == 0)
				return;
			DataTable parent = ds.Tables[vr.Parent.Name], child = ds.Tables[vr.Child.Name];
			if (parent == null || child == null)
				return;
			DataColumn[] pcols = new DataColumn[rel.Joins.Count], ccols = new DataColumn[rel.Joins.Count];
			for (int i = 0; i < rel.Joins.Count; i++)
			{
				pcols[i] = ColumnOf(vr.Parent, parent, rel.Joins[i].ParentField);
				ccols[i] = ColumnOf(vr.Child, child, rel.Joins[i].ChildField);
				// DataRelation needs equal column types on both sides, so a join with a missing
				// column or a type mismatch drops the whole relation.
				if (pcols[i] == null || ccols[i] == null || pcols[i].DataType != ccols[i].DataType)
					return;
			}
			if (vr.ExposedInBinding)
				ds.Relations.Add(new DataRelation(vr.Name, pcols, ccols, rel.EnforceConstraints));
			else if (rel.EnforceConstraints)
				child.Constraints.Add(new ForeignKeyConstraint(vr.Name, pcols, ccols));
			// Both kinds name the constraint after the view relation, so the rules are set through
			// that name; with no constraint they are skipped.
			ForeignKeyConstraint fk = child.Constraints[vr.Name] as ForeignKeyConstraint;
			if (fk != null)
			{
				fk.UpdateRule = RuleOf(rel.UpdateCascadeRule);
				fk.DeleteRule = RuleOf(rel.DeleteCascadeRule);
			}
		}

		private static Rule RuleOf(ReferentialIntegrityRuleEnum rule)
		{
			switch (rule)
			{
				case ReferentialIntegrityRuleEnum.None: return Rule.None;
				case ReferentialIntegrityRuleEnum.SetDefault: return Rule.SetDefault;
				case ReferentialIntegrityRuleEnum.SetNull: return Rule.SetNull;
				// Any other value, Cascade included, maps to Cascade.
				default: return Rule.Cascade;
			}
		}

		private static SimpleRelation SimpleOf(Relation relation)
		{
			CompositeRelation c = relation as CompositeRelation;
			// A composite relation is reduced to its simple relation; other kinds of relation give
			// null.
			return c != null ? c.SimpleRelation : relation as SimpleRelation;
		}

		/// <summary>
		/// The column of the view's field bound (directly or through a composite field) to the
		/// table field.
		/// </summary>
		private static DataColumn ColumnOf(TableView view, DataTable table, TableField field)
		{
			if (field == null)
				return null;
			foreach (TableViewField f in view.Fields)
				if (f.TableField == field || f.Target == field)
					return table.Columns[f.Name];
			return null;
		}

		private static string Signature(Schema s, Diagram def)
		{
			StringBuilder sb = new StringBuilder();
			// RuntimeHelpers.GetHashCode is an identity hash, so replacing an object with an equal
			// one still changes the signature; 0 stands for a null schema.
			sb.Append(s == null ? 0 : RuntimeHelpers.GetHashCode(s)).Append('|');
			if (def == null)
				return sb.ToString();
			sb.Append(RuntimeHelpers.GetHashCode(def)).Append('|');
			foreach (TableView v in def.TableViews)
			{
				sb.Append("V:").Append(v.Name).Append(':').Append(v.Table == null ? 0 : RuntimeHelpers.GetHashCode(v.Table)).Append('|');
				foreach (TableViewField f in v.Fields)
					sb.Append(f.Name).Append(':').Append(f.DataType).Append(':').Append(f.PrimaryKey).Append(f.ReadOnly).Append(f.AutoIncrement).Append('|');
			}
			foreach (ViewRelation r in def.ViewRelations)
			{
				SimpleRelation rel = SimpleOf(r.Relation);
				sb.Append("R:").Append(r.Name).Append(':').Append(r.Parent == null ? "" : r.Parent.Name).Append(':').Append(r.Child == null ? "" : r.Child.Name)
					.Append(':').Append(r.ExposedInBinding).Append(r.GetRowsEvent);
				if (rel != null)
				{
					sb.Append(rel.EnforceConstraints).Append(rel.UpdateCascadeRule).Append(rel.DeleteCascadeRule);
					foreach (JoinCondition j in rel.Joins)
						sb.Append(':').Append(RuntimeHelpers.GetHashCode(j.ParentField)).Append('=').Append(RuntimeHelpers.GetHashCode(j.ChildField));
				}
				sb.Append('|');
			}
			return sb.ToString();
		}

		#endregion

		#region Actions

		/// <summary>
		/// Runs an action, or, when it is asked for while another action raises its events and the
		/// execution mode is Deferred, runs it once that action has ended.
		/// </summary>
		private void Run(Action action)
		{
			// An action asked for inside another action's events is queued while the mode is
			// Deferred; any other mode runs it nested at once.
			if (actionDepth > 0 && ExecutionMode == ExecutionModeEnum.Deferred)
			{
				deferred.Enqueue(action);
				return;
			}
			actionDepth++;
			try
			{
				action();
			}
			finally
			{
				// Restoring the depth in finally means an exception does not leave later actions
				// queued for ever.
				actionDepth--;
			}
			// Queued actions run only once the outermost action has ended; each goes through Run
			// again, so anything it queues is drained by this loop.
			while (actionDepth == 0 && deferred.Count > 0)
				Run((Action)deferred.Dequeue());
		}

		public void Fill()
		{
			Run(DoFill);
		}

		public void Update()
		{
			Run(DoUpdate);
		}

		public void AcceptChanges()
		{
			// AcceptChanges and RejectChanges are deferred like Fill and Update; the HasChanges
			// queries below are not.
			Run(delegate { EnsureStructure(); ds.AcceptChanges(); });
		}

		public void RejectChanges()
		{
			Run(delegate { EnsureStructure(); ds.RejectChanges(); });
		}

		public bool HasChanges()
		{
			EnsureStructure();
			return ds.HasChanges();
		}

		public bool HasChanges(DataRowStateEnum rowState)
		{
			EnsureStructure();
			return ds.HasChanges((DataRowState)rowState);
		}

		private bool RaiseError(Exception ex)
		{
			// Without an Error handler the exception goes on to the caller.
			if (Error == null)
				return false;
			Error(this, new DataSetEventArgs(this, DataSetEventStatusEnum.Error, ex));
			return true;
		}

		private void DoFill()
		{
			EnsureStructure();
			// BeforeFill handlers may add conditions to e.Filter; each table's conditions are
			// ANDed into its WHERE clause.
			FillEventArgs e = new FillEventArgs(null);
			if (BeforeFill != null)
				BeforeFill(this, e);
			DiagramSession session = new DiagramSession();
			// With constraints off, tables can fill in any order, children before parents; turning
			// them on after the last table checks everything at once.
			ds.EnforceConstraints = false;
			try
			{
				foreach (DataTable dt in ds.Tables)
					dt.Clear();
				foreach (C1DataTable t in tables)
					FillTable(session, t, e.Filter);
				ds.EnforceConstraints = true;
			}
			catch (Exception ex)
			{
				// When an Error handler takes the exception, the fill still counts as done and
				// AfterFill runs with the tables as far as they got.
				if (!RaiseError(ex))
					throw;
			}
			finally
			{
				// Every connection the fill opened is closed, after an error too.
				CloseSession(session);
			}
			filled = true;
			if (AfterFill != null)
				AfterFill(this, e);
		}

		private void FillTable(DiagramSession session, C1DataTable t, FilterConditions filter)
		{
			TableView view = t.TableView;
			DbTable db = view.Table as DbTable;
			if (view.Table == null)
				return;
			// A virtual table with a data adapter fills through the adapter, and no SQL events are
			// raised for it.
			if (db != null && db.DataMode == DataModeEnum.Virtual && db.DataAdapter is DbDataAdapter)
			{
				DbDataAdapter adapter = (DbDataAdapter)db.DataAdapter;
				MapAdapter(adapter, view);
				adapter.Fill(t.Table);
				// AcceptChanges makes the filled rows Unchanged, so Update does not write them
				// back.
				t.Table.AcceptChanges();
				return;
			}
			Connection conn = ConnectionOf(view.Table);
			IDbConnection cn = Open(session, conn);
			ArrayList columns = new ArrayList();
			string fields = "", from = "", where = "", order = "", sql;
			if (db != null && db.DataMode == DataModeEnum.Virtual)
				sql = db.SelectCommandText;
			else
			{
				foreach (TableViewField f in view.Fields)
				{
					string source = SourceOf(conn, view.Table, f);
					// A field bound to no database column is not selected and stays empty.
					if (source == null)
						continue;
					fields += (fields == "" ? "" : ", ") + source;
					// columns records which DataColumn each selected expression fills, in SELECT
					// order; hidden part columns come after the view fields.
					columns.Add(t.Table.Columns[f.Name]);
				}
				foreach (DataColumn col in t.Table.Columns)
					if (col.ExtendedProperties["Part"] is TableViewField)
					{
						fields += (fields == "" ? "" : ", ") + PartSource(conn, (TableViewField)col.ExtendedProperties["Part"]);
						columns.Add(col);
					}
				from = FromOf(conn, view.Table);
				foreach (FilterCondition fc in filter)
					if (fc.TableView == view && fc.ConditionText.Trim() != "")
						where += (where == "" ? "" : " AND ") + "(" + fc.ConditionText + ")";
				order = view.FillSort;
				sql = "SELECT " + (fields == "" ? "*" : fields) + " FROM " + from + (where == "" ? "" : " WHERE " + where) + (order.Trim() == "" ? "" : " ORDER BY " + order);
			}
			string generated = sql;
			object command = null;
			// A handler can change the SQL or supply its own command; any status other than Ok
			// leaves this table empty.
			DataSetEventStatusEnum status = schemaDef.RaiseBeforeGenerateSql(view, filter, DataSetEventStatusEnum.Ok, ref command, ref sql);
			if (status != DataSetEventStatusEnum.Ok)
				return;
			IDbCommand cmd = command as IDbCommand;
			if (cmd == null)
			{
				cmd = cn.CreateCommand();
				cmd.CommandText = sql;
				IExpressTable express = SourceOf(view.Name) as IExpressTable;
				if (db != null && db.DataMode == DataModeEnum.Virtual && express != null && express.CommandType == CommandTypeEnum.Storedprocedure)
					cmd.CommandType = CommandType.StoredProcedure;
			}
			command = cmd;
			schemaDef.RaiseAfterGenerateSql(view, filter, status, ref command, ref sql, fields, from, where, order);
			cmd = (IDbCommand)command;
			// SQL text changed by a handler takes precedence over the text of the command it
			// returned.
			if (cmd.CommandText != sql)
				cmd.CommandText = sql;
			// A command from a handler without a connection gets this session's.
			if (cmd.Connection == null)
				cmd.Connection = cn;
			using (IDataReader reader = cmd.ExecuteReader())
			{
				// Generated SQL gives the bound fields in order; other statements are matched by
				// column name.
				int[] ordinals = new int[t.Table.Columns.Count];
				for (int i = 0; i < ordinals.Length; i++)
					ordinals[i] = -1;
				for (int i = 0; i < reader.FieldCount; i++)
				{
					// Columns are matched by position only while the SQL is the generated one:
					// with view fields Name, Id, "SELECT Name, Id" fills Name from reader column
					// 0. Otherwise they are matched by name, and the first reader column of a name
					// wins.
					DataColumn col = i < columns.Count && sql == generated ? (DataColumn)columns[i] : ColumnByDbName(view, t.Table, reader.GetName(i));
					if (col != null && ordinals[col.Ordinal] < 0)
						ordinals[col.Ordinal] = i;
				}
				while (reader.Read())
				{
					object[] values = new object[ordinals.Length];
					for (int i = 0; i < ordinals.Length; i++)
						values[i] = ordinals[i] < 0 ? null : reader.GetValue(ordinals[i]);
					t.Table.Rows.Add(values);
				}
			}
			t.Table.AcceptChanges();
		}

		private static DataColumn ColumnByDbName(TableView view, DataTable table, string name)
		{
			foreach (TableViewField f in view.Fields)
			{
				DbTableField db = f.Target as DbTableField;
				// Names are compared ignoring case; a field with neither target nor table field is
				// matched by its own name.
				if (db != null ? string.Compare(db.DbFieldName, name, true) == 0 : f.Target == null && f.TableField == null && string.Compare(f.Name, name, true) == 0)
					return table.Columns[f.Name];
			}
			return null;
		}

		/// <summary>
		/// Maps the adapter's source columns to the view's columns.
		/// </summary>
		private static void MapAdapter(DbDataAdapter adapter, TableView view)
		{
			DataTableMapping map = adapter.TableMappings.Contains("Table") ? adapter.TableMappings["Table"] : adapter.TableMappings.Add("Table", view.Name);
			map.DataSetTable = view.Name;
			// Clearing the column mappings first drops any that do not belong to this view.
			map.ColumnMappings.Clear();
			foreach (TableViewField f in view.Fields)
			{
				DbTableField db = f.Target as DbTableField;
				if (db != null)
					map.ColumnMappings.Add(db.DbFieldName, f.Name);
			}
		}

		private static Connection ConnectionOf(Table table)
		{
			CompositeTable ct = table as CompositeTable;
			// A composite table uses the connection of its first view's table.
			if (ct != null && ct.CompositeTableDef.TableViews.Count > 0)
				table = ct.CompositeTableDef.TableViews[0].Table;
			DbTable db = table as DbTable;
			Schema s = table == null ? null : table.Schema;
			// The table's own connection counts only when the schema lists it; otherwise the
			// schema's first connection is used, and with none listed, the table's own.
			if (db != null && db.Connection != null && (s == null || s.Connections.IndexOfItem(db.Connection) >= 0))
				return db.Connection;
			return s == null || s.Connections.Count == 0 ? (db == null ? null : db.Connection) : s.Connections[0];
		}

		private static IDbConnection Open(DiagramSession session, Connection conn)
		{
			// One open connection per Connection is kept per session and shared by all tables of a
			// fill or update.
			IDbConnection cn = (IDbConnection)session.Connections[conn];
			if (cn == null)
			{
				cn = conn.CreateDbConnection();
				cn.Open();
				session.Connections[conn] = cn;
			}
			return cn;
		}

		private static void CloseSession(DiagramSession session)
		{
			foreach (IDbConnection cn in session.Connections.Values)
				cn.Dispose();
			session.Connections.Clear();
		}

		private static string Quote(Connection conn, string name)
		{
			// Plain identifiers stay unquoted unless the connection always escapes names. Quotes
			// inside a name are doubled: Order]s becomes [Order]]s], and on Oracle My"Tab becomes
			// "My""Tab".
			bool plain = System.Text.RegularExpressions.Regex.IsMatch(name, @"^[A-Za-z_][A-Za-z0-9_]*$");
			if (plain && !conn.SqlInfo.AlwaysEscapeNames)
				return name;
			if (conn.ConnectionType == ConnectionTypeEnum.Oracle || conn.ConnectionType == ConnectionTypeEnum.MSOracle)
				return "\"" + name.Replace("\"", "\"\"") + "\"";
			return "[" + name.Replace("]", "]]") + "]";
		}

		/// <summary>
		/// The SELECT expression of a view field, or null for a field bound to no column.
		/// </summary>
		private static string SourceOf(Connection conn, Table table, TableViewField f)
		{
			DbTableField db = f.Target as DbTableField;
			if (db == null)
				return null;
			CompositeTableField cf = f.TableField as CompositeTableField;
			if (table is CompositeTable)
				return cf == null || cf.TableViewField == null ? null : PartSource(conn, cf.TableViewField);
			return Quote(conn, db.DbFieldName);
		}

		/// <summary>
		/// The SELECT expression of a field of a composite table's view.
		/// </summary>
		private static string PartSource(Connection conn, TableViewField f)
		{
			return Quote(conn, f.TableView.Name) + "." + Quote(conn, DbName(f.Target as TableField));
		}

		/// <summary>
		/// The FROM clause: the table, or a composite table's views joined along its view
		/// relations.
		/// </summary>
		private static string FromOf(Connection conn, Table table)
		{
			CompositeTable ct = table as CompositeTable;
			if (ct == null)
				return Quote(conn, ((DbTable)table).DbTableName);
			CompositeTableDef def = ct.CompositeTableDef;
			ArrayList joined = new ArrayList();
			string from = "";
			// Each view not yet reached starts a group joined to the rest by CROSS JOIN. Relations
			// then attach the view at their other end by LEFT OUTER JOIN until no relation links a
			// joined view to an unjoined one. Views Orders and Customers, related on Customers.Id
			// = Orders.CustomerId, give "Orders Orders LEFT OUTER JOIN Customers Customers ON
			// Customers.Id = Orders.CustomerId".
			foreach (TableView v in def.TableViews)
			{
				if (joined.Contains(v))
					continue;
				from += (from == "" ? "" : " CROSS JOIN ") + ViewSource(conn, v);
				joined.Add(v);
				bool found = true;
				while (found)
				{
					found = false;
					foreach (ViewRelation r in def.ViewRelations)
					{
						SimpleRelation rel = SimpleOf(r.Relation);
						// A relation with both ends joined, or neither, adds nothing in this pass.
						if (rel == null || r.Parent == null || r.Child == null || joined.Contains(r.Parent) == joined.Contains(r.Child))
							continue;
						TableView other = joined.Contains(r.Parent) ? r.Child : r.Parent;
						string on = "";
						foreach (JoinCondition j in rel.Joins)
							on += (on == "" ? "" : " AND ") + Quote(conn, r.Parent.Name) + "." + Quote(conn, DbName(j.ParentField))
								+ " = " + Quote(conn, r.Child.Name) + "." + Quote(conn, DbName(j.ChildField));
						// A relation without joins attaches with ON 1 = 1.
						from += " LEFT OUTER JOIN " + ViewSource(conn, other) + " ON " + (on == "" ? "1 = 1" : on);
						joined.Add(other);
						found = true;
					}
				}
			}
			return from;
		}

		private static string ViewSource(Connection conn, TableView v)
		{
			DbTable db = v.Table as DbTable;
			// The view name is the table alias that PartSource and the ON clauses refer to.
			return Quote(conn, db == null ? v.Name : db.DbTableName) + " " + Quote(conn, v.Name);
		}

		private static string DbName(TableField f)
		{
			DbTableField db = f as DbTableField;
			return db != null ? db.DbFieldName : f == null ? "" : f.Name;
		}

		private void DoUpdate()
		{
			EnsureStructure();
			Diagram def = CurrentDef;
			string defName = def == null ? "" : def.Name;
			DiagramSession session = new DiagramSession();
			// A BeforeUpdate handler can stop the update before any row is written.
			if (schemaDef.RaiseBeforeUpdate(defName, session) != DataSetEventStatusEnum.Ok)
				return;
			// Only the first error goes to AfterUpdate; every failed row still gets its RowError
			// and UpdateError.
			Exception firstError = null;
			try
			{
				// Deletes go child tables first, inserts and changes parent tables first.
				for (int i = tables.Count - 1; i >= 0; i--)
					foreach (DataRow row in tables[i].Table.Select(null, null, DataViewRowState.Deleted))
						if (!UpdateRow(session, defName, tables[i], row, ref firstError))
							return;
				foreach (C1DataTable t in tables)
					foreach (DataRow row in t.Table.Select(null, null, DataViewRowState.Added | DataViewRowState.ModifiedCurrent))
						if (!UpdateRow(session, defName, t, row, ref firstError))
							return;
			}
			finally
			{
				CloseSession(session);
				schemaDef.RaiseAfterUpdate(defName, session, firstError == null ? DataSetEventStatusEnum.Ok : DataSetEventStatusEnum.Error, firstError);
			}
		}

		/// <summary>
		/// Writes a changed row of a table view to the database at once; a row the database
		/// refuses raises UpdateError.
		/// </summary>
		internal void CommitRow(string viewName, DataRow row)
		{
			C1DataTable t = tables[viewName];
			// Rows of another table, and rows that are unchanged or detached, are not written.
			if (t == null || row.Table != t.Table || row.RowState == DataRowState.Unchanged || row.RowState == DataRowState.Detached)
				return;
			Diagram def = CurrentDef;
			DiagramSession session = new DiagramSession();
			// The error is not returned; UpdateRow has already reported it through UpdateError and
			// the source's handler.
			Exception error = null;
			try
			{
				UpdateRow(session, def.Name, t, row, ref error);
			}
			finally
			{
				CloseSession(session);
			}
		}

		/// <summary>
		/// Writes one row; returns false when a handler cancels the update.
		/// </summary>
		private bool UpdateRow(DiagramSession session, string defName, C1DataTable t, DataRow row, ref Exception firstError)
		{
			TableView view = t.TableView;
			DbTable db = view.Table as DbTable;
			CompositeTable ct = view.Table as CompositeTable;
			// Views over other kinds of table are passed over as written.
			if (db == null && ct == null)
				return true;
			// The state is read before writing, because the adapter and AcceptChanges change it.
			DataRowState state = row.RowState;
			Connection conn = ConnectionOf(view.Table);
			// A virtual table with an adapter opens no connection here; the adapter writes the row
			// itself.
			IDbConnection cn = db != null && db.DataMode == DataModeEnum.Virtual && db.DataAdapter is DbDataAdapter ? null : Open(session, conn);
			object insert = null, delete = null, update = null, select = null;
			// Statements are built before BeforeUpdateRow so handlers can see or replace them; a
			// composite row builds its own in WriteComposite.
			if (cn != null && db != null)
			{
				if (state == DataRowState.Added)
					insert = BuildInsert(cn, conn, db, Bound(view, row.Table, null), row);
				else if (state == DataRowState.Deleted)
					delete = BuildDelete(cn, conn, db, Bound(view, row.Table, null), row);
				else
					update = BuildUpdate(cn, conn, db, Bound(view, row.Table, null), row);
			}
			C1DataRow crow = t.RowOf(row);
			RowEventStatusEnum status = schemaDef.RaiseBeforeUpdateRow(session, defName, crow, ref insert, ref delete, ref update, ref select);
			// Cancel stops the whole update; Skip leaves the row changed for the next Update.
			if (status == RowEventStatusEnum.Cancel)
				return false;
			if (status == RowEventStatusEnum.Skip)
				return true;
			Exception error = null;
			SqlResultStatusEnum sqlStatus = SqlResultStatusEnum.Success;
			try
			{
				if (cn == null)
				{
					DbDataAdapter adapter = (DbDataAdapter)db.DataAdapter;
					MapAdapter(adapter, view);
					adapter.Update(new DataRow[] { row });
				}
				else if (ct != null)
					WriteComposite(cn, conn, ct.CompositeTableDef, view, row, state);
				else
				{
					IDbCommand cmd = (IDbCommand)(state == DataRowState.Added ? insert : state == DataRowState.Deleted ? delete : update);
					// BuildUpdate gives null when no column has changed; the row is then only
					// accepted.
					if (cmd != null)
						Execute(cn, conn, db, Bound(view, row.Table, null), row, state, cmd);
				}
			}
			catch (Exception ex)
			{
				error = ex;
				sqlStatus = SqlResultStatusEnum.Failure;
				// AfterUpdateRow sees the failure and may clear the error, in which case the row
				// is accepted as written.
				status = RowEventStatusEnum.Error;
			}
			status = schemaDef.RaiseAfterUpdateRow(session, defName, crow, status, ref error, ref sqlStatus, insert, delete, update, select);
			if (error != null)
			{
				if (firstError == null)
					firstError = error;
				// The row keeps its changes and error text, so the next Update tries it again.
				row.RowError = error.Message;
				if (UpdateError != null)
					UpdateError(this, new DataSetEventArgs(this, DataSetEventStatusEnum.Error, error));
				BaseDataTableSource source = SourceOf(view.Name);
				if (source != null)
					source.OnUpdateError(error);
				// After an error the remaining rows are still written unless a handler asked to
				// cancel.
				return status != RowEventStatusEnum.Cancel;
			}
			// An adapter has already accepted the row, and a deleted row is then gone.
			if (row.RowState != DataRowState.Detached)
			{
				row.ClearErrors();
				row.AcceptChanges();
			}
			return status != RowEventStatusEnum.Cancel;
		}

		private static void Execute(IDbConnection cn, Connection conn, DbTable db, ArrayList bound, DataRow row, DataRowState state, IDbCommand cmd)
		{
			if (cmd.Connection == null)
				cmd.Connection = cn;
			int count = cmd.ExecuteNonQuery();
			// No row affected by an update or delete means the row no longer has its original key
			// or locate values; an insert is not checked this way.
			if (count == 0 && state != DataRowState.Added)
				throw new DBConcurrencyException("The row was not found in the database table " + db.DbTableName + ".");
			// The identity is read at once on the same connection, since SCOPE_IDENTITY and
			// last_insert_rowid depend on the session that inserted.
			if (state == DataRowState.Added)
				ReadIdentity(cn, conn, bound, row);
		}

		/// <summary>
		/// Writes a composite row to the database tables of its views that are not read-only and
		/// that hold a part of the row: inserts and changes go parent views first, deletes child
		/// views first; the key values of an inserted parent go on to its child views' join fields.
		/// </summary>
		private static void WriteComposite(IDbConnection cn, Connection conn, CompositeTableDef def, TableView view, DataRow row, DataRowState state)
		{
			ArrayList parts = new ArrayList();
			// Passes repeat until one adds no view; a view is ready once the parent of every
			// relation naming it as child is placed, a relation to itself aside. With Customers as
			// parent of Orders, the first pass places Customers, then Orders. Views in a cycle
			// never become ready and are not written.
			for (int count = -1; count != parts.Count; )
			{
				count = parts.Count;
				foreach (TableView v in def.TableViews)
				{
					bool ready = !parts.Contains(v);
					foreach (ViewRelation r in def.ViewRelations)
						ready &= r.Child != v || r.Parent == null || r.Parent == v || parts.Contains(r.Parent);
					if (ready)
						parts.Add(v);
				}
			}
			if (state == DataRowState.Deleted)
				parts.Reverse();
			foreach (TableView part in parts)
			{
				DbTable db = part.Table as DbTable;
				ArrayList bound = Bound(view, row.Table, part);
				bool hasRow = false;
				foreach (object[] pair in bound)
				{
					DataColumn col = (DataColumn)pair[1];
					if (state == DataRowState.Added)
						hasRow |= col.ColumnMapping != MappingType.Hidden && row[col] != DBNull.Value;
					else
						hasRow |= row[col, DataRowVersion.Original] != DBNull.Value;
				}
				if (part.ReadOnly || db == null || !hasRow)
					continue;
				IDbCommand cmd = state == DataRowState.Added ? BuildInsert(cn, conn, db, bound, row)
					: state == DataRowState.Deleted ? BuildDelete(cn, conn, db, bound, row) : BuildUpdate(cn, conn, db, bound, row);
				if (cmd != null)
					Execute(cn, conn, db, bound, row, state, cmd);
				if (state != DataRowState.Added)
					continue;
				// After an insert, the parent's key, now read back, goes into the child views'
				// join columns, so Customers.Id 7 gives Orders.CustomerId 7 before Orders is
				// inserted.
				foreach (ViewRelation r in def.ViewRelations)
					if (r.Parent == part && r.Child != null && SimpleOf(r.Relation) != null)
						foreach (JoinCondition j in SimpleOf(r.Relation).Joins)
						{
							DataColumn from = BoundColumn(bound, j.ParentField), to = BoundColumn(Bound(view, row.Table, r.Child), j.ChildField);
							if (from != null && to != null && row[from] != DBNull.Value)
								Set(row, to, row[from]);
						}
			}
		}

		/// <summary>
		/// The bound database fields of the view with their columns; with a part, only those of
		/// that view of a composite table's definition, its hidden columns included.
		/// </summary>
		private static ArrayList Bound(TableView view, DataTable table, TableView part)
		{
			ArrayList list = new ArrayList();
			foreach (TableViewField f in view.Fields)
			{
				CompositeTableField cf = f.TableField as CompositeTableField;
				// Without a part, every view field bound to a database field with a column; with a
				// part, only composite fields taken from that view.
				if (f.Target is DbTableField && table.Columns[f.Name] != null && (part == null || cf != null && cf.TableViewField != null && cf.TableViewField.TableView == part))
					list.Add(new object[] { f.Target, table.Columns[f.Name] });
			}
			foreach (DataColumn col in table.Columns)
			{
				TableViewField vf = col.ExtendedProperties["Part"] as TableViewField;
				if (vf != null && vf.TableView == part)
					list.Add(new object[] { vf.Target, col });
			}
			return list;
		}

		private static DataColumn BoundColumn(ArrayList bound, Field field)
		{
			foreach (object[] pair in bound)
				if (pair[0] == field)
					return (DataColumn)pair[1];
			return null;
		}

		private static void Set(DataRow row, DataColumn col, object value)
		{
			// ReadOnly is lifted for the assignment alone. The value is converted to the column
			// type, so a long 7 read back goes into an Int32 column.
			bool readOnly = col.ReadOnly;
			col.ReadOnly = false;
			row[col] = Convert.ChangeType(value, col.DataType);
			col.ReadOnly = readOnly;
		}

		private static void AddParameter(IDbCommand cmd, Connection conn, object value)
		{
			IDbDataParameter p = cmd.CreateParameter();
			// The name is the placeholder without a leading '?': @p0, :p0, or p0 for positional
			// providers. Placeholders are numbered by the parameter count, keeping text and
			// parameters in step: "UPDATE T SET A = @p0 WHERE Id = @p1".
			p.ParameterName = Placeholder(conn, cmd.Parameters.Count).TrimStart('?');
			if (p.ParameterName == "")
				p.ParameterName = "p" + cmd.Parameters.Count;
			// A null value is sent as DBNull.
			p.Value = value == null ? DBNull.Value : value;
			cmd.Parameters.Add(p);
		}

		private static string Placeholder(Connection conn, int index)
		{
			switch (conn.ConnectionType)
			{
				case ConnectionTypeEnum.SqlServer: return "@p" + index;
				case ConnectionTypeEnum.Oracle:
				case ConnectionTypeEnum.MSOracle: return ":p" + index;
				default: return "?";
			}
		}

		private static IDbCommand BuildInsert(IDbConnection cn, Connection conn, DbTable db, ArrayList bound, DataRow row)
		{
			IDbCommand cmd = cn.CreateCommand();
			string names = "", values = "";
			foreach (object[] pair in bound)
			{
				DbTableField f = (DbTableField)pair[0];
				object value = row[(DataColumn)pair[1]];
				// Identity and read-only fields are the database's; a null is left to its default.
				if (f.AutoIncrement == AutoIncrementEnum.UseDataSourceDefaultValue || f.UpdateSet == FieldUpdateSetModeEnum.ReadOnly || f.UpdateIgnore || value == DBNull.Value)
					continue;
				names += (names == "" ? "" : ", ") + Quote(conn, f.DbFieldName);
				values += (values == "" ? "" : ", ") + Placeholder(conn, cmd.Parameters.Count);
				AddParameter(cmd, conn, value);
			}
			// With no field to set, the row is inserted with DEFAULT VALUES.
			cmd.CommandText = names == "" ? "INSERT INTO " + Quote(conn, db.DbTableName) + " DEFAULT VALUES"
				: "INSERT INTO " + Quote(conn, db.DbTableName) + " (" + names + ") VALUES (" + values + ")";
			return cmd;
		}

		private static IDbCommand BuildUpdate(IDbConnection cn, Connection conn, DbTable db, ArrayList bound, DataRow row)
		{
			IDbCommand cmd = cn.CreateCommand();
			string set = "";
			foreach (object[] pair in bound)
			{
				DbTableField f = (DbTableField)pair[0];
				DataColumn col = (DataColumn)pair[1];
				if (f.UpdateSet == FieldUpdateSetModeEnum.ReadOnly || f.UpdateIgnore || f.AutoIncrement == AutoIncrementEnum.UseDataSourceDefaultValue
					|| row[col, DataRowVersion.Original].Equals(row[col, DataRowVersion.Current]))
					continue;
				set += (set == "" ? "" : ", ") + Quote(conn, f.DbFieldName) + " = " + Placeholder(conn, cmd.Parameters.Count);
				AddParameter(cmd, conn, row[col]);
			}
			// Null means there is nothing to write.
			if (set == "")
				return null;
			cmd.CommandText = "UPDATE " + Quote(conn, db.DbTableName) + " SET " + set + Where(cmd, conn, bound, row);
			return cmd;
		}

		private static IDbCommand BuildDelete(IDbConnection cn, Connection conn, DbTable db, ArrayList bound, DataRow row)
		{
			IDbCommand cmd = cn.CreateCommand();
			cmd.CommandText = "DELETE FROM " + Quote(conn, db.DbTableName) + Where(cmd, conn, bound, row);
			return cmd;
		}

		/// <summary>
		/// Locates the row by its original key values, or by its locate fields when the table has
		/// no key.
		/// </summary>
		private static string Where(IDbCommand cmd, Connection conn, ArrayList bound, DataRow row)
		{
			bool hasKey = false;
			foreach (object[] pair in bound)
				hasKey |= ((DbTableField)pair[0]).PrimaryKey;
			string where = "";
			foreach (object[] pair in bound)
			{
				DbTableField f = (DbTableField)pair[0];
				// Key fields locate the row; only a table without key fields uses its locate
				// fields. Original values find the row as it was read.
				if (hasKey ? !f.PrimaryKey : !f.UpdateLocate)
					continue;
				object value = row[(DataColumn)pair[1], DataRowVersion.Original];
				where += (where == "" ? "" : " AND ") + Quote(conn, f.DbFieldName);
				if (value == DBNull.Value)
					where += " IS NULL";
				else
				{
					where += " = " + Placeholder(conn, cmd.Parameters.Count);
					AddParameter(cmd, conn, value);
				}
			}
			return where == "" ? "" : " WHERE " + where;
		}

		/// <summary>
		/// Reads the values the database gave the identity fields of an inserted row.
		/// </summary>
		private static void ReadIdentity(IDbConnection cn, Connection conn, ArrayList bound, DataRow row)
		{
			foreach (object[] pair in bound)
			{
				DbTableField f = (DbTableField)pair[0];
				if (f.AutoIncrement != AutoIncrementEnum.UseDataSourceDefaultValue)
					continue;
				using (IDbCommand cmd = cn.CreateCommand())
				{
					switch (conn.ConnectionType)
					{
						case ConnectionTypeEnum.SqlServer: cmd.CommandText = "SELECT SCOPE_IDENTITY()"; break;
						case ConnectionTypeEnum.Oracle:
						case ConnectionTypeEnum.MSOracle:
							// An Oracle identity field without a sequence name is not read back.
							if (f.AutoIncrementSequenceName == "")
								continue;
							cmd.CommandText = "SELECT " + f.AutoIncrementSequenceName + ".CURRVAL FROM DUAL";
							break;
						// last_insert_rowid is SQLite's function for the last inserted row id.
						default: cmd.CommandText = "SELECT last_insert_rowid()"; break;
					}
					object value = cmd.ExecuteScalar();
					// When no value comes back, the row keeps its temporary negative value.
					if (value != null && value != DBNull.Value)
						Set(row, (DataColumn)pair[1], value);
				}
			}
		}

		#endregion

		#region Relations, binding and XML

		internal ArrayList GetChildRows(C1DataRow row, string relationName)
		{
			ArrayList list = new ArrayList();
			DataRelation rel = ds.Relations[relationName];
			// The relation is followed only when this row's table is its parent.
			if (rel != null && rel.ParentTable == row.Row.Table)
				foreach (DataRow child in row.Row.GetChildRows(rel))
					list.Add(tables[rel.ChildTable.TableName].RowOf(child));
			Diagram def = CurrentDef;
			ViewRelation vr = def == null ? null : def.ViewRelations[relationName];
			// GetRowsEvent lets the view's source, or else the first source, change the child
			// list.
			if (vr != null && vr.GetRowsEvent)
			{
				BaseDataTableSource source = SourceOf(row.DataTable.Name);
				if (source == null && sources.Count > 0)
					source = (BaseDataTableSource)sources[0];
				if (source != null)
					source.RaiseGetChildRows(row, ref list, relationName);
			}
			return list;
		}

		internal C1DataRow GetParentRow(C1DataRow row, string relationName)
		{
			DataRelation rel = ds.Relations[relationName];
			DataRow parent = rel != null && rel.ChildTable == row.Row.Table ? row.Row.GetParentRow(rel) : null;
			C1DataRow result = parent == null ? null : tables[rel.ParentTable.TableName].RowOf(parent);
			BaseDataTableSource source = SourceOf(row.DataTable.Name);
			// The event is asked only when the relation gives no parent row.
			if (result == null && source != null)
				source.RaiseGetParentRow(row, out result, relationName);
			return result;
		}

		bool IListSource.ContainsListCollection { get { return true; } }

		/// <summary>
		/// The tables, with the relations offered to binding as their child lists; filled first
		/// when FillOnRequest is set.
		/// </summary>
		public IList GetList()
		{
			FillIfRequested();
			return ((IListSource)ds).GetList();
		}

		private void FillIfRequested()
		{
			EnsureStructure();
			// actionDepth == 0 keeps a list read during a Fill or Update event from starting a
			// nested fill.
			if (fillOnRequest && !filled && actionDepth == 0)
				Fill();
		}

		/// <summary>
		/// The rows of a table view, as the list a control binds to.
		/// </summary>
		internal IList GetTableList(string viewName)
		{
			FillIfRequested();
			DataTable dt = ds.Tables[viewName];
			if (dt == null)
				return new ArrayList();
			C1DataTable t = tables[viewName];
			DataView dv = dt.DefaultView;
			// DefaultView is shared, so these settings apply to every control bound to the table.
			bool readOnly = t.TableView.ReadOnly || (t.TableView.Table != null && t.TableView.Table.ReadOnly);
			dv.AllowEdit = !readOnly;
			dv.AllowNew = !readOnly && t.TableView.AllowAddNew;
			dv.AllowDelete = !readOnly && t.TableView.AllowDelete;
			return dv;
		}

		public void WriteXml(string fileName)
		{
			EnsureStructure();
			ds.WriteXml(fileName);
		}

		public void WriteXml(Stream stream)
		{
			EnsureStructure();
			ds.WriteXml(stream);
		}

		public void WriteXml(XmlTextWriter writer)
		{
			EnsureStructure();
			ds.WriteXml(writer);
		}

		public void ReadXml(string fileName)
		{
			EnsureStructure();
			// IgnoreSchema keeps the built columns, dropping XML data that matches none; filled is
			// set so a later GetList does not fill over the read rows.
			ds.ReadXml(fileName, XmlReadMode.IgnoreSchema);
			filled = true;
		}

		public void ReadXml(Stream stream)
		{
			EnsureStructure();
			ds.ReadXml(stream, XmlReadMode.IgnoreSchema);
			filled = true;
		}

		public void ReadXml(XmlReader reader)
		{
			EnsureStructure();
			ds.ReadXml(reader, XmlReadMode.IgnoreSchema);
			filled = true;
		}

		#endregion
	}
}
