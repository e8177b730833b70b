/*
 * Passes strings through the ISerializer contract unchanged, writing them to or reading them from
 * a stream as text, and throws ArgumentException for any type argument other than string.
 */
using System;
using System.IO;
using Zalritro.Serialization.Interfaces;

namespace Zalritro.Serialization.BlankSerialization
{
    public class BlankSerialization : ISerializer
    {
        public virtual void Serialize<T>(T item, Stream stream)
        {
            // The check is on the type argument, so T of object throws even when item holds a
            // string.
            if (typeof(T) != typeof(String))
            {
                throw new ArgumentException("Can't serialize 'T' that is not of type 'string'");
            }

            string itemAsString = item as string;

            // Disposing the writer also closes the caller's stream; a null item writes nothing.
            using (StreamWriter writer = new StreamWriter(stream))
            {
                writer.Write(itemAsString);
            }
        }

        public virtual void Serialize<T>(T item, out string output)
        {
            if (typeof(T) != typeof(String))
            {
                throw new ArgumentException("Can't serialize 'T' that is not of type 'string'");
            }

            // Casting through object lets the unconstrained T convert to string.
            output = (string)(object)item;
        }

        public virtual T Deserialize<T>(string input)
        {
            if (typeof(T) != typeof(String))
            {
                throw new ArgumentException("Can't deserialize input to 'T' that is not of type 'string'");
            }

            return (T)(object)input;
        }

        public virtual T Deserialize<T>(Stream stream)
        {
            if (typeof(T) != typeof(String))
            {
                throw new ArgumentException("Can't deserialize input to 'T' that is not of type 'string'");
            }

            // Reads everything left in the stream, and disposing the reader closes it.
            using (StreamReader reader = new StreamReader(stream))
            {
                return (T)(object)reader.ReadToEnd();
            }
        }
    }
}
