using C1.Data.SchemaObjects;

namespace C1.Data
{
	public class C1DataSchemaManager
	{
		/// <summary>
		/// Whether a view field shows a field of another table than the view's own: such a field
		/// only serves a relation and is not offered for binding.
		/// </summary>
		public static bool IsHiddenRelatedField(TableViewField field)
		{
			return field.TableField != null && field.TableView != null && field.TableView.Table != null
				&& field.TableField.Table != field.TableView.Table;
		}
	}
}
