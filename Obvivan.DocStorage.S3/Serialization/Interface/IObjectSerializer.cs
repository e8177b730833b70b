using System.IO;

namespace Obvivan.DocStorage.S3.Serialization.Interface
{
    /// <summary>
    /// interface for serialization
    /// </summary>
    public interface IObjectSerializer
    {
        /// <summary>
        /// serialize item to stream
        /// </summary>
        /// <param name="item">item that need serialize</param>
        /// <returns>Stream object</returns>
        Stream Serialize(object item);
        /// <summary>
        /// serialize item to generic type
        /// </summary>
        /// <typeparam name="T"> generic type to need serialize to</typeparam>
        /// <param name="item">item input type stream to serialize</param>
        /// <returns></returns>
        T Deserialize<T>(Stream item);
   }
}
