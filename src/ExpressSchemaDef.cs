/*
 * A C1SchemaDef that sends its update and SQL-generation hooks to the owning SeltaTiaConnection as
 * events. The connection is found either directly or through the owning table. It also takes the
 * connection's object pool in place of its own whenever the connection has one.
 */
using System;
using System.ComponentModel;
using C1.Data.Internal;
using C1.Data.SchemaObjects;

namespace C1.Data.Express
{
	internal class ExpressSchemaDef : C1SchemaDef
	{
		private const string ComponentKey = "WgGkAWYBqgDWAcMAdQCuAMwA";

		internal ExpressSchemaDef(IComponent owner)
			: base(ComponentKey, owner)
		{
		}

		/// <summary>
		/// Every hook override calls ExpressConnection without a null check, so it needs an owner
		/// that is a connection or a table with a connection. The diagramName argument is not
		/// passed on.
		/// </summary>
		protected override DataSetEventStatusEnum OnBeforeUpdate(string diagramName, DiagramSession diagramSession)
		{
			return ExpressConnection.RaiseBeforeUpdate();
		}

		protected override DataSetEventStatusEnum OnAfterUpdate(string diagramName, DiagramSession diagramSession, DataSetEventStatusEnum status, Exception errors)
		{
			return ExpressConnection.RaiseAfterUpdate(status, errors);
		}

		/// <summary>
		/// The four command references are passed by ref, so a handler that replaces a command
		/// hands the new one back to the base class.
		/// </summary>
		protected override RowEventStatusEnum OnBeforeUpdateRow(DiagramSession diagramSession, string diagramName, C1DataRow row, ref object insertCommand, ref object deleteCommand, ref object updateCommand, ref object selectCommand)
		{
			return ExpressConnection.RaiseBeforeUpdateRow(diagramSession, row, ref insertCommand, ref deleteCommand, ref updateCommand, ref selectCommand);
		}

		protected override RowEventStatusEnum OnAfterUpdateRow(DiagramSession diagramSession, string diagramName, C1DataRow row, RowEventStatusEnum status, ref Exception errors, ref SqlResultStatusEnum sqlStatus, object insertCommand, object deleteCommand, object updateCommand, object selectCommand)
		{
			return ExpressConnection.RaiseAfterUpdateRow(diagramSession, row, status, ref errors, ref sqlStatus, insertCommand, deleteCommand, updateCommand, selectCommand);
		}

		/// <summary>
		/// The before-hook passes only the command and SQL text, while the after-hook below also
		/// passes the separate clause strings to the connection.
		/// </summary>
		protected override DataSetEventStatusEnum OnBeforeGenerateSql(TableView diagEntity, FilterConditions filter, DataSetEventStatusEnum status, ref object command, ref string sql)
		{
			return ExpressConnection.RaiseGenerateSql(diagEntity, filter, status, ref command, ref sql);
		}

		protected override DataSetEventStatusEnum OnAfterGenerateSql(TableView diagEntity, FilterConditions filter, DataSetEventStatusEnum status, ref object command, ref string sql, string clauseFields, string clauseFrom, string clauseWhere, string clauseOrderBy)
		{
			return ExpressConnection.RaiseGenerateSqlWithParameters(diagEntity, filter, status, ref command, ref sql, clauseFields, clauseFrom, clauseWhere, clauseOrderBy);
		}

		/// <summary>
		/// Gives the owner itself when it is a connection, the table's connection when the owner is
		/// a table, and null for any other owner.
		/// </summary>
		internal SeltaTiaConnection ExpressConnection
		{
			get
			{
				SeltaTiaConnection connection = Owner as SeltaTiaConnection;
				if (connection != null)
					return connection;
				SeltaTiaTable table = Owner as SeltaTiaTable;
				if (table != null)
					return table.ExpressConnection;
				return null;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override DiagramSessionPools ObjectPool
		{
			// The connection's pool takes precedence, so a value stored through the setter is
			// returned only while the connection's ObjectPool is null.
			get
			{
				if (ExpressConnection.ObjectPool != null)
					return ExpressConnection.ObjectPool;
				return base.ObjectPool;
			}
			set
			{
				base.ObjectPool = value;
			}
		}
	}
}
