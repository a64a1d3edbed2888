using System;
using System.Collections;
using C1.Data.Internal;
using C1.Data.SchemaObjects;

namespace C1.Data
{
	public delegate void FillEventHandler(object sender, FillEventArgs e);
	public delegate void DataSetEventHandler(object sender, DataSetEventArgs e);
	public delegate void RowUpdateEventHandler(object sender, RowUpdateEventArgs e);
	public delegate void GetListEventHandler(object sender, GetListEventArgs e);
	public delegate void ErrorEventHandler(object sender, System.IO.ErrorEventArgs e);

	public class FillEventArgs : EventArgs
	{
		private string[] tableViewNames;
		private FilterConditions filter = new FilterConditions();

		internal FillEventArgs(string[] tableViewNames)
		{
			this.tableViewNames = tableViewNames;
		}

		/// <summary>
		/// The table views being filled; null for all.
		/// </summary>
		public string[] TableViewNames { get { return tableViewNames; } }
		public FilterConditions Filter { get { return filter; } }
	}

	public class DataSetEventArgs : EventArgs
	{
		public DataSetEventArgs(C1DataSet dataSet, DataSetEventStatusEnum status, Exception exception)
		{
			DataSet = dataSet;
			Status = status;
			Exception = exception;
		}

		public C1DataSet DataSet { get; private set; }
		public DataSetEventStatusEnum Status { get; set; }
		public Exception Exception { get; private set; }
	}

	public class RowUpdateEventArgs : EventArgs
	{
		public RowUpdateEventArgs(DiagramSession session, C1DataRow row, RowEventStatusEnum status, Exception error,
			SqlResultStatusEnum sqlStatus, object insertCommand, object deleteCommand, object updateCommand, object selectCommand)
		{
			Session = session;
			Row = row;
			Status = status;
			Error = error;
			SqlStatus = sqlStatus;
			InsertCommand = insertCommand;
			DeleteCommand = deleteCommand;
			UpdateCommand = updateCommand;
			SelectCommand = selectCommand;
		}

		public DiagramSession Session { get; private set; }
		public C1DataRow Row { get; private set; }
		public RowEventStatusEnum Status { get; set; }
		public Exception Error { get; set; }
		public SqlResultStatusEnum SqlStatus { get; set; }
		public object InsertCommand { get; set; }
		public object DeleteCommand { get; set; }
		public object UpdateCommand { get; set; }
		public object SelectCommand { get; set; }
	}

	public class GetListEventArgs : EventArgs
	{
		public GetListEventArgs(ArrayList list, C1DataRow row, string relationName)
		{
			List = list;
			Row = row;
			RelationName = relationName;
		}

		/// <summary>
		/// The rows of the list; a handler may fill it or put another list in its place.
		/// </summary>
		public ArrayList List { get; set; }
		public C1DataRow Row { get; private set; }
		public string RelationName { get; private set; }
	}

	public class GenerateSqlEventArgs : EventArgs
	{
		private TableView tableView;

		public GenerateSqlEventArgs(TableView diagEntity, FilterConditions filter, DataSetEventStatusEnum status, object command, string sql)
			: this(diagEntity, filter, status, command, sql, "", "", "", "")
		{
		}

		public GenerateSqlEventArgs(TableView diagEntity, FilterConditions filter, DataSetEventStatusEnum status, object command, string sql,
			string clauseFields, string clauseFrom, string clauseWhere, string clauseOrderBy)
		{
			tableView = diagEntity;
			Filter = filter;
			Status = status;
			Command = command;
			Sql = sql;
			ClauseFields = clauseFields;
			ClauseFrom = clauseFrom;
			ClauseWhere = clauseWhere;
			ClauseOrderBy = clauseOrderBy;
		}

		public virtual TableView TableView { get { return tableView; } }
		public FilterConditions Filter { get; private set; }
		public DataSetEventStatusEnum Status { get; set; }

		/// <summary>
		/// The command that fetches the rows; a handler may put its own IDbCommand here.
		/// </summary>
		public object Command { get; set; }

		/// <summary>
		/// The statement that fetches the rows; a handler may change it.
		/// </summary>
		public string Sql { get; set; }
		public string ClauseFields { get; private set; }
		public string ClauseFrom { get; private set; }
		public string ClauseWhere { get; private set; }
		public string ClauseOrderBy { get; private set; }
	}

	/// <summary>
	/// A condition on the rows of one table view, added to the WHERE clause of its fill.
	/// </summary>
	public class FilterCondition
	{
		public FilterCondition(TableView tableView, string conditionText)
		{
			TableView = tableView;
			ConditionText = conditionText;
		}

		public TableView TableView { get; private set; }
		public string ConditionText { get; private set; }
	}

	public class FilterConditions : IEnumerable
	{
		private ArrayList list = new ArrayList();

		public void Add(FilterCondition condition)
		{
			list.Add(condition);
		}

		public IEnumerator GetEnumerator()
		{
			return list.GetEnumerator();
		}
	}

	public class C1DataException : Exception
	{
		public C1DataException(string message) : base(message)
		{
		}
	}

	/// <summary>
	/// Marks the property that holds a component's schema as XML.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class SchemaDefPropertyAttribute : Attribute
	{
	}

	/// <summary>
	/// What the data engine reads of an express table.
	/// </summary>
	public interface IExpressTable
	{
		string InternalConnectionString { get; }
		ConnectionTypeEnum ConnectionType { get; }
		CommandTypeEnum CommandType { get; }
	}
}

namespace C1.Data.Internal
{
	/// <summary>
	/// One run of an update: the open database connections it uses.
	/// </summary>
	public class DiagramSession
	{
		internal System.Collections.Hashtable Connections = new System.Collections.Hashtable();
	}

	/// <summary>
	/// Sessions that a schema definition may share; the engine opens its own when none is set.
	/// </summary>
	public class DiagramSessionPools
	{
	}
}
