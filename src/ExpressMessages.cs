/*
 * Holds the fixed text for errors, prompts, labels and default names as static read-only strings.
 * Most values pass through F.dq once, when the class is first initialized, and the last seven are
 * plain literals. Field code such as SeltaTiaField and SeltaTiaFieldCollection throws or uses
 * these values directly.
 */
namespace C1.Data.Express
{
	internal class ExpressMessages
	{
		internal static readonly string ProductName = C1.Util.Localization.F.dq("VelteNor DataExpress");
		internal static readonly string ProductCaption = C1.Util.Localization.F.dq("VelteNor DataExpress");
		/// <summary>
		/// Thrown by SeltaTiaField.DbTableName when a composite table has no member view with the
		/// given non-empty name.
		/// </summary>
		internal static readonly string InvalidTableNameMessage = C1.Util.Localization.F.dq("Invalid table name");
		internal static readonly string TableNameNotUniqueMessage = C1.Util.Localization.F.dq("Table name is not unique");
		/// <summary>
		/// Thrown by SeltaTiaField.Name when another field in the same table already has the
		/// trimmed name, compared case-insensitively, so "Price" clashes with "price".
		/// </summary>
		internal static readonly string FieldNameNotUniqueMessage = C1.Util.Localization.F.dq("Field name is not unique");
		internal static readonly string RelationNameNotUniqueMessage = C1.Util.Localization.F.dq("Relation name is not unique");
		/// <summary>
		/// These values are thrown by SeltaTiaField.Name when the value trims to empty, for example
		/// "   ".
		/// </summary>
		internal static readonly string EmptyTableNameMessage = C1.Util.Localization.F.dq("Please specify non-empty table name");
		internal static readonly string EmptyFieldNameMessage = C1.Util.Localization.F.dq("Please specify non-empty field name");
		/// <summary>
		/// Thrown by SeltaTiaField.DbFieldName when a non-empty name matches no field of the schema
		/// table or of the chosen composite member view.
		/// </summary>
		internal static readonly string InvalidFieldNameMessage = C1.Util.Localization.F.dq("Invalid field name");
		internal static readonly string InvalidDbTableNameMessage = C1.Util.Localization.F.dq("Invalid database table name");
		internal static readonly string UniqueTableNameMessage = C1.Util.Localization.F.dq("Please enter a unique name for this table");
		internal static readonly string DbTableNameNotSpecifiedMessage = C1.Util.Localization.F.dq("DbTableName property not specified.");
		internal static readonly string TableFromOtherConnectionMessage = C1.Util.Localization.F.dq("SeltaTiaTable belongs to a different SeltaTiaConnection.");
		internal static readonly string TableNotInCompositeMessage = C1.Util.Localization.F.dq("Table does not belong to the composite table.");
		internal static readonly string TableAlreadyInCompositeMessage = C1.Util.Localization.F.dq("Selected table already exists in this composite table.");
		/// <summary>
		/// Thrown by SeltaTiaFieldCollection.RemoveAt when SeltaTiaServices.IsTheOnlyPrimary holds
		/// for the field; RemoveAtUnchecked skips this check.
		/// </summary>
		internal static readonly string DeletePrimaryKeyMessage = C1.Util.Localization.F.dq("Deleting a PrimaryKey field is not allowed.");
		internal static readonly string EditTableTitle = C1.Util.Localization.F.dq("Edit table");
		internal static readonly string InternalTableMissingMessage = C1.Util.Localization.F.dq("Internal error (normally, you should not see this message): Specified table does not exists in schema.");
		internal static readonly string RetrieveFieldsConfirmMessage = C1.Util.Localization.F.dq("Do you want to retrieve fields (existing fields will be deleted)?");
		internal static readonly string RetrieveFieldsFailedMessage = C1.Util.Localization.F.dq("Could not retrieve fields. Check ConnectionString and DbTableName or SelectCommandText properties.");
		internal static readonly string DataAdapterTypeMessage = C1.Util.Localization.F.dq("SeltaTiaTable.DataAdapter must inherit from System.Data.Common.DbDataAdapter.");
		internal static readonly string DataAdapterRequiresSelectMessage = C1.Util.Localization.F.dq("SeltaTiaTable.DataAdapter property can be specified only if SeltaTiaTable.SelectCommandText is not empty.");
		internal static readonly string mConnectionName = C1.Util.Localization.F.dq("SeltaTiaConnection relations");
		/// <summary>
		/// These three messages hold a {0} placeholder, so they must be formatted with a relation
		/// name before they are shown.
		/// </summary>
		internal static readonly string mSelParAndChildTable = C1.Util.Localization.F.dq("Please select the parent and the child table of relation '{0}'.");
		internal static readonly string mSelCTInRelation = C1.Util.Localization.F.dq("Please select a table of the composite table in relation '{0}'.");
		internal static readonly string mNoJoinInRelation = C1.Util.Localization.F.dq("Relation '{0}' has no join.");
		/// <summary>
		/// Literals from here on do not pass through F.dq and are used exactly as written.
		/// </summary>
		internal static readonly string ExpressTableLabel = "ExpressTable";
		internal static readonly string NewRelationName = "NewRelation";
		internal static readonly string CompositeTableLabel = "<Composite...>";
		internal static readonly string CompositeTableTypeName = "C1_DATAEXPRESS_COMPOSITE";
		/// <summary>
		/// Used as the base for generated names: a new view field is named through
		/// Schema.GetUniqueName with "ExpressField_" as the prefix and "ExpressField" as the first
		/// choice, and a collection insert falls back to it when the field's Name is empty.
		/// </summary>
		internal static readonly string ExpressFieldName = "ExpressField";
		internal static readonly string SqlTableTypeName = "C1_SQLTABLE";
		internal static readonly string NoneLabel = "(none)";

		/// <summary>
		/// Every member is static, so an instance holds no data.
		/// </summary>
		public ExpressMessages()
		{
		}
	}
}
