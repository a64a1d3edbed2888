/*
 * Supplies the design-time verbs for a SeltaTiaTable component. One verb opens a dialog to choose
 * the database table behind it, one opens a field editor, and one re-reads the table's columns
 * from the database and rebuilds the component's fields from them. The Verbs getter creates each
 * verb once and adds it to the base collection only if it is absent. Changes made by the schema
 * dialog or by the refresh are reported through RaiseComponentChanged, so the host's change
 * service learns of them.
 */
using C1.Data.SchemaObjects;
using System;
using System.Windows.Forms;
using System.ComponentModel.Design;

namespace C1.Data.Express.Designers {
    /// <summary>
    /// Designer for SeltaTiaTable components, adding verbs to fetch the table schema from the
    /// database, edit its fields and refresh the schema.
    /// </summary>
    public class SeltaTiaTableComponentDesigner : BaseFormAwareDesigner
    {
        /// <summary>
        /// These verbs are cached across reads of Verbs so that the same instances can be looked up
        /// in the collection.
        /// </summary>
        DesignerVerb _verbRefreshSchema;
        DesignerVerb _VerbGetSchema;
        DesignerVerb _VerbEditFields;

        public SeltaTiaTableComponentDesigner()
        {
        }

        protected override void AboutBox(object sender, EventArgs e)
        {
            C1.Win.ProviderInfo.ShowAboutBox(this.Component);
        }

        public override DesignerVerbCollection Verbs
        {
            get
            {
                DesignerVerbCollection verbs = base.Verbs;
                if (_VerbGetSchema == null)
                {
                    _VerbGetSchema = new DesignerVerb(Strings.ExpressTableComponentDesignerVerb_GetSchema, OnGetSchema);
                }

                // IndexOf searches for the cached instance, so a collection that already holds
                // this verb isn't given a second copy on a later read.
                if (verbs.IndexOf(_VerbGetSchema) == -1)
                {
                    verbs.Add(_VerbGetSchema);
                }


                if (this._VerbEditFields == null)
                {
                    this._VerbEditFields = new DesignerVerb(Strings.ExpressTableComponentDesignerVerb_EditFields, OnEditFields);
                }

                if (verbs.IndexOf(_VerbEditFields) == -1)
                {
                    verbs.Add(_VerbEditFields);
                }

                if(this._verbRefreshSchema == null)
                {
                    this._verbRefreshSchema = new DesignerVerb(Strings.ExpressTableComponentDesignerVerb_RefreshSchema, OnRefreshSchema);
                }

                if (verbs.IndexOf(_verbRefreshSchema) == -1)
                {
                    verbs.Add(_verbRefreshSchema);
                }

                return verbs;
            }
        }

        internal void OnGetSchema(object sender, EventArgs e)
        {
            SeltaTiaTable table = this.Component as SeltaTiaTable;;
            // The default is Yes, so a composite table, or a table with no fields yet, goes
            // straight to the dialog without a prompt.
            DialogResult ret = DialogResult.Yes;
            if (!table.IsCompositeTable && table.Fields.Count > 0)
            {
                ret = System.Windows.Forms.MessageBox.Show(Strings.GetSchemaWillResetTheSchema,
                        Strings.SeltaTiaDialogTitle,
                        MessageBoxButtons.YesNo,
                        MessageBoxIcon.Question);
            }

            if (ret == DialogResult.Yes)
            {
                object tableName = table.DbTableName;
                bool result = TableDesignerForm.ShowDesignerDialog(table, ref tableName);
                
                // Only a dialog that reports success marks the component changed. The null member
                // and null values signal a general change.
                if (result) {
                    this.RaiseComponentChanged(null, null, null);
                }
            }
        }

        internal void OnEditFields(object sender, EventArgs e)
        {
            SeltaTiaTable table = this.Component as SeltaTiaTable;
            FieldsEditorForm.Edit(table);
        }

