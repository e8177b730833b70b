/*
 * Checks how ProxyManager turns ProxySettings into the process-wide WebRequest.DefaultWebProxy,
 * and how ProxySettings prints itself. Each test instance saves the default proxy when built and
 * Dispose puts it back, so one test's proxy doesn't carry into the next; the collection defined
 * here keeps these tests from running beside others that make requests.
 */
using System;
using System.Net;
using Xunit;
using Zalritro.Net.ProxyManager;

namespace ReadinessTool.Tests
{
    /// <summary>WebRequest.DefaultWebProxy is process-wide: tests that set it run alone, never beside tests that call out.</summary>
    [CollectionDefinition("DefaultWebProxy", DisableParallelization = true)]
    public class DefaultWebProxyCollection
    {
    }

    [Collection("DefaultWebProxy")]
    public class ProxyManagerTests : IDisposable
    {
        /// <summary>
        /// Captured at construction, which xUnit does once per test, so every test restores the
        /// proxy it found.
        /// </summary>
        readonly IWebProxy _saved = WebRequest.DefaultWebProxy;

        public void Dispose() => WebRequest.DefaultWebProxy = _saved;

        [Fact]
        public void SetProxyTakesThePortFromPortAndCredentialsWhenAUsernameIsGiven()
        {
            var manager = new ProxyManager();
            // The port and path inside ProxyURL are dropped: the address is rebuilt from the host
            // and Port, so proxy.test:3128/path becomes proxy.test:8080/.
            manager.SetProxy(new ProxySettings { ProxyURL = "http://proxy.test:3128/path", Port = 8080, Username = "user", Password = "pw" });
            var proxy = Assert.IsType<WebProxy>(WebRequest.DefaultWebProxy);
            Assert.Equal(new Uri("http://proxy.test:8080/"), proxy.Address);
            var credential = Assert.IsType<NetworkCredential>(proxy.Credentials);
            Assert.Equal("user", credential.UserName);
            Assert.Equal("pw", credential.Password);

            // A bare host gets the http scheme, and an empty Username leaves the proxy on the
            // default network credentials instead of a NetworkCredential.
            manager.SetProxy(new ProxySettings { ProxyURL = "localhost", Port = 5050, Username = "", BypassOnLocal = true });
            proxy = Assert.IsType<WebProxy>(WebRequest.DefaultWebProxy);
            Assert.Equal(new Uri("http://localhost:5050/"), proxy.Address);
            Assert.True(proxy.BypassProxyOnLocal);
            Assert.Same(CredentialCache.DefaultNetworkCredentials, proxy.Credentials);
        }

        [Fact]
        public void SetProxyRefusesNullSettingsAndAnEmptyUrlAndLeavesTheProxyAsItWas()
        {
            var manager = new ProxyManager();
            var before = WebRequest.DefaultWebProxy;
            // Null settings fail with a NullReferenceException and a blank URL with an
            // ArgumentException, both before the default proxy is replaced.
            Assert.Throws<NullReferenceException>(() => manager.SetProxy(null));
            Assert.Throws<ArgumentException>(() => manager.SetProxy(new ProxySettings { ProxyURL = " ", Port = 80 }));
            Assert.Same(before, WebRequest.DefaultWebProxy);
        }

        [Fact]
        public void SetSystemDefaultProxyPutsBackTheSystemProxyWithTheUsersCredentials()
        {
            var manager = new ProxyManager();
            manager.SetProxy(new ProxySettings { ProxyURL = "http://proxy.test", Port = 8080 });
            var set = WebRequest.DefaultWebProxy;
            // Replaces the set proxy with a new system proxy object carrying DefaultCredentials,
            // not the DefaultNetworkCredentials used when no username is given.
            manager.SetSystemDefaultProxy();
            Assert.NotSame(set, WebRequest.DefaultWebProxy);
            Assert.Same(CredentialCache.DefaultCredentials, WebRequest.DefaultWebProxy.Credentials);
        }

        [Fact]
        public void ToStringShowsOnlyThePasswordsEnds()
        {
            var settings = new ProxySettings { ProxyURL = "http://proxy.test", Port = 8080, Username = "user", Password = "secret" };
            // Keeps the first and last characters of the password with five asterisks between: the
            // six letters of "secret" give s*****t, and a null password shows the asterisks alone
            // between spaces.
            Assert.Equal("ProxyURL: http://proxy.test \nPort: 8080 \nBypassOnLocal: False \nUsername: user \nPW: s*****t", settings.ToString());
            Assert.EndsWith("PW:  ***** ", new ProxySettings { Password = null }.ToString());
        }
    }
}
