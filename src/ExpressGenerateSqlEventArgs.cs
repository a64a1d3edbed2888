/*
 * Event arguments and a handler delegate for SQL generation, adding a TableName shortcut over the
 * base arguments.
 */
using C1.Data.SchemaObjects;
using System.ComponentModel;

namespace C1.Data.Express
{
    public delegate void ExpressGenerateSqlEventHandler(object sender, ExpressGenerateSqlEventArgs e);

    public class ExpressGenerateSqlEventArgs : GenerateSqlEventArgs
    {
        [EditorBrowsable(EditorBrowsableState.Never)]
        public ExpressGenerateSqlEventArgs(TableView diagEntity, FilterConditions filter, DataSetEventStatusEnum status,
            object command, string sql) : base(diagEntity, filter, status, command, sql)
        {

        }
        /// <summary>
        /// Name of the Table or CompositeTable
        /// </summary>
        public string TableName { get { return TableView.Name; } }
        /// <summary>
        /// Returns the base value unchanged, and EditorBrowsable(Never) keeps it out of completion
        /// lists, which leaves TableName as the visible way to identify the table.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override TableView TableView { get { return base.TableView; } }

        /// <summary>
        /// This overload also carries the fields, from, where and order-by clauses as separate
        /// strings, next to the full SQL text.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public ExpressGenerateSqlEventArgs(
            TableView diagEntity, FilterConditions filter, DataSetEventStatusEnum status,
            object command, string sql, string clauseFields, string clauseFrom,
            string clauseWhere, string clauseOrderBy) :
            base(diagEntity, filter, status, command, sql, clauseFields, clauseFrom, clauseWhere, clauseOrderBy)
        {
        }
    }
}
