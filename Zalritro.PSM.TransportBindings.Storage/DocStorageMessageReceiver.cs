/*
 * Reads messages of type T from a document store, using each message address, prefixed with the
 * endpoint base address, as the storage key. GetMessageAsync fetches the stored string body and
 * returns null when nothing is stored. Otherwise it passes the body through the optional
 * interceptor and then the serializer to build the response. If interception or deserialization
 * fails, the message is deleted and an exception carrying the body is thrown. A body that
 * deserializes as an Exception is rethrown as a remote processing error, and the self test stores
 * and removes a fresh key to check connectivity.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Obvivan.DocStorage.Client;
using Zalritro.PSM.Core.Interfaces;
using Zalritro.PSM.Core.Interfaces.Selftests;
using Zalritro.Serialization.Interfaces;

namespace Zalritro.PSM.TransportBindings.Storage
{
	public class DocStorageMessageReceiver<T> : MessageReceiverBase<T>
	{
		private readonly IDocStorageClient _storage;

		/// <summary>
		/// Chains to the validating constructor first, then hands baseAddress to the endpoint.
		/// </summary>
		public DocStorageMessageReceiver(IDocStorageClient docStorage, ISerializer serializer, string baseAddress, IMessageInterceptor<string> interceptor = null)
			: this(docStorage, serializer, interceptor)
		{
			this.EndPoint.SetChannelBaseAddress(baseAddress);
		}

		public DocStorageMessageReceiver(IDocStorageClient docStorage, ISerializer serializer, IMessageInterceptor<string> interceptor = null)
		{
			if (docStorage == null)
			{
				throw new ArgumentNullException("docStorage", "value can't be null");
			}
			if (serializer == null)
			{
				throw new ArgumentNullException("serializer", "value can't be null");
			}
			_storage = docStorage;
			Serializer = serializer;
			Interceptor = interceptor;
		}

		public async override Task<GetMessageResponse<T>> GetMessageAsync(GetMessageRequest request, CancellationToken cancellationToken = default(CancellationToken))
		{
			if (string.IsNullOrEmpty(request.Address))
			{
				throw new ArgumentException("message address is required parameter", "request.Address");
			}
			// The key is the base address plus the address, e.g. base "queue/" and address "42"
			// give "queue/42".
			string body = await _storage.GetAsync<string>(ComposeKey(request.Address), cancellationToken).ConfigureAwait(false);
			// A null body means nothing is stored under the key, so the caller gets null rather
			// than an exception.
			return (body != null) ? (await ProcessReceivedMessage(request.Address, body, cancellationToken).ConfigureAwait(false)) : null;
		}

		public override Task<List<GetMessageResponse<T>>> GetMessagesAsync(GetMessagesRequest request, CancellationToken cancellationToken = default(CancellationToken))
		{
			throw new NotImplementedException();
		}

		public async override Task DeleteMessageAsync(DeleteMessageRequest request, CancellationToken cancellationToken = default(CancellationToken))
		{
			if (string.IsNullOrEmpty(request.Address))
			{
				throw new ArgumentException("message address is required parameter", "request.Address");
			}
			await _storage.RemoveAsync(ComposeKey(request.Address), cancellationToken).ConfigureAwait(false);
		}

		public override Task RestoreMessageAsync(RestoreMessageRequest request, CancellationToken cancellationToken = default(CancellationToken))
		{
			return Task.FromResult(0);
		}

		/// <summary>
		/// The key here is the unprefixed address; it becomes both MessageId and MessageHandle, so
		/// a later delete request can pass it back unchanged.
		/// </summary>
		internal virtual async Task<GetMessageResponse<T>> ProcessReceivedMessage(string key, string body, CancellationToken cancellationToken)
		{
			if (Interceptor != null)
			{
				try
				{
					body = await Interceptor.InterceptAsync(body, SimpleMessageAction.Received).ConfigureAwait(false);
				}
				catch (Exception ex)
				{
					// When the interceptor throws, the message is removed, and the body in the
					// exception text is still the value read before interception.
					DeleteMessage(new DeleteMessageRequest
					{
						Address = key
					});
					throw new Exception("Exception on Interceptor. Received message body:" + body, ex);
				}
			}
			try
			{
				T deserializedBody = base.Serializer.Deserialize<T>(body);
				GetMessageResponse<T> getMessageResponse = new GetMessageResponse<T>();
				getMessageResponse.Body = deserializedBody;
				getMessageResponse.MessageId = key;
				getMessageResponse.MessageHandle = key;
				return getMessageResponse;
			}
			catch (Exception innerException)
			{
				DeleteMessage(new DeleteMessageRequest
				{
					Address = key
				});//bad message, let remove it
				// A body that fails as T is tried once more as a serialized Exception; failures of
				// this second attempt are swallowed so the original deserialize error is reported
				// instead.
				Exception remoteException = null;
				try
				{
					remoteException = base.Serializer.Deserialize<Exception>(body);
				}
				catch
				{
				}
				if (remoteException != null)
				{
					throw new Exception("Remote processing exception received", remoteException);
				}
				throw new Exception("Exception on deserialize. Received message body:" + body, innerException);
			}
		}

		public override SelftestResult Selftest()
		{
			SelftestResult result = new SelftestResult("");
			return result.AddTest(StorageConnectivityTest);
		}

		/// <summary>
		/// A new Guid key with CreateOnly avoids writing over an existing entry; a false store or
		/// remove result, or any thrown exception, yields Status false with that exception
		/// attached.
		/// </summary>
		internal SelftestResult StorageConnectivityTest()
		{
			SelftestResult selftestResult = new SelftestResult("");
			string key = ComposeKey(Guid.NewGuid().ToString());
			try
			{
				if (!_storage.Store(StoreMode.CreateOnly, key, "self test message"))
				{
					throw new Exception("Operation store, false result returned");
				}
				if (!_storage.Remove(key))
				{
					throw new Exception("Operation remove, false result returned");
				}

				selftestResult.Status = true;
			}
			catch (Exception exception)
			{
				selftestResult.Status = false;
				selftestResult.Exception = exception;
			}
			return selftestResult;
		}

		internal virtual string ComposeKey(string address)
		{
			// With a null base address the address is used as is; otherwise the two are joined
			// with no separator added.
			if (base.EndPoint.BaseAddress != null)
			{
				return base.EndPoint.BaseAddress + address;
			}
			return address;
		}
	}
}
