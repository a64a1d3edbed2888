using System.Collections;
using System.Data;
using C1.Data.SchemaObjects;

namespace C1.Data
{
	/// <summary>
	/// The rows of one table view of a data set.
	/// </summary>
	public class C1DataTable
	{
		private C1DataSet dataSet;
		private TableView view;
		private DataTable table;
		private Hashtable rows = new Hashtable();

		internal C1DataTable(C1DataSet dataSet, TableView view, DataTable table)
		{
			this.dataSet = dataSet;
			this.view = view;
			this.table = table;
		}

		public string Name { get { return view.Name; } }

		/// <summary>
		/// The schema table the view shows.
		/// </summary>
		public BaseTable SchemaTable { get { return view.Table; } }

		/// <summary>
		/// The rows, deleted ones left out.
		/// </summary>
		public C1DataRow[] Rows
		{
			get
			{
				ArrayList list = new ArrayList();
				foreach (DataRow r in table.Rows)
					if (r.RowState != DataRowState.Deleted)
						list.Add(RowOf(r));
				return (C1DataRow[])list.ToArray(typeof(C1DataRow));
			}
		}

		internal C1DataSet DataSet { get { return dataSet; } }
		internal TableView TableView { get { return view; } }
		internal DataTable Table { get { return table; } }

		internal C1DataRow RowOf(DataRow row)
		{
			C1DataRow r = (C1DataRow)rows[row];
			if (r == null)
				rows[row] = r = new C1DataRow(this, row);
			return r;
		}
	}

	public class C1DataTableCollection : ReadOnlyCollectionBase
	{
		internal void Add(C1DataTable table)
		{
			InnerList.Add(table);
		}

		public C1DataTable this[int index] { get { return (C1DataTable)InnerList[index]; } }

		public C1DataTable this[string name]
		{
			get
			{
				foreach (C1DataTable t in InnerList)
					if (t.Name == name)
						return t;
				return null;
			}
		}
	}

	/// <summary>
	/// A row of a data set table.
	/// </summary>
	public class C1DataRow
	{
		private C1DataTable table;
		private DataRow row;

		internal C1DataRow(C1DataTable table, DataRow row)
		{
			this.table = table;
			this.row = row;
		}

		public C1DataTable DataTable { get { return table; } }
		internal DataRow Row { get { return row; } }

		public object this[string fieldName]
		{
			get { return row.RowState == DataRowState.Deleted ? row[fieldName, DataRowVersion.Original] : row[fieldName]; }
			set { row[fieldName] = value; }
		}

		/// <summary>
		/// The child rows of a relation; for a relation whose GetRowsEvent is set, the list that
		/// the owner's GetChildRows handler gives.
		/// </summary>
		public ArrayList GetChildRows(string relationName)
		{
			return table.DataSet.GetChildRows(this, relationName);
		}

		/// <summary>
		/// The parent row of a relation, or null.
		/// </summary>
		public C1DataRow GetParentRow(string relationName)
		{
			return table.DataSet.GetParentRow(this, relationName);
		}
	}
}
