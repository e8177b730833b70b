/*
 * Builds an SNS client configuration from a region system name and a timeout given in seconds,
 * looking the name up among all known AWS regions.
 */
using System;
using System.Linq;
using Amazon;
using Amazon.SimpleNotificationService;
using Obvivan.Logging;

namespace Zalritro.PSM.TransportBindings.SNS
{
    public class SnsAmazonConfig : AmazonSimpleNotificationServiceConfig
    {
        [GeneralLogginigAspect]
        public SnsAmazonConfig(string region, int timeoutSeconds)
        {
            var systemRegion =
                RegionEndpoint
                    .EnumerableAllRegions
                    .FirstOrDefault(x => x.SystemName == region);

            // If no region's SystemName matches exactly, systemRegion is null and that null is
            // assigned as is.
            RegionEndpoint = systemRegion;
            Timeout = TimeSpan.FromSeconds(timeoutSeconds);
        }
    }
}
