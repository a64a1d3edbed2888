using System;
using System.Data;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Reflection;
using System.Windows.Forms;
using C1.Data;
using C1.Data.Design;
using C1.Util.Localization;
using C1.Win;

namespace C1.Data.Express
{
	/// <include file='DOC/SeltaTiaTable.xml' path='doc/members[@name="SeltaTiaTable"]/*' />
	[ 
	ToolboxBitmap(typeof(SeltaTiaTable)), 
#if !LOOKSLIKE1_1
	System.ComponentModel.Design.Serialization.DesignerSerializer("C1.Data.Design.SchemaDefCodeDomSerializer, C1.Data.Design", typeof(System.ComponentModel.Design.Serialization.CodeDomSerializer)),
#endif
    LicenseProvider(typeof(ProviderInfo)), Designer("C1.Data.Express.Designers.SeltaTiaTableComponentDesigner, C1.Data.Design")
	]
	public class SeltaTiaTable : BaseDataTableSource, ISupportInitialize, IExpressTable, IProductInfo, IAboutBoxProvider
	{
		private   License				licenseField;
		internal static ArrayList		ActiveTables;
		private const string			sqlTableName = "SqlTable";
		private   string				runtimeSupportInfo = "none";

		private   SeltaTiaConnection		  expConnectionComp=null;
		private   SeltaTiaConnection		  expressConn=null;
		private   string					  targetTable;
		private   string					  SchemaEntityName;
		private   C1.Data.SchemaObjects.DataAccessModeEnum daMode = C1.Data.SchemaObjects.DataAccessModeEnum.Static;
		private   bool						  roMode = false;
		private   SeltaTiaFieldCollection	  fieldCollection;
		private   bool						  tableNameChangedByUser=false; //For component reloading.
		private   IDbDataAdapter			  dbAdapter;

		private   CommandTypeEnum			  dbTableCommandType = CommandTypeEnum.Text;
		private   bool						  allowAddNewField = true;
		private   bool						  allowDelete = true;
		private   string					  filterField = "" ;
        private   string					  sortField = "" ;
        private   Bitmap					  dummyImage = new Bitmap(1, 1);


		#region IExpressTable interface.
		string IExpressTable.InternalConnectionString		{get{return this.InternalConnectionString;}}
		SchemaObjects.ConnectionTypeEnum IExpressTable.ConnectionType	{get{return ConnectionType;}}
		CommandTypeEnum	IExpressTable.CommandType			{get{return SelectCommandType;}}
		#endregion IExpressTable interface.

		#region Component handling.

		/// <include file='DOC/SeltaTiaTable.xml' path='doc/members[@name="SeltaTiaTable.SeltaTiaTable"]/*' />
		public SeltaTiaTable() : base()
		{
			this.licenseField = LicenseManager.Validate(typeof(SeltaTiaTable), this);

			ConstructComponent(null);
		}
		
		void ConstructComponent(string runtimeKey)
		{
			this.expConnectionComp= new SeltaTiaConnection(runtimeKey, this);
			expressConn = this.expConnectionComp;
			this.m_diagramEntityName = ExpressMessages.ExpressTableLabel;

			this.expConnectionComp.AddExpressTable(this);
			
			this.InternalDataSet = this.expConnectionComp.DataSet;

			//--Fields collection
			fieldCollection = new SeltaTiaFieldCollection(this);
		}

		/// <include file='DOC/SeltaTiaTable.xml' path='doc/members[@name="SeltaTiaTable.SeltaTiaTable_Protected"]/*' />
		[EditorBrowsable(EditorBrowsableState.Never)]
		protected SeltaTiaTable(string info) : base()
		{
			//This constructor is used when compiling in runtime license key.
			this.runtimeSupportInfo = info;
			this.licenseField = LicenseManager.Validate(typeof(SeltaTiaTable), this);

			ConstructComponent(info);
		}
		
		/// <include file='DOC/SeltaTiaTable.xml' path='doc/members[@name="SeltaTiaTable.GetRuntimeSupportInfo"]/*' />
		[EditorBrowsable(EditorBrowsableState.Never)]
		public string GetRuntimeSupportInfo()
		{
			return runtimeSupportInfo;
		}

		/// <include file='DOC/SeltaTiaTable.xml' path='doc/members[@name="SeltaTiaTable.ShowAboutBox"]/*' />
		[EditorBrowsable(EditorBrowsableState.Never)]
		public override void ShowAboutBox()
		{
			ProviderInfo.ShowAboutBox(this);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				lock (typeof(SeltaTiaTable))
				{
					if (ActiveTables != null && ActiveTables.Contains(this))
					{
						ActiveTables.Remove(this);
					}
					if (DesignMode && SeltaTiaView.ActiveViews != null)
					{
						foreach (SeltaTiaView view in SeltaTiaView.ActiveViews) 
						{
							if (view.ExpressTable==this)
								view.SetExpressTable(null);
						}
					}
				}

				expressConn.Dispose();

				if (licenseField != null)
					licenseField.Dispose();
				licenseField = null;
			}
			base.Dispose(disposing);
		}
	
		protected override void RefreshStructure()
		{
			if (expConnectionComp != null)
			{
				expConnectionComp.RefreshDataSet();
			}
			RefreshFields();
            base.RefreshStructure();
		}

