using System.Data;
using System.Data.Common;
using C1.Data.SchemaObjects;

namespace C1.Data.Design
{
	public class DesignTimeHelper
	{
		/// <summary>
		/// Maps the adapter's source table to the schema table, and each database column to its
		/// field.
		/// </summary>
		public static void UpdateAdapterTableMappings(IDbDataAdapter adapter, DbTable table)
		{
			ITableMapping map = adapter.TableMappings.Contains("Table") ? (ITableMapping)adapter.TableMappings["Table"]
				: adapter.TableMappings.Add("Table", table.Name);
			map.DataSetTable = table.Name;
			map.ColumnMappings.Clear();
			foreach (DbTableField f in table.Fields)
				map.ColumnMappings.Add(f.DbFieldName, f.Name);
		}
	}
}
