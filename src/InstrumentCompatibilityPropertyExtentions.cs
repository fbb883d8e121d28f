using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using Keysight.ModularInstruments.Core.Module.Capability;

namespace Keysight.ModularInstruments.M9xxxSupport
{
	public static class InstrumentCompatibilityPropertyExtentions
	{

		/// <summary>
		/// Returns the default when the sub node is missing; a present but empty node yields its
		/// empty text, not the default.
		/// </summary>
		public static String TryGetInnerTextForSubNode(this XmlNode parent, String subNodeName, String defaultValue = "")
		{
			var node = parent.SelectSingleNode(subNodeName);
			return node == null ? defaultValue : node.InnerText;
		}

		public static bool TryGetBoolForSubNode(this XmlNode parent, String subNodeName, bool defaultValue = false)
		{
			// The default value is not passed down, so a missing node gives empty text, which
			// fails the parse and falls back to defaultValue.
			var str = parent.TryGetInnerTextForSubNode(subNodeName);
			bool b;
			// Boolean.TryParse takes "True"/"False" in any letter case, so the schema's "True"
			// parses; anything else such as "1" or "yes" gives defaultValue.
			if (!Boolean.TryParse(str, out b))
				b = defaultValue;
			return b;
		}

		// Builds an XPath string literal that stays intact whatever quotes the value holds.
		private static string XPathLiteral(string value)
		{
			// A null value becomes the empty literal, so the XPath still compiles and simply
			// matches nothing.
			if (value == null)
				return "''";
			if (!value.Contains("'"))
				return "'" + value + "'";
			if (!value.Contains("\""))
				return "\"" + value + "\"";
			// With both quote kinds present the value is split on single quotes and rejoined with
			// concat, e.g. a'b"c becomes concat('a',"'",'b"c').
			return "concat('" + value.Replace("'", "',\"'\",'") + "')";
		}

