/*
 * Builds message handlers by resolving them from a Unity container whose registrations come from a
 * named configuration section; the container is created once, on the first CreateInstance call,
 * and shared by later calls.
 */
using Unity;
using Microsoft.Practices.Unity.Configuration;
using Zalritro.PSM.Core.Interfaces;
using System;

namespace Zalritro.PSM.Bundle.DefaultClient
{
    public class PsmClientFactory<T, R> : IMessageHandlerFactory<T, R>
    {
        public string SectionName { get; private set; }

        private readonly Lazy<IUnityContainer> _container;

        /// <summary>
        /// Ctor
        /// </summary>
        public PsmClientFactory(string sectionName = "PSM.DefaultClient")
        {
            this.SectionName = sectionName;
            // Loading waits until first use, so a missing or invalid section fails in
            // CreateInstance rather than here.
            _container = new Lazy<IUnityContainer>(() => new UnityContainer().LoadConfiguration(ConfigurationSectionBase<UnityConfigurationSection>.Settings(SectionName)));
        }

        /// <summary>
        /// Create an instance of IMessageHandler
        /// </summary>
        public IMessageHandler<T, R> CreateInstance()
        {
            // The configured registration's lifetime decides whether each call returns a new
            // handler.
            return _container.Value.Resolve<IMessageHandler<T, R>>();
        }
    }
}
