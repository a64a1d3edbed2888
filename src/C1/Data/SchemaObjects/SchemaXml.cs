using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

namespace C1.Data.SchemaObjects
{
	/// <summary>
	/// The XML form of a schema. Objects refer to each other by their index in the owning list.
	/// </summary>
	internal static class SchemaXml
	{
		internal static void Save(Schema schema, Stream stream)
		{
			// Every reference is written as an index into a list as it stands now. Load rebuilds
			// each list in file order so the indexes match.
			XmlDocument doc = new XmlDocument();
			XmlElement root = Child(doc, "Schema");
			Set(root, "IsExpress", schema.IsExpress);
			foreach (Connection c in schema.Connections)
			{
				XmlElement e = Child(root, "Connection");
				Set(e, "Type", c.ConnectionType);
				Set(e, "Name", c.Name);
				Set(e, "ConnectionString", c.ConnectionString);
				Set(e, "AlwaysEscapeNames", c.SqlInfo.AlwaysEscapeNames);
			}
			foreach (Table t in schema.Tables)
			{
				XmlElement e = Child(root, "Table");
				Set(e, "Name", t.Name);
				Set(e, "ReadOnly", t.ReadOnly);
				DbTable db = t as DbTable;
				if (db != null)
				{
					Set(e, "DbTableName", db.DbTableName);
					Set(e, "SelectCommandText", db.SelectCommandText);
					// Load reads a negative index as no connection.
					Set(e, "Connection", schema.Connections.IndexOfItem(db.Connection));
					foreach (DbTableField f in t.Fields)
						SaveField(Child(e, "Field"), f);
				}
				else
				{
					// Every table that is not a DbTable must be a CompositeTable, or the cast
					// throws.
					CompositeTableDef def = ((CompositeTable)t).CompositeTableDef;
					SaveDiagram(Child(e, "Definition"), def, schema);
					foreach (CompositeTableField f in t.Fields)
					{
						XmlElement fe = Child(e, "Field");
						SaveField(fe, f);
						TableViewField vf = f.TableViewField;
						if (vf != null)
						{
							// A bound composite field stores its view's index in the definition
							// and the field's index in that view.
							Set(fe, "View", def.TableViews.IndexOfItem(vf.TableView));
							Set(fe, "ViewField", vf.TableView.Fields.IndexOf(vf));
						}
					}
				}
			}
			foreach (Relation r in schema.Relations)
			{
				XmlElement e = Child(root, "Relation");
				Set(e, "Name", r.Name);
				Set(e, "Parent", schema.Tables.IndexOfItem(r.Parent));
				Set(e, "Child", schema.Tables.IndexOfItem(r.Child));
				SimpleRelation s = r as SimpleRelation;
				if (s != null)
				{
					Set(e, "UpdateCascadeRule", s.UpdateCascadeRule);
					Set(e, "DeleteCascadeRule", s.DeleteCascadeRule);
					Set(e, "EnforceConstraints", s.EnforceConstraints);
					Set(e, "Overridable", s.Overridable);
					foreach (JoinCondition j in s.Joins)
					{
						XmlElement je = Child(e, "Join");
						Set(je, "ParentField", r.Parent == null ? -1 : r.Parent.Fields.IndexOfItem(j.ParentField));
						Set(je, "ChildField", r.Child == null ? -1 : r.Child.Fields.IndexOfItem(j.ChildField));
					}
				}
				else
				{
					CompositeRelation c = (CompositeRelation)r;
					// Load tells composite from simple relations by whether this attribute is
					// present. It is written even when the index is negative.
					Set(e, "SimpleRelation", schema.Relations.IndexOfItem(c.SimpleRelation));
					Set(e, "ParentTableView", ViewIndex(r.Parent, c.ParentTableView));
					Set(e, "ChildTableView", ViewIndex(r.Child, c.ChildTableView));
				}
			}
			foreach (DataSetDef d in schema.DataSetDefs)
				SaveDiagram(Child(root, "DataSetDef"), d, schema);

			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Indent = true;
			// The caller's stream stays open, and UTF-8 is written without a byte order mark.
			settings.CloseOutput = false;
			settings.Encoding = new UTF8Encoding(false);
			using (XmlWriter writer = XmlWriter.Create(stream, settings))
				doc.Save(writer);
		}

		private static int ViewIndex(Table table, TableView view)
		{
			CompositeTable ct = table as CompositeTable;
			return ct == null ? -1 : ct.CompositeTableDef.TableViews.IndexOfItem(view);
		}

