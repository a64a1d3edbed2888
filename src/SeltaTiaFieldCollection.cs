using System.Collections;

using C1.Data.Express.Internal;
using C1.Data.SchemaObjects;

namespace C1.Data.Express
{
	/// <summary>
	/// Collection of SeltaTiaField
	/// </summary>
	/// <seealso cref="SeltaTiaField"/>
	public class SeltaTiaFieldCollection : System.Collections.CollectionBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="SeltaTiaFieldCollection"/> object.
		/// </summary>
		/// <param name="table">The <see cref="SeltaTiaTable"/> object.</param>
		/// <seealso cref="SeltaTiaTable"/>
		public SeltaTiaFieldCollection(
			SeltaTiaTable table)
			: base()
		{
			m_table = table;
		}

		/// <summary>
		/// Owner given to every field added here.
		/// </summary>
		private SeltaTiaTable m_table;
		/// <summary>
		/// Adds a new element to the collection.
		/// </summary>
		/// <param name="field">The SeltaTiaField object</param>
		/// <seealso cref="SeltaTiaField"/>
		public void Add(SeltaTiaField field)
		{
			this.List.Add(field);
		}

		/// <summary>
		/// Gets the specified SeltaTiaField object index.
		/// </summary>
		/// <param name="field">The SeltaTiaField object</param>
		/// <returns>The index of a SeltaTiaField object in the collection. If found, -1 otherwise. </returns>
		public int IndexOf(SeltaTiaField field)
		{
			return this.List.IndexOf(field);
		}

		/// <summary>
		/// Removes an element from the collection.
		/// </summary>
		/// <param name="index">The specified the index for an element.</param>
		public void RemoveAt(int index)
		{
			// Throws if this would remove the table's only primary key field.
			if (SeltaTiaServices.IsTheOnlyPrimary(this[index]))
				throw new System.Exception(ExpressMessages.DeletePrimaryKeyMessage);
			this.List.RemoveAt(index);
		}
		/// <summary>
		/// Skips the primary key check, for internal rebuilds.
		/// </summary>
		internal void RemoveAtUnchecked(int index)
		{
			this.List.RemoveAt(index);
		}
		/// <summary>
		///  Performs additional custom processes when a new element is added to the object.
		/// </summary>
		/// <param name="index">The index of the new element.</param>
		/// <param name="value">The element. </param>
		protected override void OnInsertComplete(int index, object value)
		{
			SeltaTiaField field = ((SeltaTiaField)value);

			// The owner is set before CreateViewField, which needs the table's view.
			field.SetOwnerTable(m_table);

			field.CreateViewField();
			m_table.TableView.Fields.Follower = this;
			
			string defFieldName = ExpressMessages.ExpressFieldName;

			if (field.Name != "")
				defFieldName = field.Name;

			// The field itself is excluded from the clash check, so a name already unique is kept.
			field.Name = Schema.GetUniqueName(this, defFieldName + "_", defFieldName, field);
		}
		/// <summary>
		/// Performs additional custom processes when an element is removed from the object.
		/// </summary>
		/// <param name="index">The index of the element.</param>
		/// <param name="value">The element. </param>
		protected override void OnRemoveComplete(int index, object value)
		{
			SeltaTiaField field = ((SeltaTiaField)value);
			// Removal also drops the field from the table view, keeping both lists in step.
			field.RemoveViewField();
		}
		/// <summary>
		/// Gets the SeltaTiaField object based on the specified index.
		/// </summary>
		/// <value>Index position in the collection</value>
		public SeltaTiaField this[int index]
		{
			get { return (SeltaTiaField)	this.List[index]; }
		}
		/// <summary>
		/// Gets the current SeltaTiaTable object.
		/// </summary>
		public SeltaTiaTable Table
		{
			get
			{
				return m_table;
			}
		}
	}
}
