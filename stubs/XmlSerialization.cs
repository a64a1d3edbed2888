// Stand-in for the maker's C1.Util.Xml.Serialization library, which cannot be had: Serializer
// hands on to the framework's XmlSerializer.
using System;
using System.IO;
using System.Xml.Serialization;

namespace C1.Util.Xml.Serialization
{
	/// <summary>
	/// Names the element type of a serialized collection.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	internal class CollectionElementTypeAttribute : Attribute
	{
		private Type elementType;

		public CollectionElementTypeAttribute(Type elementType)
		{
			this.elementType = elementType;
		}

		public Type ElementType { get { return elementType; } }
	}

	/// <summary>
	/// Writes an object to XML and reads it back.
	/// </summary>
	internal class Serializer
	{
		public void Serialize(Stream stream, object obj, object options)
		{
			new XmlSerializer(obj.GetType()).Serialize(stream, obj);
		}

		public object Deserialize(Stream stream, Type type)
		{
			return new XmlSerializer(type).Deserialize(stream);
		}
	}
}