		private static void SaveDiagram(XmlElement e, Diagram d, Schema schema)
		{
			Set(e, "Name", d.Name);
			foreach (TableView v in d.TableViews)
			{
				XmlElement ve = Child(e, "TableView");
				Set(ve, "Name", v.Name);
				Set(ve, "Table", schema.Tables.IndexOfItem(v.Table));
				Set(ve, "ReadOnly", v.ReadOnly);
				Set(ve, "AllowAddNew", v.AllowAddNew);
				Set(ve, "AllowDelete", v.AllowDelete);
				Set(ve, "FillSort", v.FillSort);
				Set(ve, "DataAccessMode", v.DataAccessMode);
				foreach (TableViewField f in v.Fields)
				{
					XmlElement fe = Child(ve, "Field");
					SaveField(fe, f);
					Set(fe, "TableField", v.Table == null ? -1 : v.Table.Fields.IndexOfItem(f.TableField));
				}
			}
			foreach (ViewRelation r in d.ViewRelations)
			{
				XmlElement re = Child(e, "ViewRelation");
				Set(re, "Name", r.Name);
				Set(re, "Relation", schema.Relations.IndexOfItem(r.Relation));
				Set(re, "Parent", d.TableViews.IndexOfItem(r.Parent));
				Set(re, "Child", d.TableViews.IndexOfItem(r.Child));
				Set(re, "ExposedInBinding", r.ExposedInBinding);
				Set(re, "GetRowsEvent", r.GetRowsEvent);
			}
		}

		private static void SaveField(XmlElement e, Field f)
		{
			// Raw fields, not properties, are written, so a bound field saves its own values
			// rather than its target's.
			Set(e, "Name", f.name);
			Set(e, "DataType", f.dataType);
			Set(e, "PrimaryKey", f.primaryKey);
			Set(e, "ReadOnly", f.readOnly);
			Set(e, "ReadOnlyUnlessNew", f.readOnlyUnlessNew);
			Set(e, "AutoIncrement", f.autoIncrement);
			Set(e, "AutoIncrementSeed", f.autoIncrementSeed);
			Set(e, "AutoIncrementSequenceName", f.autoIncrementSequenceName);
			Set(e, "AutoIncrementStep", f.autoIncrementStep);
			Set(e, "Unique", f.unique);
			Set(e, "MaxLength", f.maxLength);
			Set(e, "Precision", f.precision);
			Set(e, "Scale", f.scale);
			Set(e, "NativeDbType", f.nativeDbType);
			DbTableField d = f as DbTableField;
			if (d != null)
			{
				Set(e, "DbFieldName", d.dbFieldName);
				Set(e, "AllowDbNull", d.AllowDbNull);
				Set(e, "DataSourceReadOnly", d.DataSourceReadOnly);
				Set(e, "UpdateIgnore", d.UpdateIgnore);
				Set(e, "UpdateLocate", d.UpdateLocate);
				Set(e, "UpdateRefresh", d.UpdateRefresh);
				Set(e, "UpdateSet", d.UpdateSet);
			}
		}

