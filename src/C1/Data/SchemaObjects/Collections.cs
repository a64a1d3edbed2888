using System.Collections;
using System.Reflection;

namespace C1.Data.SchemaObjects
{
	/// <summary>
	/// A list of schema objects that their constructors add themselves to; a lookup by name
	/// returns null when no item has it.
	/// </summary>
	public class SchemaObjectCollection : CollectionBase
	{
		/// <summary>
		/// Null and duplicate items are accepted; a duplicate name means lookups find only the
		/// first item with it.
		/// </summary>
		internal void Add(object item)
		{
			InnerList.Add(item);
		}

		internal void Remove(object item)
		{
			InnerList.Remove(item);
		}

		/// <summary>
		/// A null name never matches, even an item whose Name is null. The scan is linear and
		/// case-sensitive, and the first match wins.
		/// </summary>
		internal int IndexOfName(string name)
		{
			if (name == null)
				return -1;
			for (int i = 0; i < InnerList.Count; i++)
				if (NameOf(InnerList[i]) == name)
					return i;
			return -1;
		}

		internal object ByName(string name)
		{
			int i = IndexOfName(name);
			// Null when no item has the name, so callers must check for it.
			return i < 0 ? null : InnerList[i];
		}

		internal int IndexOfItem(object item)
		{
			return InnerList.IndexOf(item);
		}

		/// <summary>
		/// The item's own Name, read on its most derived class, since a field class may hide the
		/// Name of its base.
		/// </summary>
		internal static string NameOf(object item)
		{
			// DeclaredOnly is needed because, without it, GetProperty throws
			// AmbiguousMatchException when a class hides Name with new. The walk goes from the
			// most derived type up. A Name that is not a string, or no Name at all, gives null.
			for (System.Type t = item.GetType(); t != null; t = t.BaseType)
			{
				PropertyInfo p = t.GetProperty("Name", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
				if (p != null)
					return p.GetValue(item, null) as string;
			}
			return null;
		}
	}

	public class ConnectionCollection : SchemaObjectCollection
	{
		public Connection this[int index] { get { return (Connection)InnerList[index]; } }
		public Connection this[string name] { get { return (Connection)ByName(name); } }
	}

	public class TableCollection : SchemaObjectCollection
	{
		public Table this[int index] { get { return (Table)InnerList[index]; } }
		public Table this[string name] { get { return (Table)ByName(name); } }
	}

	public class TableFieldCollection : SchemaObjectCollection
	{
		public TableField this[int index] { get { return (TableField)InnerList[index]; } }
		public TableField this[string name] { get { return (TableField)ByName(name); } }
		public int IndexOf(string name) { return IndexOfName(name); }
	}

	public class RelationCollection : SchemaObjectCollection
	{
		public Relation this[int index] { get { return (Relation)InnerList[index]; } }
		public Relation this[string name] { get { return (Relation)ByName(name); } }
	}

	public class JoinConditionCollection : SchemaObjectCollection
	{
		public JoinCondition this[int index] { get { return (JoinCondition)InnerList[index]; } }
	}

	public class DataSetDefCollection : SchemaObjectCollection
	{
		public DataSetDef this[int index] { get { return (DataSetDef)InnerList[index]; } }
	}

	public class TableViewCollection : SchemaObjectCollection
	{
		public TableView this[int index] { get { return (TableView)InnerList[index]; } }
		public TableView this[string name] { get { return (TableView)ByName(name); } }
		public int IndexOf(TableView view) { return IndexOfItem(view); }
		/// <summary>
		/// This gives -1 when no view has the name.
		/// </summary>
		public int IndexOf(string name) { return IndexOfName(name); }
	}

	public class TableViewFieldCollection : SchemaObjectCollection
	{
		public TableViewField this[int index] { get { return (TableViewField)InnerList[index]; } }
		public TableViewField this[string name] { get { return (TableViewField)ByName(name); } }
		public int IndexOf(TableViewField field) { return IndexOfItem(field); }

		/// <summary>
		/// A list kept in the fields' order, the express table's fields, swapped with them.
		/// </summary>
		internal IList Follower;

		public void Swap(int index1, int index2)
		{
			// Follower may be null, and it is then left alone. InnerList is swapped first, so an
			// index out of range in Follower leaves the two lists out of step.
			foreach (IList list in new IList[] { InnerList, Follower })
				if (list != null)
				{
					object item = list[index1];
					list[index1] = list[index2];
					list[index2] = item;
				}
		}
	}

	public class ViewRelationCollection : SchemaObjectCollection
	{
		public ViewRelation this[int index] { get { return (ViewRelation)InnerList[index]; } }
		public ViewRelation this[string name] { get { return (ViewRelation)ByName(name); } }
	}
}
