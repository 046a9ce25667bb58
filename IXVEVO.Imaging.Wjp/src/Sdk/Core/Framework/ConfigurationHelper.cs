using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;

namespace IXVEVO.Imaging.Wjp.Sdk.Core.Framework
{
    /// <summary>
    /// This class serves to hold the singleton instance to the
    /// ConfigurationHelper class.
    /// </summary>
    public class ConfigurationHelper : MarshalByRefObject, IConfigurable
    {
        /// <summary>
        /// Appended to the base name, giving "DiscoverySettings.config.xml".
        /// </summary>
        private const string DEFAULT_EXTENSION = ".config.xml";

        #region Static Members

        /// <summary>
        /// Ensure that initialization occurs in a deferred manner so that we initialize when a
        /// method is called and not when the static is invoked which can cause problems (such 
        /// as with the manipulation of TraceListeners)
        /// </summary>
        private static object _syncRoot = new object();

        /// <summary>
        /// The tracer is created when the type is first used, unlike the settings load, which waits
        /// for Instance.
        /// </summary>
        private static ITracer _tracer = InstrumentationFactory.CreateTracer(typeof(ConfigurationHelper));

        // This static object is the same syncroot used by the static DLL initializer. If we
        // get confused in the static constructor by a misordering of Assembly hops, the two
        // will deadlock. If we use this object, the "race" will be serialized.
        private static object _creationObject = new object();

        #endregion

        #region Instance Members

        /// <summary>
        /// Guards only the reset in UpdateConfigurationItems; Load itself locks _syncRoot, so the
        /// two do not exclude each other.
        /// </summary>
        private static object _lockObject = new object();

        private static ConfigurationHelper _instance = null;

        public static ConfigurationHelper Instance
        {
            get
            {
                // Every read of Instance takes this lock; the one helper is built once and reused.
                lock (_creationObject)
                {
                    if (_instance == null)
                    {
                        // Loading runs inside the constructor, so the first caller pays for the
                        // file read while holding _creationObject.
                        _instance = new ConfigurationHelper();
                    }
                    return _instance;
                }
            }
        }

        /// <summary>
        /// Set to true after a load attempt that did not fail to parse the file; a broken file is
        /// read again on the next call.
        /// </summary>
        private bool _isLoaded;

        /// <summary>
        /// Keyed by ConfigurationItem.Key: the name, or "name::user" for per-user items.
        /// </summary>
        private Hashtable _propertiesTable = new Hashtable();

        #endregion

        #region ctor

        /// <summary>
        /// This is the constructor for this class.  This constructor will attempt to load a 
        /// configuration object as well as set the default values for the configurable properties.
        /// </summary>
        private ConfigurationHelper()
        {
            //NOTE: DO NOT INITIALIZE STATIC MEMBERS AS A NORMAL PRACTICE IN A STATIC METHOD (INCLUDING THE STATIC CONSTRUCTOR)
            //IF THIS INITIALIZATION IS DONE IN THE STATIC CONSTRUCTOR, IT WILL BE AVAILABLE AT THE TIME THE DLL IS LOADED OR WHEN THE FIRST
            //STATIC IS INVOKED, WHICH IS DEFFERED TO THE IMPLICIT STATIC CLASS CONSTRUCTOR.  SINCE THESE ASSEMBLIES HOST THE TRACE LIBRARY
            //(WHICH MODIFES THE TRACE LISTENER DIRECTLY), ANY CALLS MADE TO MICROSOFT.WIN32.REGISTRY WOULD NOT BE ABLE TO BE ASSEMBLED.
            //THIS IS BECAUSE THE CALL TO MICROSOFT.WIN32.REGISTRY WOUD MODIFY THE TRACE LISTENER AUTOMATICALLY
            //THIS WOULD RESULT IN THE ERROR:
            //    'Error while reading configuration file', TraceListener EventLogLogger(after Source) has already been added
            // BY DEFERRING THE STATIC INITIALIZATION TO THIS METHOD, THESE ISSUES ARE AVOIDED.
            // Initialize statics
            _baseFilename = _pathToConfigurationXmlFile + DEFAULT_EXTENSION;
            // Reset so Load works out the full path on first use.
            _filename = null;

            // Attempt to load the real values from the configuration entry
            Load();

        }//End Construct

