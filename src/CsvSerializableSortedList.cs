/*
 * Keeps a key-sorted list of pairs whose XML form is a single CSV text node. Writing goes through
 * CollectionHelpers.ToStringCsv, and reading passes the element's text to
 * CollectionHelpers.PopulateFromStringCsv.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Reflection;

namespace Keysight.ModularInstruments.M9xxxSupport
{
	[Obfuscation(Exclude = true)]	
	[Serializable]
	[XmlRoot("")]
	public class CsvSerializableSortedList<TK,TV> : SortedList<TK,TV>, IXmlSerializable where TK : IConvertible
	{
		public void WriteXml(System.Xml.XmlWriter writer)
		{
			writer.WriteString(CollectionHelpers.ToStringCsv(this));
		}

		public void ReadXml(System.Xml.XmlReader reader)
		{
			// Reading the text consumes the whole element, including its end tag.
			var inner = reader.ReadElementContentAsString();
			CollectionHelpers.PopulateFromStringCsv(this, inner );
		}

		public System.Xml.Schema.XmlSchema GetSchema()
		{
			return null;
		}
	}
}
