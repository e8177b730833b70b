using System.IO;

namespace Zalritro.Serialization.Interfaces
{
    /// <summary>
    /// Turns items into text or a stream and back; each serializer decides the format.
    /// </summary>
    public interface ISerializer
    {
        void Serialize<T>(T item, Stream stream);

        void Serialize<T>(T item, out string output);

        T Deserialize<T>(Stream stream);

        T Deserialize<T>(string input);
    }
}