		internal static Schema Load(Stream stream)
		{
			// The reader is not disposed, so the caller's stream stays open. Trailing zero bytes,
			// as in a padded buffer, are cut before parsing.
			string text = new StreamReader(stream).ReadToEnd().TrimEnd('\0');
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(text);
			XmlElement root = doc.DocumentElement;
			Schema schema = new Schema();
			schema.IsExpress = Bool(root, "IsExpress");
			foreach (XmlElement e in root.SelectNodes("Connection"))
			{
				// The type is parsed by member name. An unknown name throws, and so do
				// C1DataEngine and Bridge in CreateConnection.
				Connection c = Connection.CreateConnection(schema, (ConnectionTypeEnum)Enum.Parse(typeof(ConnectionTypeEnum), e.GetAttribute("Type")));
				c.Name = e.GetAttribute("Name");
				c.ConnectionString = e.GetAttribute("ConnectionString");
				c.SqlInfo.AlwaysEscapeNames = Bool(e, "AlwaysEscapeNames");
			}
			XmlNodeList tables = root.SelectNodes("Table");
			foreach (XmlElement e in tables)
			{
				Table t;
				// A Definition child marks a composite table. It is created empty here and filled
				// once all tables and relations exist.
				if (e["Definition"] == null)
				{
					DbTable db = new DbTable(schema, null);
					db.DbTableName = e.GetAttribute("DbTableName");
					db.SelectCommandText = e.GetAttribute("SelectCommandText");
					int c = Int(e, "Connection");
					db.Connection = c < 0 ? null : schema.Connections[c];
					foreach (XmlElement fe in e.SelectNodes("Field"))
						LoadField(fe, new DbTableField(db));
					t = db;
				}
				else
					t = new CompositeTable(schema);
				t.Name = e.GetAttribute("Name");
				t.ReadOnly = Bool(e, "ReadOnly");
			}
			// Relations come after all tables, so Parent and Child indexes can point to any table.
			XmlNodeList relations = root.SelectNodes("Relation");
			foreach (XmlElement e in relations)
			{
				// Composite relations are created now to keep their list index but linked later.
				// Their inner relation may come after them, and their views do not exist yet.
				Relation r = e.HasAttribute("SimpleRelation") ? (Relation)new CompositeRelation(schema) : new SimpleRelation(schema);
				r.Name = e.GetAttribute("Name");
				r.Parent = TableAt(schema, Int(e, "Parent"));
				r.Child = TableAt(schema, Int(e, "Child"));
				SimpleRelation s = r as SimpleRelation;
				if (s == null)
					continue;
				s.UpdateCascadeRule = (ReferentialIntegrityRuleEnum)Enum.Parse(typeof(ReferentialIntegrityRuleEnum), e.GetAttribute("UpdateCascadeRule"));
				s.DeleteCascadeRule = (ReferentialIntegrityRuleEnum)Enum.Parse(typeof(ReferentialIntegrityRuleEnum), e.GetAttribute("DeleteCascadeRule"));
				s.EnforceConstraints = Bool(e, "EnforceConstraints");
				s.Overridable = Bool(e, "Overridable");
				foreach (XmlElement je in e.SelectNodes("Join"))
				{
					JoinCondition j = new JoinCondition(s.Joins);
					j.ParentField = FieldAt(s.Parent, Int(je, "ParentField"));
					j.ChildField = FieldAt(s.Child, Int(je, "ChildField"));
				}
			}
			// tables[i] matches schema.Tables[i] because the new schema received the tables in
			// file order.
			for (int i = 0; i < tables.Count; i++)
			{
				CompositeTable ct = schema.Tables[i] as CompositeTable;
				if (ct == null)
					continue;
				XmlElement e = (XmlElement)tables[i];
				// Definitions load after the relations because their view relations refer to
				// relations by index.
				LoadDiagram(e["Definition"], ct.CompositeTableDef, schema);
				foreach (XmlElement fe in e.SelectNodes("Field"))
				{
					// Composite fields come after the definition, since they point into its view
					// fields.
					CompositeTableField f = new CompositeTableField(ct);
					LoadField(fe, f);
					int v = Int(fe, "View");
					if (v >= 0)
						f.TableViewField = ct.CompositeTableDef.TableViews[v].Fields[Int(fe, "ViewField")];
				}
			}
			for (int i = 0; i < relations.Count; i++)
			{
				CompositeRelation c = schema.Relations[i] as CompositeRelation;
				if (c == null)
					continue;
				XmlElement e = (XmlElement)relations[i];
				int s = Int(e, "SimpleRelation");
				// The index must point to a SimpleRelation, or the cast throws.
				c.SimpleRelation = s < 0 ? null : (SimpleRelation)schema.Relations[s];
				c.ParentTableView = ViewAt(c.Parent, Int(e, "ParentTableView"));
				c.ChildTableView = ViewAt(c.Child, Int(e, "ChildTableView"));
			}
			// Data set definitions come last because they refer to tables, their fields and
			// relations.
			foreach (XmlElement e in root.SelectNodes("DataSetDef"))
				LoadDiagram(e, new DataSetDef(schema), schema);
			return schema;
		}

		private static void LoadDiagram(XmlElement e, Diagram d, Schema schema)
		{
			d.Name = e.GetAttribute("Name");
			foreach (XmlElement ve in e.SelectNodes("TableView"))
			{
				Table table = TableAt(schema, Int(ve, "Table"));
				TableView v = d is CompositeTableDef ? new CompositeDefView((CompositeTableDef)d, table) : new TableView(d, table);
				v.Name = ve.GetAttribute("Name");
				// A CompositeDefView has just filled its fields from the table. Clearing them
				// leaves only the saved ones.
				v.Fields.Clear();
				v.ReadOnly = Bool(ve, "ReadOnly");
				// A missing attribute reads as false here, overriding the constructor's true.
				v.AllowAddNew = Bool(ve, "AllowAddNew");
				v.AllowDelete = Bool(ve, "AllowDelete");
				v.FillSort = ve.GetAttribute("FillSort");
				v.DataAccessMode = (DataAccessModeEnum)Enum.Parse(typeof(DataAccessModeEnum), ve.GetAttribute("DataAccessMode"));
				foreach (XmlElement fe in ve.SelectNodes("Field"))
				{
					TableViewField f = new TableViewField(v);
					LoadField(fe, f);
					f.TableField = FieldAt(table, Int(fe, "TableField"));
				}
			}
			foreach (XmlElement re in e.SelectNodes("ViewRelation"))
			{
				int ri = Int(re, "Relation");
				Relation rel = ri < 0 ? null : schema.Relations[ri];
				ViewRelation r = d is CompositeTableDef ? new CompositeDefRelation((CompositeTableDef)d, rel) : new ViewRelation(d, rel);
				r.Name = re.GetAttribute("Name");
				int p = Int(re, "Parent"), c = Int(re, "Child");
				r.Parent = p < 0 ? null : d.TableViews[p];
				r.Child = c < 0 ? null : d.TableViews[c];
				r.ExposedInBinding = Bool(re, "ExposedInBinding");
				r.GetRowsEvent = Bool(re, "GetRowsEvent");
			}
		}

