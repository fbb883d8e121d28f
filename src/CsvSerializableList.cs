using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Reflection;

namespace Keysight.ModularInstruments.M9xxxSupport
{
	[Serializable, XmlRoot("")]
	[Obfuscation(Exclude = true)]	
	public class CsvSerializableList<T> : List<T>, IXmlSerializable
	{
		public void WriteXml(System.Xml.XmlWriter writer)
		{
			// The whole list is written as one CSV text node rather than as child elements.
			writer.WriteString(CollectionHelpers.ToStringCsv(this));
		}

		public void ReadXml(System.Xml.XmlReader reader)
		{
			// Reading the element's text consumes the element; items read are added to whatever the
			// list already holds.
			var inner = reader.ReadElementContentAsString();
			CollectionHelpers.PopulateFromStringCsv(this, inner);
		}

		public System.Xml.Schema.XmlSchema GetSchema()
		{
			return null;
		}
	}
}
