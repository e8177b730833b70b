/*
 * Converts objects to and from XML with the framework's XmlSerializer. The string overloads wrap
 * the stream overloads: input text becomes UTF-8 bytes in a memory stream, and output is written
 * to a memory stream, rewound and read back as text.
 */
using Zalritro.Serialization.Interfaces;
using System.IO;

using System.Xml.Serialization;
using System.Text;

namespace Zalritro.Serialization.XMLSerialization
{
    public class XmlSerialization : ISerializer
    {
        /// <summary>
        /// Rebuilt for the call's T by each stream overload before use, so nothing carries over
        /// between calls.
        /// </summary>
        private XmlSerializer _serializer;
        public T Deserialize<T>(string input)
        {
           byte[] byteStream = System.Text.Encoding.UTF8.GetBytes(input);
           MemoryStream memStream = new MemoryStream(byteStream); 
           return Deserialize<T>(memStream);
        }

        public T Deserialize<T>(Stream stream)
        {
            // A new serializer per call lets one instance handle any T.
            _serializer = new XmlSerializer(typeof(T));
            return (T)_serializer.Deserialize(stream);
        }


        public void Serialize<T>(T item, out string output)
        {
            Stream memStream = new MemoryStream();
            Serialize(item, memStream);
            // Rewound here, so the XML is read from the start; the stream overload leaves the
            // caller's stream where the XML ends.
            memStream.Position = 0;

            // StreamReader picks the encoding from a byte order mark if present, otherwise it
            // reads UTF-8.
            StreamReader reader = new StreamReader(memStream);
            output = reader.ReadToEnd();

        }

        public void Serialize<T>(T item, Stream stream)
        {
            _serializer = new XmlSerializer(typeof(T));
            _serializer.Serialize(stream, item);
        }
    }
}
