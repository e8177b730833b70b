/*
 * Sends typed messages and exception reports by serializing the body to text, optionally passing
 * it through an interceptor, and writing it into document storage under a key derived from the
 * message address. Both send methods follow the same path: they check the address, serialize,
 * intercept, store, and return the address as the message id. ComposeKey prefixes the endpoint's
 * base address when one is set, so sends and the self test share one key scheme. The self test
 * stores and then removes a throwaway key to check storage connectivity.
 */
using Zalritro.PSM.Core.Interfaces;
using Zalritro.PSM.Core.Interfaces.Selftests;
using Obvivan.DocStorage.Client;
using Zalritro.Serialization.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Zalritro.PSM.TransportBindings.Storage
{
    public class DocStorageMessageSender<T> : MessageSenderBase<T>
    {
        readonly IDocStorageClient _storage = null;
        /// <summary>
        /// Runs the validating constructor first, then sets the base address that ComposeKey later
        /// prepends to every key.
        /// </summary>
        public DocStorageMessageSender(IDocStorageClient docStorage, ISerializer serializer, string baseAddress, IMessageInterceptor<string> interceptor = null)
            : this(docStorage, serializer, interceptor)
        {
            // set base url here
            EndPoint.SetChannelBaseAddress(baseAddress);
        }

        public DocStorageMessageSender(IDocStorageClient docStorage, ISerializer serializer, IMessageInterceptor<string> interceptor = null)
        {
            if (docStorage == null)
                throw new ArgumentNullException("docStorage", "value can't be null");
            if (serializer == null)
                throw new ArgumentNullException("serializer", "value can't be null");

            _storage = docStorage;
            Serializer = serializer;
            Interceptor = interceptor;
        }

        public override async Task<SendMessageResponse> SendMessageAsync(SendMessageRequest<T> message, CancellationToken cancellationToken = new CancellationToken())
        {
            if (string.IsNullOrEmpty (message.Address))
                throw new ArgumentException("Address is reqired parameter", "message.Address");
            string text = null;
            this.Serializer.Serialize(message.Body, out text);
            // When an interceptor is set it may replace the serialized text before storage; a null
            // interceptor leaves the text as serialized.
            if (Interceptor != null) text = await this.Interceptor.InterceptAsync (text, SimpleMessageAction.Send).ConfigureAwait (false);
            // The document is stored under the composed key, but the response below reports the
            // raw address as MessageId, not the storage key.
            var result = await _storage.StoreAsync(StoreMode.Rewrite, ComposeKey(message.Address), text, false, cancellationToken).ConfigureAwait(false);
            // A false store result becomes an exception, so callers never receive a response for
            // an unsaved message.
            if (!result)
                throw new InvalidOperationException("Operation store, false result returned");
            SendMessageResponse response = new SendMessageResponse(); // initialize response here
            response.MessageId = message.Address;
            return response;
        }

        /// <summary>
        /// Follows the same steps as SendMessageAsync, serializing the exception request's body
        /// instead of a typed message.
        /// </summary>
        public override async Task<SendMessageResponse> SendExceptionAsync(SendExceptionRequest message, CancellationToken cancellationToken = new CancellationToken())
        {
            if (string.IsNullOrEmpty(message.Address))
                throw new ArgumentException("Address is reqired parameter", "message.Address");
            string text = null;
            this.Serializer.Serialize(message.Body, out text);
            if (Interceptor != null) text = await this.Interceptor.InterceptAsync(text, SimpleMessageAction.Send).ConfigureAwait (false);
            var result = await _storage.StoreAsync(StoreMode.Rewrite, ComposeKey(message.Address), text, false, cancellationToken).ConfigureAwait(false);
            if (!result)
                throw new InvalidOperationException("Operation store, false result returned");
            SendMessageResponse response = new SendMessageResponse(); // initialize response here
            response.MessageId = message.Address;
            return response;
        }

        public override SelftestResult Selftest()
        {
            var result = new SelftestResult("").AddTest(StorageConnectivityTest);
            return result;
        }

        internal SelftestResult StorageConnectivityTest()
        {
            var result = new SelftestResult("");
            // A new GUID per run gives the test a key that differs from every earlier run.
            var address = Guid.NewGuid().ToString();
            var key = ComposeKey(address);
            // Any failure, including a false store or remove result turned into an exception here,
            // is reported through Status and Exception instead of being thrown to the caller.
            try
            {
                var r = _storage.Store(StoreMode.Rewrite, key, "self test message");
                if (!r)
                    throw new Exception("Operation store, false result returned");
                r = _storage.Remove(key);
                if (!r)
                    throw new Exception("Operation remove, false result returned");
                result.Status = true;
            }
            catch (Exception ex)
            {
                result.Status = false;
                result.Exception = ex;
            }
            return result;
        }
      
        /// <summary>
        /// With base address "a/" and address "42" the key is "a/42"; with a null base address the
        /// key is just "42". Being virtual, subclasses may replace this scheme.
        /// </summary>
        internal virtual string ComposeKey(string address)
        {

            if (EndPoint.BaseAddress != null)
                return string.Concat(EndPoint.BaseAddress, address);
            else
                return address; 
         
        }

    }
}
