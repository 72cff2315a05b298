/*
 * Converts objects to and from XML text with XmlSerializer, passing through UTF-8 bytes in a
 * memory stream in both directions. SerializeObject serializes into the stream and then decodes
 * the stream's bytes into a string. DeserializeObject encodes the string back to bytes and reads
 * the object from them, handing extraTypes to the serializer so that extra types can be
 * recognised.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Xml.Schema;

namespace ZALRIVIO.SerializationExtensions
{
    public static class SerializationHelper
    {
        /// <summary>
        /// A UTF8Encoding built with no arguments replaces invalid byte sequences rather than
        /// throwing, and GetBytes emits no byte-order mark.
        /// </summary>
        private static string UTF8ByteArrayToString(Byte[] characters)
        {

            UTF8Encoding encoding = new UTF8Encoding();
            String constructedString = encoding.GetString(characters);
            return (constructedString);
        }
        private static Byte[] StringToUTF8ByteArray(String pXmlString)
        {

            UTF8Encoding encoding = new UTF8Encoding();
            Byte[] byteArray = encoding.GetBytes(pXmlString);
            return byteArray;
        }

        public static String SerializeObject<T>(T obj, Type[] extraTypes)
        {
            String XmlizedString = null;
            MemoryStream memoryStream = new MemoryStream();
            XmlSerializer xs = new XmlSerializer(typeof(T));
            XmlTextWriter xmlTextWriter = new XmlTextWriter(memoryStream, Encoding.UTF8);
            XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the empty namespace stops the serializer from adding its
            // default xsi and xsd declarations to the root element.
            namespaces.Add("", "");
            xs.Serialize(xmlTextWriter, obj, namespaces);

            // The writer's BaseStream is the same memory stream that was handed to it above, so
            // ToArray returns the bytes written through the writer.
            memoryStream = (MemoryStream)xmlTextWriter.BaseStream;
            XmlizedString = UTF8ByteArrayToString(memoryStream.ToArray());
            return XmlizedString;
        }
        public static T DeserializeObject<T>(String xml, Type[] extraTypes)
        {
            XmlSerializer xs = new XmlSerializer(typeof(T), extraTypes);
            MemoryStream memoryStream = new MemoryStream(StringToUTF8ByteArray(xml));

            T obj = (T)xs.Deserialize(memoryStream);
            return obj;
        }
    }
}
