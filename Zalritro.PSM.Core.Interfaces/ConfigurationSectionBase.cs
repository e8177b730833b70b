/*
 * Reads a typed configuration section and single appSettings values from the application
 * configuration. A missing section, or a missing key marked as required, becomes an exception.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Reflection;

namespace Zalritro.PSM.Core.Interfaces
{
    public class ConfigurationSectionBase<T> : ConfigurationSection
        where T : class
    {
        public static T Settings(string sectionName)
        {
            // A missing section and a section of another type both give null through the as cast,
            // so one error covers both cases.
            var result = ConfigurationManager.GetSection(sectionName) as T;

            if (result == null)
                throw new Exception(string.Format("Section {0} could not be loaded - section maybe missing or section type is not {1}", sectionName, MethodInfo.GetCurrentMethod().DeclaringType));

            return result;
        }


        public static string LoadSafeConfigKey(string key, bool isRequired = false)
        {

            // A missing optional key yields an empty string, so callers can't tell it apart from a
            // key whose value is empty.
            if (ConfigurationManager.AppSettings.AllKeys.Contains(key))
                return ConfigurationManager.AppSettings[key];
            else if (isRequired)
                throw new ConfigurationErrorsException(string.Format("Key '{0}' is not exists", key),
                    new Exception(string.Format("LoadSafeConfigKey try to load key '{0}", key)));
            else
                return string.Empty;
        }
    }
}
