using System.Collections;
using System.Data;
using C1.Data.SchemaObjects;

namespace C1.Data.Express.Internal
{
	/// <summary>
	/// Keeps an express table, its table view and the schema in step.
	/// </summary>
	internal static class SeltaTiaServices
	{
		internal static bool IsTheOnlyPrimary(SeltaTiaField field)
		{
			if (!field.PrimaryKey)
				return false;
			for (int i = 0; i < field.Table.Fields.Count; i++)
				if (field.Table.Fields[i] != field && field.Table.Fields[i].PrimaryKey)
					return false;
			return true;
		}

		/// <summary>
		/// Drops the tables no table view shows, directly or inside a composite table, with the
		/// relations and view relations that refer to them.
		/// </summary>
		internal static void RemoveUnusedSchemaElements(SeltaTiaConnection connection)
		{
			Schema schema = connection.Schema;
			ArrayList used = new ArrayList();
			for (int i = 0; i < schema.DataSetDefs.Count; i++)
				foreach (TableView v in schema.DataSetDefs[i].TableViews)
					Use(used, v.Table);
			for (int i = schema.Tables.Count - 1; i >= 0; i--)
			{
				if (used.Contains(schema.Tables[i]))
					continue;
				// A composite table takes the relations that join its views along.
				CompositeTable ct = schema.Tables[i] as CompositeTable;
				if (ct != null)
					foreach (ViewRelation vr in ct.CompositeTableDef.ViewRelations)
						RemoveRelation(vr.Relation);
				schema.Tables.RemoveAt(i);
			}
			for (int i = schema.Relations.Count - 1; i >= 0; i--)
			{
				Relation r = schema.Relations[i];
				if ((r.Parent != null && !used.Contains(r.Parent)) || (r.Child != null && !used.Contains(r.Child)))
					RemoveRelation(r);
			}
			for (int i = 0; i < schema.DataSetDefs.Count; i++)
			{
				DataSetDef def = schema.DataSetDefs[i];
				for (int j = def.ViewRelations.Count - 1; j >= 0; j--)
				{
					ViewRelation vr = def.ViewRelations[j];
					if ((vr.Parent != null && def.TableViews.IndexOf(vr.Parent) < 0) || (vr.Child != null && def.TableViews.IndexOf(vr.Child) < 0))
						def.ViewRelations.RemoveAt(j);
				}
			}
		}

		private static void Use(ArrayList used, Table table)
		{
			if (table == null || used.Contains(table))
				return;
			used.Add(table);
			CompositeTable ct = table as CompositeTable;
			if (ct != null)
				foreach (TableView v in ct.CompositeTableDef.TableViews)
					Use(used, v.Table);
		}

		/// <summary>
		/// Points the table's view at the schema table (a new one drops the old view fields),
		/// drops view fields whose table field is gone and lets the view name follow the table.
		/// </summary>
		internal static void RefreshTableView(SeltaTiaTable table, DbTable dbTable)
		{
			TableView view = table.TableView;
			if (view == null)
				return;
			Table target = dbTable != null ? dbTable : table.SchemaDefinition.Tables[table.SchemaTableName];
			if (dbTable != null)
				table.SchemaTableName = dbTable.Name;
			if (target != null && view.Table != target)
			{
				view.Table = target;
				view.Fields.Clear();
			}
			if (view.Table != null)
				for (int i = view.Fields.Count - 1; i >= 0; i--)
					if (view.Fields[i].TableField != null && view.Table.Fields.IndexOfItem(view.Fields[i].TableField) < 0)
						view.Fields.RemoveAt(i);
			table.UpdateTableName();
		}

		/// <summary>
		/// Gives the table's view one field for each field of its schema table.
		/// </summary>
		internal static void RetrieveFields(SeltaTiaTable table)
		{
			TableView view = table.TableView;
			if (view == null || view.Table == null)
				return;
			view.Fields.Clear();
			foreach (TableField f in view.Table.Fields)
			{
				TableViewField v = new TableViewField(view);
				v.Name = Schema.GetUniqueName(view.Fields, f.Name + "_", f.Name, v);
				v.TableField = f;
			}
		}

