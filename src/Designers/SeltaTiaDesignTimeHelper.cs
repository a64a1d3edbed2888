/*
 * Static pass-through methods that let design-time code read and change tables, connections and
 * relations. Each method forwards its argument unchanged to one member of a SeltaTiaTable,
 * SeltaTiaConnection, SeltaTiaRelation or SeltaTiaRelationCollection and returns that member's
 * result. The class keeps no state, so the methods can be called in any order.
 */
using System.Collections;
using System.ComponentModel;
using C1.Data.SchemaObjects;
using C1.Data.Express;
using System.ComponentModel.Design.Serialization;

namespace C1.Data.Express.Designers
{
	/// <summary>
	/// This class is to access internal members of C1.Data from the C1.Data.Design.
	/// </summary>
	public class SeltaTiaDesignTimeHelper
	{
		/// <summary>
		/// Every member carries EditorBrowsable(Never), which keeps it out of code-completion lists
		/// while leaving it callable.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		static public bool IsComposite(
			SeltaTiaTable expressTable)
		{
			return expressTable.IsCompositeTable;
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		static public bool IsSqlBased(
			SeltaTiaTable expressTable)
		{
			return expressTable.IsSqlTable;
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		static public Schema Schema(
			SeltaTiaTable expressTable)
		{
			return expressTable.SchemaDefinition;
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		static public Schema Schema(
			SeltaTiaConnection connection)
		{
			return connection.Schema;
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		static public string InternalConnectionString(
			SeltaTiaTable expressTable)
		{
			return expressTable.InternalConnectionString;
		}
		/// <summary>
		/// Replaces the table's composite definition with the given one. RefreshExpressFields is
		/// the separate call that rebuilds the table's field list.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		static public void SetCompositeTable(
			SeltaTiaTable expressTable, CompositeTable ct)
		{
			expressTable.SetCompositeTable(ct);
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		static public void RefreshExpressFields(
			SeltaTiaTable expressTable)
		{
			expressTable.RefreshFields();
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		static public void RefreshDataSet(
			SeltaTiaConnection connection)
		{
			connection.RefreshDataSet();
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		static public ArrayList ExpressTablesArray(
			SeltaTiaConnection expressConnection)
		{
			return expressConnection.ExpressTablesArray;
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		static public void RefreshSchemaRelationName(
			SeltaTiaRelation expressRelation)
		{
			expressRelation.RenameRelation();
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		static public string ParentTableName(
			SeltaTiaRelation expressRelation)
		{
			return expressRelation.ParentTableName;
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		static public string ChildTableName(
			SeltaTiaRelation expressRelation)
		{
			return expressRelation.ChildTableName;
		}
		/// <summary>
		/// Builds a relation bound to the connection from a schema relation name and the parent and
		/// child table names; this method does not add it to any collection.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		static public SeltaTiaRelation NewSeltaTiaRelation(
			SeltaTiaConnection conn, string schemaRelName, string parentName, string childName)
		{
			return new SeltaTiaRelation(conn, schemaRelName, parentName, childName);
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		static public void SetNewlyAdded(
			SeltaTiaRelation expressRelation, bool value)
		{
			expressRelation.IsNew = value;
		}
		/// <summary>
		/// Both indexes go straight to the collection, so any range check is the collection's.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		static public void Swap(
			SeltaTiaRelationCollection relations, int idx1, int idx2)
		{
			relations.SwapRelations(idx1, idx2);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		static public IComponent OwnDbConnection(
			SeltaTiaConnection expressConnection)
		{
			return expressConnection.DbConnectionComponent;
		}

		/// <summary>
		/// Serializing is static and needs only the schema, while loading and attaching go through
		/// a connection instance.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		static public string SaveExpressSchemaToString(
			Schema schema)
		{
			return SeltaTiaConnection.SchemaToString(schema);
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		static public Schema LoadSchemaFromString(
			SeltaTiaConnection expressConnection, string schemaXml)
		{
			return expressConnection.SchemaFromString(schemaXml);
		}
		/// <summary>
		/// Hands the schema to the connection through ApplySchema, unlike LoadSchemaFromString,
		/// which only returns a Schema.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		static public void AttachToSchema(
			SeltaTiaConnection expressConnection, Schema schema)
		{
			expressConnection.ApplySchema(schema);
		}
	}
}
