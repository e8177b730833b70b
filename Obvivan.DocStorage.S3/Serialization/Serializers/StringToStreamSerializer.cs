using Obvivan.DocStorage.S3.Serialization.Interface;
using System;
using System.IO;
using System.Text;

namespace Obvivan.DocStorage.S3.Serialization.Serializers
{

    /// <summary>
    ///  serializer for object of string type
    /// </summary>
    public class StringToStreamSerializer : IObjectSerializer
    {

        /// <summary>
        /// serialize item to stream
        /// </summary>
        /// <param name="item">item to serialize</param>
        /// <returns>stream</returns>
        public Stream Serialize(object item)
        {

            // A null item also fails this check, so null is refused with the same
            // ArgumentException rather than serialized.
            if (item is string == false)
            { throw new ArgumentException("the item is not of 'string' type and you trying to use on string serialization"); }
            // Encoding.UTF8.GetBytes writes no byte order mark; for example, "é" becomes two
            // bytes.
            var bytes = Encoding.UTF8.GetBytes(item.ToString());
            // The stream wraps the byte array at position 0, so it can be read at once without
            // rewinding.
            MemoryStream stream = new MemoryStream(bytes);
            return stream;
        }

        /// <summary>
        /// serialize from item to generic type
        /// </summary>
        /// <typeparam name="T"> generic type to need serialize to</typeparam>
        /// <param name="item">item input type stream to serialize</param>
        /// <returns></returns>
        public T Deserialize<T>(Stream item)
        {
            if (typeof(T) != typeof(string))
            { throw new ArgumentException("the type is not 'string' and you try use on string serialization");}

            // Reading starts at the stream's current position, not at its beginning.
            var streamReader = new StreamReader(item);
            return (T)Convert.ChangeType(streamReader.ReadToEnd(), typeof(T));
        }
    }
}
