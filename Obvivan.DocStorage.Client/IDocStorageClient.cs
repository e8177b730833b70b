using System.Threading;
using System.Threading.Tasks;

namespace Obvivan.DocStorage.Client
{
    /// <summary>
    /// How a store treats a key that already exists, or one that does not.
    /// </summary>
    public enum StoreMode
    {
        Add,
        Replace,
        Rewrite,
        CreateOnly
    }

    /// <summary>
    /// A document store keyed by string.
    /// </summary>
    public interface IDocStorageClient
    {
        bool Store(StoreMode mode, string key, object value);

        Task<bool> StoreAsync(StoreMode mode, string key, object value, bool flush = false, CancellationToken cancellationToken = default(CancellationToken));

        Task<T> GetAsync<T>(string key, CancellationToken cancellationToken = default(CancellationToken));

        bool Remove(string key);

        Task<bool> RemoveAsync(string key, CancellationToken cancellationToken = default(CancellationToken));
    }
}
