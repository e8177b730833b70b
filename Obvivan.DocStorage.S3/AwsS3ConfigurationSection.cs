/*
 * Exposes five required string attributes of an S3 configuration section and caches whole sections
 * by name. Each getter runs the stored attribute through Expansive.Expand before returning it,
 * while each setter stores the value as given. Settings(name) loads a section through
 * ConfigurationManager and keeps one instance per section name for the rest of the process.
 */
using System.Collections.Concurrent;
using System.Configuration;

namespace Obvivan.DocStorage.S3
{
    public class AwsS3ConfigurationSection : ConfigurationSection
    {
        [ConfigurationProperty("AwsAccessKey", IsRequired = true)]
        public string AwsAccessKey
        {
            get { return Expansive.Expand(this["AwsAccessKey"] as string); }
            set { this["AwsAccessKey"] = value; }
        }

        [ConfigurationProperty("AwsSecretKey", IsRequired = true)]
        public string AwsSecretKey
        {
            get { return Expansive.Expand(this["AwsSecretKey"] as string); }
            set { this["AwsSecretKey"] = value; }
        }

        [ConfigurationProperty("AwsRegion", IsRequired = true)]
        public string AwsRegion
        {
            get { return Expansive.Expand(this["AwsRegion"] as string); }
            set { this["AwsRegion"] = value; }
        }

        [ConfigurationProperty("S3ServiceUrl", IsRequired = true)]
        public string S3ServiceUrl
        {
            get { return Expansive.Expand(this["S3ServiceUrl"] as string); }
            set { this["S3ServiceUrl"] = value; }
        }

        [ConfigurationProperty("Bucket", IsRequired = true)]
        public string Bucket
        {
            get { return Expansive.Expand(this["Bucket"] as string); }
            set { this["Bucket"] = value; }
        }

        /// <summary>
        /// Shared by all threads and all section names, and keyed by the exact name passed to
        /// Settings.
        /// </summary>
        private static readonly ConcurrentDictionary<string, AwsS3ConfigurationSection> Sections = new ConcurrentDictionary<string, AwsS3ConfigurationSection>();

        public static AwsS3ConfigurationSection Settings(string sectionName)
        {
            // The GetSection argument is evaluated before GetOrAdd runs, so the configuration is
            // read on every call, but the instance stored first under a name is the one returned.
            // A section of another type becomes null through the as-cast.
            return Sections.GetOrAdd(sectionName, ConfigurationManager.GetSection(sectionName) as AwsS3ConfigurationSection);
        }
    }
}