        public bool HasEntries
        {
            get
            {
                // Checked outside the lock as a quick path; Load checks again under _syncRoot.
                if (!_isLoaded)
                    Load();

                return (_propertiesTable.Count > 0);
            }
        }

        #endregion

        #region Load Methods

        /// <summary>
        /// This method loads the setting for the internal storage class.  The Configuration File is expected
        /// to be in the Windows profile local directory: Application Data/DeviceDiscovery/
        /// </summary>
        /// <remarks>
        /// Here is the expected XML format for the file:
        /// <configuration>
        ///    <property name="other">
        ///     <value user="ad/someuser">string</value>
        ///     <value>string</value>
        ///     <value>string</value>
        ///    </property>
        /// </configuration>
        /// </remarks>
        private bool Load()
        {
            // Use a syncroot to serialize the initialization
            lock (_syncRoot)
            {
                // Check to see if we've already been loaded and don't reload
                if (_isLoaded)
                    return true;

                // Any failure below is logged and leaves the table with whatever was read before
                // the error.
                try
                {
                    bool merlinLoaded = false;
                    // Builds the full path in the per-user data folder and creates its parent
                    // folder if needed.
                    _filename = DirectoryFinder.GetDynamicConfigDirectory(_baseFilename);

                    // Order matters: an older-location file is moved in first, and the install
                    // default is copied only when there is none.
                    if (!File.Exists(_filename))
                    {
                        if (!MoveMerlinFile())
                        {
                            if (CopyDefaultFile() == false)
                            {
                                // With no file anywhere, the helper counts as loaded with an empty
                                // table and nothing is written.
                                _isLoaded = true;
                                return true;
                            }
                        }
                        else
                        {
                            // Marks the file as moved from the older location, so it is rewritten
                            // in the current format after loading.
                            merlinLoaded = true;
                        }
                    }

                    XmlDocument doc = new XmlDocument();
                    // Clearing the resolver stops the parser fetching external DTDs or entities
                    // named in the file.
                    doc.XmlResolver = null;
                    doc.Load(_filename);

                    _tracer.Debug("Load() - ConfigurationHelper loaded {0}", _filename);

                    // GetElementsByTagName searches all descendants, so nested "property" elements
                    // are read too.
                    foreach (XmlElement element in doc.DocumentElement.GetElementsByTagName("property"))
                    {
                        XmlNodeList typeNodeList = element.GetElementsByTagName("type");

                        // A property with no type, or more than one, is thrown to the outer catch,
                        // which discards every property after it.
                        if (typeNodeList.Count != 1)
                        {
                            _tracer.Warning("Load() - Invalid syntax in Global config file '{0}'; expected one <type> element - found {1} for {2}", _filename, typeNodeList.Count, element.Name);
                            throw new ConfigurationException(string.Format("Load() - Invalid syntax in Global config file '{0}'; expected one <type> element - found {1} for {2}", _filename, typeNodeList.Count, element.Name));
                        }

                        foreach (XmlElement typeElement in typeNodeList)
                        {
                            Type t = null;
                            // Files from the older location try the short-name match first, since
                            // their type names may not load as given.
                            if (merlinLoaded)
                            {
                                t = FindMerlinType(typeElement.InnerText);
                                if (t == null)
                                {
                                    t = FindTypeInLoadedAssemblies(typeElement.InnerText);
                                }
                            }
                            else
                            {
                                t = FindTypeInLoadedAssemblies(typeElement.InnerText);
                                if (t == null)
                                {
                                    // A name that only matches by suffix marks the file as
                                    // old-format, so it is rewritten once loading ends.
                                    t = FindMerlinType(typeElement.InnerText);
                                    if (t != null)
                                    {
                                        merlinLoaded = true;
                                    }
                                }
                            }

                            if (t != null)
                            {
                                // One bad item is logged and skipped; the rest of the file still
                                // loads.
                                try
                                {
                                    ConfigurationItem item = (ConfigurationItem)Activator.CreateInstance(t);
                                    item.FromPropertyXmlElement(element);
                                    // If the property already exists in the table, we need to replace it with the item in the most
                                    // recent file we've processed.  This allows us to define a whole hierarchy of configuration files and
                                    // read in the overrides such that the most specific settings win.
                                    if (_propertiesTable.ContainsKey(item.Key))
                                    {
                                        // A later property with the same key replaces the earlier
                                        // one, so the last entry in the file wins.
                                        _propertiesTable.Remove(item.Key);
                                        _propertiesTable.Add(item.Key, item);
                                    }
                                    else
                                        _propertiesTable.Add(item.Key, item);
                                }
                                catch (Exception ie)
                                {
                                    _tracer.Warning("Load() - Unable to parse Configuration Item of type: {0} Text: {1}", t.FullName, typeElement, ie);
                                }
                            }
                            else
                                _tracer.Warning("Load() - Unable to find ConfigurationItem of type: {0}", typeElement.InnerText);
                        }

                    }

                    _isLoaded = true;
                    // Rewrites the moved file so stored type names use the current full names.
                    if (merlinLoaded)
                    {
                        Flush();
                    }
                }
                catch (FileNotFoundException)
                {
                    //This is a normal condition and should not be expected often
                    _isLoaded = true;
                }
                catch (Exception e)
                {
                    // A parse error keeps the items read so far but leaves the helper unloaded, so
                    // the file is read again on the next call and no save rewrites it from the
                    // partial table.
                    _tracer.Warning("Load() - Error parsing configuration file - ignoring rest of file", e);
                    _isLoaded = false;
                }
            }

            return true;
        }//End Method Load


