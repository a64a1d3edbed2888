using System;

namespace C1.Data.SchemaObjects
{
	/// <summary>
	/// A field of the schema. A field that refers to another (m_refField) reads its properties
	/// through it as far as a table field; unbound, it keeps its own values.
	/// </summary>
	public class Field
	{
		protected bool m_allowSetRefField;
		protected Field m_refField;

		internal string name = "";
		internal string dataType = "";
		internal bool primaryKey;
		internal bool readOnly;
		internal bool readOnlyUnlessNew;
		internal AutoIncrementEnum autoIncrement = AutoIncrementEnum.None;
		internal long autoIncrementSeed = 1;
		internal string autoIncrementSequenceName = "";
		internal long autoIncrementStep = 1;
		internal bool unique;
		internal int maxLength;
		internal byte precision;
		internal byte scale;
		internal int nativeDbType = -1;

		public Field()
		{
		}

		/// <summary>
		/// The table field at the end of the reference chain, or null while none is bound.
		/// </summary>
		internal Field Target
		{
			get
			{
				Field f = m_refField;
				while (f != null && f.m_refField != null)
					f = f.m_refField;
				return f as TableField;
			}
		}

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		/// <summary>
		/// The full name of the field's .NET type. Unbound, a referring field keeps it in the
		/// field it refers to, so a calculated field's type stays in the schema.
		/// </summary>
		public string DataType
		{
			get
			{
				if (Target != null)
					return Target.dataType;
				return m_refField != null ? m_refField.DataType : dataType;
			}
			set
			{
				dataType = value == null ? "" : value;
				if (m_refField != null && Target == null)
					m_refField.DataType = value;
			}
		}

		public Type Type
		{
			get { return DataType == "" ? typeof(string) : Type.GetType(DataType, false) ?? typeof(object); }
			set { DataType = value == null ? "" : value.FullName; }
		}

		public virtual bool Bound { get { return Target != null; } }

		public virtual bool PrimaryKey
		{
			get { return Target != null ? Target.primaryKey : primaryKey; }
			set { primaryKey = value; }
		}

		public virtual bool ReadOnly
		{
			get { return Target != null ? Target.readOnly : readOnly; }
			set { readOnly = value; }
		}

		public virtual bool ReadOnlyUnlessNew
		{
			get { return Target != null ? Target.readOnlyUnlessNew : readOnlyUnlessNew; }
			set { readOnlyUnlessNew = value; }
		}

		public virtual AutoIncrementEnum AutoIncrement
		{
			get { return Target != null ? Target.autoIncrement : autoIncrement; }
			set { autoIncrement = value; }
		}

		public virtual long AutoIncrementSeed
		{
			get { return Target != null ? Target.autoIncrementSeed : autoIncrementSeed; }
			set { autoIncrementSeed = value; }
		}

		public virtual string AutoIncrementSequenceName
		{
			get { return Target != null ? Target.autoIncrementSequenceName : autoIncrementSequenceName; }
			set { autoIncrementSequenceName = value; }
		}

		public virtual long AutoIncrementStep
		{
			get { return Target != null ? Target.autoIncrementStep : autoIncrementStep; }
			set { autoIncrementStep = value; }
		}

		public virtual bool Unique
		{
			get { return Target != null ? Target.unique : unique; }
			set { unique = value; }
		}

		public virtual int MaxLength
		{
			get { return Target != null ? Target.maxLength : maxLength; }
			set { maxLength = value; }
		}

		public virtual byte Precision
		{
			get { return Target != null ? Target.precision : precision; }
			set { precision = value; }
		}

		public virtual byte Scale
		{
			get { return Target != null ? Target.scale : scale; }
			set { scale = value; }
		}

		public virtual int NativeDbType
		{
			get { return Target != null ? Target.nativeDbType : nativeDbType; }
			set { nativeDbType = value; }
		}

		public override string ToString()
		{
			return Name;
		}

