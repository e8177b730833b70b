/*
 * Stores and reads objects and files as S3 objects in a single bucket, behind a key-value storage
 * interface. The constructors get the S3 client, bucket and serializer from appSettings, from a
 * named configuration section, or from the caller. Writes go through AddAsync or AddFileAsync.
 * These check whether the key exists before Add and Replace modes, then send a PUT. Reads go
 * through TryGetAsync, which returns null for a missing key, and the synchronous methods block on
 * the async ones.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Amazon;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using PostSharp.Aspects;
using Obvivan.DocStorage.Client;
using Obvivan.DocStorage.S3.Serialization.Interface;
using Obvivan.DocStorage.S3.Serialization.Serializers;

namespace Obvivan.DocStorage.S3
{
    public class S3DocStorageClient : IDocStorageClient, IDisposable
    {
        /// <summary>
        /// This client is disposed in Dispose, including one passed in by the caller through the
        /// injecting constructor.
        /// </summary>
        private readonly IAmazonS3 _amazonClient;
        private readonly string _bucket;
        private readonly IObjectSerializer _serializer;
       
        /// <summary>
        /// When true, every PUT from AddAsync and AddFileAsync is sent with the PublicRead canned
        /// ACL. Every constructor starts it at false.
        /// </summary>
        private bool _grantPublicAccessForFiles;
        public bool GrantPublicAccessForFiles
        {
            get { return _grantPublicAccessForFiles; }
            set { _grantPublicAccessForFiles = value; }
        }

        /// <summary>
        /// Reads AwsRegion, AccessKey, SecretKey, S3ServiceUrl and Bucket from appSettings and
        /// always uses DefaultSerializer. A region name that matches nothing leaves RegionEndpoint
        /// null.
        /// </summary>
        public S3DocStorageClient()
        {
            _serializer = new DefaultSerializer();
            var awsRegion = RegionEndpoint(ConfigurationManager.AppSettings["AwsRegion"]);
            _amazonClient = Amazon.AWSClientFactory.CreateAmazonS3Client(ConfigurationManager.AppSettings["AccessKey"], ConfigurationManager.AppSettings["SecretKey"],
            new AmazonS3Config()
            {
                ServiceURL = ConfigurationManager.AppSettings["S3ServiceUrl"],
                RegionEndpoint = awsRegion
            });
           
            _bucket = ConfigurationManager.AppSettings["Bucket"];
            GrantPublicAccessForFiles = false;
        }

        /// <summary>
        /// The serializer starts as DefaultSerializer and is replaced only when a non-null one is
        /// passed.
        /// </summary>
        public S3DocStorageClient(IAmazonS3 amazonClient, string bucket, IObjectSerializer serializer = null)
        {
            _serializer = new DefaultSerializer();
            _amazonClient = amazonClient;
            _bucket = bucket;
            GrantPublicAccessForFiles = false;
            if (serializer != null)
            {
                _serializer = serializer;
            }
        }

        /// <summary>
        /// Works like the appSettings constructor but takes its values from the named configuration
        /// section, calling Settings(sectionName) once for each value.
        /// </summary>
        public S3DocStorageClient(string sectionName, IObjectSerializer serializer = null)
        {
            _serializer = new DefaultSerializer();
            var awsRegion = RegionEndpoint(AwsS3ConfigurationSection.Settings(sectionName).AwsRegion);
            _amazonClient =  Amazon.AWSClientFactory.CreateAmazonS3Client(AwsS3ConfigurationSection.Settings(sectionName).AwsAccessKey, AwsS3ConfigurationSection.Settings(sectionName).AwsSecretKey,
            new AmazonS3Config()
            {
                ServiceURL = AwsS3ConfigurationSection.Settings(sectionName).S3ServiceUrl,
                RegionEndpoint = awsRegion
            });
            _bucket = AwsS3ConfigurationSection.Settings(sectionName).Bucket;
            GrantPublicAccessForFiles = false;
            
            if (serializer != null)
            {
                _serializer = serializer;
            }
        }

        /// <summary>
        /// Compares SystemName exactly, so "eu-west-1" matches but "EU-WEST-1" does not. Returns
        /// null when no region matches, including for null input.
        /// </summary>
        private static RegionEndpoint RegionEndpoint(string awsRegion)
        {
            return Amazon.RegionEndpoint.EnumerableAllRegions.FirstOrDefault(x => x.SystemName == awsRegion);
        }

        //Get
        public T Get<T>(string key)
        {
            // Blocks on GetAsync. Failures surface wrapped in an AggregateException, as
            // Task.Result does.
            return GetAsync<T>(key).Result;
        }

        public async Task<T> GetAsync<T>(string key, CancellationToken cancellationToken = new CancellationToken())
        {
            // A missing key gives default(T), for example null for a class or 0 for int, instead
            // of throwing. The response and its stream are disposed after deserialization.
            using (var getObjectResponse = await TryGetAsync(key, cancellationToken))
            return getObjectResponse == null
                ? default(T)
                : _serializer.Deserialize<T>(getObjectResponse.ResponseStream);
        }

        /// <summary>
        /// Returns false without touching filePath when the key is missing. Otherwise it writes the
        /// object's body bytes to filePath and disposes the response.
        /// </summary>
        public async Task<bool> GetTextAsync(string key, string filePath, 
           CancellationToken cancellationToken = new CancellationToken())
        {
            var getObjectResponse = await TryGetAsync(key, cancellationToken);
            if (getObjectResponse == null)
                return false;
            getObjectResponse.WriteResponseStreamToFile(filePath);
            getObjectResponse.Dispose();
            return true;
        }
        //Store

        public bool Store(StoreMode mode, string key, object value)
        {
            // Every Store overload goes to Add, and the mode alone decides which existence checks
            // run.
            return Add(mode, key, value);
        }

        public bool Store(StoreMode mode, string key, object value, DateTime expiresAt)
        {
            return Add(mode, key, value);//the expiration is not supported via the S3 api
        }

        public bool Store(StoreMode mode, string key, object value, TimeSpan validFor)
        {
            return Add(mode, key, value);//the expiration is not supported via the S3 api
        }

        public async Task<bool> StoreAsync(StoreMode mode, string key, object value, bool flush = false,
            CancellationToken cancellationToken = new CancellationToken())
        {
            // Awaits AddAsync with the caller's token. Failed mode checks surface here as
            // exceptions, not as false.
            return await AddAsync(mode, key, value, cancellationToken);
        }

        public async Task<bool> StoreAsync(StoreMode mode, string key, object value, DateTime expiresAt, bool flush = false,
            CancellationToken cancellationToken = new CancellationToken())
        {
            return await AddAsync(mode, key, value, cancellationToken);//the expiration is not supported via the S3 api
        }

        public async Task<bool> StoreAsync(StoreMode mode, string key, object value, TimeSpan validFor, bool flush = false,
            CancellationToken cancellationToken = new CancellationToken())
        {
            return await AddAsync(mode, key, value, cancellationToken);//the expiration is not supported via the S3 api
        }


        //Remove
        public bool Remove(string key)
        {
            // StartNew runs ExistsAsync on the thread pool. The first Result yields the inner
            // Task<bool>, and the second waits for its value. An absent key returns false and
            // sends no delete.
            if (!Task.Factory.StartNew(() => ExistsAsync(key)).Result.Result)
                return false;
            DeleteObjectRequest deleteObjectRequest = new DeleteObjectRequest
            {
                BucketName = this._bucket,
                Key = key
            };
            _amazonClient.DeleteObject(deleteObjectRequest);

            return true;
        }

        /// <summary>
        /// Same check-then-delete order as Remove, but awaited. It returns true once the delete
        /// call completes.
        /// </summary>
        public async Task<bool> RemoveAsync(string key, CancellationToken cancellationToken = new CancellationToken())
        {
            if (!await ExistsAsync(key, cancellationToken))
                return false;
            DeleteObjectRequest deleteObjectRequest = new DeleteObjectRequest
            {
                BucketName = this._bucket,
                Key = key
            };
            await _amazonClient.DeleteObjectAsync(deleteObjectRequest, cancellationToken);

            return true;
        }
        //Flush
        public void FlushAll()
        {
            throw new NotImplementedException();
        }

        private bool Add(StoreMode mode, string key, object value)
        {
            // Blocks on AddAsync with a default token, which cannot be cancelled.
            return AddAsync(mode, key, value).Result;
        }

        private async Task<bool> AddAsync(StoreMode mode, string key, object value, 
            CancellationToken cancellationToken = new CancellationToken())
        {
            // Each existence check is a full GET through TryGetAsync. Add mode throws when the key
            // exists and Replace throws when it is absent. Other modes skip both checks and
            // overwrite.
            if (mode == StoreMode.Add && await ExistsAsync(key, cancellationToken))
            {
                throw new Exception("AddAsync : The mode is 'Add' but the key already exist.");
            }
            if (mode == StoreMode.Replace && !await ExistsAsync(key, cancellationToken))
            {
                throw new Exception("AddAsync : The mode is 'Replace' but the key doesn't exist.");
            }

            var putObjectRequest = new PutObjectRequest
            {
                BucketName = _bucket,
                Key = key
            };
            // The serializer's stream becomes the request body, so the stored bytes are whatever
            // format the configured serializer writes.
            putObjectRequest.InputStream = _serializer.Serialize(value);
            if (GrantPublicAccessForFiles)
                putObjectRequest.CannedACL = S3CannedACL.PublicRead;
            var putObjectResponse = await _amazonClient.PutObjectAsync(putObjectRequest, cancellationToken);

            // Only a 200 OK response counts as success; any other status returns false. Errors
            // thrown by the SDK propagate to the caller.
            return putObjectResponse.HttpStatusCode == System.Net.HttpStatusCode.OK;
        }

        /// <summary>
        /// Follows AddAsync's mode checks but uploads the file at filePath unchanged, without the
        /// serializer. Its exception messages repeat AddAsync's text.
        /// </summary>
        public async Task<bool> AddFileAsync(StoreMode mode, string key, string filePath,
           CancellationToken cancellationToken = new CancellationToken())
        {
            if (mode == StoreMode.Add && await ExistsAsync(key, cancellationToken))
            {
                throw new Exception("AddAsync : The mode is 'Add' but the key already exist.");
            }
            if (mode == StoreMode.Replace && !await ExistsAsync(key, cancellationToken))
            {
                throw new Exception("AddAsync : The mode is 'Replace' but the key doesn't exist.");
            }

            var putObjectRequest = new PutObjectRequest
            {
                BucketName = _bucket,
                Key = key,
                FilePath=filePath
            };
            if (GrantPublicAccessForFiles)
                putObjectRequest.CannedACL = S3CannedACL.PublicRead;
            var putObjectResponse = await _amazonClient.PutObjectAsync(putObjectRequest, cancellationToken);

            return putObjectResponse.HttpStatusCode == System.Net.HttpStatusCode.OK;
        }

        //Utility
        private async Task<GetObjectResponse> TryGetAsync(string key, CancellationToken cancellationToken = new CancellationToken())
        {
            try
            {
                var request = new GetObjectRequest
                {
                    BucketName = _bucket,
                    Key = key
                };

                // The response is returned without being disposed, so each caller owns it and must
                // dispose it, as GetAsync, GetTextAsync and ExistsAsync do.
                var response = await _amazonClient.GetObjectAsync(request, cancellationToken);
                return response;
            }
            catch (AmazonS3Exception e)
            {
                // Only NoSuchKey counts as absence. Any other S3 error code is rethrown with its
                // original stack by the bare throw.
                if (e.ErrorCode != "NoSuchKey")
                    throw;

                return null;
            }
        }

        /// <summary>
        /// Checks existence by starting a GET for the object and disposing the response at once
        /// without reading the body. A missing key gives false.
        /// </summary>
        private async Task<bool> ExistsAsync(string key, CancellationToken cancellationToken = new CancellationToken())
        {
            using (var response = await TryGetAsync(key, cancellationToken))
                return response != null;
        }

        public T GetWithLock<T>(string key)
        {
            throw new NotImplementedException();
        }

        public bool Unlock(string key)
        {
            throw new NotImplementedException();
        }

        public Task<T> GetWithLockAsync<T>(string key)
        {
            throw new NotImplementedException();
        }

        public Task<bool> UnlockAsync(string key)
        {
            throw new NotImplementedException();
        }

        public void Dispose()
        {
            // The null-conditional call covers the injecting constructor, which accepts a null
            // client.
            _amazonClient?.Dispose();
        }

        public Task FlushAllAsync(CancellationToken cancellationToken = new CancellationToken())
        {
            throw new NotImplementedException();
        }
    }
}