        private bool CopyDefaultFile()
        {
            // The default file comes from the install config folder under the application ID.
            string defaultFile = DirectoryFinder.GetStaticAppConfigDirectory(_baseFilename);

            if (!File.Exists(defaultFile))
            {
                return false;
            }

            try
            {
                // Copy fails if the target already exists; any failure counts as no default.
                File.Copy(defaultFile, _filename);
            }
            catch
            {
                return false;
            }

            return true;
        }

        private bool MoveMerlinFile()
        {
            // The older location is the "config" folder beside the per-user data folder.
            string merlinFile = DirectoryFinder.GetDynamicConfigDirectoryMerlin(_baseFilename);

            if (!File.Exists(merlinFile))
            {
                return false;
            }

            try
            {
                // The file is moved, not copied, so the migration runs only once.
                File.Move(merlinFile, _filename);
            }
            catch
            {
                return false;
            }

            return true;
        }

        private Type FindMerlinType(string typeName)
        {
            Type output = typeof(ConfigurationItemString);
            // Matched on the end of the name, ignoring case, so any namespace prefix in front is
            // accepted.
            if (typeName.ToLower().EndsWith(output.Name.ToLower()))
            {
                return output;
            }
            else
            {
                Type element = typeof(ConfigurationItemElement);
                if (typeName.ToLower().EndsWith(element.Name.ToLower()))
                {
                    return element;
                }
            }

            return null;
        }

