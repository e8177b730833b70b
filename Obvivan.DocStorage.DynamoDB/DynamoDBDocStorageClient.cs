/*
 * Keeps string payloads in one DynamoDB table. Each item holds a string "id" key, a string
 * "payload" and a numeric "createdAt" set to the UTC tick count at write time. Reads, deletes and
 * writes each send one request keyed by id. Date queries scan the whole table, filter on createdAt
 * and follow the scan pages to the end. Each synchronous method blocks on its async counterpart.
 * The injected client and the table name are the only state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Amazon.DynamoDBv2;
using Amazon.DynamoDBv2.Model;
using Obvivan.DocStorage.Client;
using Obvivan.Logging;
using ComparisonOperator = Amazon.DynamoDBv2.ComparisonOperator;

namespace Obvivan.DocStorage.DynamoDB
{
    public class DynamoDBDocStorageClient : IDocStorageClient, IDisposable
    {
        /// <summary>
        /// The caller supplies the client, and Dispose leaves it alone, so the caller keeps owning
        /// its lifetime.
        /// </summary>
        private readonly IAmazonDynamoDB _amazonClient;
        /// <summary>
        /// Every request targets this table, and every key map holds only "id", so the table's key
        /// schema must be that single string attribute.
        /// </summary>
        private readonly string _tableName;

        public DynamoDBDocStorageClient(IAmazonDynamoDB client, string tableName)
        {
            _amazonClient = client;
            _tableName = tableName;
        }

        public T Get<T>(string key)
        {
            // Blocking on Result wraps any failure from the async call in an AggregateException.
            return GetAsync<T>(key).Result;
        }

        public async Task<T> GetAsync<T>(string key, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Only the payload attribute is fetched, and ConsistentRead makes a read issued right
            // after a Store see that write.
            var request = new GetItemRequest
            {
                TableName = _tableName,
                Key = new Dictionary<string, AttributeValue>
                {
                    {"id", new AttributeValue {S = key}}
                },
                AttributesToGet = new List<string> {"payload"},
                ConsistentRead = true
            };

            var result = await _amazonClient.GetItemAsync(request);

            // The stored text is converted to T, so "42" read as int gives 42 and read as string
            // comes back unchanged. An item with no payload yields default(T), for example null or
            // 0.
            if (result != null && result.Item.ContainsKey("payload"))
                return (T) Convert.ChangeType(result.Item["payload"].S, typeof (T));
            return default(T);
        }

        public bool Remove(string key)
        {
            return RemoveAsync(key).Result;
        }

        public async Task<bool> RemoveAsync(string key, CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = new DeleteItemRequest
            {
                TableName = _tableName,
                Key = new Dictionary<string, AttributeValue>
                {
                    {"id", new AttributeValue {S = key}}
                }
            };

            // DeleteItem also succeeds when no item has that id, so the true result does not mean
            // anything was removed.
            await _amazonClient.DeleteItemAsync(request, cancellationToken);
            return true;
        }

        /// <summary>
        /// Each synchronous Store overload blocks on the three-argument StoreAsync, which is the
        /// one that builds the put request.
        /// </summary>
        public bool Store(StoreMode mode, string key, object value)
        {
            return StoreAsync(mode, key, value).Result; 
        }

        public bool Store(StoreMode mode, string key, object value, TimeSpan validFor)
        {
            return StoreAsync(mode, key, value).Result;
        }

        public bool Store(StoreMode mode, string key, object value, DateTime expiresAt)
        {
            return StoreAsync(mode, key, value).Result;
        }

        public async Task<bool> StoreAsync(StoreMode mode, string key, object value, TimeSpan validFor, bool flush = false, CancellationToken cancellationToken = default(CancellationToken))
        {
            return await StoreAsync(mode, key, value);
        }

        public async Task<bool> StoreAsync(StoreMode mode, string key, object value, DateTime expiresAt, bool flush = false, CancellationToken cancellationToken = default(CancellationToken))
        {
            return await StoreAsync(mode, key, value);
        }

        /// <summary>
        /// PutItem writes the whole item and replaces any earlier item with the same id, including
        /// its createdAt.
        /// </summary>
        public async Task<bool> StoreAsync(StoreMode mode, string key, object value, bool flush = false, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The payload is value.ToString(), which is the text that GetAsync later converts
            // back. createdAt counts 100-nanosecond ticks from DateTime.MinValue, written as a
            // DynamoDB number string.
            var item = new Dictionary<string, AttributeValue>
            {
                {"id", new AttributeValue { S = key} },
                {"payload", new AttributeValue { S = value.ToString() }},
                { "createdAt", new AttributeValue { N = DateTime.UtcNow.Ticks.ToString() }}
            };
            
            var request = new PutItemRequest
            {
                TableName = _tableName,
                Item = item
            };
            
            await _amazonClient.PutItemAsync(request);
            return true;
        }

        public IEnumerable<string> GetIdsByCreateDateFilter(DateTime startDate, DateTime endDate)
        {
            // The same request object is reused across pages, and only its ExclusiveStartKey
            // changes between calls.
            var request = PrepareScanRequestWithDateFilter(startDate, endDate);
            var ids = new List<string>();
            // A scan page stops at 1 MB; each next page starts after the last key of the one before.
            do
            {
            var response = _amazonClient.Scan(request);
            ids.AddRange(response.Items.Select(item => item["id"].S));
            request.ExclusiveStartKey = response.LastEvaluatedKey;
            } while (request.ExclusiveStartKey.Count > 0);
            return ids;
        }

        public async Task<IEnumerable<string>> GetIdsByCreateDateFilterAsync(DateTime startDate, DateTime endDate, CancellationToken token = default(CancellationToken))
        {
            var request = PrepareScanRequestWithDateFilter(startDate, endDate);
            var ids = new List<string>();
            do
            {
            var response = await _amazonClient.ScanAsync(request, token);
            ids.AddRange(response.Items.Select(item => item["id"].S));
            request.ExclusiveStartKey = response.LastEvaluatedKey;
            } while (request.ExclusiveStartKey.Count > 0);
            return ids;
        }

        /// <summary>
        /// BETWEEN includes both bounds. The raw Ticks of the arguments are compared with stored
        /// UTC ticks and the DateTime Kind is not converted, so local times shift the window by the
        /// local offset. The filter applies after items are read, so every scan reads the whole
        /// table.
        /// </summary>
        private ScanRequest PrepareScanRequestWithDateFilter(DateTime startDate, DateTime endDate)
        {
            var request = new ScanRequest
            {
                TableName = _tableName,
                AttributesToGet = new List<string>() {"id"},
                ScanFilter = new Dictionary<string, Condition>
                {
                    {"createdAt",
                        new Condition()
                        {
                            ComparisonOperator = ComparisonOperator.BETWEEN,
                            AttributeValueList = new List<AttributeValue>
                            {
                                new AttributeValue {N = startDate.Ticks.ToString()},
                                new AttributeValue {N = endDate.Ticks.ToString()}
                            }
                        }
                    }
                }
            };
            return request;
        }

        /// <summary>
        /// The lock calls and both FlushAll calls throw NotSupportedException, so a caller can only
        /// read, store, remove and scan by date.
        /// </summary>
        public bool Unlock(string key)
        {
            throw new NotSupportedException();
        }

        public Task<bool> UnlockAsync(string key)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Dispose releases nothing, because the client belongs to the caller.
        /// </summary>
        public void Dispose()
        {
        }

        public void FlushAll()
        {
            throw new NotSupportedException();
        }

        public Task FlushAllAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            throw new NotSupportedException();
        }

        public T GetWithLock<T>(string key)
        {
            throw new NotSupportedException();
        }

        public Task<T> GetWithLockAsync<T>(string key)
        {
            throw new NotSupportedException();
        }
    }
}
