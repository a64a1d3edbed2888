using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Data;
using System.Data.OleDb;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using System.Xml;

using C1.Data.Internal;
using C1.Data.Express.Internal;
using C1.Data.SchemaObjects;
using C1.Util.Localization;
using C1.Util.Xml.Serialization;
using C1.Win;


namespace C1.Data.Express{
	/// <summary>
	/// Represents a connection to a database.
	/// </summary>
	[
	Designer("C1.Data.Express.Designers.SeltaTiaConnectionComponentDesigner, C1.Data.Design"),
	DesignerSerializer("C1.Data.Design.SchemaDefCodeDomSerializer, C1.Data.Design", typeof(System.ComponentModel.Design.Serialization.CodeDomSerializer)),
	LicenseProvider(typeof(C1.Win.ProviderInfo)),
	ToolboxBitmap(typeof(SeltaTiaConnection))
	]
	public class SeltaTiaConnection:BaseFormAwareComponent,
	ISupportInitialize,IListSource,C1.Win.IProductInfo,C1.Win.IAboutBoxProvider{
		private License license;
		private C1DataSet dataSet;
		private SeltaTiaTable ownerTable;
		private C1.Data.SchemaObjects.Schema currentSchema;
		private IDbConnection dbConnection;
		private IComponentChangeService changeService;
		private SeltaTiaRelationCollection relations;
		private bool relationsRestored;
		private string runtimeSupportInfo = "none";
		private string schemaString = "";
		private Bitmap dummyImage = new Bitmap(1, 1);
		private ArrayList expressTables = new ArrayList();
		private ConnectionTypeEnum connectionType = ConnectionTypeEnum.OleDb;
		private string pendingConnectionString = "";
		private bool alwaysEscapeNames = true;
		private bool initialized = true;
		private SerializedExpressRelationCollection serializedRelations = new SerializedExpressRelationCollection();
		private C1.Data.SchemaObjects.FieldDefaults fieldDefaults = new C1.Data.SchemaObjects.FieldDefaults();
		private Assembly callingAssembly = Assembly.GetCallingAssembly();

		#region construction
		/// <summary>
		/// Allows you to create new instance of the SeltaTiaConnection object.
		/// </summary>
		public SeltaTiaConnection(){
			Initialize();
		}

		internal SeltaTiaConnection(SeltaTiaTable owner){
			ownerTable = owner;
			Initialize();			 
		}

		private void Initialize(){
			// Validation happens before the data set is created, because CreateOwnDataSet reads
			// the license key.
			license = LicenseManager.Validate(typeof(SeltaTiaConnection), this);

			SetSchema(Schema);

			relations = new SeltaTiaRelationCollection(this);

			// A connection created for a table is owned by that table, so the data set and schema
			// definition report the table as their component.
			IComponent owner = ownerTable == null ? (IComponent)this : ownerTable;
			dataSet = CreateOwnDataSet(owner);
			dataSet.SchemaDef = new ExpressSchemaDef(owner);
			dataSet.BeforeFill += new FillEventHandler(OnBeforeFill);
			dataSet.AfterFill += new FillEventHandler(OnAfterFill);
			dataSet.UpdateError += new DataSetEventHandler(OnUpdateError);
			dataSet.Error += new DataSetEventHandler(OnError);

			// Starts as OleDb to match the default ConnectionType. OnPropertyChanged swaps it when
			// the type changes.
			dbConnection = new OleDbConnection();
		}

		/// <summary>
		/// Use this constructor to specify name of the subclass as the first paramenter.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		protected SeltaTiaConnection(string info){
			runtimeSupportInfo = info;
			Initialize();
		}

