using System.Linq;

namespace Zalritro.Net.ProxyManager
{
    public class ProxySettings
    {
        /// <summary>
        /// Proxy URL exemple : http://localhost
        /// </summary>
        public string ProxyURL { get; set; }
        /// <summary>
        /// Proxy port exemple 5050
        /// </summary>
        public int Port { get; set; }
        /// <summary>
        /// Set it True if local addresses should bypass this proxy.
        /// </summary>
        public bool BypassOnLocal { get; set; }
        /// <summary>
        /// set it if the proxy needs authentication 
        /// </summary>
        public string Username { get; set; }
        /// <summary>
        /// set it if the proxy needs authentication 
        /// </summary>
        public string Password { get; set; }

        public override string ToString()
        {
            // A blank password shows as a single space so First and Last have a character; the
            // stored Password stays as it is.
            var password = string.IsNullOrWhiteSpace(this.Password) ? " " : this.Password;
            string str = "ProxyURL: {0} \nPort: {1} \nBypassOnLocal: {2} \nUsername: {3} \nPW: {4}";
            // Only the first and last characters show, e.g. "secret" prints as "s*****t".
            return string.Format(str, ProxyURL, Port, BypassOnLocal, Username,  string.Format("{0}*****{1}", password.First(), password.Last()));
        }
    }
}