		// range
		//   <Property>
		//     <Name>CableLengthMeters</Name>
		//     <DisplayName>Output Cable Length</DisplayName>
		//     <Units>meters</Units>
		//     <ValueType>Single</ValueType>
		//       <Range Min="0" Max="1694.4407960199" Res="5.52290390808305"/>
		//     <Mutable>True</Mutable>
		//     <Visibility>Advanced</Visibility>
		//     <ItemList/>
		//   </Property>
		public static bool TryFindCapabilityPropertyRange<T>(this XmlDocument capabilities, string capabilityName, ref T min, ref T max, ref T res) where T : IComparable
		{
			bool ret = false;
			// Only the first matching Property is used when the name appears more than once.
			var xrange = capabilities.SelectSingleNode("//InstrumentCapability/Specialization/Property[Name=" + XPathLiteral(capabilityName) + "]/Range");
			if (xrange != null)
			{
				// The use of exceptions is clumsy but when the XML spec is loaded in the 
				// instrument it is locked down hard.  When the XML spec is loaded from the
				// api it is also locked down hard.  The caller must use explicit cast operators
				// to get the behavior he wants.  This is the only easy way to catch a mismatch.
				// (explicit cast operator of string to Double does not check for
				// overflow and in .NET 'Int' is 'Int32')   
				try
				{
					// A missing Min, Max or Res attribute throws NullReferenceException, which is
					// swallowed; min or max may already be overwritten by then while the method
					// still returns false.
					min = (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromString(xrange.Attributes["Min"].InnerText);
					max = (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromString(xrange.Attributes["Max"].InnerText);
					res = (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromString(xrange.Attributes["Res"].InnerText);
					ret = true;
				}
				catch (NullReferenceException)
				{ }
			}

			return ret;
		}


		public static Type GetCapabilityPropertyType(this XmlNode xprop)
		{
			XmlNode xtype = xprop.SelectSingleNode("ValueType");
			String typestr = xtype != null ? xtype.InnerText : "";

			// ValueType must be a bare System type name such as "Double"; an unknown or missing
			// name yields null rather than throwing.
			return Type.GetType("System." + typestr, false);
		}


		// NOTE:  this is just a factory method and will not populate the returned object
		public static CapabilityProperty<T> CreateCapabilityProperty<T>(this XmlNode xprop) where T : IComparable
		{
			CapabilityProperty<T> specialCap = null;
			XmlNode xnode = xprop.SelectSingleNode("Name");
			String name = xnode != null ? xnode.InnerText : null;
			if (name != null)
			{
				// There's a spot of confusion in this.  The 'Specialized Property' capability
				// is kind of a meta capability.  It has the 'Name' and 'Range' of another 
				// capability but since it has a different name we go through the
				// AddSpecializedProperty() method.  The resulting CapabilityProperty<T> object
				// gets stored in a secondary index so it can later be found when an 
				// attempt is made to configure it with a value.
				specialCap = CapabilityProperty<T>.Create(name);

				// Try to extract and fill in the Range attribute.  This attribute may not exist.
				XmlNode xrange = xprop.SelectSingleNode("Range");
				// Without a Range the property keeps the unbounded one made by Create(name); if an
				// attribute is missing the catch also leaves that earlier instance in place.
				if (xrange != null)
				{
					// The use of exceptions is clumsy but when the XML spec is loaded in the 
					// instrument it is locked down hard.  When the XML spec is loaded from the
					// api it is also locked down hard.  The caller must use explicit cast operators
					// to get the behavior he wants.  This is the only easy way to catch a mismatch.
					// (explicit cast operator of string to Double does not check for
					// overflow and in .NET 'Int' is 'Int32')
					try
					{
						var min = TypeDescriptor.GetConverter(typeof(T)).ConvertFromString(xrange.Attributes["Min"].InnerText);
						var max = TypeDescriptor.GetConverter(typeof(T)).ConvertFromString(xrange.Attributes["Max"].InnerText);
						// The resolution goes with whatever type Min, Max is.  I've seen a lot of Res = "0" and TypeDescriptor.GetConverter() will
						// fail to convert "0" to Property<double> so convert Res to double first then cast.
						var res = TypeDescriptor.GetConverter(typeof(double)).ConvertFromString(xrange.Attributes["Res"].InnerText);
						// Min and Max must convert to T itself, while Res is always read as
						// double, so it may be written as "0" even for integer types.
						specialCap = CapabilityProperty<T>.Create(name, (T)min, (T)max);
						specialCap.Resolution = (double)res;
					}
					catch (NullReferenceException)
					{ }
				}

				// FillIn runs whether or not the Range was read, so the display fields are set in
				// both cases.
				FillIn<T>(specialCap, xprop);
			}

			return specialCap;
		}

		// <Property>
		//     <Name>CharMachAttenuationDb</Name>
		//     <DisplayName>Charged Machine Line Attenuation</DisplayName>
		//     <Units>dB</Units>
		//     <ValueType>Double</ValueType>
		//     <Range Min="0" Max="9.54245311678956" Res="0.046555624960934"/>
		//     <Mutable>True</Mutable>
		//     <Visibility>Advanced</Visibility>
		//     <ItemList/>
		// </Property>
		public static CapabilityProperty<T> TryFindCapabilityProperty<T>(this XmlDocument capabilities, string capabilityName) where T : IComparable
		{
			var xprop = capabilities.SelectSingleNode("//InstrumentCapability/Specialization/Property[Name=" + XPathLiteral(capabilityName) + "]");
			// Returns null both when the name is not found and when the Property has no Name node.
			return xprop == null ? null : xprop.CreateCapabilityProperty<T>();
		}

		private static void FillIn<T>(this CapabilityProperty<T> capabilityProperty, XmlNode xprop) where T : IComparable
		{
			capabilityProperty.DisplayName = xprop.TryGetInnerTextForSubNode("DisplayName");
			capabilityProperty.Units = xprop.TryGetInnerTextForSubNode("Units");
			capabilityProperty.Mutable = xprop.TryGetBoolForSubNode("Mutable");

			// Property visibility can only have the following values as defined in the XML schema.
			//      <xsd:simpleType name="VisibilityTypeType">
			//        <xsd:restriction base="xsd:string">
			//          <xsd:enumeration value="Normal"/>
			//          <xsd:enumeration value="Advanced"/>
			//          <xsd:enumeration value="Hidden"/>
			//        </xsd:restriction>
			//      </xsd:simpleType>
			VisibilityType vizType;
			// An unrecognised or missing Visibility leaves vizType at the enum's default value,
			// because the TryParse result is ignored.
			Enum.TryParse(xprop.TryGetInnerTextForSubNode("Visibility"), out vizType);
			capabilityProperty.Visibility = vizType;

			// ItemList has a sub node called Name.
			foreach (var xname in xprop.SelectNodes("ItemList/Name"))
			{
				// ItemList stays null rather than empty when no ItemList/Name nodes exist.
				if (capabilityProperty.ItemList == null)
					capabilityProperty.ItemList = new List<String>();
				capabilityProperty.ItemList.Add(((XmlNode)xname).InnerText);
			}
		}

		public static void CopySpecificProperties(this CapabilityGroup caps, XmlDocument xfrom, Func<XmlNode, bool> filterFunc = null)
		{
			// Note that a filter may not be applicable because of type changes/conflicts 
			// (e.g. trying to find a specific named capability that is expected to be a boolean 
			// but it is encoded in the XML as something else) resulting in a mismatch 
			// exception which throws.

			foreach (XmlNode xprop in xfrom.SelectNodes("//InstrumentCapability/Specialization/Property"))
			{
				// A null filter copies every Property in the document.
				if (filterFunc == null || filterFunc(xprop))
				{
					// Types outside Boolean, Int16/32/64, Single, Double and String, including
					// unknown ones that give null, are skipped silently.
					var propType = xprop.GetCapabilityPropertyType();
					try
					{
						if (propType == typeof(Boolean))
							caps.AddSpecializedProperty(xprop.CreateCapabilityProperty<Boolean>());

						// Integer types
						if (propType == typeof(Int16))
							caps.AddSpecializedProperty(xprop.CreateCapabilityProperty<Int16>());

						if (propType == typeof(Int32))
							caps.AddSpecializedProperty(xprop.CreateCapabilityProperty<Int32>());

						if (propType == typeof(Int64))
							caps.AddSpecializedProperty(xprop.CreateCapabilityProperty<Int64>());

						// Floating point types
						if (propType == typeof(Single))
							caps.AddSpecializedProperty(xprop.CreateCapabilityProperty<Single>());

						if (propType == typeof(Double))
							caps.AddSpecializedProperty(xprop.CreateCapabilityProperty<Double>());

						// Character types
						if (propType == typeof(String))
							caps.AddSpecializedProperty(xprop.CreateCapabilityProperty<String>());
					}
					catch (NullReferenceException)
					{ }
				}
			}
		}

	}
}
