/*
 * Checks three configuration helpers: ConfigurationSectionBase.Settings, which reads typed
 * sections; LoadSafeConfigKey, which reads app settings keys; and ChannelEndPoint, which builds an
 * address from a base pattern and parameters.
 */
using System;
using System.Configuration;
using Microsoft.Practices.Unity.Configuration;
using Xunit;
using Zalritro.PSM.Core.Interfaces;
using Zalritro.RPM.Client.Factory;

namespace ReadinessTool.Tests
{
    public class ConfigurationTests
    {
        [Fact]
        public void SettingsReadsASectionOfItsTypeAndThrowsForAMissingOrOtherOne()
        {
            Assert.NotNull(ConfigurationSectionBase<UnityConfigurationSection>.Settings("configurationTestsSection"));
            // configurationTestsSection is a Unity section, so asking for it as
            // ClientContainerConfigSection fails with a message that names the section. A missing
            // section also throws.
            var wrongType = Assert.Throws<Exception>(() => ConfigurationSectionBase<ClientContainerConfigSection>.Settings("configurationTestsSection"));
            Assert.StartsWith("Section configurationTestsSection could not be loaded", wrongType.Message);
            Assert.Throws<Exception>(() => ConfigurationSectionBase<UnityConfigurationSection>.Settings("configurationTestsMissing"));
        }

        [Fact]
        public void LoadSafeConfigKeyReadsAKeyAndTellsAMissingOptionalFromAMissingRequiredOne()
        {
            Assert.Equal("present", ConfigurationSectionBase<object>.LoadSafeConfigKey("configurationTestsKey", true));
            // An absent key that is not required gives an empty string. With required set to true,
            // the same key throws ConfigurationErrorsException.
            Assert.Equal("", ConfigurationSectionBase<object>.LoadSafeConfigKey("configurationTestsMissing"));
            Assert.Throws<ConfigurationErrorsException>(() => ConfigurationSectionBase<object>.LoadSafeConfigKey("configurationTestsMissing", true));
            // The key's case counts, unlike in the AppSettings indexer.
            Assert.Equal("", ConfigurationSectionBase<object>.LoadSafeConfigKey("CONFIGURATIONTESTSKEY"));
        }

        [Fact]
        public void ChannelAddressIsTheBaseAddressPatternFilledWithTheParameters()
        {
            var endPoint = new ChannelEndPoint();
            // Setting the address before any base address has been set throws
            // ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => endPoint.SetChannelAddress("IL"));
            endPoint.SetChannelBaseAddress("replies/{0}/{1}");
            // The placeholders take the parameters in order, so "replies/{0}/{1}" with "IL" and 7
            // gives "replies/IL/7".
            endPoint.SetChannelAddress("IL", 7);
            Assert.Equal("replies/IL/7", endPoint.Address);
            endPoint.SetChannelBaseAddress("replies/");
            // With no parameters, the base address is used exactly as it stands.
            endPoint.SetChannelAddress();
            Assert.Equal("replies/", endPoint.Address);
        }
    }
}
