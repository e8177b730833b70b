/*
 * Builds an SQS client configuration from a region system name and two timeouts given in whole
 * seconds.
 */
using System;
using System.Linq;
using Amazon;
using Amazon.SQS;
using PostSharp.Aspects;

#pragma warning disable 1591

namespace Zalritro.PSM.TransportBindings.SQS
{
    public class SqsAmazonConfig : AmazonSQSConfig
    {
        public SqsAmazonConfig(string region, int timeout, int readWriteTimeout)
        {
            // A region name with no matching system name leaves RegionEndpoint null.
            RegionEndpoint = RegionEndpoint.EnumerableAllRegions.FirstOrDefault(x => x.SystemName == region);

            ReadWriteTimeout = new TimeSpan(0, 0, 0, readWriteTimeout);

            Timeout = new TimeSpan(0, 0, 0, timeout);
        }
    }
}
