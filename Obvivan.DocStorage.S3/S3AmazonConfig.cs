/*
 * Builds an AmazonS3Config from a region system name and a service URL.
 */
using System.Collections.Concurrent;
using System.Linq;
using Amazon;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.Util;
using PostSharp.Aspects;
using Obvivan.Logging.Aspects;

namespace Obvivan.DocStorage.S3
{
    public class S3AmazonConfig : AmazonS3Config
    {

        public S3AmazonConfig(string region, string serviceUrl)
        {
            ServiceURL = serviceUrl;
            // Matches on SystemName, so "eu-west-1" picks EUWest1; a name with no match leaves
            // RegionEndpoint null.
            RegionEndpoint = RegionEndpoint.EnumerableAllRegions.FirstOrDefault(x => x.SystemName == region);
        }

    }
}
