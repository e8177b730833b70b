/*
 * Contract for setting the default web proxy, from given settings or the system's.
 */
namespace Zalritro.Net.ProxyManager
{
    public interface IProxyManager
    {
        void SetProxy(ProxySettings proxySettings);
        void SetSystemDefaultProxy();
    }
        
}
