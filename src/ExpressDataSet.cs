/*
 * A C1DataSet whose schema comes from the owning connection, found directly or through the owning
 * table. On its first structure refresh it also asks that connection to refresh its data set.
 */
using System.ComponentModel;

namespace C1.Data.Express
{
	internal class ExpressDataSet : C1DataSet
	{
		private const string ComponentKey = "WgGkAWYBqgDWAcMAdQCuAMwA";

		internal ExpressDataSet(IComponent owner)
			: base(ComponentKey, owner)
		{
		}

		/// <summary>
		/// firstLoad is read before SetSchema runs, so it reflects the state on entry. The
		/// connection's RefreshDataSet then runs only on that first pass, after the base refresh.
		/// </summary>
		protected override void RefreshStructure()
		{
			bool firstLoad = SchemaDefComp == null;
			SetSchema(ExpressConnection.Schema);
			base.RefreshStructure();
			if (firstLoad)
				ExpressConnection.RefreshDataSet();
		}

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

		internal bool AppInfoEnabled
		{
			get
			{
				return WAppInfoEnabled;
			}
			set
			{
				WAppInfoEnabled = value;
			}
		}
	}
}
