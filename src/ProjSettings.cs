/*
 * Reads the application settings of the program that calls this library, from the appSettings
 * section of its config file.
 */
using System.Configuration;

namespace BaseClass
{
    public static class ProjSettings
    {
        /// <summary>
        /// Returns the value held for sKey under appSettings, or sDefault where the key is absent.
        /// </summary>
        public static string GetAppSetting(string sKey, string sDefault)
        {
            return ConfigurationManager.AppSettings[sKey] ?? sDefault;
        }
    }
}