        /// <summary>
        /// This method attempts to load a type out of any appdomain assembly.
        /// </summary>
        /// <remarks>
        /// This method will iterate over all the assemblies loaded by the domain (and their dependants) until
        /// it locates one that contains the type, at which point it returns.
        /// </remarks>
        /// <param name="typeName">The name of the type to locate</param>
        /// <returns>The first type found matching the type name or null if the type cannoet be found.</returns>
        private Type FindTypeInLoadedAssemblies(string typeName)
        {
            // Only assemblies already loaded are searched; an item type in an unloaded assembly is
            // not found.
            Type t = null;

            //Iterate through every assembly in the appdomain (loaded)
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                //Try to load the type from the assembly
                t = asm.GetType(typeName);
                // The first assembly holding the name wins.
                if (t != null)
                {
                    //Stop looking, as we found a type here
                    break;
                }
            }

            return t;
        }

        #endregion

        #region Write Methods

        /// <summary>
        /// Rewrites the whole file from the table, so anything in the file the table does not hold
        /// is lost.
        /// </summary>
        private void Flush()
        {
            //Create a brand new, unique document
            XmlDocument doc = new XmlDocument();
            //Create the configuration element with the namespace available
            XmlElement configurationElement = doc.CreateElement(NS_PRE, "configuration", NS_URI);

            // Hashtable order is not defined, so properties may be written in a different order
            // from the file.
            foreach (object item in _propertiesTable.Values)
            {
                XmlElement configItemElement = ((ConfigurationItem)item).ToPropertyXmlElement(doc);
                configurationElement.AppendChild(configItemElement);
            }

            doc.AppendChild(configurationElement);
            // UTF-8 with a byte order mark; it throws on characters it cannot encode.
            using (XmlTextWriter writer = new XmlTextWriter(_filename, new UTF8Encoding(true, true)))
            {
                writer.Formatting = Formatting.Indented;
                writer.Indentation = 4;
                doc.WriteTo(writer);
            }
        }

        #endregion

        #region Public Instance Interface

        /// <summary>
        /// Access to the raw configuration Configuration of configuration items.
        /// </summary>
        public Hashtable GetConfiguration()
        {
            // Checked outside the lock; Load repeats the check under _syncRoot.
            if (!_isLoaded)
                Load();

            lock (_syncRoot)
            {
                // A shallow copy: the table is new but the items are shared with the helper.
                return (Hashtable)_propertiesTable.Clone();
            }
        }//End method GetConfiguration

        /// <summary>
        /// Get a specific configuration item out of the configuration.
        /// </summary>
        /// <param name="name">The name of the configuration item.</param>
        /// <returns>A specific ConfigurationItem from the hashtable, or null, if it doesn't exist.</returns>
        public ConfigurationItem GetConfigurationItem(string name)
        {
            return GetConfigurationItem(name, null);
        }//End method GetConfigurationItem


        /// <summary>
        /// Get a specific configuration item, optionally for a particular user, out of the configuration.
        /// </summary>
        /// <param name="name">the name of the configuration item</param>
        /// <param name="userId">the id of the user if the item is for a particular user</param>
        /// <returns>A specific ConfigurationItem from the hashtable, or null, if it doesn't exist.</returns>
        public ConfigurationItem GetConfigurationItem(string name, string userId)
        {

            if (!_isLoaded)
                Load();

            lock (_syncRoot)
            {
                // A null userId gives the plain name, so per-user and global items never share a
                // key.
                string key = ConfigurationItem.CreateKey(name, userId);
                return (ConfigurationItem)_propertiesTable[key];
            }

        }

        /// <summary>
        /// Set a configuration item so that is available externally.
        /// </summary>
        /// <param name="item">A ConfigurationItem that will be added to the configuration.</param>
        public void SetConfigurationItem(ConfigurationItem item)
        {
            if (!_isLoaded)
                Load();

            // Reached when the file could not be parsed, so the partial table is not written over it.
            if (!_isLoaded)
            {
                _tracer.Warning("SetConfigurationItem() - Unable to set the ConfigurationItem '{0}' in {1} because one or more types from the xml file could not be loaded.", item.Name, _filename);
                throw new ConfigurationException("SetConfigurationItem() - Unable to set the ConfigurationItem '" + item.Name + "' in " + _filename + " because one or more types from the xml file could not be loaded.");
            }

            lock (_syncRoot)
            {
                // Replaces any item with the same name and user; others are kept.
                if (_propertiesTable.ContainsKey(item.Key))
                    _propertiesTable[item.Key] = item;
                else
                    _propertiesTable.Add(item.Key, item);

                // Each change is written to disk right away, while the lock is held.
                Flush();
            }

        }//End method SetConfigurationItem

