/*
 * Compresses string messages being sent and decompresses all others, then passes the result to an
 * optional inner interceptor, so interceptors can be chained. The sync and async methods follow
 * the same steps, and both read the shared InnerInterceptor property.
 */
using System;
using System.Threading.Tasks;

using PostSharp.Aspects;
using Obvivan.Logging.Aspects;

using Zalritro.PSM.Core.Interfaces;


namespace Zalritro.PSM.Interceptors
{
    [Log]
    public class CompressionInterceptor : IMessageInterceptor<string>
    {
        #region Fields

                
        #endregion Fields

        #region Constructors

        public CompressionInterceptor()
        {
        }
        #endregion Constructors

        #region Methods

        /// <summary>
        /// This interceptor always transforms first and then delegates. So on Send the inner
        /// interceptor receives already-compressed text, and in any other direction it receives
        /// decompressed text.
        /// </summary>
        public string Intercept(string inputMessage, SimpleMessageAction direction)
        {
            // Perform the message compress/decompress operation.
            inputMessage = direction == SimpleMessageAction.Send ? 
                           CompressionManagement.Compress(inputMessage) : 
                           CompressionManagement.Decompress(inputMessage);

            // With no inner interceptor the chain ends here and the transformed message is
            // returned.
            if (InnerInterceptor == null)
                return inputMessage;

            return InnerInterceptor.Intercept(inputMessage, direction);
        }


        public async Task<string> InterceptAsync(string inputMessage, SimpleMessageAction direction)
        {

            // Any direction other than Send decompresses, so a new enum value would be treated
            // as Decompress.
            inputMessage = direction == SimpleMessageAction.Send ?
                           await CompressionManagement.CompressAsync(inputMessage) :
                           await CompressionManagement.DecompressAsync(inputMessage);
            if (InnerInterceptor == null)
                return inputMessage;

            // The inner result is awaited, so its exceptions surface from this call.
            return await InnerInterceptor.InterceptAsync(inputMessage, direction);
        }

        /// <summary>
        /// Null by default because the constructor leaves it unset, which makes this interceptor
        /// the last in the chain until it is assigned.
        /// </summary>
        public IMessageInterceptor<string> InnerInterceptor { get; set; }

        #endregion Methods

    }
}
