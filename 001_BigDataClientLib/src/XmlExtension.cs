using System;
using System.Xml;
using System.IO;
using System.Xml.Serialization;

namespace BigDataClientLib
{
    public static class XmlExtension
    {
        /// <summary>
        /// Serializes the proivded object.
        /// </summary>
        /// <typeparam name="T">Object type to Serialize.</typeparam>
        /// <returns>Serialized Object in XML as string.</returns>
        public static string Serialize<T>(T value)
        {
            if (value == null)
            {
                return string.Empty;
            }
            try
            {
                // Uses the static type T, so a derived runtime type has to be known to the
                // serializer.
                XmlSerializer xmlserializer = new XmlSerializer(typeof(T));
                using (StringWriter stringWriter = new StringWriter())

                using (XmlWriter writer = XmlWriter.Create(stringWriter, new XmlWriterSettings { Indent = true }))
                {
                    xmlserializer.Serialize(writer, value);
                    // Read inside the using block; the writer has to flush before the text is
                    // complete.
                    return stringWriter.ToString();
                }
            }
            catch (Exception e)
            {
                throw new Exception("An error occurred in Serialize", e);
            }
        }

        /// <summary>
        /// Deserializes the provided XML string into the requested class.
        /// </summary>
        /// <typeparam name="T">Class Type for the deserialized object.</typeparam>
        /// <param name="xml">XML as string.</param>
        /// <returns>Deserialized XML into objectType T.</returns>
        public static T Deserialize<T>(string xml)
        {
            if (string.IsNullOrEmpty(xml))
            {
                // Empty input is rejected along with null.
                throw new NotSupportedException("ERROR: input string cannot be null.");
            }
            try
            {
                XmlSerializer xmlserializer = new XmlSerializer(typeof(T));
                using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
                {
                    return (T)xmlserializer.Deserialize(reader);
                }
            }
            catch (Exception e)
            {
                throw new Exception("An error occurred in Deserialize", e);
            }
        }
    }
}
