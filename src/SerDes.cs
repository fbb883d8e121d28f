/*
 * Extension methods that turn any object into an XML string with XmlSerializer and back, building
 * a new serializer for the type on each call.
 */
using System;
using System.Text;
using System.Xml.Serialization;
using System.IO;

namespace Keysight.ModularInstruments.M9xxxSupport
{
    public static class SerDes
    {
        // SERIALIZE
        public static string XmlSerializeToString(this object objectInstance)
        {
            var builder = new StringBuilder();

            using (TextWriter writer = new StringWriter(builder))
            {
                // Serializes by the runtime type rather than the static type, so a derived
                // instance keeps its own members; a null instance throws here.
                var serializer = new XmlSerializer(objectInstance.GetType());
                var ns = new XmlSerializerNamespaces();
                ns.Add("", "");
                serializer.Serialize(writer, objectInstance, ns);
            }

            return builder.ToString();
        }

        // DESERIALIZE
        public static T XmlDeserializeFromString<T>(this string objectData)
        {
            // Delegates to the Type-based overload and casts the object it returns to T.
            return (T)(XmlDeserializeFromString(objectData, typeof(T)));
        }

        public static object XmlDeserializeFromString(this string objectData, Type type)
        {
            var serializer = new XmlSerializer(type);
            object result;

            using (TextReader reader = new StringReader(objectData))
            {
                // Text that doesn't match the type's XML form makes Deserialize throw
                // InvalidOperationException to the caller.
                result = serializer.Deserialize(reader);
            }

            return result;
        }
    }
}
