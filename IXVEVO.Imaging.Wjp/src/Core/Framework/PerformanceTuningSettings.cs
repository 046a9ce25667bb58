using System;
using System.Collections.Generic;
using System.IO;

using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;

namespace IXVEVO.Imaging.Wjp.Core.Framework
{
    /// <summary>
    /// Process-wide singleton. Lookups write missing keys back with their defaults, so the
    /// configuration store fills up as components ask for values.
    /// </summary>
    public class PerformanceTuningSettings
    {
        private static object _creationObject = new object();
        private static PerformanceTuningSettings _instance = null;

        private ITracer tracer;

        private ConfigurationHelper configHelper;

        private const int MAX_VALUE = 1024;

        public static PerformanceTuningSettings Instance
        {
            get
            {
                // The lock is taken on every access, not only the first, so concurrent first calls
                // still create a single instance.
                lock (_creationObject)
                {
                    if (_instance == null)
                        _instance = new PerformanceTuningSettings();
                    return _instance;
                }
            }
        }

        private PerformanceTuningSettings()
        {
            tracer = InstrumentationFactory.CreateTracer(this.GetType());
            configHelper = ConfigurationHelper.Instance;
            // Defaults are seeded only when the store has no entries and the marker file exists.
            // Otherwise components get the defaults passed to the getters.
            if (!configHelper.HasEntries)
            {
                if (File.Exists(@"C:\creatperf.file"))
                {
                    //The fileexists in oder to configure the agent locally. Checking the number 
                    //of cores and setup settings.

                    Dictionary<string, string> defaults = new TwoCoreDefaultSettings();
                    // More than 7 processors selects the eight-core table and 4 to 7 selects the
                    // four-core table. Fewer than 4, including 1, keeps the two-core table. For
                    // example, a 6-processor machine gets the four-core values.
                    int coreNum = System.Environment.ProcessorCount;
                    if (coreNum > 7)
                        defaults = new EightCoreDefaultSettings();
                    if (coreNum < 8 && coreNum > 3)
                        defaults = new FourCoreDefaultSettings();
                    // Keys are written in the "Component.Item" form that GetConfigItem builds, so
                    // later lookups find them.
                    foreach (string key in defaults.Keys)
                    {
                        this.SetConfigItem(key, defaults[key]);
                    }
                }
            }
        }

        /// <summary>
        /// A component calls this method to get a config item. For example, if config file has

        ///   <Component1.DataTimeInterveal>10</Component1.DataTimeInterveal>
        /// 
        /// A component can call 

        ///  PerformanceTunningSettings.Instance.GetConfigItem("Component1", "DataTimeInterveal", "1800")

        /// Return a string value of the item set. If the item is not is the configuration system, 
        /// the itemDefault will be returned, and configuration system will set the default value to be 
        /// itemDefault. 
        /// </summary>
        /// <param name="componentName">The component name that asks for the data item (configuration Key)</param> 
        /// <param name="itemName">The value of the key asked</param>
        /// <param name="itemDefault">The default string to be returned</param>
        /// <returns></returns>
        public string GetConfigItem(string componentName, string itemName, string itemDefault)
        {
            string itemValue = itemDefault;
            bool inTheConfig = false;

            // For example, ("DiscoveryManager", "NumResolverThreads") becomes
            // "DiscoveryManager.NumResolverThreads", matching a seeded table key.
            string keyNamePath = componentName + "." + itemName;
            try
            {
                ConfigurationItemString item
                    = configHelper.GetConfigurationItem(keyNamePath, null) as ConfigurationItemString;
                if (item != null)
                {
                    inTheConfig = true;
                    itemValue = item.StringValue;
                }
            }
            catch (Exception)
            {
                // Fault tolerant: any exception goes here when requesting the config 
                // file, lets assume the config file is empty, fall back to default thread counts
                itemValue = itemDefault;
            }

            // Also reached after a read exception. In that case the default is written to the
            // store as well.
            if (!inTheConfig)
            {
                SetConfigItem(keyNamePath, itemValue);
            }

            tracer.Debug("GetConfigItem() - Returning value \"{0}\" for {1}" +
                        " (default value was \"{2}\")",
                        itemValue, keyNamePath, itemDefault);

            return itemValue;
        }

        private void SetConfigItem(string itemName, string itemValue)
        {
            try
            {
                // Write failures are logged as warnings and swallowed. The getters still return
                // their values when the store cannot be written.
                ConfigurationItemString newconfigitem = new ConfigurationItemString(itemName, null);
                newconfigitem.StringValue = itemValue;
                configHelper.SetConfigurationItem(newconfigitem);
            }
            catch (Exception ex)
            {
                // This overload takes itemName as {0} and ex as the logged exception.
                tracer.Warning("SetConfigItem - Exception trying to set {0} in config file", itemName, ex);
            }
        }

