/*
 * A process-wide singleton that builds one Unity container per region listed in the
 * PSM.ClientContainer.Configuration section and resolves services from those containers by region
 * name. The constructor reads each client entry, loads the entry's Unity section into a new
 * container and records the region in configuration order. If no CommonServiceLocator provider is
 * set yet, it takes the first region's ILoggingProvider and installs a locator over a separate
 * container holding only that instance.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using CommonServiceLocator;
using Unity;
using Microsoft.Practices.Unity.Configuration;
using Zalritro.PSM.Core.Interfaces;
using Obvivan.Logging.Interfaces;

namespace Zalritro.RPM.Client.Factory {
	public sealed class ServiceFactory {
		/// <summary>
		/// Marked volatile so that the unlocked first check in Instance sees a fully constructed
		/// object.
		/// </summary>
		static volatile ServiceFactory _instance;
		static readonly object SyncRoot = new object();

		readonly Dictionary<string, IUnityContainer> _containers = new Dictionary<string, IUnityContainer>();
		readonly List<string> _regions = new List<string>();
		readonly string _mCurrentRegion;

		#region Singelton

		/// <summary>
		/// Gets the instance.
		/// </summary>
		/// <returns></returns>
		public static ServiceFactory Instance {
			get {
				if (_instance == null) {
					lock (SyncRoot) {
						// The outer check skips the lock once the instance exists, and this inner
						// check stops two threads that both passed the outer check from each
						// building an instance.
						if (_instance == null) {
							_instance = new ServiceFactory();
						}
					}
				}
				return _instance;
			}
		}

		#endregion

		ServiceFactory() {
			var section = ConfigurationSectionBase<ClientContainerConfigSection>.Settings("PSM.ClientContainer.Configuration");
			_mCurrentRegion = section.Clients.CurrentRegion;
			foreach (ClientElement client in section.Clients) {
				// Dictionary.Add throws if the same region name appears twice.
				_containers.Add(client.RegionName, new UnityContainer());
				_containers[client.RegionName].LoadConfiguration(ConfigurationSectionBase<UnityConfigurationSection>.Settings(client.RPMSectionName));
				_regions.Add(client.RegionName);
			}

			if (!ServiceLocator.IsLocationProviderSet) {
				// With no regions configured there is no container to take a logger from, so the
				// global locator stays unset.
				if (!_containers.Any()) {
					return;
				}

				var serviceLocator = new UnityContainer();
				// Only the first configured region's logging provider becomes globally available.
				serviceLocator.RegisterInstance(_containers.First().Value.Resolve<ILoggingProvider>());
				var locator = new UnityServiceLocator(serviceLocator);
				ServiceLocator.SetLocatorProvider(() => locator);
			}
		}

        /// <summary>
        /// Returns the instance for a specific Region.
        /// If the Region is not on the config file so return NULL.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="regionName"></param>
        /// <returns></returns>
		public T GetInstance<T>(string regionName) where T : class {
			// For an unknown region, FirstOrDefault returns a default pair whose Value is null,
			// which leads to the null return below.
			IUnityContainer container = _containers.FirstOrDefault(c => c.Key == regionName).Value;
            if (container == null)
            {
                return null;
            }
			return container.Resolve<T>();
		}

        /// <summary>
        /// Get all the Regions from the Config file.
        /// </summary>
        /// <returns></returns>
        public List<string> GetRegions()
        {
            // Returns the factory's own list rather than a copy, so a caller that changes it also
            // changes the regions seen by later callers.
            return _regions;
        }

        public string CurrentRegion
        {
            get { return _mCurrentRegion; }
        }

	}
}
