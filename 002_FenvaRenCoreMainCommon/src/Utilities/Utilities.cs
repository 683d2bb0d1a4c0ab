using FenvaRen.Core.MainCommon.API;
using FenvaRen.Core.MainCommon.Utilities;
using System.Configuration;

namespace FenvaRen.Core.MainCommon.Utilities
{
    /// <summary>
    /// This class has a functionality to return settings (keys) used in the global application configuration.
    /// Desktop app (ePubReader.exe) uses App.Config, web application uses Web.Config
    /// </summary>
    internal static class Utilities
    {

        /// <summary>
        /// Returns field unchanged when it holds non-whitespace text; otherwise it reads the key
        /// from appSettings. The result is not stored anywhere, so the caller must keep it to avoid
        /// reading the configuration again.
        /// </summary>
        public static string GetAppSettingsKeyProperty(string field, string key)
        {
            if (string.IsNullOrWhiteSpace(field))
            { 
                field = System.Configuration.ConfigurationManager.AppSettings.Get(key); 
            }
            return field;
        }


    }
}
