/*
 * Checks CompressionInterceptor in both directions and in a chain. Sending gzips the text and
 * encodes the result as Base64, and receiving reverses that. The sync and async paths are each
 * checked against the original text.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading.Tasks;
using Xunit;
using Zalritro.PSM.Core.Interfaces;
using Zalritro.PSM.Interceptors;

namespace ReadinessTool.Tests
{
    public class CompressionInterceptorTests
    {
        /// <summary>
        /// Holds a non-ASCII "é" so the UTF-8 round trip is tested, and a run of x's that
        /// compresses well.
        /// </summary>
        const string Text = "{\"SiteName\":\"site é\",\"Buffer\":\"xxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxx\"}";

        /// <summary>
        /// Decodes the Base64, gunzips the bytes and reads them as UTF-8 text, which reverses what
        /// Send is expected to produce.
        /// </summary>
        static string Gunzip(string base64)
        {
            using (var gzip = new GZipStream(new MemoryStream(Convert.FromBase64String(base64)), CompressionMode.Decompress))
            using (var reader = new StreamReader(gzip, Encoding.UTF8))
                return reader.ReadToEnd();
        }

        [Fact]
        public async Task SendGzipsToBase64AndReceivedRestoresTheText()
        {
            var interceptor = new CompressionInterceptor();
            string sent = interceptor.Intercept(Text, SimpleMessageAction.Send);
            Assert.Equal(Text, Gunzip(sent));
            Assert.Equal(Text, interceptor.Intercept(sent, SimpleMessageAction.Received));

            string sentAsync = await interceptor.InterceptAsync(Text, SimpleMessageAction.Send);
            Assert.Equal(Text, Gunzip(sentAsync));
            Assert.Equal(Text, await interceptor.InterceptAsync(sentAsync, SimpleMessageAction.Received));
        }

        [Fact]
        public async Task TheInnerInterceptorGetsTheProcessedMessageInTheSameDirection()
        {
            // The inner interceptor processes the outer one's Base64 output in the same direction.
            // Sending therefore yields two gzip layers and needs two Gunzip calls to recover the
            // text, and Received undoes both layers.
            var chain = new CompressionInterceptor { InnerInterceptor = new CompressionInterceptor() };
            string sent = chain.Intercept(Text, SimpleMessageAction.Send);
            Assert.Equal(Text, Gunzip(Gunzip(sent)));
            Assert.Equal(Text, chain.Intercept(sent, SimpleMessageAction.Received));

            string sentAsync = await chain.InterceptAsync(Text, SimpleMessageAction.Send);
            Assert.Equal(Text, Gunzip(Gunzip(sentAsync)));
            Assert.Equal(Text, await chain.InterceptAsync(sentAsync, SimpleMessageAction.Received));
        }
    }
}
