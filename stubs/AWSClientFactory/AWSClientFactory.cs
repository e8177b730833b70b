// Stand-in for Amazon.AWSClientFactory, which AWSSDK 3 no longer has: it builds the client directly.
using Amazon.S3;

namespace Amazon
{
    public static class AWSClientFactory
    {
        public static IAmazonS3 CreateAmazonS3Client(string awsAccessKeyId, string awsSecretAccessKey, AmazonS3Config config)
        {
            return new AmazonS3Client(awsAccessKeyId, awsSecretAccessKey, config);
        }
    }
}
