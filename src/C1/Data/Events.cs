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
		private C1DataSet dataSet;
		private DataSetEventStatusEnum status;
		private Exception exception;

		public DataSetEventArgs(C1DataSet dataSet, DataSetEventStatusEnum status, Exception exception)
		{
			this.dataSet = dataSet;
			Status = status;
			this.exception = exception;
		}

		public C1DataSet DataSet { get { return dataSet; } }
		public DataSetEventStatusEnum Status { get { return status; } set { status = value; } }
		public Exception Exception { get { return exception; } }
	}

	public class RowUpdateEventArgs : EventArgs
	{
		private DiagramSession session;
		private C1DataRow row;
		private RowEventStatusEnum status;
		private Exception error;
		private SqlResultStatusEnum sqlStatus;
		private object insertCommand;
		private object deleteCommand;
		private object updateCommand;
		private object selectCommand;

		public RowUpdateEventArgs(DiagramSession session, C1DataRow row, RowEventStatusEnum status, Exception error,
			SqlResultStatusEnum sqlStatus, object insertCommand, object deleteCommand, object updateCommand, object selectCommand)
		{
			this.session = session;
			this.row = row;
			Status = status;
			Error = error;
			SqlStatus = sqlStatus;
			InsertCommand = insertCommand;
			DeleteCommand = deleteCommand;
			UpdateCommand = updateCommand;
			SelectCommand = selectCommand;
		}

		public DiagramSession Session { get { return session; } }
		public C1DataRow Row { get { return row; } }
		public RowEventStatusEnum Status { get { return status; } set { status = value; } }
		public Exception Error { get { return error; } set { error = value; } }
		public SqlResultStatusEnum SqlStatus { get { return sqlStatus; } set { sqlStatus = value; } }
		public object InsertCommand { get { return insertCommand; } set { insertCommand = value; } }
		public object DeleteCommand { get { return deleteCommand; } set { deleteCommand = value; } }
		public object UpdateCommand { get { return updateCommand; } set { updateCommand = value; } }
		public object SelectCommand { get { return selectCommand; } set { selectCommand = value; } }
	}

	public class GetListEventArgs : EventArgs
	{
		private ArrayList list;
		private C1DataRow row;
		private string relationName;

		public GetListEventArgs(ArrayList list, C1DataRow row, string relationName)
		{
			List = list;
			this.row = row;
			this.relationName = relationName;
		}

		/// <summary>
		/// The rows of the list; a handler may fill it or put another list in its place.
		/// </summary>
		public ArrayList List { get { return list; } set { list = value; } }
		public C1DataRow Row { get { return row; } }
		public string RelationName { get { return relationName; } }
	}

	public class GenerateSqlEventArgs : EventArgs
	{
		private TableView tableView;
		private FilterConditions filter;
		private DataSetEventStatusEnum status;
		private object command;
		private string sql;
		private string clauseFields;
		private string clauseFrom;
		private string clauseWhere;
		private string clauseOrderBy;

		public GenerateSqlEventArgs(TableView diagEntity, FilterConditions filter, DataSetEventStatusEnum status, object command, string sql)
			: this(diagEntity, filter, status, command, sql, "", "", "", "")
		{
		}

		public GenerateSqlEventArgs(TableView diagEntity, FilterConditions filter, DataSetEventStatusEnum status, object command, string sql,
			string clauseFields, string clauseFrom, string clauseWhere, string clauseOrderBy)
		{
			tableView = diagEntity;
			this.filter = filter;
			Status = status;
			Command = command;
			Sql = sql;
			this.clauseFields = clauseFields;
			this.clauseFrom = clauseFrom;
			this.clauseWhere = clauseWhere;
			this.clauseOrderBy = clauseOrderBy;
		}

		public virtual TableView TableView { get { return tableView; } }
		public FilterConditions Filter { get { return filter; } }
		public DataSetEventStatusEnum Status { get { return status; } set { status = value; } }

		/// <summary>
		/// The command that fetches the rows; a handler may put its own IDbCommand here.
		/// </summary>
		public object Command { get { return command; } set { command = value; } }

		/// <summary>
		/// The statement that fetches the rows; a handler may change it.
		/// </summary>
		public string Sql { get { return sql; } set { sql = value; } }
		public string ClauseFields { get { return clauseFields; } }
		public string ClauseFrom { get { return clauseFrom; } }
		public string ClauseWhere { get { return clauseWhere; } }
		public string ClauseOrderBy { get { return clauseOrderBy; } }
	}

	/// <summary>
	/// A condition on the rows of one table view, added to the WHERE clause of its fill.
	/// </summary>
	public class FilterCondition
	{
		private TableView tableView;
		private string conditionText;

		public FilterCondition(TableView tableView, string conditionText)
		{
			this.tableView = tableView;
			this.conditionText = conditionText;
		}

		public TableView TableView { get { return tableView; } }
		public string ConditionText { get { return conditionText; } }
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