		/// <summary>
		/// The schema table of a database table that the importer has opened, made or brought up
		/// to date with its columns; null when the importer does not have it.
		/// </summary>
		internal static DbTable RefreshSimpleTable(Schema schema, SchemaImporter importer, string tableName)
		{
			DataTable dt = tableName == null ? null : importer.InternalDataSet.Tables[tableName];
			if (dt == null || dt.TableName != tableName)
				return null;
			DbTable table = null;
			foreach (Table t in schema.Tables)
			{
				DbTable db = t as DbTable;
				if (db != null && db.DataMode == DataModeEnum.Table && db.DbTableName == tableName)
				{
					table = db;
					break;
				}
			}
			if (table == null)
			{
				table = new DbTable(schema, null);
				table.Name = Schema.GetUniqueName(schema.Tables, tableName + "_", tableName, table);
				table.DbTableName = tableName;
			}
			if (schema.Connections.Count > 0)
				table.Connection = schema.Connections[0];
			foreach (DataColumn c in dt.Columns)
			{
				DbTableField f = table.Fields[c.ColumnName] as DbTableField;
				importer.AssignFieldProperties(f == null ? new DbTableField(table) : f, c);
			}
			for (int i = table.Fields.Count - 1; i >= 0; i--)
				if (!dt.Columns.Contains(table.Fields[i].Name))
					table.Fields.RemoveAt(i);
			return table;
		}

		/// <summary>
		/// The SQL table of an express table, made when it has none; with retrieve, its fields are
		/// read from the result of its statement.
		/// </summary>
		internal static DbTable RefreshSqlTable(SeltaTiaTable table, string selectCommandText, bool retrieve)
		{
			Schema schema = table.SchemaDefinition;
			DbTable db = table.TableView == null ? null : table.TableView.Table as DbTable;
			if ((db == null || db.DbTableName != ExpressMessages.SqlTableTypeName) && selectCommandText != null)
			{
				db = new DbTable(schema, null);
				db.Name = Schema.GetUniqueName(schema.Tables, "SqlTable_", "SqlTable", db);
				db.DbTableName = ExpressMessages.SqlTableTypeName;
				db.Connection = schema.Connections[0];
			}
			if (!retrieve || db == null)
				return db;
			ArrayList names = new ArrayList();
			using (IDbConnection cn = schema.Connections[0].CreateDbConnection())
			{
				cn.Open();
				using (IDbCommand cmd = cn.CreateCommand())
				{
					cmd.CommandText = db.SelectCommandText;
					cmd.CommandType = table.SelectCommandType == CommandTypeEnum.Storedprocedure ? CommandType.StoredProcedure : CommandType.Text;
					using (IDataReader reader = cmd.ExecuteReader(CommandBehavior.SchemaOnly))
					{
						for (int i = 0; i < reader.FieldCount; i++)
						{
							string name = reader.GetName(i);
							DbTableField f = db.Fields[name] as DbTableField;
							if (f == null)
							{
								f = new DbTableField(db);
								f.Name = name;
							}
							f.DbFieldName = name;
							f.Type = reader.GetFieldType(i);
							names.Add(name);
						}
					}
				}
			}
			for (int i = db.Fields.Count - 1; i >= 0; i--)
				if (!names.Contains(db.Fields[i].Name))
					db.Fields.RemoveAt(i);
			return db;
		}

