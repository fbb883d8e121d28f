/*
 * Keeps a sorted dictionary whose XML form is one text node. WriteXml produces that text with
 * CollectionHelpers.ToStringCsv, and ReadXml hands the element's text to
 * CollectionHelpers.PopulateFromStringCsv, so the whole map travels as a single CSV string.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Reflection;

namespace Keysight.ModularInstruments.M9xxxSupport
{
	[Obfuscation(Exclude = true)]	
	[Serializable, XmlRoot("")]
	public class CsvSerializableSortedDictionary<TK,TV> : SortedDictionary<TK,TV>, IXmlSerializable where TK : IConvertible
	{
		public void WriteXml(System.Xml.XmlWriter writer)
		{
			writer.WriteString(CollectionHelpers.ToStringCsv(this));
		}

		public void ReadXml(System.Xml.XmlReader reader)
		{
			var inner = reader.ReadElementContentAsString();
			CollectionHelpers.PopulateFromStringCsv(this, inner );
		}

		public System.Xml.Schema.XmlSchema GetSchema()
		{
			return null;
		}
	}
}
