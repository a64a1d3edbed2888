using System;
using System.Collections;
using System.IO;

namespace C1.Data.SchemaObjects
{
	/// <summary>
	/// The root of the schema: connections, tables, relations and data set definitions.
	/// </summary>
	public class Schema
	{
		private TableCollection tables = new TableCollection();
		private RelationCollection relations = new RelationCollection();
		private DataSetDefCollection dataSetDefs = new DataSetDefCollection();
		private ConnectionCollection connections = new ConnectionCollection();
		private bool isExpress;

		public Schema()
		{
		}

		public bool IsExpress { get { return isExpress; } set { isExpress = value; } }
		public TableCollection Tables { get { return tables; } }
		public RelationCollection Relations { get { return relations; } }
		public DataSetDefCollection DataSetDefs { get { return dataSetDefs; } }
		public ConnectionCollection Connections { get { return connections; } }

		public static string GetUniqueName(IEnumerable list, string prefix, string name)
		{
			return GetUniqueName(list, prefix, name, null);
		}

		/// <summary>
		/// Gives name when no item of the list but exclude has it, else prefix and the first
		/// number from 1 that no such item has.
		/// </summary>
		public static string GetUniqueName(IEnumerable list, string prefix, string name, object exclude)
		{
			ArrayList used = new ArrayList();
			foreach (object item in list)
				if (item != exclude && item != null)
					used.Add(SchemaObjectCollection.NameOf(item));
			if (!used.Contains(name))
				return name;
			int i = 1;
			while (used.Contains(prefix + i))
				i++;
			return prefix + i;
		}

		/// <summary>
		/// Writes the schema as XML text into the stream, which stays open.
		/// </summary>
		public void Save(Stream stream)
		{
			SchemaXml.Save(this, stream);
		}

		/// <summary>
		/// Reads a schema that Save wrote; zero bytes after the text are ignored.
		/// </summary>
		public static Schema Load(Stream stream)
		{
			return SchemaXml.Load(stream);
		}
	}
}