        /// <summary>
        /// Removes a user specific configuration item.
        /// </summary>
        /// <param name="name">the name of the item to remove</param>
        /// <param name="userId">the user id of the item to remove</param>
        public void RemoveConfigurationItem(string name, string userId)
        {
            if (!_isLoaded)
                Load();

            if (!_isLoaded)
            {
                _tracer.Warning("RemoveConfigurationItem() - Unable to remove the ConfigurationItem '{0}' from {1} because one or more types from the xml file could not be loaded.", name, _filename);
                throw new ConfigurationException("RemoveConfigurationItem() - Unable to remove the ConfigurationItem '" + name + "' from " + _filename + " because one or more types from the xml file could not be loaded.");
            }

            lock (_syncRoot)
            {
                string key = ConfigurationItem.CreateKey(name, userId);
                // Removing a key that is not there still rewrites the file.
                if (_propertiesTable.ContainsKey(key))
                    _propertiesTable.Remove(key);

                Flush();
            }
        }

        /// <summary>
        /// Sets the internal flag that indicates that the device configuration is not loaded, which forces a new device configuration to be loaded on
        /// the next access to the configuration. This method should be used by the setup process in the case where new DEFAULT configuration setting
        /// from the device configuration file should be loaded.
        /// </summary>
        public void UpdateConfigurationItems()
        {
            lock (_lockObject)
            {
                //if there's no device configuration file to load from, we can't update the configuration
                if (!File.Exists(DirectoryFinder.GetDynamicConfigDirectory(_baseFilename)))
                {
                    return;
                }
                //otherwise allow the configuration to be refreshed
                _isLoaded = false;
            }

            //load the configuration file information
            Load();
        }

        #endregion

        #region IConfigurable Members


        #region Fields
        /// <summary>
        /// The name of the base XML configuration file without the extention for the device configuration.
        /// </summary>
        private const string _pathToConfigurationXmlFile = "DiscoverySettings";
        #endregion


        #region Properties

        private string _filename = null;

        private string _baseFilename;


        /// <summary>
        /// Confiuration entry for the time we will wait for a non-multicast WSD response before giving
        /// up on the device and not listing it.
        /// </summary>
        /// <element name="WSReceiveTimeout" type="System.Int32" />
        public int WSReceiveTimeout { get; set; }


        /// <summary>
        /// Confiuration entry for the time we'll wait for new SLP requests.
        /// </summary>
        /// <element name="SLPMuticastRefresh" type="System.Int32" />
        public int SLPMulticastTimeout { get; set; }


        /// <summary>
        /// Get the IP Broadcast Retry Count
        /// </summary>
        /// <remarks>
        /// This defines how many times we will attempt to broadcast in the IP protocol
        /// when discovery occurs on the network.
        /// </remarks>
        /// <element name="IPBroadcastRetries" type="System.Int32" />
        public int IPBroadcastRetries { get; set; }


        /// <summary>
        /// The time, in milliseconds, that will pass between IP broadcasts when
        /// scanning for devices on the network.
        /// </summary>
        /// <element name="IPBroadcastTimeout" type="System.Int32" />
        public int IPBroadcastTimeout { get; set; }

        #endregion

        #endregion


        #region Constants

        /// <summary>
        /// The configuration namespace fo the configuration.xml file
        /// </summary>
        private const string NS_URI = "schemas.example/imaging/ipmc/config/2004/02/24";

        /// <summary>
        /// The configuration namespace prefix
        /// </summary>
        private const string NS_PRE = "ipmc";

        #endregion
    }
}
