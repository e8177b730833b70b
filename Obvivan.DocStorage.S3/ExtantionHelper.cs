/*
 * Serializes any object with BinaryFormatter into a new MemoryStream and rewinds the stream so it
 * is ready to be read.
 */
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Obvivan.DocStorage.S3
{
    public static class ExtantionHelper
    {
        public static MemoryStream ToMemoryStream(this object o)
        {
            var stream = new MemoryStream();
            var formatter = new BinaryFormatter();
            formatter.Serialize(stream, o);
            // Without the rewind a reader would start at the end and see no bytes.
            stream.Position = 0;

            return stream;

        }
    }
}
