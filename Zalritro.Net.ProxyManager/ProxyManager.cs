/*
 * Replaces the process-wide WebRequest.DefaultWebProxy, which later requests without their own
 * proxy use. SetProxy installs a WebProxy built from validated settings, and SetSystemDefaultProxy
 * reinstates the system proxy; each call overwrites whatever the previous one set.
 */
using System;
using System.Net;

namespace Zalritro.Net.ProxyManager
{
    public class ProxyManager : IProxyManager
    {
        public void SetProxy(ProxySettings proxySettings)
        {
            if (proxySettings == null)
            {
                throw new NullReferenceException("The object [ProxySettings] cannot be null.");
            }
            if (string.IsNullOrWhiteSpace(proxySettings.ProxyURL))
            {
                throw new ArgumentException("The [ProxyURL] cannot be empty. it must have some uri address.");
            }

            var uri = BuildUri(proxySettings.ProxyURL, proxySettings.Port);

            // A blank Username falls back to the current user's default network credentials, and
            // Password is then ignored.
            ICredentials cred = !string.IsNullOrWhiteSpace(proxySettings.Username)
                ? new NetworkCredential(proxySettings.Username, proxySettings.Password)
                : CredentialCache.DefaultNetworkCredentials;

            WebProxy proxy = new WebProxy(uri, proxySettings.BypassOnLocal, null, cred);
            WebRequest.DefaultWebProxy = proxy;
        }

        public void SetSystemDefaultProxy()
        {
            WebRequest.DefaultWebProxy = WebRequest.GetSystemWebProxy();
            WebRequest.DefaultWebProxy.Credentials = CredentialCache.DefaultCredentials;
        }

        private static Uri BuildUri(string uri, int port)
        {
            var builtUri = new UriBuilder(uri).Uri;
            builtUri = new UriBuilder(builtUri.Scheme, builtUri.Host, port).Uri;
            return builtUri;
        }       
    }
}
