// Stand-in for the Expansive string-expansion library (not served here): only Expand, over appSettings.
using System.Configuration;
using System.Text.RegularExpressions;

public static class Expansive
{
    /// <summary>
    /// Replaces each {name} with the appSetting of that name; any other text stays as it is.
    /// </summary>
    public static string Expand(string source)
    {
        if (source == null)
        {
            return null;
        }

        return Regex.Replace(source, @"\{(\w+)\}", m => ConfigurationManager.AppSettings[m.Groups[1].Value] ?? m.Value);
    }
}
