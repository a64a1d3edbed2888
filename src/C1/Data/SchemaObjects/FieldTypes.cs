using System;
using System.Data.OleDb;

namespace C1.Data.SchemaObjects
{
	/// <summary>
	/// Maps provider types to .NET types.
	/// </summary>
	public class FieldTypes
	{
		/// <summary>
		/// The .NET type of an OLE DB type, or object when it has none.
		/// </summary>
		public static Type OleDbTypeToStdType(OleDbType type)
		{
			switch (type)
			{
				case OleDbType.BigInt: return typeof(long);
				case OleDbType.Integer: return typeof(int);
				case OleDbType.SmallInt: return typeof(short);
				// TinyInt is signed and maps to sbyte; UnsignedTinyInt maps to byte.
				case OleDbType.TinyInt: return typeof(sbyte);
				case OleDbType.UnsignedBigInt: return typeof(ulong);
				case OleDbType.UnsignedInt: return typeof(uint);
				case OleDbType.UnsignedSmallInt: return typeof(ushort);
				case OleDbType.UnsignedTinyInt: return typeof(byte);
				case OleDbType.Boolean: return typeof(bool);
				case OleDbType.Currency:
				case OleDbType.Decimal:
				case OleDbType.Numeric:
				case OleDbType.VarNumeric: return typeof(decimal);
				case OleDbType.Double: return typeof(double);
				case OleDbType.Single: return typeof(float);
				case OleDbType.Date:
				case OleDbType.DBDate:
				case OleDbType.DBTimeStamp:
				case OleDbType.Filetime: return typeof(DateTime);
				// DBTime is a time of day and maps to TimeSpan, not DateTime.
				case OleDbType.DBTime: return typeof(TimeSpan);
				case OleDbType.Guid: return typeof(Guid);
				case OleDbType.Binary:
				case OleDbType.VarBinary:
				case OleDbType.LongVarBinary: return typeof(byte[]);
				// BSTR and the wide character types map to string, like the narrow ones.
				case OleDbType.BSTR:
				case OleDbType.Char:
				case OleDbType.VarChar:
				case OleDbType.LongVarChar:
				case OleDbType.WChar:
				case OleDbType.VarWChar:
				case OleDbType.LongVarWChar: return typeof(string);
				// Types with no entry, such as Variant, IUnknown or Empty, map to object.
				default: return typeof(object);
			}
		}
	}
}
