using Obvivan.DocStorage.S3.Serialization.Interface;
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Obvivan.DocStorage.S3.Serialization.Serializers
{
    public class DefaultSerializer : IObjectSerializer
    {
        public Stream Serialize(object item)
        {
            var result = new MemoryStream();

            if (item is Stream) //already a stream. just copy it
                (item as Stream).CopyTo(result);
            else //need to serialize
            {
                var bf = new BinaryFormatter();
                bf.Serialize(result, item);
            }

            result.Position = 0; //make it read to read
            return result;
        }

        public T Deserialize<T>(Stream item)
        {
            var result = new MemoryStream();
            item.CopyTo(result);
            result.Position = 0; //reset position

            if (typeof(Stream).IsAssignableFrom(typeof(T))) //just return the memorystream since someone wants a stream
                return (T)(object)result;

            var bf = new BinaryFormatter();
            return (T)bf.Deserialize(result);
        }
    }
}