		/// <summary>
		/// A copy of a schema table in another schema; a composite table's sub-tables are those of
		/// the same database table there, copied when missing.
		/// </summary>
		internal static Table CopyTable(Table table, Schema schema)
		{
			DbTable db = table as DbTable;
			if (db != null)
			{
				DbTable copy = new DbTable(schema, null);
				copy.Name = Schema.GetUniqueName(schema.Tables, table.Name + "_", table.Name, copy);
				copy.DbTableName = db.DbTableName;
				copy.SelectCommandText = db.SelectCommandText;
				copy.ReadOnly = db.ReadOnly;
				copy.DataAdapter = db.DataAdapter;
				copy.Connection = schema.Connections.Count > 0 ? schema.Connections[0] : null;
				foreach (DbTableField f in db.Fields)
					new DbTableField(copy).CopyFrom(f);
				return copy;
			}
			CompositeTableDef def = ((CompositeTable)table).CompositeTableDef;
			CompositeTable ct = new CompositeTable(schema);
			ct.Name = Schema.GetUniqueName(schema.Tables, table.Name + "_", table.Name, ct);
			ct.ReadOnly = table.ReadOnly;
			foreach (TableView v in def.TableViews)
			{
				Table sub = SameDbTable(schema, v.Table as DbTable);
				if (sub == null && v.Table != null)
					sub = CopyTable(v.Table, schema);
				CopyTableView(v, new CompositeDefView(ct.CompositeTableDef, null), sub).Name = v.Name;
			}
			foreach (ViewRelation vr in def.ViewRelations)
			{
				SimpleRelation from = vr.Relation as SimpleRelation;
				SimpleRelation rel = new SimpleRelation(schema);
				TableView parent = ViewAt(ct.CompositeTableDef, def, vr.Parent), child = ViewAt(ct.CompositeTableDef, def, vr.Child);
				if (from != null)
				{
					rel.Name = Schema.GetUniqueName(schema.Relations, from.Name + "_", from.Name, rel);
					rel.Parent = MappedTable(ct.CompositeTableDef, def, from.Parent);
					rel.Child = MappedTable(ct.CompositeTableDef, def, from.Child);
					rel.UpdateCascadeRule = from.UpdateCascadeRule;
					rel.DeleteCascadeRule = from.DeleteCascadeRule;
					rel.EnforceConstraints = from.EnforceConstraints;
					foreach (JoinCondition j in from.Joins)
					{
						JoinCondition nj = new JoinCondition(rel.Joins);
						nj.ParentField = j.ParentField == null || rel.Parent == null ? null : rel.Parent.Fields[j.ParentField.Name];
						nj.ChildField = j.ChildField == null || rel.Child == null ? null : rel.Child.Fields[j.ChildField.Name];
					}
				}
				ViewRelation copy = new CompositeDefRelation(ct.CompositeTableDef, rel);
				copy.Name = vr.Name;
				copy.Parent = parent;
				copy.Child = child;
			}
			foreach (CompositeTableField f in table.Fields)
			{
				CompositeTableField copy = new CompositeTableField(ct);
				copy.CopyFrom(f);
				TableViewField vf = f.TableViewField;
				if (vf != null)
				{
					TableView v = ViewAt(ct.CompositeTableDef, def, vf.TableView);
					copy.TableViewField = v == null ? null : v.Fields[vf.Name];
				}
			}
			return ct;
		}

		private static DbTable SameDbTable(Schema schema, DbTable table)
		{
			if (table == null)
				return null;
			foreach (Table t in schema.Tables)
			{
				DbTable db = t as DbTable;
				if (db != null && db.DbTableName == table.DbTableName && db.SelectCommandText == table.SelectCommandText)
					return db;
			}
			return null;
		}

		private static TableView ViewAt(CompositeTableDef to, CompositeTableDef from, TableView view)
		{
			int i = view == null ? -1 : from.TableViews.IndexOf(view);
			return i < 0 ? null : to.TableViews[i];
		}

		private static Table MappedTable(CompositeTableDef to, CompositeTableDef from, Table table)
		{
			for (int i = 0; i < from.TableViews.Count; i++)
				if (from.TableViews[i].Table == table)
					return to.TableViews[i].Table;
			return null;
		}

		/// <summary>
		/// Gives the target view the source view's settings and fields, bound by name to the
		/// fields of the table given, or of the source's table.
		/// </summary>
		internal static TableView CopyTableView(TableView source, TableView target, Table table)
		{
			target.Table = table;
			target.ReadOnly = source.ReadOnly;
			target.AllowAddNew = source.AllowAddNew;
			target.AllowDelete = source.AllowDelete;
			target.FillSort = source.FillSort;
			target.DataAccessMode = source.DataAccessMode;
			target.Fields.Clear();
			foreach (TableViewField f in source.Fields)
			{
				TableViewField copy = new TableViewField(target);
				copy.CopyFrom(f);
				copy.TableField = f.TableField == null || table == null ? null : table.Fields[f.TableField.Name];
			}
			return target;
		}

		internal static TableView CopyTableView(TableView source, TableView target)
		{
			return CopyTableView(source, target, source.Table);
		}

		internal static SeltaTiaTable GetExpressTableByTableView(SeltaTiaConnection connection, TableView view)
		{
			foreach (SeltaTiaTable t in connection.ExpressTablesArray)
				if (t.TableView == view)
					return t;
			return null;
		}

		/// <summary>
		/// Takes a relation out of its schema, with the simple relation a composite one holds and
		/// the view relations that show it.
		/// </summary>
		internal static void RemoveRelation(Relation relation)
		{
			if (relation == null || relation.Schema == null)
				return;
			Schema schema = relation.Schema;
			schema.Relations.Remove(relation);
			CompositeRelation c = relation as CompositeRelation;
			if (c != null && c.SimpleRelation != null)
				RemoveRelation(c.SimpleRelation);
			for (int i = 0; i < schema.DataSetDefs.Count; i++)
			{
				ViewRelationCollection vrs = schema.DataSetDefs[i].ViewRelations;
				for (int j = vrs.Count - 1; j >= 0; j--)
					if (vrs[j].Relation == relation)
						vrs.RemoveAt(j);
			}
		}
	}
}
