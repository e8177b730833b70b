/*
 * Converts objects to and from JSON with Newtonsoft.Json, reading or writing the whole text
 * through a stream or a plain string.
 */
using Newtonsoft.Json;
using System.IO;
using Zalritro.Serialization.Interfaces;

namespace Zalritro.Serialization.JsonSerialization
{
    public class JsonSerialization : ISerializer
    {
        public virtual T Deserialize<T>(Stream stream)
        {
            string content;
            // Disposing the reader also closes the caller's stream, so the stream can't be reused
            // afterwards.
            using (var sr = new StreamReader(stream))
            {
                content = sr.ReadToEnd();
            }

            return JsonConvert.DeserializeObject<T>(content);
        }

        public virtual void Serialize<T>(T item, Stream stream)
        {
            var serializedItem = JsonConvert.SerializeObject(item);
            // Disposing the writer flushes the JSON into the stream and then closes it.
            using (var sw = new StreamWriter(stream))
            {
                sw.Write(serializedItem);
            }
        }

        public virtual void Serialize<T>(T item, out string output)
        {
            output = JsonConvert.SerializeObject(item);
        }

        public virtual T Deserialize<T>(string input)
        {
            return JsonConvert.DeserializeObject<T>(input);
        }    
    }
}
