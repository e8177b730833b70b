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
            var stream1 = new MemoryStream();
            var bFormatter1 = new BinaryFormatter();
            bFormatter1.Serialize(stream1, o);
            stream1.Position = 0;

            return stream1;

        }
    }
}
