using System.Collections.Specialized;
using System.Configuration;

namespace IXVEVO.SSF.Common
{
    /// <summary>
    /// The service's own App.config settings, read from this assembly's .config file so that they
    /// hold also when the controllers run inside another process.
    /// </summary>
    public static class SsfConfigurationManager
    {
        public static NameValueCollection AppSettings { get; } = Load();

        private static NameValueCollection Load()
        {
            var settings = new NameValueCollection();
            var file = ConfigurationManager.OpenExeConfiguration(typeof(SsfConfigurationManager).Assembly.Location);
            foreach (KeyValueConfigurationElement setting in file.AppSettings.Settings)
            {
                settings[setting.Key] = setting.Value;
            }
            return settings;
        }
    }
}