        /// <summary>
        /// A component calls this method to get an int config item.
        /// Default can also be int.MinValue or int.MaxValue and the range will still be verified
        /// </summary>
        public int GetIntConfigItem(string componentName, string itemName, int defaultVal)
        {
            int val = defaultVal;
            // A value that is not an integer falls back to defaultVal, which is then clamped like
            // any other value.
            if (!Int32.TryParse(this.GetConfigItem(componentName, itemName, defaultVal.ToString()), out val))
            {
                val = defaultVal;
            }

            // Verify the value is within range, ie. not less than 1, and not more than MAX_VALUE
            if (val < 1)
            {
                val = 1;
            }
            else if (val > MAX_VALUE)
            {
                val = MAX_VALUE;
            }

            // The result is always between 1 and MAX_VALUE. For example, 0 becomes 1, 5000 becomes
            // 1024, and a default of int.MinValue returns 1.
            return val;
        }

        /// <summary>
        /// A component calls this method to get an bool config item.
        /// </summary>
        public bool GetBoolConfigItem(string componentName, string itemName, bool defaultVal)
        {
            bool val = defaultVal;
            // Defaults are stored as "True" or "False". Parsing ignores case, and anything else
            // gives defaultVal.
            if (!bool.TryParse(this.GetConfigItem(componentName, itemName, defaultVal.ToString()), out val))
            {
                val = defaultVal;
            }
            return val;
        }

        /// <summary>
        /// Config Table Prepared for Two Core Machines
        /// </summary>
        class TwoCoreDefaultSettings : Dictionary<string, string>
        {
            internal TwoCoreDefaultSettings()
            {
                Add("DevicePollingReceiver.NumManualPollerThreads", "25");
                Add("NotificationManager.NumNotificationThreads", "50");
                Add("DavEmailNotifierComponent.Threads", "50");
                Add("DavSnmpTrapGenerator.Threads", "50");
                Add("DavAlertL2FComponent.Threads", "25");
                Add("DiscoveryMethodIpRange.PingThreadCount", "100");
                Add("DiscoveryManager.NumResolverThreads", "25");
                Add("MoabDevice.MoabThreadPoolSize", "50");
                Add("MoabDevice.MaxConcurrentThreadsInResolution", "25");
                Add("AlertSubscriptionTask.ConcurrentSubscriptions", "15");
            }
        }

        /// <summary>
        /// Config Table Prepared for Four Core Machines
        /// </summary>
        class FourCoreDefaultSettings : Dictionary<string, string>
        {
            internal FourCoreDefaultSettings()
            {
                Add("DevicePollingReceiver.NumManualPollerThreads", "100");
                Add("NotificationManager.NumNotificationThreads", "200");
                Add("DavEmailNotifierComponent.Threads", "100");
                Add("DavSnmpTrapGenerator.Threads", "100");
                Add("DavAlertL2FComponent.Threads", "50");
                Add("DiscoveryMethodIpRange.PingThreadCount", "200");
                Add("DiscoveryManager.NumResolverThreads", "75");
                Add("MoabDevice.MoabThreadPoolSize", "150");
                Add("MoabDevice.MaxConcurrentThreadsInResolution", "50");
                Add("AlertSubscriptionTask.ConcurrentSubscriptions", "25");
            }
        }

        /// <summary>
        /// Differs from the four-core table only in AlertSubscriptionTask.ConcurrentSubscriptions,
        /// which is 50 here against 25.
        /// </summary>
        class EightCoreDefaultSettings : Dictionary<string, string>
        {

            internal EightCoreDefaultSettings()
            {
                Add("DevicePollingReceiver.NumManualPollerThreads", "100");
                Add("NotificationManager.NumNotificationThreads", "200");
                Add("DavEmailNotifierComponent.Threads", "100");
                Add("DavSnmpTrapGenerator.Threads", "100");
                Add("DavAlertL2FComponent.Threads", "50");
                Add("DiscoveryMethodIpRange.PingThreadCount", "200");
                Add("DiscoveryManager.NumResolverThreads", "75");
                Add("MoabDevice.MoabThreadPoolSize", "150");
                Add("MoabDevice.MaxConcurrentThreadsInResolution", "50");
                Add("AlertSubscriptionTask.ConcurrentSubscriptions", "50");
            }
        }


    }
}
