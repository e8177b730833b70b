/*
 * Builds AWS SDK clients for SQS, SNS, S3 and DynamoDB in EU West 1 and creates uniquely named
 * queues, topics, buckets and tables, so each test works on resources of its own. Every helper
 * makes a fresh client on each call. The New methods take an optional name and otherwise call Name
 * with a one-letter prefix.
 */
using System;
using System.Collections.Generic;
using Amazon;
using Amazon.DynamoDBv2;
using Amazon.DynamoDBv2.Model;
using Amazon.S3;
using Amazon.SimpleNotificationService;
using Amazon.SQS;

namespace ReadinessTool.Tests
{
    /// <summary>
    /// Clients for the AWS stand-in that tests/run.sh starts (AWS_ENDPOINT_URL), and fresh resources on it.
    /// </summary>
    static class Aws
    {
        public static IAmazonSQS Sqs() { return new AmazonSQSClient(RegionEndpoint.EUWest1); }

        public static IAmazonSimpleNotificationService Sns() { return new AmazonSimpleNotificationServiceClient(RegionEndpoint.EUWest1); }

        /// <summary>
        /// ForcePathStyle puts the bucket name in the URL path instead of the host name.
        /// </summary>
        public static IAmazonS3 S3() { return new AmazonS3Client(new AmazonS3Config { RegionEndpoint = RegionEndpoint.EUWest1, ForcePathStyle = true }); }

        /// <summary>The DynamoDB 3.3 client ignores AWS_ENDPOINT_URL, so it is given the endpoint itself.</summary>
        public static IAmazonDynamoDB DynamoDB()
        {
            return new AmazonDynamoDBClient(new AmazonDynamoDBConfig { ServiceURL = Environment.GetEnvironmentVariable("AWS_ENDPOINT_URL") });
        }

        /// <summary>
        /// Returns the prefix, a dash and the first 12 hex characters of a new GUID in "N" form,
        /// such as "q-" followed by 12 hex characters, so names made by parallel tests do not
        /// clash.
        /// </summary>
        public static string Name(string prefix) { return prefix + "-" + Guid.NewGuid().ToString("N").Substring(0, 12); }

        public static string NewQueue(string name = null) { return Sqs().CreateQueue(name ?? Name("q")).QueueUrl; }

        public static string NewTopic(string name = null) { return Sns().CreateTopic(name ?? Name("t")).TopicArn; }

        public static string NewBucket(string name = null)
        {
            name = name ?? Name("b");
            // The bucket is created in the EU West 1 location, the same region the S3 client uses.
            S3().PutBucket(new Amazon.S3.Model.PutBucketRequest { BucketName = name, BucketRegion = S3Region.EUW1 });
            return name;
        }

        public static string NewTable(string name = null)
        {
            name = name ?? Name("t");
            // The table is keyed only by a string hash attribute named "id", with 5 read and 5
            // write capacity units.
            DynamoDB().CreateTable(new CreateTableRequest
            {
                TableName = name,
                KeySchema = new List<KeySchemaElement> { new KeySchemaElement("id", KeyType.HASH) },
                AttributeDefinitions = new List<AttributeDefinition> { new AttributeDefinition("id", ScalarAttributeType.S) },
                ProvisionedThroughput = new ProvisionedThroughput(5, 5)
            });
            return name;
        }
    }
}