		protected override void OnGetChildRows(C1DataRow row, ref ArrayList list, string relationName)
		{
			if (expConnectionComp!=null)
				expConnectionComp.RaiseGetChildRows(row, ref list, relationName);
		}

		protected override void OnGetParentRow(C1DataRow row, out C1DataRow parentRow, string relationName)
		{
			parentRow=null;
			if (expConnectionComp!=null)
				expConnectionComp.ResolveParentRow(row, out parentRow, relationName);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public virtual System.Reflection.Assembly GetCallingAssembly()
		{
			return callingAssembly;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public virtual string GetSchemaFromResources(System.Resources.ResourceManager resources, string schemaDefName, object container)
		{
			return (string)resources.GetObject(schemaDefName + ".SerializedSchemaXML");
		}
		private Assembly callingAssembly = System.Reflection.Assembly.GetCallingAssembly();

        #endregion.

		#region Misc.

		bool parentInit = true; //On false, no table structure changes.
		
		/// <include file='DOC/SeltaTiaTable.xml' path='doc/members[@name="SeltaTiaTable.BeginInit"]/*' />
		public void BeginInit()
		{
			parentInit = false;
			if (this.expConnectionComp == this.expressConn)
			{
				this.expConnectionComp.BeginInit();
			}
		}

		/// <include file='DOC/SeltaTiaTable.xml' path='doc/members[@name="SeltaTiaTable.EndInit"]/*' />
		public void EndInit()
		{
			if (this.expConnectionComp == this.expressConn)
			{
				this.expConnectionComp.EndInit();
			}
			RefreshStructure();
			if (expConnectionComp.ExpressTablesArray.Count==this.SchemaDefinition.DataSetDefs[0].TableViews.Count&&!expConnectionComp.AreRelationsRestored)
				expConnectionComp.RestoreSerializedRelations();
			parentInit=true;
		}

		internal void SetCompositeTable(Data.SchemaObjects.CompositeTable table)
		{
			if (TableView.Table!=table)
				TableView.Table = table;
			this.targetTable = table.Name;
			UpdateTableName();
			RefreshFields();
			C1.Data.Express.Internal.SeltaTiaServices.RemoveUnusedSchemaElements(this.ExpressConnection);
		}

		internal void SetTableViewName(string name)
		{
			this.m_diagramEntityName = name;
		}

		internal void RefreshFields()
		{
			//---------------------------------------------------------------
			//Refreshes Fields collection, based on what mapping has been created.
			Fields.Clear();

			Data.SchemaObjects.Table table = expConnectionComp.Schema.Tables[this.targetTable];
			Data.SchemaObjects.TableView tableView = this.TableView;
			if (table == null)
			{
				if (tableView!=null)
					tableView.Fields.Clear();
				return;
			}
			
			C1.Data.Express.Internal.SeltaTiaServices.RefreshTableView(this, null);

			for (int i = 0; i < tableView.Fields.Count; i++)
			{
				SeltaTiaField field = new SeltaTiaField(this);
				field.BindViewField(tableView.Fields[i]);
			}

			if (this.dbAdapter!=null)
			{
				Data.SchemaObjects.DbTable dbTable = table as Data.SchemaObjects.DbTable;
				if (dbTable!=null)
				{
					DesignTimeHelper.UpdateAdapterTableMappings(this.dbAdapter, dbTable);
					if (!this.DesignMode)
						dbTable.DataAdapter = this.dbAdapter;
				}
			}
		}

		internal void UpdateTableName()
		{
			//------------------------------------------------------------------
			//Makes sure the TableView.Name is same as Table.Name

			if (tableNameChangedByUser)
				return;

			string newTableViewName = "";
			if (IsSqlTable)
				newTableViewName = sqlTableName; 
			else if (this.IsCompositeTable)
				newTableViewName = "CompositeTable";
			else
				newTableViewName = this.DbTableName;
			Data.SchemaObjects.TableView tableView = this.TableView;

			if (tableView!=null)
			{
				newTableViewName = Data.SchemaObjects.Schema.GetUniqueName(tableView.Diagram.TableViews, newTableViewName + "_", newTableViewName, tableView);
				tableView.Name = newTableViewName;
				this.m_diagramEntityName = newTableViewName;
			}
		}
		
		/// <summary>
		/// Sets an SQL based DbTable as current schema table to the TableView
		/// and retrieves its fields for a non-empty Sql text.
		/// </summary>
		private void SetCurrentSchemaTableForSql(string SelectCommandText)
		{
			Data.SchemaObjects.DbTable DbTable = Data.Express.Internal.SeltaTiaServices.RefreshSqlTable(this, SelectCommandText, false);

			DbTable.SelectCommandText = SelectCommandText;
			
			Data.Express.Internal.SeltaTiaServices.RefreshTableView(this, DbTable);
			
			if (SelectCommandText.Length != 0)
			{
				if (this.HasConnectionString && this.DesignMode)
				{
					DialogResult result = DialogResult.Yes;
					result = MessageBox.Show(
						ExpressMessages.RetrieveFieldsConfirmMessage, 
						ExpressMessages.ProductName, 
						MessageBoxButtons.YesNo, 
						MessageBoxIcon.Question);
					if (result == DialogResult.Yes)
					{
						try
						{
							Data.Express.Internal.SeltaTiaServices.RefreshSqlTable(
								this, null, true);
							Data.Express.Internal.SeltaTiaServices.RetrieveFields(this);
						} 
						catch
						{
							MessageBox.Show(ExpressMessages.RetrieveFieldsFailedMessage,
								ExpressMessages.ProductName, 
								MessageBoxButtons.OK, 
								MessageBoxIcon.Warning);
						}
					}
				}
				else if (!this.DesignMode)
				{
					Data.Express.Internal.SeltaTiaServices.RefreshSqlTable(this, null, true);
					Data.Express.Internal.SeltaTiaServices.RetrieveFields(this);
				}
			}

			RefreshFields();
			Data.Express.Internal.SeltaTiaServices.RemoveUnusedSchemaElements(expConnectionComp);
			//IExpressTable state is not connected to schema - manage it manually.
			if (this.dbAdapter != null && this.dbAdapter.SelectCommand != null)
			{
				this.dbAdapter.SelectCommand.CommandText = SelectCommandText;
				this.dbAdapter.SelectCommand.CommandType = SelectCommandType==CommandTypeEnum.Storedprocedure? System.Data.CommandType.StoredProcedure : System.Data.CommandType.Text;
			}
		}
		#endregion Misc.

		#region Delegates and events.
		/// <include file='DOC/SeltaTiaTable.xml' path='doc/delegates[@name="SeltaTiaTable.FillEventHandler"]/*' />
		[
		C1Description("SeltaTiaTable.BeforeFill", "Fired before the table is filled with data."),
		C1Category("Fill")
		]
		public event FillEventHandler BeforeFill;

		
		/// <include file='DOC/SeltaTiaTable.xml' path='doc/delegates[@name="SeltaTiaTable.FillEventHandler"]/*' />
		[
		C1Description("SeltaTiaTable.AfterFill", "Fired after the table has been filled with data."),
		C1Category("Fill")
		]
		public event FillEventHandler AfterFill;

		/// <include file='DOC/SeltaTiaTable.xml' path='doc/delegates[@name="SeltaTiaTable.ErrorEventHandler"]/*' />
		[
		C1Description("SeltaTiaTable.UpdateError", "Fired when errors occur in an attempt to update the database when the end user leaves a modifies row."),
		C1Category("ErrorHandling")
		]
		public event C1.Data.ErrorEventHandler UpdateError
		{
			add 
			{
				base.UpdateErrorEventField += value;
			}
			remove 
			{
				base.UpdateErrorEventField -= value;
			}
		}

		/// <include file='DOC/SeltaTiaTable.xml' path='doc/delegates[@name="SeltaTiaTable.ExpressGenerateSqlEventHandler"]/*' />
		[
		C1Description("SeltaTiaTable.BeforeGenerateSql", "Fired before generating the SQL SELECT statement for fetching table data from the database."),
		C1Category("Fill")
		]
		public event ExpressGenerateSqlEventHandler BeforeGenerateSql;

		
		/// <include file='DOC/SeltaTiaTable.xml' path='doc/delegates[@name="SeltaTiaTable.ExpressGenerateSqlEventHandler"]/*' />
		[
		C1Description("SeltaTiaTable.AfterGenerateSql", "Fired after generating the SQL SELECT statement for fetching table data from the database."),
		C1Category("Fill")
		]
		public event ExpressGenerateSqlEventHandler AfterGenerateSql;

		/// <include file='DOC/SeltaTiaTable.xml' path='doc/delegates[@name="SeltaTiaTable.RowUpdateEventHandler"]/*' />
		[
		C1Description("SeltaTiaTable.BeforeUpdateRow", "Fired before modifications made to a row are commited to the database."),
		C1Category("Update")
		]
		public event RowUpdateEventHandler BeforeUpdateRow;

		
		/// <include file='DOC/SeltaTiaTable.xml' path='doc/delegates[@name="SeltaTiaTable.RowUpdateEventHandler"]/*' />
		[
		C1Description("SeltaTiaTable.AfterUpdateRow", "Fired after modifications made to a row are commited to the database."),
		C1Category("Update")
		]
		public event RowUpdateEventHandler AfterUpdateRow;

        /// <include file='DOC/SeltaTiaTable.xml' path='doc/members[@name="SeltaTiaTable.OnBeforeFill"]/*' />
        protected internal virtual void OnBeforeFill(FillEventArgs e)
        {
            Data.SchemaObjects.TableView tv = this.TableView;
            if (tv != null)
            {
                tv.DataAccessMode = daMode;
                tv.ReadOnly = roMode;
                if (tv.Table != null && this.IsSqlTable)
                    tv.Table.ReadOnly = roMode;
                tv.AllowAddNew = this.allowAddNewField;
                tv.AllowDelete = this.AllowDelete;
                tv.FillSort = this.sortField;
                if (this.filterField != "")
                {
                    bool f = false;
                    foreach (FilterCondition fc in e.Filter)
                    {
                        if (fc.TableView == tv && fc.ConditionText == this.filterField)
                        {
                            f = true;
                            break;
                        }
                    }
                    if (!f)
                        e.Filter.Add(new FilterCondition(tv, this.filterField));
                }
            }
            if (this.BeforeFill != null)
                this.BeforeFill(this, e);
        }

        internal void RaiseAfterFill(FillEventArgs e)
        {
            if (this.AfterFill != null)
                this.AfterFill(this, e);
        }

        internal bool HandleUpdateError(Exception ex)
        {
            return base.OnUpdateError(ex);
        }

        internal void RaiseBeforeGenerateSql(ExpressGenerateSqlEventArgs args)
        {
            if (this.BeforeGenerateSql != null)
                this.BeforeGenerateSql(this, args);
        }

        internal void RaiseAfterGenerateSql(ExpressGenerateSqlEventArgs args)
        {
            if (this.AfterGenerateSql != null)
                this.AfterGenerateSql(this, args);
        }

        internal void RaiseBeforeUpdateRow(RowUpdateEventArgs e)
        {
            if (this.BeforeUpdateRow != null)
                this.BeforeUpdateRow(this, e);
        }

        internal void RaiseAfterUpdateRow(RowUpdateEventArgs e)
        {
            if (this.AfterUpdateRow != null)
                this.AfterUpdateRow(this, e);
        }

		#endregion Delegates and events.

		#region Body of published properties.

		/// <summary>
		/// Returns the EXPRESS connection component for this EXPRESS table.
		/// </summary>
		[
		C1Description("SeltaTiaTable.ExpressConnection", "Gets the SeltaTiaionConnection component for this table."),
		C1Category("Data"),
        Browsable(false)
		]
		public SeltaTiaConnection ExpressConnection
		{
			get{return this.expConnectionComp;}
		}

		internal SeltaTiaConnection DefaultConnection
		{
			get{return this.expressConn;}
		}

		/// <include file='DOC/SeltaTiaTable.xml' path='doc/members[@name="SeltaTiaTable.ConnectionComponent"]/*' />
		[
		C1Description("SeltaTiaTable.ConnectionComponent", "Gets or sets the SeltaTiaionConnection component this table is attached to."),
		C1Category("Data")
		]
		public SeltaTiaConnection ConnectionComponent
		{
			get{return this.expConnectionComp==this.expressConn?null:this.expConnectionComp;}
			set
			{
				//Ensures the table is usable using this connection component.
				//Resets this SeltaTiaionConnection control table member from
				//previous connection component.
				//Resets ExpressConnectionComponent accordingly.
				//Attemps to connect this SeltaTiaionConnection control 
				//to a new connection component
				//Notification back to former connection component
				//that this component is not to use it any further and in addition
				//remove all the members belonging to this.

				if (this.expConnectionComp == value)
					return;
				Data.SchemaObjects.Table table = SchemaDefinition.Tables[this.targetTable];
				SeltaTiaConnection formerConnection = this.expConnectionComp;
				
				bool success = false;
				Data.SchemaObjects.TableView oldTableView=null;
				Data.SchemaObjects.Table copyTable = null;
    			Data.SchemaObjects.Schema newSchema = value==null?expressConn.Schema:value.Schema;
    			Data.SchemaObjects.ConnectionTypeEnum connectionType = value==null?Data.SchemaObjects.ConnectionTypeEnum.OleDb:value.ConnectionType;

				if (this.parentInit)
				{
					SchemaImporter schemaImporter = new SchemaImporter(newSchema, connectionType);
					schemaImporter.IncludeTables = true;

					ArrayList tableList = new ArrayList();

					if (table is Data.SchemaObjects.DbTable)
					{
						if (value!=null && !this.IsSqlTable)
						{
							tableList.Add(table.Name);
							schemaImporter.Open(value.ConnectionString, false, tableList);

							copyTable = Data.Express.Internal.SeltaTiaServices.RefreshSimpleTable(newSchema, schemaImporter, this.targetTable);
						}
						else
						{
							copyTable = Data.Express.Internal.SeltaTiaServices.CopyTable(table, newSchema);
						}
						success = copyTable != null;
					}
					else if (table is Data.SchemaObjects.CompositeTable)
					{
						Data.SchemaObjects.CompositeTable ctable = table as Data.SchemaObjects.CompositeTable;
						success = true;

						if (value != null)
						{
							for (int i = 0; i < ctable.CompositeTableDef.TableViews.Count; i++)
							{
								tableList.Add(ctable.CompositeTableDef.TableViews[i].Name);
							}
							schemaImporter.Open(value.ConnectionString, false, tableList);

							for (int i = 0; i < ctable.CompositeTableDef.TableViews.Count; i++)
							{
								Data.SchemaObjects.Table childTable = null;
								string childTableName = ctable.CompositeTableDef.TableViews[i].Name;
								childTable = Data.Express.Internal.SeltaTiaServices.RefreshSimpleTable(newSchema, schemaImporter, childTableName);
								if (childTable == null)
								{
									success = false;
									break;
								}
							}
							if (success) //Creates a composite table.
							{
								copyTable = Data.Express.Internal.SeltaTiaServices.CopyTable(table, newSchema);
							}
						}
						else
						{
							copyTable = Data.Express.Internal.SeltaTiaServices.CopyTable(table, newSchema);
						}

					}
					if (success) 
					{
						oldTableView = new Data.SchemaObjects.TableView(newSchema.DataSetDefs[0], (Data.SchemaObjects.Table)null);
						Data.Express.Internal.SeltaTiaServices.CopyTableView(this.TableView, oldTableView, copyTable); //Replaces Table.
					}
				}

				if (this.expConnectionComp!=null)
					this.expConnectionComp.RemoveExpressTable(this);

				this.expConnectionComp = value;
				if (this.expConnectionComp==null)
					this.expConnectionComp = this.expressConn;
				if (this.expConnectionComp!=null)
					this.expConnectionComp.AddExpressTable(this);
				this.InternalDataSet = this.expConnectionComp.DataSet;
				if (success)
				{
					Data.SchemaObjects.TableView newTableView = this.TableView;
					if (table is Data.SchemaObjects.DbTable)
					{
						//Syncs the fields and TableView of oldSchema-TableView.
						Data.Express.Internal.SeltaTiaServices.CopyTableView(oldTableView, newTableView); 
					}
					else
					{
						//Syncs the fields and TableView of oldSchema-TableView.
						Data.Express.Internal.SeltaTiaServices.CopyTableView(oldTableView, newTableView); 
						SetCompositeTable((C1.Data.SchemaObjects.CompositeTable)copyTable);
					}
					int ix = newSchema.DataSetDefs[0].TableViews.IndexOf(oldTableView);
					if (ix>-1)
						oldTableView.Diagram.TableViews.RemoveAt(ix);

					if (copyTable != null)
						this.targetTable = copyTable.Name;
					RefreshFields();
				}
				else if (this.parentInit)
				{
					this.TableView.Fields.Clear();
					Fields.Clear();
					this.targetTable=String.Empty;
				}
				if (this.parentInit)
					Data.Express.Internal.SeltaTiaServices.RemoveUnusedSchemaElements(formerConnection);
			}
		}


		//--------------------------------------------------------------------------

		/// <include file='DOC/SeltaTiaTable.xml' path='doc/members[@name="SeltaTiaTable.TableName"]/*' />
		[
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
		C1Description("SeltaTiaTable.TableName", "Gets or sets the name of the table as it appears to data bound controls."),
		C1Category("Data")
		]
		public string TableName
		{
			get
			{
				if (this.DbTableName != "" || tableNameChangedByUser)
					return m_diagramEntityName;
				return "";
			}
			set
			{				
				string newName = C1.Data.SchemaObjects.Schema.GetUniqueName(this.SchemaDefinition.DataSetDefs[0].TableViews, value + "_", value, this.TableView);
				if  (newName != value && this.parentInit)
					throw new Exception(ExpressMessages.TableNameNotUniqueMessage);
				if (value.Trim() == "")
				{
					if (this.DesignMode && this.DbTableName != "")
					{ 
						this.tableNameChangedByUser = false;
						UpdateTableName();
						return;
					}
					throw new Exception(ExpressMessages.EmptyTableNameMessage);
				}
				this.TableView.Name = value;
				m_diagramEntityName = value;
				this.tableNameChangedByUser = true;
			}
		}
		
		/// <include file='DOC/SeltaTiaTable.xml' path='doc/members[@name="SeltaTiaTable.FullComponentName"]/*' />
		[EditorBrowsable(EditorBrowsableState.Never), Browsable(false)] 
		public string FullComponentName
		{
			get
			{
				if (!this.DesignMode || this.Site == null)
					return SchemaEntityName;
				else
				{
					string FormName="";
					IDesignerHost host = Site.GetService(typeof(IDesignerHost)) as IDesignerHost;
					if(host != null)
					{
						IContainer c = host.Container;
						if(c != null)
						{
							for(int i=0; i< c.Components.Count;i++)
							{
								if(c.Components[i] is System.Windows.Forms.Form && c.Components[i].Site != null)
								{
									FormName=c.Components[i].Site.Name;
									break;
								}
							}
						}
					}
				
					string compName=Site.Name;
					if (FormName!="")
						compName=FormName+"."+compName;
					return compName;
				}
			}
			set
			{
				//In case we add new component, the schema name is not known. Thus, the schema name
				//is added later through this property when suitable.

				SchemaEntityName = value;
				lock(typeof(SeltaTiaTable))
				{
					if (SeltaTiaTable.ActiveTables==null) 
						SeltaTiaTable.ActiveTables = new ArrayList();
					if (!ActiveTables.Contains(this))
						SeltaTiaTable.ActiveTables.Add(this);
				}
			}
		}

		/// <include file='DOC/SeltaTiaTable.xml' path='doc/members[@name="SeltaTiaTable.DataAccessMode"]/*' />
		[
		C1Description("SeltaTiaTable.DataAccessMode", "Gets or sets a DataAccessModeEnum value specifying static (everything fetch into memory) or virtual (fetch by segments, for a large data set) mode of operation."),
		DefaultValue(C1.Data.SchemaObjects.DataAccessModeEnum.Static),
		C1Category("Data")
		]
		public C1.Data.SchemaObjects.DataAccessModeEnum DataAccessMode
		{
			get{return this.daMode;}
			set
			{
				this.daMode = value;
			}
		}

		/// <include file='DOC/SeltaTiaTable.xml' path='doc/members[@name="SeltaTiaTable.Readonly"]/*' />
		[
		C1Description("SeltaTiaTable.ReadOnly", "Gets or sets a value indicating whether changes to the rows of this table are allowed."),
		DefaultValue(false),
		C1Category("Data")
		]
		public bool ReadOnly
		{
			get{return this.roMode;}
			set{this.roMode = value;}
		}

		/// <include file='DOC/SeltaTiaTable.xml' path='doc/members[@name="SeltaTiaTable.AllowAddNew"]/*' />
		[
		C1Description("SeltaTiaTable.AllowAddNew", "Gets or sets a value indicating whether adding new rows to this table is allowed."),
		DefaultValue(true),
		C1Category("Data")
		]
		public bool AllowAddNew
		{
			get{return this.allowAddNewField;}
			set{this.allowAddNewField = value;}
		}

		/// <include file='DOC/SeltaTiaTable.xml' path='doc/members[@name="SeltaTiaTable.AllowDelete"]/*' />
		[
		C1Description("SeltaTiaTable.AllowDelete", "Gets or sets a value indicating whether deleting rows from this table is allowed."),
		DefaultValue(true),
		C1Category("Data")
		]
		public bool AllowDelete
		{
			get{return this.allowDelete;}
			set{this.allowDelete = value;}
		}

		/// <include file='DOC/SeltaTiaTable.xml' path='doc/members[@name="SeltaTiaTable.FillFilter"]/*' />
		[
		C1Description("SeltaTiaTable.FillFilter", "Gets or sets the filter criteria for filling the table with data."),
		DefaultValue(""),
		C1Category("Fill")
		]
		public string FillFilter
		{
			get{return this.filterField;}
			set{this.filterField=value;}
		}

		/// <include file='DOC/SeltaTiaTable.xml' path='doc/members[@name="SeltaTiaTable.FillSort"]/*' />
		[
		C1Description("SeltaTiaTable.FillSort", "Gets or sets the sort field or fields, and sort order for filling the table with data."),
		DefaultValue(""),
		C1Category("Fill")
		]
		public string FillSort
		{
			get{return this.sortField;}
			set{this.sortField=value;}
		}

		/// <include file='DOC/SeltaTiaTable.xml' path='doc/members[@name="SeltaTiaTable.TargetTable"]/*' />
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public string SchemaTableName
		{
			get{return this.targetTable;}
			set{this.targetTable=value;}
		}

		/// <include file='DOC/SeltaTiaTable.xml' path='doc/members[@name="SeltaTiaTable.DbTableName"]/*' />
		[
		Editor("C1.Data.Express.Designers.SeltaTiaTableTableNameEditor, C1.Data.Design", typeof(System.Drawing.Design.UITypeEditor)),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
		C1Description("SeltaTiaTable.DbTableName", "Gets or sets the name of the database table."),
		C1Category("Data")
		]
		public string DbTableName
		{
			get
			{ 
				if (this.IsSqlTable)
					return this.DesignMode? ExpressMessages.NoneLabel:"";
				if (this.IsCompositeTable)
					return this.DesignMode? ExpressMessages.CompositeTableLabel:"";
					
				C1.Data.SchemaObjects.Table table = this.SchemaDefinition.Tables[this.targetTable];
				if (table == null)
					return "";

				return table.Name;
			}
			set
			{ 
				if (this.DesignMode && value == ExpressMessages.CompositeTableLabel)
					return;

                if (value == DbTableName)
                    return;

                SchemaImporter tempSchemaDef = new SchemaImporter(this.SchemaDefinition, this.ConnectionType);
                tempSchemaDef.IncludeTables = true;

                ArrayList tableList = new ArrayList();
                tableList.Add(value);
                tempSchemaDef.Open(this.InternalConnectionString, false, tableList);
                Data.SchemaObjects.DbTable DbTable = Data.Express.Internal.SeltaTiaServices.RefreshSimpleTable(this.SchemaDefinition, tempSchemaDef, value);
                if (DbTable == null)
                {
                    Data.Express.Internal.SeltaTiaServices.RemoveUnusedSchemaElements(expConnectionComp);
                    throw new Exception(ExpressMessages.InvalidDbTableNameMessage);
                }
                this.targetTable = DbTable.Name;
                Data.Express.Internal.SeltaTiaServices.RefreshTableView(this, DbTable);

                if (this.HasConnectionString && this.DesignMode)
                {
                    DialogResult result = DialogResult.Yes;
                    result = MessageBox.Show(
                        ExpressMessages.RetrieveFieldsConfirmMessage,
                        ExpressMessages.ProductName,
                        MessageBoxButtons.YesNo,
                        MessageBoxIcon.Question);
                    if (result == DialogResult.Yes)
                    {
                        Data.Express.Internal.SeltaTiaServices.RetrieveFields(this);
                    }
                }
                else if (!this.DesignMode)
                {
                    Data.Express.Internal.SeltaTiaServices.RetrieveFields(this);
                }

                RefreshFields();
                Data.Express.Internal.SeltaTiaServices.RemoveUnusedSchemaElements(expConnectionComp);
			}
		}

		/// <include file='DOC/SeltaTiaTable.xml' path='doc/members[@name="SeltaTiaTable.TableViewName"]/*' />
		[EditorBrowsable(EditorBrowsableState.Never), Browsable(false)] 
		public string TableViewName
		{
			get{return this.m_diagramEntityName;}
			set{this.m_diagramEntityName = value;}
		}

		/// <include file='DOC/SeltaTiaTable.xml' path='doc/members[@name="SeltaTiaTable.Fields"]/*' />
		[
		Editor("C1.Data.Express.Designers.SeltaTiaFieldCollectionEditor, C1.Data.Design", typeof(System.Drawing.Design.UITypeEditor)),
		C1Description("SeltaTiaTable.Fields", "The collection of SeltaTiaTable fields."),
		C1Category("Data")
		]
		public SeltaTiaFieldCollection Fields
		{
			get{return this.fieldCollection;}
		}

		/// <include file='DOC/SeltaTiaTable.xml' path='doc/members[@name="SeltaTiaTable.ConnectionType"]/*' />
		[
		Editor("C1.Data.Express.Designers.SeltaTiaConnectionTypeEditor, C1.Data.Design", typeof(System.Drawing.Design.UITypeEditor)),
		C1Description("SeltaTiaTable.ConnectionType", "Gets or sets a value determining the software (middleware or native) used to connect to the database."),
		C1Category("Data"),
		DefaultValue(SchemaObjects.ConnectionTypeEnum.OleDb)
		]
		public C1.Data.SchemaObjects.ConnectionTypeEnum ConnectionType
		{ 
			get{return this.expConnectionComp.ConnectionType;}
			set{if (this.expConnectionComp==this.expressConn) this.expConnectionComp.ConnectionType=value;}
		}

		/// <include file='DOC/SeltaTiaTable.xml' path='doc/members[@name="SeltaTiaTable.FillOnRequest"]/*' />
		[
		DefaultValue(true),
		C1Category("Data"),
		C1Description("SeltaTiaTable.FillOnRequest", "Gets or sets a value indicating the table will be automatically filled with data when a data bound control requests data from it.")
		]
		public bool FillOnRequest
		{
			get{return this.expConnectionComp.FillOnRequest;}
			set{if (this.expConnectionComp==this.expressConn) this.expConnectionComp.FillOnRequest=value;}
		}

		/// <include file='DOC/SeltaTiaTable.xml' path='doc/members[@name="SeltaTiaTable.ConnectionString"]/*' />
		[
		Editor("C1.Data.Express.Designers.SeltaTiaConnectionStringEditor, C1.Data.Design", typeof(System.Drawing.Design.UITypeEditor)),
		RecommendedAsConfigurable(true),
		C1Category("Data"),
		C1Description("SeltaTiaTable.ConnectionString", "Gets or sets the connection string used to connect to the database.")
		]
		public string ConnectionString
		{
			get{return this.expConnectionComp==this.expressConn?this.expConnectionComp.ConnectionString:String.Empty;}
			set{if (this.expConnectionComp==this.expressConn) this.expConnectionComp.ConnectionString=value;}
		}

		/// <include file='DOC/SeltaTiaTable.xml' path='doc/members[@name="SeltaTiaTable.ConnectionTimeout"]/*' />
		[
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
		C1Category("Misc"),
		C1Description("SeltaTiaTable.ConnectionTimeout", "Gets the time to wait while trying to establish a connection before terminating the attempt and generating an error.")
		]
		public int ConnectionTimeout
		{
			get{return this.expConnectionComp.ConnectionTimeout;}
		}

		/// <include file='DOC/SeltaTiaTable.xml' path='doc/members[@name="SeltaTiaTable.Database"]/*' />
		[
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
		C1Category("Misc"),
		C1Description("SeltaTiaTable.Database", "Gets the name of the current database or the database to be used once a connection is open.")
		]
		public string Database
		{
			get{return this.expConnectionComp.Database;}
		}


		/// <include file='DOC/SeltaTiaTable.xml' path='doc/members[@name="SeltaTiaTable.DataSource"]/*' />
		[
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
		C1Category("Misc"),
		C1Description("SeltaTiaTable.DataSource", "Gets the location and file name of the data source.")
		]
		public string DataSource
		{
			get{return this.expConnectionComp.DataSource;}
		}

		/// <include file='DOC/SeltaTiaTable.xml' path='doc/members[@name="SeltaTiaTable.OleDbProvider"]/*' />
		[
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
		C1Category("Misc"),
		C1Description("SeltaTiaTable.Provider", "For an OLE DB connection, gets the name of the OLE DB provider.")
		]
		public string Provider
		{
			get{return this.expConnectionComp.Provider;}
		}

		internal string InternalConnectionString
		{
			get
			{
				return this.expConnectionComp.ConnectionString;
			}
			set
			{
				this.expConnectionComp.ConnectionString = value;
			}
		}

		internal bool IsCompositeTable
		{
			get{return this.SchemaDefinition.Tables[this.targetTable] is Data.SchemaObjects.CompositeTable;}
		}

		internal string StoredFullComponentName
		{
			get{return this.SchemaEntityName;}
		}

		/// <include file='DOC/SeltaTiaTable.xml' path='doc/members[@name="SeltaTiaTable.DataSet"]/*' />
		[
		C1Description("SeltaTiaTable.DataSet", "Gets the internal data set object to which the table belongs."),
		C1Category("Misc")
		]
		internal C1DataSet InternalDataSet
		{
			get{return base.DataSet;}
			set{base.DataSet = value;}
		}
		
		internal Data.SchemaObjects.Diagram DiagramDefinition
		{
			get{return base.Diagram;}
		}

		/// <include file='DOC/SeltaTiaTable.xml' path='doc/members[@name="SeltaTiaTable.TableView"]/*' />
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Data.SchemaObjects.TableView TableView
		{
			get{return this.SchemaDefinition.DataSetDefs[0].TableViews[this.m_diagramEntityName];}
		}

		/// <include file='DOC/SeltaTiaTable.xml' path='doc/members[@name="SeltaTiaTable.XMLSchemaDef"]/*' />
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		[SchemaDefPropertyAttribute()]
		public string SerializedSchemaXML
		{
			get
			{ 
				return expressConn.SerializedSchemaXML;
			}
			set
			{ 
				expressConn.SerializedSchemaXML = value;
			}
		}		

		/// <summary>
		/// This is here only to enforce deserialization/caching strategy.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public System.Drawing.Bitmap DummyImage 
		{
			get
			{ 
				return dummyImage;
			}
			set
			{ 
			}
		}

		internal Data.SchemaObjects.Schema SchemaDefinition
		{
			get{return this.expConnectionComp.Schema;}
		}

		internal bool IsInitialized
		{
			get{return this.parentInit;}
		}

		// A schema edited in a dialog is reported to the designer only for a table sited in one.
		internal bool CanUpdateSchema
		{
			get{return this.DesignMode;}
		}

		protected override bool TraceDataSetNavigation
		{
			get { return true ;	}
		}

		/// <include file='DOC/SeltaTiaTable.xml' path='doc/members[@name="SeltaTiaTable.TableNameChanged"]/*' />
		[
		DefaultValue(false),
		EditorBrowsable(EditorBrowsableState.Never), Browsable(false)
		]
		public bool TableNameChanged
		{
			get
			{ 
				return tableNameChangedByUser;
			}
			set
			{ 
				this.tableNameChangedByUser = value;
			}
		}

		/// <include file='DOC/SeltaTiaTable.xml' path='doc/members[@name="SeltaTiaTable.SelectCommandText"]/*' />
		[
		Editor("C1.Data.Design.SelectSqlEditor, C1.Data.Design", typeof(System.Drawing.Design.UITypeEditor)),
		DefaultValue(""),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
		C1Description("SeltaTiaTable.SelectCommandText", "Gets or sets the command text (SQL statement or stored procedure) for fetching data from the database."),
		C1Category("Data")
		]
		public string SelectCommandText
		{
			get
			{
				if (this.TableView == null)
					return "";
				
				Data.SchemaObjects.Table tbl = this.TableView.Table;
				Data.SchemaObjects.DbTable dtb = tbl as Data.SchemaObjects.DbTable;

				if (dtb != null)
					return dtb.SelectCommandText;
				return "";
			}
			set
			{
				SetCurrentSchemaTableForSql(value);
			}
		}

		/// <include file='DOC/SeltaTiaTable.xml' path='doc/members[@name="SeltaTiaTable.SelectCommandType"]/*' />
		[
		C1Description("SeltaTiaTable.SelectCommandType", "How to interpret SelectCommandText."),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
		DefaultValue(CommandTypeEnum.Text),
		C1Category("Data")
		]
		public CommandTypeEnum SelectCommandType
		{
			get{return dbTableCommandType;}
			set
			{
				bool recheckSelect = !(value == this.dbTableCommandType);

				this.dbTableCommandType=value;
				if (recheckSelect)
				{
					SetCurrentSchemaTableForSql(SelectCommandText);
				}
			}
		}

		internal bool IsSqlTable
		{
			get
			{
				Data.SchemaObjects.TableView tableView = this.TableView;


				if (tableView == null)
					return false;
                
                Data.SchemaObjects.Table table = tableView.Table;
                if (table is C1.Data.SchemaObjects.DbTable)
                {
                    Data.SchemaObjects.DbTable dbTable = (Data.SchemaObjects.DbTable)table;
                    return dbTable.DataMode == Data.SchemaObjects.DataModeEnum.Virtual;
                }
                return false;
			}
		}

		internal bool HasConnectionString
		{
			get
			{
				if (this.InternalConnectionString != "" && this.InternalConnectionString != null )
					return true;
				return false;
			}
		}

		/// <include file='DOC/SeltaTiaTable.xml' path='doc/members[@name="SeltaTiaTable.DataAdapter"]/*' />
		[
		DefaultValue(null),
		C1Category("Data"),
		C1Description("SeltaTiaTable.DataAdapter", "Returns or sets the IDBDataAdapter component used to fill and update the table with non-empty SelectCommandText.")
		]
		public IDbDataAdapter DataAdapter
		{
			get { return dbAdapter; }
			set
			{
				if (value!=null)
				{
					if (!typeof(System.Data.Common.DbDataAdapter).IsAssignableFrom(value.GetType()))
					{
						throw new C1DataException(ExpressMessages.DataAdapterTypeMessage);
					}
					if (this.parentInit && !this.IsSqlTable)
					{
						throw new C1DataException(ExpressMessages.DataAdapterRequiresSelectMessage);
					}
				}
				dbAdapter = value;
				if (this.parentInit && this.IsSqlTable && !this.DesignMode)
					((Data.SchemaObjects.DbTable)this.TableView.Table).DataAdapter = value;
			}
		}
        #endregion.
	}
}