		private static void LoadField(XmlElement e, Field f)
		{
			f.name = e.GetAttribute("Name");
			f.dataType = e.GetAttribute("DataType");
			f.primaryKey = Bool(e, "PrimaryKey");
			f.readOnly = Bool(e, "ReadOnly");
			f.readOnlyUnlessNew = Bool(e, "ReadOnlyUnlessNew");
			f.autoIncrement = (AutoIncrementEnum)Enum.Parse(typeof(AutoIncrementEnum), e.GetAttribute("AutoIncrement"));
			f.autoIncrementSeed = long.Parse(e.GetAttribute("AutoIncrementSeed"), CultureInfo.InvariantCulture);
			f.autoIncrementSequenceName = e.GetAttribute("AutoIncrementSequenceName");
			f.autoIncrementStep = long.Parse(e.GetAttribute("AutoIncrementStep"), CultureInfo.InvariantCulture);
			f.unique = Bool(e, "Unique");
			f.maxLength = Int(e, "MaxLength");
			// Save wrote a byte, so the value fits; a larger number would be cut, e.g. 300 becomes
			// 44.
			f.precision = (byte)Int(e, "Precision");
			f.scale = (byte)Int(e, "Scale");
			f.nativeDbType = Int(e, "NativeDbType");
			DbTableField d = f as DbTableField;
			if (d != null)
			{
				// The raw value is kept, so an empty name keeps falling back to Name.
				d.dbFieldName = e.GetAttribute("DbFieldName");
				d.AllowDbNull = Bool(e, "AllowDbNull");
				d.DataSourceReadOnly = Bool(e, "DataSourceReadOnly");
				d.UpdateIgnore = Bool(e, "UpdateIgnore");
				// These overwrite the true defaults the DbTableField constructor set.
				d.UpdateLocate = Bool(e, "UpdateLocate");
				d.UpdateRefresh = Bool(e, "UpdateRefresh");
				d.UpdateSet = (FieldUpdateSetModeEnum)Enum.Parse(typeof(FieldUpdateSetModeEnum), e.GetAttribute("UpdateSet"));
			}
		}

		private static Table TableAt(Schema schema, int index)
		{
			return index < 0 ? null : schema.Tables[index];
		}

		private static TableField FieldAt(Table table, int index)
		{
			return table == null || index < 0 ? null : table.Fields[index];
		}

		private static TableView ViewAt(Table table, int index)
		{
			CompositeTable ct = table as CompositeTable;
			return ct == null || index < 0 ? null : ct.CompositeTableDef.TableViews[index];
		}

		private static XmlElement Child(XmlNode parent, string name)
		{
			// An XmlDocument has no owner document, so the root element is created from the
			// document itself.
			XmlDocument doc = parent as XmlDocument ?? parent.OwnerDocument;
			return (XmlElement)parent.AppendChild(doc.CreateElement(name));
		}

		private static void Set(XmlElement e, string name, object value)
		{
			// Invariant culture makes numbers round-trip whatever the thread culture. Enums are
			// written by name and bools as True or False.
			e.SetAttribute(name, Convert.ToString(value, CultureInfo.InvariantCulture));
		}

		private static bool Bool(XmlElement e, string name)
		{
			// Only the exact text True is true. A missing attribute gives an empty string and so
			// false.
			return e.GetAttribute(name) == "True";
		}

		private static int Int(XmlElement e, string name)
		{
			// A missing attribute gives an empty string, which int.Parse rejects, so every integer
			// attribute must be present.
			return int.Parse(e.GetAttribute(name), CultureInfo.InvariantCulture);
		}
	}
}
