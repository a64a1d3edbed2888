using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Design;

using C1.Data.SchemaObjects;
using C1.Data.Express.Internal;
using C1.Data.Designer;

namespace C1.Data.Express
{
	/// <summary>
	/// Creates a new Field object.
	/// </summary>
	public class SeltaTiaField : Field
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="SeltaTiaField"/> object.
		/// </summary>
		public SeltaTiaField()
		: base()
		{
			// Allows the base field to hold a reference field, which backs ViewField.
			m_allowSetRefField = true;
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="SeltaTiaField"/> object.
		/// </summary>
		/// <param name="table">The <see cref="SeltaTiaTable"/> object.</param>
		/// <seealso cref="SeltaTiaTable"/>
		public SeltaTiaField(
			SeltaTiaTable table)
		: base()
		{
			m_allowSetRefField = true;
			m_table = table;
			// Adding to the table's collection runs OnInsertComplete, which creates the view field
			// and makes the name unique.
			this.m_table.Fields.Add(this);
		}
		public override string ToString()
		{
			if (this.Name != null)
				return this.Name;
			else
				return "";
		}
		private SeltaTiaTable m_table;
		private string m_dbTableName = "";
		private string m_dbFieldName = "";
		private string m_fieldName = "";

		internal void SetOwnerTable(SeltaTiaTable table)
		{
			m_table = table;
		}

		// Create the view field if the property is not just an alias
		internal void CreateViewField()
		{
			// Runs once; a field that already has a view field keeps it and its name.
			if (ViewField == null)
			{
				ViewField = new TableViewField(m_table.TableView);
				// Example: with ExpressField and ExpressField_1 taken, the result would be a new
				// suffixed name; the stored name follows the view field.
				ViewField.Name = Schema.GetUniqueName(m_table.TableView.Fields, ExpressMessages.ExpressFieldName + "_", ExpressMessages.ExpressFieldName);
				m_fieldName = ViewField.Name;
			}
		}
		internal void RemoveViewField()
		{
			// Nothing is removed when the view field is not in the table view.
			int index = m_table.TableView.Fields.IndexOf(ViewField);

			if (index > -1)
				m_table.TableView.Fields.RemoveAt(index);
		}
		internal void BindViewField(TableViewField field)
		{
			// The old view field is removed first, so the table view does not keep two entries for
			// this field.
			RemoveViewField();

			this.ViewField = field;
			m_fieldName = field.Name;
			
			
			// For a composite field the stored names come from the underlying table view and its
			// field; for a plain table only the field name is kept.
			if (field.TableField is CompositeTableField)
			{
				TableViewField tf = ((CompositeTableField)field.TableField).TableViewField;

				m_dbTableName = tf.TableView.Name;
				m_dbFieldName = tf.TableField.Name;
			}
			else if (field.TableField != null)
			{
				m_dbTableName = "";
				m_dbFieldName = field.TableField.Name;
			}
		}
		#region Properties
		/// <summary>
		/// Gets the current table being displayed.
		/// </summary>
		[Browsable(false)]
		public SeltaTiaTable Table
		{
			get
			{
				return m_table;
			}
		}
		/// <summary>
		/// Determines whether the Value property can be set.
		/// </summary>
		public override bool Bound 
		{
			get 
			{
				return true;
			}
		}


		internal TableViewField ViewField
		{
			get { return (TableViewField)m_refField; }
			set { m_refField = value; }
		}
		/// <summary>
		/// Gets or sets the physical table name of field in the composite table.
		/// </summary>
		/// <exception cref="System.Exception">
		/// Invalid table name.
		/// </exception>
		[Browsable(false)]
		public string DbTableName
		{
			get
			{
				// For a plain table the name follows the owning table, and is empty while no
				// database field is bound.
				if (!m_table.IsCompositeTable)
				{
					if (DbFieldName.Trim() != "")
						return m_table.DbTableName;
					else
						return "";
				}
				else
					return m_dbTableName;
			}
			set
			{
				// Ignored on plain tables, whose table name comes from the owner.
				if (!m_table.IsCompositeTable)
					return;

				bool found = false;
				for (int i = 0; i < ((CompositeTable)m_table.TableView.Table).CompositeTableDef.TableViews.Count; i++)
				{
					if (((CompositeTable)m_table.TableView.Table).CompositeTableDef.TableViews[i].Name == value)
					{
						// Setting the same name again keeps the bound field.
						if (value != m_dbTableName)
						{
							m_dbTableName = value;
							m_dbFieldName = "";					// reset field name in this table
							ViewField.TableField = null;			// reset reference to the field in the CompositeTable
						}

						found = true;
						break;
					}
				}

				if (!found) // if the table name does not exist in the composite table
				{
					// An empty value is the only unknown name accepted; it clears the binding.
					if (value != "")
						throw new Exception(ExpressMessages.InvalidTableNameMessage);

					m_dbTableName = value;
					m_dbFieldName = "";					// reset field name in this table
					ViewField.TableField = null;			// reset reference in the CompositeTable
				}
			}
		}
		/// <summary>
		/// Gets or sets the physical field name in the combined table that binds to the SeltaTiaField object.
		/// </summary>
		/// <exception cref="System.Exception">
		/// Invalid table name.
		/// </exception>
		/// <exception cref="System.Exception">
		/// Invalid field name.
		/// </exception>
		[Browsable(false)]
		public string DbFieldName
		{
			get
			{
				return m_dbFieldName;
			}
			set
			{
				// Plain table: the value must name a field of the schema table, or be empty to
				// unbind.
				if (!m_table.IsCompositeTable)
				{
					Table table = m_table.SchemaDefinition.Tables[m_table.SchemaTableName];
					int index = -1;

					if (table != null)
						index = table.Fields.IndexOf(value);

					if (index > -1)
						ViewField.TableField = table.Fields[value];
					else
					{
						if (value != "")
							throw new Exception(ExpressMessages.InvalidFieldNameMessage);

						ViewField.TableField = null;
					}
					m_dbFieldName = value;
					return;
				}

				// The binding is cleared first, so a failed lookup below leaves the field unbound.
				ViewField.TableField = null;			// clear current associated TableField

				CompositeTable ct = (CompositeTable)m_table.SchemaDefinition.Tables[m_table.SchemaTableName];
				
				// With no composite table in the schema the name is not stored.
				if (ct == null)
					return;

				int i = 0;
				bool found = false;
				
				// Check for previously created CompositeTableField
				while (!found && i < ct.Fields.Count)
				{
					CompositeTableField rTField = (CompositeTableField)ct.Fields[i];
				
					if (rTField.TableViewField != null)
					{
						TableViewField tf = rTField.TableViewField;
				
						if (tf.TableField.Name == value && tf.TableView.Name == m_dbTableName)
						{
							ViewField.TableField = rTField;
							found = true;
						}
					}
					i++;
				}
				
				// Otherwise create a new CompositeTableField with a reference to the TableViewField
				if (m_dbTableName != "" && ViewField.TableField == null)
				{
					TableView tv = ((C1.Data.SchemaObjects.CompositeTable)ct).CompositeTableDef.TableViews[m_dbTableName];
					
					if (tv == null)
						throw new Exception(ExpressMessages.InvalidDbTableNameMessage);
					
					// Hidden related fields cannot be bound.
					if (tv.Fields[value] == null || C1DataSchemaManager.IsHiddenRelatedField(tv.Fields[value]))
						throw new Exception(ExpressMessages.InvalidFieldNameMessage);

					CompositeTableField rTField = new CompositeTableField(ct);

					rTField.Name = Schema.GetUniqueName(ct.Fields, tv.Fields[value].Name + "_", tv.Fields[value].Name);
					rTField.TableViewField = tv.Fields[value];
				
					ViewField.TableField = rTField;
				}

				// With no table chosen, any non-empty name fails; only empty is accepted.
				if (ViewField.TableField == null && value != "")
						throw new Exception(ExpressMessages.InvalidFieldNameMessage);

				m_dbFieldName = value;
			}
		}
		/// <summary>
		/// Gets or sets the name that appears as the column heading in the bound Grid and as the label in a bound control.
		/// </summary>
		/// <exception cref="System.Exception">
		/// Invalid field name.
		/// </exception>
		[Browsable(true)]
		public string Name
		{
			get
			{
				return m_fieldName;
			}
			set
			{
				// A field without an owner table ignores the name.
				if (m_table == null)
					return;

				if (value.Trim() == "")
					throw new Exception(ExpressMessages.EmptyFieldNameMessage);

				// Names are compared trimmed and case-insensitively against the other fields, but
				// the untrimmed value is stored.
				for (int i=0; i<m_table.Fields.Count; i++)
				{
					if (String.Compare(m_table.Fields[i].Name, value.Trim(), true) == 0 && m_table.Fields[i] != this)
						throw new Exception(ExpressMessages.FieldNameNotUniqueMessage);
				}

				m_fieldName = value;
				ViewField.Name = value;
			}
		}
		/// <summary>
		/// Gets or sets whether this field is the primary key of the table, which is used to uniquely identify rows in the table.
		/// </summary>
		public override bool PrimaryKey
		{
			get
			{
				return base.PrimaryKey;
			}
			set
			{
				// Only the bound field is changed; with no binding the value is dropped and the
				// getter keeps the base value.
				if (ViewField.TableField != null)
					ViewField.TableField.PrimaryKey = value;
			}
		}

		/// <summary>
		/// Gets or sets a value that determines whether the underlying database column of the field binds to a read-write field.
		/// </summary>
		[DefaultValue(false)]
		public override bool ReadOnly
		{
			get
			{
				return base.ReadOnly;
			}
			set
			{
				// Stored locally too, so the value survives while no field is bound.
				base.ReadOnly = value;
				if (ViewField.TableField != null)
					ViewField.TableField.ReadOnly = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether to prevent changes to the field if the value is set.
		/// </summary>
		[DefaultValue(false)]
		public override bool ReadOnlyUnlessNew
		{
			get
			{
				return base.ReadOnlyUnlessNew;
			}
			set
			{
				base.ReadOnlyUnlessNew = value;
				if (ViewField.TableField != null)
					ViewField.TableField.ReadOnlyUnlessNew = value;
			}
		}

		/// <summary>
		/// Indicates whether database column name exists in the physical table. Typically used to handle calculated fields, which do not exist in the database.
		/// </summary>
		[DefaultValue(false)]
		public bool DataSourceReadOnly
		{
			get
			{
				// This and the properties below read from the bound database field and return a
				// fixed default while none is bound; setting them while unbound does nothing.
				DbTableField tableField = this.ViewField.TableField as DbTableField;
				if (tableField == null) return false;
				return tableField.DataSourceReadOnly;
			}
			set
			{
				DbTableField tableField = this.ViewField.TableField as DbTableField;
				if (tableField == null) return;
				tableField.DataSourceReadOnly = value;
			}
		}

		/// <summary>
		/// Gets or sets a value that determines if a field's values are automatically incremented.
		/// </summary>
		public override AutoIncrementEnum AutoIncrement
		{
			get
			{
				DbTableField tableField = this.ViewField.TableField as DbTableField;
				if (tableField == null) return AutoIncrementEnum.None;
				return tableField.AutoIncrement;
			}
			set
			{
				DbTableField tableField = this.ViewField.TableField as DbTableField;
				if (tableField == null) return;
				tableField.AutoIncrement = value;
			}
		}

		/// <summary>
		/// Gets or sets the starting value for an auto incrementing field (can be used with DbAutoIncrementStep).
		/// </summary>
		public override long AutoIncrementSeed
		{
			get
			{
				DbTableField tableField = this.ViewField.TableField as DbTableField;
				if (tableField == null) return 1;
				return tableField.AutoIncrementSeed;
			}
			set
			{
				DbTableField tableField = this.ViewField.TableField as DbTableField;
				if (tableField == null) return;
				tableField.AutoIncrementSeed = value;
			}
		}

		/// <summary>
		/// The name to use when generating sequence, if supported by data adapter.
		/// </summary>
		public override string AutoIncrementSequenceName
		{
			get
			{
				DbTableField tableField = this.ViewField.TableField as DbTableField;
				if (tableField == null) return "";
				return tableField.AutoIncrementSequenceName;
			}
			set
			{
				DbTableField tableField = this.ViewField.TableField as DbTableField;
				if (tableField == null) return;
				tableField.AutoIncrementSequenceName = value;
			}
		}

		/// <summary>
		/// Gets or sets the auto incrementing value of the increment by which a field's value is decremented/incremented.
		/// </summary>
		public override long AutoIncrementStep
		{
			get
			{
				DbTableField tableField = this.ViewField.TableField as DbTableField;
				if (tableField == null) return 1;
				return tableField.AutoIncrementStep;
			}
			set
			{
				DbTableField tableField = this.ViewField.TableField as DbTableField;
				if (tableField == null) return;
				tableField.AutoIncrementStep = value;
			}
		}

		/// <summary>
		/// Indicates whether the field is a unique index.
		/// </summary>
		public override bool Unique
		{
			get
			{
				DbTableField tableField = this.ViewField.TableField as DbTableField;
				if (tableField == null) return false;
				return tableField.Unique;
			}
			set
			{
				DbTableField tableField = this.ViewField.TableField as DbTableField;
				if (tableField == null) return;
				tableField.Unique = value;
			}
		}

		/// <summary>
		/// Returns the maximum number of characters in a field.
		/// </summary>
		public override int MaxLength
		{
			get
			{
				DbTableField tableField = this.ViewField.TableField as DbTableField;
				if (tableField == null) return 0;
				return tableField.MaxLength;
			}
			set
			{
				DbTableField tableField = this.ViewField.TableField as DbTableField;
				if (tableField == null) return;
				tableField.MaxLength = value;
			}
		}

		/// <summary>
		/// For decimal fields, returns the maximum number of decimal digits that can be stored in the field.
		/// </summary>
		public override byte Precision
		{
			get
			{
				DbTableField tableField = this.ViewField.TableField as DbTableField;
				if (tableField == null) return 0;
				return tableField.Precision;
			}
			set
			{
				DbTableField tableField = this.ViewField.TableField as DbTableField;
				if (tableField == null) return;
				tableField.Precision = value;
			}
		}

		/// <summary>
		/// For decimal fields, returns the maximum number of decimal places that can be stored in the field.
		/// </summary>
		public override byte Scale
		{
			get
			{
				DbTableField tableField = this.ViewField.TableField as DbTableField;
				if (tableField == null) return 0;
				return tableField.Scale;
			}
			set
			{
				DbTableField tableField = this.ViewField.TableField as DbTableField;
				if (tableField == null) return;
				tableField.Scale = value;
			}
		}

		/// <summary>
		/// The native DB column type.
		/// </summary>
		[TypeConverter(typeof(FieldNativeDbTypeConverter))]
		public override int NativeDbType
		{
			get
			{
				DbTableField tableField = this.ViewField.TableField as DbTableField;
				if (tableField == null) return -1;
				return tableField.NativeDbType;
			}
			set
			{
				DbTableField tableField = this.ViewField.TableField as DbTableField;
				if (tableField == null) return;
				tableField.NativeDbType = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether properties of the field (name, table, value) will not impact the update statement.
		/// </summary>
		[DefaultValue(false)]
		public bool UpdateIgnore
		{
			get
			{
				DbTableField tableField = this.ViewField.TableField as DbTableField;
				if (tableField == null) return false;
				return tableField.UpdateIgnore;
			}
			set
			{
				DbTableField tableField = this.ViewField.TableField as DbTableField;
				if (tableField == null) return;
				tableField.UpdateIgnore = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the field is able to locate and update the parent table.
		/// </summary>
		[DefaultValue(true)]
		public bool UpdateLocate
		{
			get
			{
				DbTableField tableField = this.ViewField.TableField as DbTableField;
				if (tableField == null) return true;
				return tableField.UpdateLocate;
			}
			set
			{
				DbTableField tableField = this.ViewField.TableField as DbTableField;
				if (tableField == null) return;
				tableField.UpdateLocate = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the field can be refreshed in case of the update conflict.
		/// </summary>
		[DefaultValue(true)]
		public bool UpdateRefresh
		{
			get
			{
				DbTableField tableField = this.ViewField.TableField as DbTableField;
				if (tableField == null) return true;
				return tableField.UpdateRefresh;
			}
			set
			{
				DbTableField tableField = this.ViewField.TableField as DbTableField;
				if (tableField == null) return;
				tableField.UpdateRefresh = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating how the field is set when the record is updated.
		/// </summary>
		[DefaultValue(FieldUpdateSetModeEnum.SetNotNull)]
		public FieldUpdateSetModeEnum UpdateSet
		{
			get
			{
				DbTableField tableField = this.ViewField.TableField as DbTableField;
				if (tableField == null) return FieldUpdateSetModeEnum.SetNotNull;
				return tableField.UpdateSet;
			}
			set
			{
				DbTableField tableField = this.ViewField.TableField as DbTableField;
				if (tableField == null) return;
				tableField.UpdateSet = value;
			}
		}
		/// <summary>
		/// Gets or sets the specific data type.
		/// </summary>
		[Editor("C1.Data.Express.Designers.SeltaTiaFieldTypeEditor, C1.Data.Design", typeof(UITypeEditor))]
		public string DataType
		{
			get
			{
				return base.DataType;
			}
			set
			{
				base.DataType = value;
			}
		}
		/// <summary>
		/// For internal use only.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		public C1.Data.SchemaObjects.Connection Connection
		{
			get
			{
				if (ViewField.TableField == null)
					return null;
				return ViewField.TableField.Connection;
			}
		}
		#endregion
	}
}