		/// <summary>
		/// Use this constructor to specify name of the subclass and the parent SeltaTiaTable object as parameters.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		protected internal SeltaTiaConnection(string info, SeltaTiaTable owner){
			runtimeSupportInfo = info;
			ownerTable = owner;
			Initialize();
		}

		
		/// <summary>
		/// Returns GetRuntimeSupportInfo. For internal use only.<seealso cref="EditorBrowsableAttribute"/>
		/// </summary>
		/// <returns>RunTime information string</returns>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public string GetRuntimeSupportInfo(){
			return runtimeSupportInfo;
		}
		

		/// <summary>
		/// Displays the License Manager dialog (for internal use only).<seealso cref="EditorBrowsableAttribute"/>
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void ShowAboutBox(){
			ProviderInfo.ShowAboutBox(this);
		}

		#endregion

		#region public, protected and internal methods

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing){
			if(disposing){
				// The schema definition is disposed before the data set that holds it, and the
				// database connection last.
				dataSet.SchemaDef.Dispose();
				dataSet.Dispose();
				dbConnection.Dispose();
				if(changeService != null)
					changeService.ComponentRemoved -= new ComponentEventHandler(OnSiteRemoveComponent);
				changeService = null;
				if(license != null)
					license.Dispose();
				license = null;
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Allows to extend <see cref="SeltaTiaConnection"/> class by overriding default data set object.
		/// </summary>
		/// <param name="owner">Owner component for the data set.</param>
		protected virtual C1DataSet CreateOwnDataSet(IComponent owner) {
			ExpressDataSet tmp = new ExpressDataSet(owner);
			// The application info display is enabled only for a trial key that has not expired.
			// Without a license, the defaults of the data set are kept.
			if (license != null) {
				var kInfo = ProviderInfo.ParseLicenseKey(license.LicenseKey);
				if (kInfo.IsTrial && !kInfo.IsExpired) {
					tmp.AppInfoEnabled = true;
				}
			}
			return tmp;
		}

		/// <summary>
		/// Used internally by the component.
		/// </summary>
		internal protected virtual void RefreshDataSet(){
			// The schema definition gets the current schema first, then the first data set
			// definition is selected by name and given this component's field defaults.
			dataSet.SchemaDef.SetSchema(Schema);
			Schema.IsExpress = true;
			if(Schema.DataSetDefs.Count>0){
				dataSet.DataSetDef = ((C1.Data.SchemaObjects.Diagram)Schema.DataSetDefs[0]).Name;
				Schema.DataSetDefs[0].FieldDefaults = fieldDefaults;
			}
		}
		
		/// <summary>
		/// Sets the C1DataSet in this SeltaTiaConnection object.
		/// </summary>
		protected override void OnBindingContextChanged(object sender, EventArgs e) {		
			dataSet.BindingContext = this.BindingContext;
		}

		/// <summary>
		/// Returns executing assembly (for internal use only).<seealso cref="EditorBrowsableAttribute"/>
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public virtual Assembly GetCallingAssembly(){
			return callingAssembly;
		}

		/// <summary>
		/// Gets the serialized in XML designer information from the resource manager. 
		/// This method is used for internal use only.<seealso cref="EditorBrowsableAttribute"/>
		/// </summary>
		/// <param name="resources">Resource manager</param>
		/// <param name="schemaDefName">Name of the schema</param>
		/// <param name="container">Container for the resources</param>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public virtual string GetSchemaFromResources(ResourceManager resources, string schemaDefName, object container){
			// the serialized in resource schema
			string xml = (string)resources.GetObject(schemaDefName + ".SerializedSchemaXML");
			return xml;
		}

		/// <summary>
		/// Signals the component that initialization is starting.
		/// </summary>
		public void BeginInit(){
			initialized = false;
			dataSet.SchemaDef.BeginInit();
			dataSet.BeginInit();
		}

		/// <summary>
		/// Signals the component that initialization is complete.
		/// </summary>
		public void EndInit(){
			// Runs while initialized is still false, so ConnectionString returns the pending value
			// set during deserialization, and OnPropertyChanged writes it into the new connection
			// object.
			OnPropertyChanged();
			RefreshDataSet();
			dataSet.SchemaDef.EndInit();
			dataSet.EndInit();
			// Relations are restored only once, and only when every attached table already has a
			// table view in the first data set definition. If the tables are still arriving, the
			// restore is left to a later call.
			if(ExpressTablesArray.Count == ((C1.Data.SchemaObjects.Diagram)Schema.DataSetDefs[0]).TableViews.Count && !relationsRestored)
				RestoreSerializedRelations();
			// Setting initialized last keeps ConnectionString, ConnectionType and
			// AlwaysEscapeNames in pending mode for the whole EndInit sequence.
			initialized = true;
		}

		internal void AddExpressTable(SeltaTiaTable table){
			if(!expressTables.Contains(table)){
				expressTables.Add(table);
				// A table view is created only for a table that is already initialized on an
				// initialized connection, or whose DefaultConnection is this one. During form
				// loading the views come from the serialized schema instead.
				if((initialized && table.IsInitialized) || table.DefaultConnection==this){
					TableView view = new TableView((C1.Data.SchemaObjects.Diagram)Schema.DataSetDefs[0],	Schema.Tables[table.SchemaTableName]);
					// Makes the view name unique within the diagram by adding a "_" suffix form
					// when the table's name is taken. The table is then told the name actually
					// used.
					view.Name = C1.Data.SchemaObjects.Schema.GetUniqueName(((C1.Data.SchemaObjects.Diagram)Schema.DataSetDefs[0]).TableViews, table.TableViewName +"_", table.TableViewName);
					table.SetTableViewName(view.Name);
				}
				RefreshDataSet();
			}
		}

		internal void RemoveExpressTable(SeltaTiaTable table){
			if(expressTables.Contains(table)){
				expressTables.Remove(table);
				// Removes the table's view only if one with that name exists. A table not in the
				// list is ignored.
				int j = ((C1.Data.SchemaObjects.Diagram)Schema.DataSetDefs[0]).TableViews.IndexOf(table.TableViewName);
				if(j>-1){
					((C1.Data.SchemaObjects.Diagram)Schema.DataSetDefs[0]).TableViews.RemoveAt(j);
				}
			}
		}

		internal static string SchemaToString(C1.Data.SchemaObjects.Schema schema){
			//create the MemoryStream and the StremReader
			MemoryStream mStream1 = new MemoryStream();
			schema.Save(mStream1);
			// GetBuffer returns the whole internal buffer, including unused capacity past the
			// written length. That slack is zero bytes, which is why the text is trimmed of '\0'
			// below.
			MemoryStream mStream2 = new MemoryStream(mStream1.GetBuffer());
			mStream1.Close();
			StreamReader sReader = new StreamReader(mStream2);

			//fill the string with the stream reader and remove empty strings// at the end
			string text = sReader.ReadToEnd().TrimEnd("\0".ToCharArray());

			sReader.Close();
			mStream2.Close();
			return text;
		}

		internal C1.Data.SchemaObjects.Schema SchemaFromString(string text){
			//read the string
			MemoryStream mstreamSave = new MemoryStream();
			// Closing the writer flushes all text into mstreamSave before its buffer is taken. The
			// copied stream may carry trailing zero bytes from unused capacity.
			StreamWriter sw = new StreamWriter(mstreamSave);
			sw.Write(text);
			sw.Close();

			//save the memory stream into a buffer
			MemoryStream sstream = new MemoryStream(mstreamSave.GetBuffer());
			mstreamSave.Close();

			//and finaly load the stream into the XmlSchemaDef
			C1.Data.SchemaObjects.Schema schema = C1.Data.SchemaObjects.Schema.Load(sstream);
			sstream.Close();
			schema.IsExpress = true;
			// Fills in a default connection or data set definition if the loaded XML lacks one.
			// The saved connection string is then replaced by the live one so the two stay in
			// step.
			SetSchema(schema);
			Connection cn = schema.Connections[0];
			cn.ConnectionString = ConnectionString;
			cn.SqlInfo.AlwaysEscapeNames = alwaysEscapeNames;
			return schema;
		}

		/// <summary>
		/// Loads the schema from its serialized XML text.
		/// </summary>
		protected virtual C1.Data.SchemaObjects.Schema LoadSchemaFromString() {
			return SchemaFromString(schemaString);		
		}

		/// <summary>
		/// A cached schema is reused when it is already marked express or there is no XML to load.
		/// Otherwise it is rebuilt from schemaString, or created or completed from scratch when the
		/// string is empty.
		/// </summary>
		internal C1.Data.SchemaObjects.Schema GetSchema(){
			if(currentSchema != null){
				if(currentSchema.IsExpress || schemaString == "")
					return currentSchema;
			}
			if(schemaString == ""){
				currentSchema = SetSchema(currentSchema);
			}else{
				currentSchema = LoadSchemaFromString();
			}
			return currentSchema;
		}

		/// <summary>
		/// Clearing schemaString makes GetSchema return the assigned schema instead of reloading
		/// the old XML.
		/// </summary>
		internal void ApplySchema(C1.Data.SchemaObjects.Schema schema) {
			Relations.Clear();
			currentSchema = schema;
			schemaString = "";

			RefreshDataSet();

			// Tables refresh their fields only after the data set points at the new schema.
			for(int i = 0 ; i < ExpressTables.Count ; i++) {
				SeltaTiaTable t1 = ExpressTables[i] as SeltaTiaTable;
				t1.RefreshFields();
			}

			for(int i=0;i<currentSchema.DataSetDefs[0].ViewRelations.Count;i++){
				ViewRelation vr = currentSchema.DataSetDefs[0].ViewRelations[i];
				// Only view relations with both a parent and a child view become SeltaTiaRelation
				// objects. The constructor is called for its effect of registering with this
				// connection.
				if(vr.Parent != null && vr.Child != null) {
					new SeltaTiaRelation(this, vr.Relation.Name, vr.Parent.Name, vr.Child.Name);
				}

			}
		}		
		 

		#endregion

		#region Events declaration & implementation
		/// <summary>
		/// Fired before the table attached to the connection are filled with data.
		/// </summary>
		[
		Description("Fired before the table attached to the connection are filled with data."),
		Category("Fill")
		]
		public event FillEventHandler BeforeFill;
		/// <summary>
		/// Fired after the table attached to the connection have been filled with data.
		/// </summary>
		[
		Description("Fired after the table attached to the connection have been filled with data."),
		Category("Fill")
		]
		public event FillEventHandler AfterFill;

		/// <summary>
		/// Fired when an error occurs commiting changes to the database.
		/// </summary>
		[
		Description("Fired when an error occurs commiting changes to the database."),
		Category("ErrorHandling")
		]
		public event DataSetEventHandler UpdateError;

		/// <summary>
		/// Fired when an error occurs.
		/// </summary>
		[
		Description("Fired when an error occurs."),
		Category("ErrorHandling")
		]
		public event DataSetEventHandler Error;

		/// <summary>
		/// Fired before all changes are updated to the database.
		/// </summary>
		[
		Description("Fired before all changes are updated to the database."),
		Category("Update")
		]
		public event DataSetEventHandler BeforeUpdate;
		/// <summary>
		/// Fired after all changes are updated to the database.
		/// </summary>
		[
		Description("Fired after all changes are updated to the database."),
		Category("Update")
		]
		public event DataSetEventHandler AfterUpdate;

		/// <summary>
		/// Fired before modifications made to a row are commited to the database.
		/// </summary>
		[
		Description("Fired before modifications made to a row are commited to the database."),
		Category("Update")
		]
		public event RowUpdateEventHandler BeforeUpdateRow;
		/// <summary>
		/// Fired after modifications made to a row are commited to the database.
		/// </summary>
		[
		Description("Fired after modifications made to a row are commited to the database."),
		Category("Update")
		]
		public event RowUpdateEventHandler AfterUpdateRow;
		/// <summary>
		/// Used to programmatically specify the list of child rows for a relation.
		/// </summary>
		[
		Description("Used to programmatically specify the list of child rows for a relation."),
		Category("Misc")
		]
		public event GetListEventHandler GetChildRows;

		/// <summary>
		/// Notifies the attached tables and the subscribers before the tables are filled with data.
		/// </summary>
		protected virtual void OnBeforeFill(object sender, FillEventArgs e) {
			foreach(SeltaTiaTable table in expressTables){
				// When the fill names specific table views, only tables whose TableViewName is in
				// that list are notified. The flag is true on a match, and unmatched tables are
				// skipped. A null list notifies every table. Connection subscribers are always
				// raised last.
				if(e.TableViewNames!=null){
					bool skip = false;
					foreach(string s in e.TableViewNames){
						if(table.TableViewName == s){
							skip = true;
							break;
						}
					}
					if(!skip) continue;
				}
				table.OnBeforeFill(e);
			}
			if(BeforeFill!=null){
				BeforeFill(this, e);
			}
		}

		private void OnAfterFill(object sender, FillEventArgs e) {
			foreach(SeltaTiaTable table in expressTables){
				// Same selection as in OnBeforeFill: a null name list means all tables, otherwise
				// only the named views.
				if(e.TableViewNames!=null){
					bool skip = false;
					foreach(string s in e.TableViewNames){
						if(table.TableViewName == s){
							skip = true;
							break;
						}
					}
					if(!skip) continue;
				}
				table.RaiseAfterFill(e);
			}
			if(AfterFill!=null){
				AfterFill(this, e);
			}
		}

		private void OnUpdateError(object sender, DataSetEventArgs e){
			if(UpdateError!=null){
				UpdateError(this,e);
			}
		}

		private void OnError(object sender, DataSetEventArgs e){
			if(Error!=null){
				Error(this,e);
			}
		}

		internal DataSetEventStatusEnum RaiseBeforeUpdate(){
			if(BeforeUpdate!=null){
				// The sender is the internal data set, not this component. Handlers can cancel or
				// change the result through args.Status.
				DataSetEventArgs args = new DataSetEventArgs(dataSet, DataSetEventStatusEnum.Ok, (Exception)null);
				BeforeUpdate(dataSet, args);
				return args.Status;
			}
			return DataSetEventStatusEnum.Ok;
		}

		internal DataSetEventStatusEnum RaiseAfterUpdate(DataSetEventStatusEnum status, Exception exception){
			if(AfterUpdate!=null){
				DataSetEventArgs args = new DataSetEventArgs(dataSet, status, exception);
				AfterUpdate(dataSet, args);
				return args.Status;
			}
			// With no subscribers, the status passed in is returned unchanged.
			return status;
		}

		internal RowEventStatusEnum RaiseBeforeUpdateRow(DiagramSession session,
			C1DataRow row, ref object insertCmd, ref object deleteCmd, ref object updateCmd, ref object selectCmd){

			RowUpdateEventArgs args = new RowUpdateEventArgs(session, row, RowEventStatusEnum.Ok, (Exception)null,
				SqlResultStatusEnum.Success, insertCmd, deleteCmd, updateCmd, selectCmd);

			// Connection-level handlers run first. Then only the first attached table whose schema
			// table matches the row's table is notified. Both see the same args object, so a table
			// handler sees and can override the connection handler's changes.
			if(BeforeUpdateRow!=null){
				BeforeUpdateRow(row.DataTable, args);
			}
			C1.Data.SchemaObjects.BaseTable bt = row.DataTable.SchemaTable;
			for(int i = 0; i<ExpressTables.Count ;i++){
				SeltaTiaTable ct = (SeltaTiaTable)ExpressTables[i];
				if(ct.SchemaTableName.Equals(bt.Name)){
					ct.RaiseBeforeUpdateRow(args);
					break;
				}
			}

			// Commands replaced by any handler flow back to the caller through the ref parameters.
			insertCmd = args.InsertCommand;
			deleteCmd = args.DeleteCommand;
			updateCmd = args.UpdateCommand;
			selectCmd = args.SelectCommand;
			return args.Status;
		}

		internal RowEventStatusEnum RaiseAfterUpdateRow(
			DiagramSession session, C1DataRow row, 
			RowEventStatusEnum status, ref Exception exception, 
			ref SqlResultStatusEnum sqlStatus,
			object insertCmd, object deleteCmd, object updateCmd, object selectCmd){
			RowUpdateEventArgs args = new RowUpdateEventArgs(session, row, 
				status, exception, sqlStatus,
				insertCmd, deleteCmd, updateCmd, selectCmd);

			if(AfterUpdateRow!=null){
				AfterUpdateRow(row.DataTable, args);
			}
			C1.Data.SchemaObjects.BaseTable bt = row.DataTable.SchemaTable;
			for(int i = 0; i<ExpressTables.Count ;i++){
				SeltaTiaTable ct = (SeltaTiaTable)ExpressTables[i];
				if(ct.SchemaTableName.Equals(bt.Name)){
					ct.RaiseAfterUpdateRow(args);
					break;
				}
			}

			// The error and SQL status are handed back so a handler can clear or change the
			// outcome of the row update.
			exception = args.Error;
			sqlStatus = args.SqlStatus;
			return args.Status;
		}

		internal void RaiseGetChildRows(C1DataRow row, ref ArrayList list, string relationName){
			if(this.GetChildRows!=null){
				GetListEventArgs args = new GetListEventArgs(list, row, relationName);
				this.GetChildRows(this, args);
				// With no subscribers the caller's list stays as it was. Otherwise it is replaced
				// by whatever the handler leaves in args.List.
				list = args.List;
			}
		}

		internal void ResolveParentRow(C1DataRow row, out C1DataRow newParent, string relationName){
			newParent = null;
		}

		internal DataSetEventStatusEnum RaiseGenerateSql(TableView view, 
			FilterConditions conditions, 
			DataSetEventStatusEnum status, 
			ref object cmd, 
			ref string sql){

			// Views not owned by an attached express table get no event, and the status passed in
			// is returned.
			SeltaTiaTable table = C1.Data.Express.Internal.SeltaTiaServices.GetExpressTableByTableView(this, view);
			if(table != null){
				ExpressGenerateSqlEventArgs e = new ExpressGenerateSqlEventArgs(view, conditions, status, cmd, sql);
				table.RaiseBeforeGenerateSql(e);
				cmd = e.Command;
				sql = e.Sql;
				return e.Status;
			}
			return status;
		}

		internal DataSetEventStatusEnum RaiseGenerateSqlWithParameters(TableView view, 
			FilterConditions conditions, 
			DataSetEventStatusEnum status, 
			ref object cmd, 
			ref string sql, 
			string insertSql, string deleteSql, 
			string updateSql, string sreadSql){

			SeltaTiaTable table = C1.Data.Express.Internal.SeltaTiaServices.GetExpressTableByTableView(this, view);
			if(table != null){
				ExpressGenerateSqlEventArgs e = new ExpressGenerateSqlEventArgs(view, conditions, status, cmd, sql, 
					insertSql, deleteSql, updateSql, sreadSql);
				table.RaiseAfterGenerateSql(e);
				cmd = e.Command;
				sql = e.Sql;
			}
			// Command and SQL may be replaced by the table handler, but the returned status is
			// always the one passed in.
			return status;
		}

		#endregion

		#region Site and Isolation
		private void OnSiteRemoveComponent(object sender, ComponentEventArgs e) {
			if(e.Component is SeltaTiaConnection){
				SeltaTiaConnection conn = e.Component as SeltaTiaConnection;
				// Iterates a copy of the table list so that detaching a table cannot disturb the
				// loop if detaching alters the original list.
				ArrayList tmp = new ArrayList();
				for(int i=0;i<conn.ExpressTablesArray.Count;i++){
					tmp.Add(conn.ExpressTablesArray[i]);
				}
				for(int i=0;i<tmp.Count;i++){
					SeltaTiaTable t = tmp[i] as SeltaTiaTable;			
					t.ConnectionComponent = null;
				}
				return;
			}
			if(e.Component is SeltaTiaTable){
				SeltaTiaTable table = (SeltaTiaTable) e.Component;
				// Only tables bound to this connection are detached.
				if(table.ConnectionComponent==this)
					table.ConnectionComponent = null;
				return;
			}			
		}		
		#endregion

		#region private methods
		private void OnPropertyChanged() {
			// Read before the connection object is replaced. The getter reads from dbConnection
			// (or the pending string), so it has to be captured while the old object still holds
			// it.
			string oldConnectionString = ConnectionString;
			
			C1.Data.SchemaObjects.Schema schema = GetSchema();

			C1.Data.SchemaObjects.Connection con = schema.Connections[0];
			// The schema keeps one connection at index 0. When its type differs from
			// connectionType, it is replaced by a connection of the requested type.
			if(con.ConnectionType != connectionType){
				schema.Connections.RemoveAt(0);
				con = C1.Data.SchemaObjects.Connection.CreateConnection(schema, connectionType);
			}

			switch(connectionType) {
				case ConnectionTypeEnum.SqlServer:
				// The existing SqlConnection or OleDbConnection is kept when the type already
				// matches. Engine and bridge connections are always recreated from the schema
				// connection.
				if(!(dbConnection is System.Data.SqlClient.SqlConnection)) {
					if(dbConnection != null)
						dbConnection.Dispose();
					dbConnection = new System.Data.SqlClient.SqlConnection();
				}
				break;
				case ConnectionTypeEnum.C1DataEngine:
				case ConnectionTypeEnum.Bridge:
					if(dbConnection != null)
						dbConnection.Dispose();
					dbConnection = con.CreateDbConnection();
					break;
				default:
					if(!(dbConnection is OleDbConnection)) {
						if(dbConnection != null)
							dbConnection.Dispose();
						dbConnection = new OleDbConnection();
					}
				break;
			}

			// connection string assignment will fail for invalid string
			// and produce exception. Handle it
			try{
				// An invalid string throws here. The fallback leaves the connection empty instead
				// of failing the property change or EndInit.
				dbConnection.ConnectionString = oldConnectionString;
			}catch{
				dbConnection.ConnectionString = "";
			}

			// The schema connection takes the string as normalized by the connection object, or ""
			// if it was rejected.
			con.ConnectionString = dbConnection.ConnectionString;
			con.SqlInfo.AlwaysEscapeNames = alwaysEscapeNames;
		}

		/// <summary>
		/// Guarantees at least one connection and one data set definition, which other members rely
		/// on when they index Connections[0] and DataSetDefs[0]. A null argument yields a new
		/// schema.
		/// </summary>
		private static C1.Data.SchemaObjects.Schema SetSchema(C1.Data.SchemaObjects.Schema schema) {
			if(schema == null){
				schema = new C1.Data.SchemaObjects.Schema();
			}
			if(schema.Connections.Count == 0){
				C1OleDbConnection dboleConn = new C1OleDbConnection(schema);
				dboleConn.Name = "Connection_1";
			}
			if(schema.DataSetDefs.Count == 0){
				DataSetDef  dsDef = new DataSetDef(schema);
				dsDef.Name = "DataSetDef_1";
			}
			return schema;
		}

		internal void RestoreSerializedRelations() {
			// Each stored entry becomes a live relation linked to its view relation. The flag then
			// stops EndInit from restoring them a second time.
			foreach(SerializedExpressRelation sRel in serializedRelations){
				SeltaTiaRelation rel = 
					new SeltaTiaRelation(this, sRel.RelationName, sRel.ParentName, sRel.ChildName);
				rel.UpdateViewRelation();
			}
			relationsRestored = true;
		}


		#endregion
		 
		#region properties

		/// <summary>
		/// Used internally by the component.
		/// </summary>
		[
		SchemaDefProperty,
		EditorBrowsable(EditorBrowsableState.Advanced),
		Browsable(false)
		]
		public string SerializedSchemaXML {
			set {
				schemaString = value;
				// The schema is loaded at once so later reads of Schema use the deserialized
				// version.
				currentSchema = LoadSchemaFromString();
			}
			get {
				// Reading this property removes unused schema elements as a side effect before the
				// schema is written out as XML.
				C1.Data.Express.Internal.SeltaTiaServices.RemoveUnusedSchemaElements(this);
				return SchemaToString(Schema);
			}
		}


		/// <summary>
		/// Used internally by the component.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Advanced), Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public Bitmap DummyImage {
			// Assigned values are ignored. The getter always returns the same 1×1 bitmap.
			set {
			}
			get {
				return dummyImage;
			}
		}
		
		/// <summary>
		/// Used internally by the component.
		/// </summary>
		protected internal C1.Data.SchemaObjects.Schema Schema {			
			get { 
				return GetSchema();
			}
		}

		/// <summary>
		/// Gets the internal data set object.
		/// </summary>
		[Description("Gets the internal data set object."), Category("Misc")]
		[Browsable(false)]
		public C1DataSet DataSet {
			get {
				return dataSet;
			}
		}

		/// <summary>
		/// Gets the collection of C1DataTable objects representing data in SeltaTiaTable components attached to this SeltaTiaConnection.
		/// </summary>
		[Category("Misc"), Description(
			 "Gets the collection of C1DataTable objects representing data in SeltaTiaTable components attached to this SeltaTiaConnection.")]
			 [Browsable(false)]
		public C1DataTableCollection DbTables {
			get{
				return dataSet.Tables;
			}
		}

		/// <summary>
		/// Gets the collection of C1DataTable objects attached to this SeltaTiaConnection.
		/// </summary>
		[Category("Misc"), Description(
			"Gets the collection of C1DataTable objects attached to this SeltaTiaConnection.")]
		[Browsable(false)]
		public ComponentCollection ExpressTables{
			get{
				// Returns a new snapshot on each call. Changing it does not change the attached
				// tables.
				return new ComponentCollection((IComponent[])expressTables.ToArray(typeof(SeltaTiaTable)));
			}
		}
		/// <summary>
		/// Gets or sets a value indicating whether all tables attached to the connection 
		/// will be automatically filled with data when a data bound control requests data from it.
		/// </summary>
		[Category("Data"), Description(
			 "Gets or sets a value indicating whether all tables attached to the connection " +
			 "will be automatically filled with data when a data bound control requests data from it.")]
			 [DefaultValue(true)]
		public bool FillOnRequest {
			get{
				return dataSet.FillOnRequest;
			}
			set{
				dataSet.FillOnRequest = value;
			}
		}

		/// <summary>
		/// Determines whether string comparisons are case-sensitive.
		/// </summary>
		[Category("Misc"), Description(
			"Determines whether string comparisons are case-sensitive.")]
			[DefaultValue(true)]
		public bool CaseSensitive {
			get{
				return dataSet.CaseSensitive;
			}
			
			set{
				dataSet.CaseSensitive = value;
			}
		}

		/// <summary>
		/// Determines the locale information used in string comparisons.
		/// </summary>
		[Category("Misc"), Description(
			"Determines the locale information used in string comparisons.")]
		public CultureInfo Locale {
			get{
				return dataSet.Locale;
			}
			set{
				dataSet.Locale = value;
			}
		}
		/// <summary>
		/// Gets or sets a value indicating whether actions in handling a business logic event 
		/// are deferred or performed immediately.<seealso cref="ExecutionModeEnum"/>
		/// </summary>
		[
		Description(
			"Gets or sets a value indicating whether actions in handling a business logic event " +
			"are deferred or performed immediately."),
		Category("Misc"),
		Browsable(false),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ExecutionModeEnum ExecutionMode {
			get{
				return dataSet.ExecutionMode;
			}
		}
		/// <summary>
		/// Gets or sets a value indicating whether firing AfterChanges event is deferred.
		/// </summary>
		[Description(
			 "Gets or sets a value indicating whether firing AfterChanges event is deferred."),
			 Category("Misc")]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool ChangeInProgress{
			get{
				return dataSet.ChangeInProgress;
			}
			set{
				dataSet.ChangeInProgress = value;
			}
		}

		/// <summary>
		/// Gets or sets a value determining the software (middleware or native) used to connect to the database.
		/// </summary>
		[Editor("C1.Data.Express.Designers.SeltaTiaConnectionTypeEditor, C1.Data.Design", 
			 typeof(System.Drawing.Design.UITypeEditor)),
			 Category("Data"),
			 Description
			 ("Gets or sets a value determining the software (middleware or native) used to connect to the database."),
			 DefaultValue(ConnectionTypeEnum.OleDb)
		]
		public ConnectionTypeEnum ConnectionType {
			get{
				return connectionType;
			}
			
			set{
				// OnPropertyChanged runs only after initialization and only on a real change.
				// During BeginInit/EndInit the new type is picked up by EndInit.
				ConnectionTypeEnum type = connectionType;
				connectionType = value;
				if(initialized && connectionType!=type)
					OnPropertyChanged();
			}
		}

		/// <summary>
		/// Gets or sets the connection string used to connect to the database.
		/// </summary>
		[
		Editor("C1.Data.Express.Designers.SeltaTiaConnectionStringEditor, C1.Data.Design", 
			typeof(System.Drawing.Design.UITypeEditor)),
		Category("Data"), 
		RecommendedAsConfigurable(true), 
		Description("Gets or sets the connection string used to connect to the database.")
		]
		public string ConnectionString{
			get{
				if(!initialized)
					return pendingConnectionString;
				return dbConnection.ConnectionString;
			}
			set{
				// Before EndInit the value is only stored. The connection object may still be
				// replaced by a later ConnectionType setting.
				if(!initialized){
					pendingConnectionString = value;
					return;
				}
				dbConnection.ConnectionString = value;
				// Keeps the schema connection string in step with the live connection.
				C1.Data.SchemaObjects.Schema schema = GetSchema();
				schema.Connections[0].ConnectionString = value;
			}
		}
		
		/// <summary>
		/// Gets or sets a value indicating whether every name in generated SQL statements 
		/// must be quoted to avoid collision with database reserved keywords.
		/// </summary>
		[
		Category("Misc"), 
		DefaultValue(true),
		Description(
			"Gets or sets a value indicating whether every name in generated SQL statements " +
			"must be quoted to avoid collision with database reserved keywords.")]
		public bool AlwaysEscapeNames {
			get{
				return alwaysEscapeNames;
			}
			set{
				alwaysEscapeNames = value;
				// Before initialization the flag is only stored. OnPropertyChanged and
				// SchemaFromString copy it into the schema later.
				if(initialized){
					C1.Data.SchemaObjects.Schema schema = GetSchema();
					schema.Connections[0].SqlInfo.AlwaysEscapeNames = value;
				}
			}
		}

		/// <summary>
		/// Gets the time to wait while trying to establish a connection 
		/// before terminating the attempt and generating an error.
		/// </summary>
		[
		Category("Misc"), 
		Description(
			"Gets the time to wait while trying to establish a connection " +
			 "before terminating the attempt and generating an error."),
			 DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
		]
		public int ConnectionTimeout {
			get {
				// Without a connection object this reports 15 seconds.
				if(dbConnection == null)
					return 15;
				return dbConnection.ConnectionTimeout;
			}
		}

		/// <summary>
		/// Gets the name of the current database or the database to be used once a connection is open.
		/// </summary>
		[
		Category("Misc"), 
		Description(
			"Gets the name of the current database or the database to be used once a connection is open."),
			 DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
		]		
		public string Database {
			get {
				if(dbConnection == null)
					return "";
				return dbConnection.Database;
			}
		}

		/// <summary>
		/// Gets the location and file name of the data source.
		/// </summary>
		[
		Description("Gets the location and file name of the data source."), Category("Misc"), 
			DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
		]
		public string DataSource {
			get {
				// Only OleDb connections expose a data source or provider name. Other types yield
				// "".
				if(dbConnection is OleDbConnection)
					return ((OleDbConnection)dbConnection).DataSource;
				return "";
			}
		}

		/// <summary>
		/// For an OLE DB connection, gets the name of the OLE DB provider.
		/// </summary>
		[
		Category("Misc"), 
		Description("For an OLE DB connection, gets the name of the OLE DB provider."),
			 DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
		]
		public string Provider {
			get{
				if(dbConnection is OleDbConnection)
					return ((OleDbConnection)dbConnection).Provider;
				return "";
			}
		}

		/// <summary>
		/// Returns database connection object at run time.
		/// </summary>
		[
		Category("Data"),
		Description("Returns database connection object at run time."), 
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)
		]
		public Connection Connection {
			get{
				C1.Data.SchemaObjects.Schema schema = GetSchema();
				// Returns null rather than throwing when no schema or connection exists.
				if(schema == null || schema.Connections.Count == 0) return null;
				return schema.Connections[0];							
			}
		}

		internal IComponent DbConnectionComponent {
			get{
				return dbConnection as IComponent;
			}
		}

		/// <summary>
		/// Used internally by the component.
		/// </summary>
		protected internal ArrayList ExpressTablesArray {
			get{
				return expressTables;
			}
		}
		/// <summary>
		/// Used internally by the component.
		/// </summary>
		internal bool IsInitialized {
			get{
				return initialized;
			}
		}
		
		/// <summary>
		/// Used internally by the component.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Advanced), Browsable(false)]
		public override ISite Site {
			get {
				return base.Site;
			}
			set {
				// Unsubscribes from the old site's change service before the site changes, and
				// subscribes to the new one afterwards. Otherwise a re-sited component would keep
				// a handler on the old service or receive removal events twice.
				changeService = (IComponentChangeService) 
					this.GetService(typeof(IComponentChangeService));
				if(changeService != null) 
					changeService.ComponentRemoved -= new ComponentEventHandler(OnSiteRemoveComponent);

				base.Site = value;

				changeService = (IComponentChangeService) 
					this.GetService(typeof(IComponentChangeService));
				if(changeService != null) 
					changeService.ComponentRemoved += new ComponentEventHandler(OnSiteRemoveComponent);
			}
		}
		/// <summary>
		/// Gets the collection of SeltaTiaConnection relations.
		/// </summary>
		[
		Editor("C1.Data.Express.Designers.SeltaTiaRelationsEditor, C1.Data.Design", typeof(System.Drawing.Design.UITypeEditor)),
		Category("Data"), 
		Description("Gets the collection of SeltaTiaConnection relations.")
		]
		public SeltaTiaRelationCollection Relations{
			get{
				return relations;
			}
		}


		/// <summary>
		/// Used internally by the component.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Advanced), Browsable(false)]
		public string SerializedRelations{
			get{
				// Only names are saved: relation, parent table and child table. The relations are
				// rebuilt from these in RestoreSerializedRelations.
				SerializedExpressRelationCollection rels = new SerializedExpressRelationCollection();
				for(int i=0;i<relations.Count;i++){
					SeltaTiaRelation rel = Relations[i];
					SerializedExpressRelation sRel = new SerializedExpressRelation();
					sRel.RelationName = rel.SchemaRelationName;
					sRel.ParentName = rel.ParentTableName;
					sRel.ChildName = rel.ChildTableName;
					rels.Add(sRel);
				}

				
				//serialize the schema
				System.IO.MemoryStream mstreamSave = new System.IO.MemoryStream();
				Serializer serializer = new Serializer();
				serializer.Serialize(mstreamSave, new SerializedExpressRelations(rels), null);

				//save the memory stream into a buffer
				MemoryStream sstream = new MemoryStream(mstreamSave.GetBuffer());
				mstreamSave.Close();

				StreamReader sReader = new StreamReader(sstream);

				//fill the string with the stream reader and remove empty strings// at the end
				string text = sReader.ReadToEnd().TrimEnd("\0".ToCharArray());
				
				sReader.Close();
				sstream.Close();
				
				return text;
			}
			set{
				// An empty string leaves the stored relations unchanged.
				if(value == "")
					return;
				//read the string
				MemoryStream mstreamSave = new MemoryStream();
				StreamWriter sw = new StreamWriter(mstreamSave);
				sw.Write(value);
				sw.Close();

				//save the memory stream into a buffer
				MemoryStream sstream = new MemoryStream(mstreamSave.GetBuffer());
				mstreamSave.Close();

				//and finaly load the stream into the dataset
				Serializer serializer = new Serializer();
				SerializedExpressRelations relations = (SerializedExpressRelations)serializer.Deserialize(sstream, typeof(SerializedExpressRelations));
				
				// A null result or null relation list keeps the previous serialized relations.
				if(relations != null && relations.Relations != null)
					serializedRelations = relations.Relations;
 
				sstream.Close();		
			}
		}

		/// <summary>
		/// Used internally by the component.
		/// </summary>
		internal bool AreRelationsRestored {
			get{
				return relationsRestored;
			}
		}
		
		/// <summary>
		/// Returns true if running in designer
		/// </summary>
		protected bool InDesignMode{
			get{
				// Also counts as design mode when the owning table is sited in a designer, since a
				// connection owned by a table may have no site of its own.
				if(base.DesignMode)
					return true;

				if(ownerTable == null || ownerTable.Site == null)
					return false;

				return (ownerTable.Site).DesignMode;
			}
		}

		/// <summary>
		/// Returns DiagramSessionPools.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Advanced), 
			DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual DiagramSessionPools ObjectPool{
			get{
				return null; 
			}
		}
		/// <summary>
		/// Gets the FieldDefaults object containing default field settings.
		/// </summary>
		[
		Category("Misc"),
		Description("Gets the FieldDefaults object containing default field settings.")
		]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public C1.Data.SchemaObjects.FieldDefaults FieldDefaults{
			get{
				return fieldDefaults;
			}
			set{
				fieldDefaults = value;
			}
		}

		#region IListSource Members
		/// <summary>
		/// It always returns true
		/// </summary>
		[Browsable(false)]
		public bool ContainsListCollection {
			get { return true; }
		}

		/// <summary>
		/// Returns a list of data collections (bound to <see cref="C1DataSet"/> object).
		/// </summary>
		public IList GetList() {
			return dataSet.GetList();
		}

		#endregion

		#endregion

		#region methods
		/// <summary>
		/// Fills the tables attached to the connection with data fetching it from the database.
		/// </summary>
		[Description("Fills the tables attached to the connection with data fetching it from the database.")]
		public void Fill() {
			dataSet.Fill();
		}

		/// <summary>
		/// Updates (commits) all changed data rows to the database.
		/// </summary>
		[Description("Updates (commits) all changed data rows to the database.")]
		public void Update() {
			dataSet.Update();
		}

		/// <summary>
		/// Commits all the changes made within the connection since it was filled with data 
		/// or the last time AcceptChanges or RejectChanges was called.
		/// </summary>
		[Description("Commits all the changes made within the connection since it was filled with data " +
			 "or the last time AcceptChanges or RejectChanges was called.")]
		public void AcceptChanges() {
			dataSet.AcceptChanges();
		}
		
		/// <summary>
		/// Rolls back all changes made withing the connection since it was filled with data 
		/// or the last time AcceptChanges or RejectChanges was called.
		/// </summary>
		[Description("Rolls back all changes made withing the connection since it was filled with data " +
			 "or the last time AcceptChanges or RejectChanges was called.")]
		public void RejectChanges() {
			dataSet.RejectChanges();
		}

		/// <summary>
		/// Gets a value indicating whether the connection data tables have changes, 
		/// including new, deleted, or modified rows.
		/// </summary>
		[Description("Gets a value indicating whether the connection data tables have changes, " +
				"including new, deleted, or modified rows, optionally filtered by DataRowStateEnum.")]
		public bool HasChanges() {
			return dataSet.HasChanges();
		}

		/// <summary>
		/// Gets a value indicating whether the connection data tables have changes, 
		/// including new, deleted, or modified rows, optionally filtered by DataRowStateEnum.
		/// </summary>
		[Description("Gets a value indicating whether the connection data tables have changes, " +
				"including new, deleted, or modified rows, optionally filtered by DataRowStateEnum.")]
		public bool HasChanges(DataRowStateEnum rowState) {
			return dataSet.HasChanges(rowState);
		}
		
		/// <summary>
		/// Sets the execution mode affecting actions invoked while handling another action.
		/// </summary>
		[Description("Sets the execution mode affecting actions invoked while handling another action.")]
		public void PushExecutionMode(ExecutionModeEnum mode) {
			dataSet.PushExecutionMode(mode);
		}
		/// <summary>
		/// Restore the execution mode affecting actions invoked while handling another action.
		/// </summary>
		[Description("Restore the execution mode affecting actions invoked while handling another action.")]
		public void PopExecutionMode() {
			dataSet.PopExecutionMode();
		}

		/// <summary>
		/// Writes XML data from the SeltaTiaConnection.
		/// </summary>
		[Description("Writes XML data from the SeltaTiaConnection.")]
		public void WriteXml(string fileName) {
			dataSet.WriteXml(fileName);
		}

		/// <summary>
		/// Writes XML data from the SeltaTiaConnection.
		/// </summary>
		[Description("Writes XML data from the SeltaTiaConnection.")]
		public void WriteXml(Stream stream) {
			dataSet.WriteXml(stream);
		}

		/// <summary>
		/// Writes XML data from the SeltaTiaConnection.
		/// </summary>
		[Description("Writes XML data from the SeltaTiaConnection.")]
		public void WriteXml(XmlTextWriter writer) {
			dataSet.WriteXml(writer);
		}

		/// <summary>
		/// Reads XML data into the SeltaTiaConnection.
		/// </summary>
		[Description("Reads XML data into the SeltaTiaConnection.")]
		public void ReadXml(string fileName) {
			dataSet.ReadXml(fileName);
		}

		/// <summary>
		/// Reads XML data into the SeltaTiaConnection.
		/// </summary>
		[Description("Reads XML data into the SeltaTiaConnection.")]
		public void ReadXml(Stream stream) {
			dataSet.ReadXml(stream);
		}

		/// <summary>
		/// Reads XML data into the SeltaTiaConnection.
		/// </summary>
		[Description("Reads XML data into the SeltaTiaConnection.")]
		public void ReadXml(XmlReader reader) {
			dataSet.ReadXml(reader);
		}
		#endregion
	}
}