        internal void OnRefreshSchema(object sender, EventArgs e)
        {
            if (System.Windows.Forms.MessageBox.Show(Strings.RefreshSchemaConfirmation,
                       Strings.SeltaTiaDialogTitle,
                       MessageBoxButtons.YesNo,
                       MessageBoxIcon.Warning) == DialogResult.No)
            {
                return;
            }

            SeltaTiaTable table = this.Component as SeltaTiaTable; ;

            // With no schema table bound to the view there is nothing to refresh, so it warns and
            // leaves the fields as they are.
            if (table.TableView.Table == null) {
                System.Windows.Forms.MessageBox.Show(Strings.ErrorCannotRefreshSchema, Strings.SeltaTiaDialogTitle,
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // The importer is opened on the component's own connection string. RefreshSimpleTable
            // then uses it to re-read each table by name.
            SchemaImporter schemaImp = new SchemaImporter(table.SchemaDefinition, table.ConnectionType);
            schemaImp.IncludeTables = true;
            schemaImp.Open(table.ConnectionString);
            
            Table newSchemaTable = table.TableView.Table;
            
            // For a composite table, the composite's fields are cleared and each member view's
            // table is refreshed in turn. Fields are added back through AddCompositeFields only
            // for views whose refresh returns a table. newSchemaTable still points at the
            // composite, so the loop below takes its fields from the rebuilt composite.
            if (table.IsCompositeTable) {
                CompositeTable compositeTable = table.TableView.Table as CompositeTable;
                compositeTable.Fields.Clear();
                for (int i = 0; i < compositeTable.CompositeTableDef.TableViews.Count; i++) {
                    TableView tableView = compositeTable.CompositeTableDef.TableViews[i];
                    DbTable dbTable = Internal.SeltaTiaServices.RefreshSimpleTable(compositeTable.Schema, schemaImp, 
                        compositeTable.CompositeTableDef.TableViews[i].Name);
                    if (dbTable != null) {
                        AddCompositeFields(compositeTable, tableView);
                    }
                }
            }
            else {
                // For a plain table, only the table named by SchemaTableName is re-read through
                // the importer.
                newSchemaTable = Internal.SeltaTiaServices.RefreshSimpleTable(table.SchemaDefinition, schemaImp, table.SchemaTableName); 
                // A table gone from the database leaves nothing to rebuild from: it warns and
                // stops with the fields as they are.
                if (newSchemaTable == null) {
                    System.Windows.Forms.MessageBox.Show(Strings.ErrorCannotRefreshSchema, Strings.SeltaTiaDialogTitle,
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
            }
            
            // The view's fields are rebuilt one per schema field, in schema order. Each name comes
            // from GetUniqueName, checked against the view's fields, with the schema name as its
            // base. For example, a schema field ID passes "ID_" and "ID".
            table.TableView.Fields.Clear();
            for (int i = 0; i < newSchemaTable.Fields.Count; i++) {
                TableViewField newFld = new TableViewField(table.TableView);
                newFld.Name = Schema.GetUniqueName(table.TableView.Fields, newSchemaTable.Fields[i].Name + "_", newSchemaTable.Fields[i].Name);
                newFld.TableField = newSchemaTable.Fields[i];
            }
            // RefreshFields is called only after the view's fields are rebuilt. The raised change
            // then tells the host the component was modified.
            table.RefreshFields();
            RaiseComponentChanged(null, null, null);
        }

        /// <summary>
        /// Gives the composite table a field for each field of the view that it lacks.
        /// </summary>
        internal static void AddCompositeFields(CompositeTable compositeTable, TableView tableView)
        {
            // Hidden related fields are skipped. For each other field, a linear scan checks
            // whether a composite field already points at that same view field object, so a second
            // call for the same view adds nothing new.
            for (int j = 0; j < tableView.Fields.Count; j++) {
                if (!C1DataSchemaManager.IsHiddenRelatedField(tableView.Fields[j])) {
                    bool found = false;
                    for (int k = 0; k < compositeTable.Fields.Count; k++) {
                        CompositeTableField compositeField = compositeTable.Fields[k] as CompositeTableField;
                        if (compositeField.TableViewField == tableView.Fields[j]) {
                            found = true;
                            break;
                        }
                    }
                    if (!found) {
                        CompositeTableField newField = new CompositeTableField(compositeTable);
                        // The name is made unique among the composite's existing fields, since
                        // several views feed one composite and may share field names.
                        newField.Name = Schema.GetUniqueName(compositeTable.Fields,
                            tableView.Fields[j].Name + "_", tableView.Fields[j].Name);
                        newField.TableViewField = tableView.Fields[j];
                    }
                }
            }
        }
    }
}
