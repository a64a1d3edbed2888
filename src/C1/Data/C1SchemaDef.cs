using System;
using System.ComponentModel;
using C1.Data.Internal;
using C1.Data.SchemaObjects;

namespace C1.Data
{
	/// <summary>
	/// Holds the schema a data set is built from and the hooks the data engine calls while it
	/// fetches and updates data.
	/// </summary>
	public class C1SchemaDef : Component, ISupportInitialize
	{
		private string componentKey;
		private IComponent owner;
		private Schema schema;
		private DiagramSessionPools objectPool;
		/// <summary>
		/// A plain flag, not a counter: two BeginInit calls followed by one EndInit already clear
		/// it.
		/// </summary>
		private bool initializing;

		protected C1SchemaDef(string key, IComponent owner)
		{
			componentKey = key;
			this.owner = owner;
		}

		public IComponent Owner { get { return owner; } }
		internal Schema Schema { get { return schema; } }
		internal bool Initializing { get { return initializing; } }

		public void SetSchema(Schema schema)
		{
			this.schema = schema;
		}

		public void BeginInit()
		{
			initializing = true;
		}

		public void EndInit()
		{
			initializing = false;
		}

		public virtual DiagramSessionPools ObjectPool
		{
			get { return objectPool; }
			set { objectPool = value; }
		}

		/// <summary>
		/// The default lets every update go ahead, and a subclass overrides this method to stop
		/// one.
		/// </summary>
		protected virtual DataSetEventStatusEnum OnBeforeUpdate(string diagramName, DiagramSession diagramSession)
		{
			return DataSetEventStatusEnum.Ok;
		}

		/// <summary>
		/// The after hooks return the status they are given, so an override that is absent leaves
		/// the outcome as the engine found it.
		/// </summary>
		protected virtual DataSetEventStatusEnum OnAfterUpdate(string diagramName, DiagramSession diagramSession, DataSetEventStatusEnum status, Exception errors)
		{
			return status;
		}

		/// <summary>
		/// The commands are passed by ref so an override can put its own commands in place for this
		/// row.
		/// </summary>
		protected virtual RowEventStatusEnum OnBeforeUpdateRow(DiagramSession diagramSession, string diagramName, C1DataRow row, ref object insertCommand, ref object deleteCommand, ref object updateCommand, ref object selectCommand)
		{
			return RowEventStatusEnum.Ok;
		}

		/// <summary>
		/// The error and the SQL status are passed by ref, so an override may clear an error or
		/// mark the statement as failed or succeeded.
		/// </summary>
		protected virtual RowEventStatusEnum OnAfterUpdateRow(DiagramSession diagramSession, string diagramName, C1DataRow row, RowEventStatusEnum status, ref Exception errors, ref SqlResultStatusEnum sqlStatus, object insertCommand, object deleteCommand, object updateCommand, object selectCommand)
		{
			return status;
		}

		/// <summary>
		/// Only the command and the statement can be replaced here, since the filter is passed by
		/// value.
		/// </summary>
		protected virtual DataSetEventStatusEnum OnBeforeGenerateSql(TableView diagEntity, FilterConditions filter, DataSetEventStatusEnum status, ref object command, ref string sql)
		{
			return status;
		}

		/// <summary>
		/// The clause parts are given for reading; a change to them has no effect unless it is
		/// written into sql.
		/// </summary>
		protected virtual DataSetEventStatusEnum OnAfterGenerateSql(TableView diagEntity, FilterConditions filter, DataSetEventStatusEnum status, ref object command, ref string sql, string clauseFields, string clauseFrom, string clauseWhere, string clauseOrderBy)
		{
			return status;
		}

		/// <summary>
		/// The Raise methods let the engine reach the protected hooks, and they pass every value
		/// and ref through unchanged.
		/// </summary>
		internal DataSetEventStatusEnum RaiseBeforeUpdate(string diagramName, DiagramSession session)
		{
			return OnBeforeUpdate(diagramName, session);
		}

		internal DataSetEventStatusEnum RaiseAfterUpdate(string diagramName, DiagramSession session, DataSetEventStatusEnum status, Exception errors)
		{
			return OnAfterUpdate(diagramName, session, status, errors);
		}

		internal RowEventStatusEnum RaiseBeforeUpdateRow(DiagramSession session, string diagramName, C1DataRow row, ref object insertCommand, ref object deleteCommand, ref object updateCommand, ref object selectCommand)
		{
			return OnBeforeUpdateRow(session, diagramName, row, ref insertCommand, ref deleteCommand, ref updateCommand, ref selectCommand);
		}

		internal RowEventStatusEnum RaiseAfterUpdateRow(DiagramSession session, string diagramName, C1DataRow row, RowEventStatusEnum status, ref Exception errors, ref SqlResultStatusEnum sqlStatus, object insertCommand, object deleteCommand, object updateCommand, object selectCommand)
		{
			return OnAfterUpdateRow(session, diagramName, row, status, ref errors, ref sqlStatus, insertCommand, deleteCommand, updateCommand, selectCommand);
		}

		internal DataSetEventStatusEnum RaiseBeforeGenerateSql(TableView view, FilterConditions filter, DataSetEventStatusEnum status, ref object command, ref string sql)
		{
			return OnBeforeGenerateSql(view, filter, status, ref command, ref sql);
		}

		internal DataSetEventStatusEnum RaiseAfterGenerateSql(TableView view, FilterConditions filter, DataSetEventStatusEnum status, ref object command, ref string sql, string clauseFields, string clauseFrom, string clauseWhere, string clauseOrderBy)
		{
			return OnAfterGenerateSql(view, filter, status, ref command, ref sql, clauseFields, clauseFrom, clauseWhere, clauseOrderBy);
		}
	}
}
