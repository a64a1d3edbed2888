using System;
using System.ComponentModel;
using System.Data.OleDb;
using System.Globalization;

namespace C1.Data.Designer
{
	/// <summary>
	/// Shows a field's native database type by its OLE DB type name.
	/// </summary>
	public class FieldNativeDbTypeConverter : TypeConverter
	{
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			string s = value as string;
			if (s == null)
				return base.ConvertFrom(context, culture, value);
			int n;
			// Numeric text is kept as a number even when it names no OleDbType member. Other text
			// is read as a member name with case ignored, so "wchar" gives OleDbType.WChar. An
			// unknown name throws from Enum.Parse.
			return int.TryParse(s, NumberStyles.Integer, culture, out n) ? n : (int)(OleDbType)Enum.Parse(typeof(OleDbType), s, true);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			// Only defined values are shown by name, and any other int falls to the base
			// converter.
			if (destinationType == typeof(string) && value is int && Enum.IsDefined(typeof(OleDbType), value))
				return ((OleDbType)(int)value).ToString();
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