		/// <summary>
		/// Takes the field's own settings, not those it reads through its reference.
		/// </summary>
		internal virtual void CopyFrom(Field f)
		{
			name = f.name;
			dataType = f.dataType;
			primaryKey = f.primaryKey;
			readOnly = f.readOnly;
			readOnlyUnlessNew = f.readOnlyUnlessNew;
			autoIncrement = f.autoIncrement;
			autoIncrementSeed = f.autoIncrementSeed;
			autoIncrementSequenceName = f.autoIncrementSequenceName;
			autoIncrementStep = f.autoIncrementStep;
			unique = f.unique;
			maxLength = f.maxLength;
			precision = f.precision;
			scale = f.scale;
			nativeDbType = f.nativeDbType;
		}
	}

	/// <summary>
	/// A field of a schema table; it adds itself to the table's fields.
	/// </summary>
	public abstract class TableField : Field
	{
		private Table table;

		protected TableField(Table table)
		{
			this.table = table;
			if (table != null)
				table.Fields.Add(this);
		}

		public Table Table { get { return table; } }

		public Connection Connection
		{
			get
			{
				DbTable t = Target != null ? ((TableField)Target).Table as DbTable : table as DbTable;
				return t == null ? null : t.Connection;
			}
		}
	}

	/// <summary>
	/// A column of a database table.
	/// </summary>
	public class DbTableField : TableField
	{
		internal string dbFieldName = "";
		internal bool allowDbNull = true;
		private bool dataSourceReadOnly;
		private bool updateIgnore;
		private bool updateLocate;
		private bool updateRefresh;
		private FieldUpdateSetModeEnum updateSet;

		public DbTableField(DbTable table) : base(table)
		{
			UpdateLocate = true;
			UpdateRefresh = true;
		}

		public string DbFieldName
		{
			get { return dbFieldName == "" ? Name : dbFieldName; }
			set { dbFieldName = value == null ? "" : value; }
		}

		public bool AllowDbNull
		{
			get { return allowDbNull; }
			set { allowDbNull = value; }
		}

		internal override void CopyFrom(Field f)
		{
			base.CopyFrom(f);
			DbTableField d = f as DbTableField;
			if (d == null)
				return;
			dbFieldName = d.dbFieldName;
			allowDbNull = d.allowDbNull;
			DataSourceReadOnly = d.DataSourceReadOnly;
			UpdateIgnore = d.UpdateIgnore;
			UpdateLocate = d.UpdateLocate;
			UpdateRefresh = d.UpdateRefresh;
			UpdateSet = d.UpdateSet;
		}

		public bool DataSourceReadOnly { get { return dataSourceReadOnly; } set { dataSourceReadOnly = value; } }
		public bool UpdateIgnore { get { return updateIgnore; } set { updateIgnore = value; } }
		public bool UpdateLocate { get { return updateLocate; } set { updateLocate = value; } }
		public bool UpdateRefresh { get { return updateRefresh; } set { updateRefresh = value; } }
		public FieldUpdateSetModeEnum UpdateSet { get { return updateSet; } set { updateSet = value; } }
	}

	/// <summary>
	/// A field of a composite table: a field of one of the views of its definition.
	/// </summary>
	public class CompositeTableField : TableField
	{
		public CompositeTableField(CompositeTable table) : base(table)
		{
			m_allowSetRefField = true;
		}

		public TableViewField TableViewField
		{
			get { return (TableViewField)m_refField; }
			set { m_refField = value; }
		}
	}

	/// <summary>
	/// A field of a table view, bound to a field of the view's table.
	/// </summary>
	public class TableViewField : Field
	{
		private TableView view;

		public TableViewField(TableView view)
		{
			m_allowSetRefField = true;
			this.view = view;
			if (view != null)
				view.Fields.Add(this);
		}

		public TableView TableView { get { return view; } }

		public TableField TableField
		{
			get { return (TableField)m_refField; }
			set { m_refField = value; }
		}
	}

	/// <summary>
	/// Field settings a data set definition gives its new fields.
	/// </summary>
	public class FieldDefaults
	{
		public FieldDefaults()
		{
		}
	}
}
