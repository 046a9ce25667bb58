using System;
using System.IO;
using System.Collections.Generic;
using System.Configuration;

namespace IXVEVO.Imaging.Wjp.Sdk.Core.Framework
{
	/// <summary>
	/// Locates the install, configuration and application data directories.
	/// </summary>
	public static class DirectoryFinder
	{
		/// <summary> Directory paths </summary>
		private const string CONFIG_DIRECTORY_PATH = "config";
		private const string PLUGINS_DIRECTORY_PATH = "plugins";
        private const string TRACING_DIRECTORY_PATH = "tracing";
        private const string VIEWS_DIRECTORY_PATH = "views";

		/// <summary> Data directory name </summary>
		private const string DATA_DIRECTORY_NAME = @"IXVEVO\EAP";

        /// <summary> Name of the Discovery folder</summary>
        private const string DISCOVERY_FOLDER_NAME = @"Discovery";

		/// <summary> Gets the application data directory </summary>
        private static string appDataDirectory = null;
		private static object syncRoot = new object();

        /// <summary>
        /// Gets or sets the baseDirectory for wjcore.
        /// </summary>
        /// <value>The base directory.</value>
        public static string BaseDirectory
        {
            get
            {
                if (baseDirectory == null)
                    baseDirectory = GetAppBase();

                return baseDirectory;
            }

            // Made absolute when set; the getter falls back to the app base only while this is
            // null.
            set { baseDirectory = Path.GetFullPath(value); }
        }

        private static string baseDirectory = null;

		/// <summary>
		/// Gets the expected install directory base.  This is equivalent to CWD on a windows machine
		/// </summary>
		/// <returns>The base install directory.</returns>
		public static string GetInstallDirectory()
		{
			return GetInstallDirectory( null );
		}

		/// <summary>
		/// Get the WJA base application directory
		/// </summary>
		/// <param name="append">an additional directory to append to the path returned</param>
		/// <returns>The base install directory with an appended directory.</returns>
		public static string GetInstallDirectory( string append )
		{
			//Iterate up from application base to get the install directory
            
            DirectoryInfo directoryInfo = new DirectoryInfo(BaseDirectory).Parent;

			// A base at a drive root has no parent, so no install directory can be worked out.
			if(directoryInfo == null)
				throw new InvalidOperationException(string.Format("GetInstallDirectory() - Expected DirectoryFinder.GetAppBase to return a directory with a Parent directory.  Returned: {0}", BaseDirectory));
			
			string path = directoryInfo.FullName;
			
			if( ! string.IsNullOrEmpty( append ) )
			{
				// A rooted append replaces the path outright in Path.Combine.
				path = Path.GetFullPath(Path.Combine( path, append ));
			}
			return path;
		}

		/// <summary>
		/// Gets the path to the root bin directory.
		/// </summary>
		/// <returns>The path to the root bin directory.</returns>
		public static string GetBinDirectory()
		{
			return GetBinDirectory( null );
		}

		/// <summary>
		/// Get the directory of a directory where executables or libraries live
		/// </summary>
		/// <param name="append">The relative path to append to the bin directory.</param>
		/// <returns>A full path to the bin directory or directory in the bin.</returns>
		public static string GetBinDirectory( string append )
		{
			string dir = GetInstallDirectory( "bin");

			// An empty append still goes through Combine and gives the bin directory itself.
			if( append != null )
			{
				dir = Path.GetFullPath( Path.Combine( dir, append ) );
			}

			return dir;
		}

		/// <summary>
		/// Gets the dynamic (updated/application write) base directory
		/// </summary>
		/// <returns>the root dynamic directory</returns>
		public static string GetDynamicBaseDirectory()
		{
			return GetDynamicBaseDirectory( null );
		}

		/// <summary>
		/// Gets the dynamic base path for a base relative path, as determined by the environment.
		/// </summary>
		/// <param name="append">The relative path from the root to access.</param>
		/// <returns>A path for WJService to write to (%HPAppData%).</returns>
		public static string GetDynamicBaseDirectory( string append )
		{
			return GetApplicationDataDirectory( null, append );
		}

		/// <summary>
		/// Gets the static (install) base directory
		/// </summary>
		/// <returns>the root static directory</returns>
		public static string GetStaticBaseDirectory()
		{
			return GetStaticBaseDirectory( null );
		}

		/// <summary>
		/// Gets the dynamic base path for a base relative path, as determined by the environment.
		/// </summary>
		/// <param name="append">The relative path from the root to access.</param>
		/// <returns>A path for read-only access.</returns>
		public static string GetStaticBaseDirectory( string append )
		{
			return GetDirectory( null, append );
		}

		/// <summary>
		/// Gets the dynamic configuration directory
		/// </summary>
		/// <returns>A dynamic configuration directory.</returns>
		public static string GetDynamicConfigDirectory()
		{
			return GetDynamicConfigDirectory(null);
		}

		//IXVEVO-IQ-MERLIN
		///<summary>Gets the merlin dynamic configuration directory.</summary>
		///<returns>A merlin dynamic configuration directory.</returns>
		public static string GetDynamicConfigDirectoryMerlin()
		{
			return GetDynamicConfigDirectoryMerlin(null);
		}

		/// <summary>
		/// Gets the dynamic configuraiton directory for a particular file/chidl directory to be appended (relative)
		/// </summary>
		/// <param name="append">the relative path from the root dynamic config directory to access</param>
		/// <returns>a dynamic configuration directory relative path</returns>
		public static string GetDynamicConfigDirectory( string append )
		{
			// The empty subfolder is skipped, so the file sits straight in the per-user
			// DeviceDetection folder.
			return GetApplicationDataDirectory(string.Empty, append);
		}

		//IXVEVO-IQ-MERLIN
		/// <summary>
		/// Gets the merlin dynamic configuraiton directory for a particular file/chidl directory to be appended (relative)
		/// </summary>
		/// <param name="append">the relative path from the root dynamic config directory to access</param>
		/// <returns>a dynamic configuration directory relative path</returns>
		public static string GetDynamicConfigDirectoryMerlin( string append )
		{
			// Uses the cached Discovery data path, not the DeviceDetection path used by
			// GetDynamicConfigDirectory.
			string directory = GetApplicationDataDirectory();

			DirectoryInfo parent = Directory.GetParent(directory);
			if (parent == null)
				throw new InvalidOperationException(
					"GetDynamicConfigDirectoryMerlin() - DirectoryFinder.GetApplicationDataDirectory returned a path without a parent directoy.  Parent directory was expected");

			directory = parent.FullName;
			// Gives the "config" folder beside Discovery, which Load treats as the older settings
			// location.
			directory = Path.GetFullPath( Path.Combine( directory, CONFIG_DIRECTORY_PATH ) );


			if( append != null)
			{
				directory = Path.GetFullPath( Path.Combine( directory, append ) );
			}

			return directory;
		}

        /// <summary>
        /// Gets the tracing directory.
        /// </summary>
        /// <returns>The tracign directory.</returns>
        public static string GetTracingDirectory()
        {
            return GetApplicationDataDirectory(TRACING_DIRECTORY_PATH, null);
        }

		/// <summary>
		/// Gets the tracing directory for a file.
		/// </summary>
		/// <param name="append">A file with a preceding slash relative to the tracing directory (if you want)</param>
		/// <returns>A tracing Directory with an appended file.</returns>
		public static string GetTracingDirectory(  string append  )
		{
			return GetApplicationDataDirectory( TRACING_DIRECTORY_PATH, append );
		}

		/// <summary>
		/// Gets the static configuraiton directory
		/// </summary>
		/// <returns>A static configuration directory.</returns>
		public static string GetStaticConfigDirectory()
		{
			return GetStaticConfigDirectory(null);
		}

		/// <summary>
		/// Gets the static configuraiton directory with an append path relative to the root
		/// </summary>
		/// <param name="append">A relative path to append to the root static configuration path.</param>
		/// <returns>A static configuration directory with an appended path/file</returns>
		public static string GetStaticConfigDirectory( string append )
		{
			return GetDirectory( CONFIG_DIRECTORY_PATH, append );
		}

		/// <summary>
		/// Gets the static WJA configuration directory
		/// </summary>
		/// <returns>A static WJA configuration directory</returns>
		public static string GetStaticAppConfigDirectory()
		{
            // WjpApplication.AppID becomes a folder under the install config directory.
            return GetDirectory(CONFIG_DIRECTORY_PATH, WjpApplication.AppID);
		}

		/// <summary>
		/// Gets a file in the static configuration directory
		/// </summary>
		/// <param name="append">an append path relative to the root static configuration access</param>
		/// <returns>a static configuration access</returns>
		public static string GetStaticAppConfigDirectory( string append )
		{
			return Path.Combine( GetStaticAppConfigDirectory(), append );
		}

		/// <summary>
		/// Gets the root plugin directory
		/// </summary>
		/// <returns>The root plugin directory</returns>
		public static string GetDynamicPluginDirectory()
		{
			return GetDynamicPluginDirectory(null);
		}

		/// <summary>
		/// Gets a dynamic (WJA appdata) plugin direcory with an appended path
		/// </summary>
		/// <param name="append">The path to append to the root plugin directory.</param>
		/// <returns>the root plugin directory with an appended path.</returns>
		public static string GetDynamicPluginDirectory( string append )
		{
			return GetApplicationDataDirectory( PLUGINS_DIRECTORY_PATH, append );
		}

		/// <summary>
		/// Gets the static (install) plugin directory
		/// </summary>
		/// <returns>The static plugin directory.</returns>
		public static string GetStaticPluginDirectory()
		{
			return GetStaticPluginDirectory(null);
		}

		/// <summary>
		/// Gets a static (install) plugin directory with an appended path
		/// </summary>
		/// <param name="append">The path to append to the root static plugin directory.</param>
		/// <returns>the root static plugin directory with an appended path.</returns>
		public static string GetStaticPluginDirectory( string append )
		{
			return GetDirectory( PLUGINS_DIRECTORY_PATH, append );
		}

		/// <summary>
		/// Gets the root view directory.
		/// </summary>
		/// <returns>The root view directory</returns>
		public static string GetDynamicViewDirectory()
		{
			return GetDynamicViewDirectory(null);
		}

		/// <summary>
		/// Gets the directory for the views for a path.
		/// </summary>
		/// <param name="append">the path to append to the view direcotry</param>
		/// <returns>The view directory appended by the path</returns>
		public static string GetDynamicViewDirectory(  string append  )
		{
			return GetApplicationDataDirectory( VIEWS_DIRECTORY_PATH, append );
		}

		/// <summary>
		/// Gets the root common application directory.
		/// </summary>
		/// <returns>The root Common application directory</returns>
		public static string GetCommonApplicationDirectory()
		{
			return GetCommonApplicationDirectory( null );
		}

		/// <summary>
		/// Gets the root common application directory with a specific append (folder) 
		/// </summary>
		/// <param name="append">The additional folder to append (relative).</param>
		/// <returns></returns>
		public static string GetCommonApplicationDirectory(  string append )
		{
			// Creates the common data folder on every call if it is missing.
			string path = SetupWJACommonAppsDir();		

			//add the append
			if( !string.IsNullOrEmpty( append ) )
			{
				path = Path.GetFullPath(Path.Combine( path, append ));
				if (!Directory.Exists(path))
					EnsureDirectoryExists(path);
			}

			return path;
		}

		/// <summary>
		/// Sets up the common AppData directory for the WJA files.  Ensures that the
		/// directory exists and is present for use.
		/// </summary>
		/// <returns>The directory to the WJA Common app data.</returns>
		private static string SetupWJACommonAppsDir()
		{
			//Get the Common Application's Data directory
			string appDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
			appDirectory = Path.GetFullPath(Path.Combine( appDirectory, DATA_DIRECTORY_NAME ));

			if (!Directory.Exists(appDirectory))
				EnsureDirectoryExists(appDirectory);

			return appDirectory;
		}


		/// <summary>
		/// Gets the static (install) view directory
		/// </summary>
		/// <returns>The static view directory.</returns>
		public static string GetStaticViewDirectory()
		{
			return GetStaticViewDirectory(null);
		}

		/// <summary>
		/// Gets a static (install) plugin directory with an appended path
		/// </summary>
		/// <param name="append">The path to append to the root static view directory.</param>
		/// <returns>the root static view directory with an appended path.</returns>
		public static string GetStaticViewDirectory( string append )
		{
			return GetDirectory( VIEWS_DIRECTORY_PATH, append );
		}

		/// <summary>
		/// Finds files that match the following pattern and are under the specified directory
		/// </summary>
		/// <example>IXVEVO.Imaging.Wja.Agents.DeviceDiscovery.dll</example>
		/// <param name="dir">dir to search</param>
		/// <param name="fileNamePattern">search pattern (may contain wildcards)</param>
		/// <param name="inDir">all paths must have this folder in the path</param>
		/// <returns>Returns a List of fileNames</returns>
		public static List<string> FindFiles(string dir, string fileNamePattern, string inDir )
		{
			List<string> list = new List<string>();

			// inDir must appear as a whole folder between separators, ignoring case; null includes
			// every folder.
			if ((inDir == null )
				|| (dir.ToLower().IndexOf(Path.DirectorySeparatorChar + inDir.ToLower() + Path.DirectorySeparatorChar) != -1))
			{
				foreach (string fileName in Directory.GetFiles(dir, fileNamePattern))
					list.Add(fileName);
			}

			foreach (string subDir in Directory.GetDirectories(dir))
			{
				// A separator is added so a match on the last folder in the path can still be
				// found.
				foreach (string fileName in FindFiles(subDir + Path.DirectorySeparatorChar, fileNamePattern, inDir ))
					list.Add(fileName);
			}
			return list;
		}

		/// <summary>
		/// DRY by creating a common directory method
		/// </summary>
		/// <param name="directory">the base directory</param>
		/// <param name="append">the item to append</param>
		/// <returns>the new directory path</returns>
		private static string GetDirectory( string directory, string append )
		{
			// Every static path is under the parent of the base directory.
			string dir = GetInstallDirectory();

			if( !string.IsNullOrEmpty( directory ) )
			{
				dir = Path.GetFullPath( Path.Combine( dir, directory ) );
			}
			if( !string.IsNullOrEmpty( append ) )
			{
				dir = Path.GetFullPath( Path.Combine( dir, append ) );
			}

			return dir;
		}

		/// <summary>
		/// Gets the root Application Data directory.
		/// If this is not null, this will give you back an updated path to the root file (NPI).
		/// </summary>
		/// <returns>The full path up to and including the Discovery folder</returns>
		private static string GetApplicationDataDirectory()
		{
			//if the appData directory hasn't been set yet
			if( appDataDirectory == null)
			{
				// Guard against contention to static initialization, serialize it here if it's
				// the first time through.
				lock(syncRoot)
				{
					// Checked again inside the lock so two first callers do not both build the
					// path.
					if (appDataDirectory == null)
					{
						//figure out what folder option we should use, based on the OS
						string originalDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);

						//If this is still blank, Microsoft's API has failed us :(
						if (String.IsNullOrEmpty(originalDirectory))
						{
							//Use the AllUserProfile, instead.
							originalDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
						}

						// Falls back to all-users data when the per-user folder comes back empty.
						originalDirectory = Path.GetFullPath(Path.Combine(originalDirectory, DATA_DIRECTORY_NAME));

						appDataDirectory = Path.Combine( originalDirectory, DISCOVERY_FOLDER_NAME );
						// The result is cached for the life of the process, so later changes to
						// the folder settings are not seen.
						if (!Directory.Exists(appDataDirectory))
							EnsureDirectoryExists(appDataDirectory);
					}
				}
			}
			

			//return the application data directory
			return appDataDirectory;
		}

		/// <summary>
		/// Gets the application data directory with an additional path appended
		/// </summary>
		/// <param name="directory">The default WJA sub-folder excluding Data</param>
		/// <param name="append">The path/folder to append</param>
		/// <returns>An application data directory with an appended path.</returns>
		private static string GetApplicationDataDirectory( string directory/*subfolder*/, string append )
		{
			// Built straight from the local app data folder, not from appDataDirectory, so the
			// "directory" argument picks a subfolder here.
			string dir = System.Environment.GetFolderPath( System.Environment.SpecialFolder.LocalApplicationData ) + @"\MellaDor\IXVEVO Support Framework\DeviceDetection";

			//append the directory
			if( !string.IsNullOrEmpty( directory ) )
			{
				dir = Path.GetFullPath( Path.Combine( dir, directory ) );
			}

			// With no append the folder itself is created; with an append only its parent is, so a
			// file name can be passed.
			if( append == null )
			{
				//Ensure that the directory exists
				EnsureDirectoryExists( dir );
			}
			else
			{
				// take the absolute path to make sure it's kosher
				dir = Path.GetFullPath( Path.Combine( dir, append ) );

				// Make sure the directory of the file exists
				EnsureDirectoryExists( Path.GetDirectoryName( dir ) );
			}

			return dir;
		}

		/// <summary>
		/// Checks for the existence of the directory specified, then either throws an exception, or 
		/// creates the directory as needed.
		/// </summary>
		/// <param name="path"></param>
		private static void EnsureDirectoryExists( string path )
		{
			if( !Directory.Exists( path ) )
			{
				Directory.CreateDirectory( path );
				// Checked again because CreateDirectory may return without the folder being
				// reachable.
				if( !Directory.Exists( path ) )
					throw new CoreFrameworkException( "EnsureDirectoryExists() - Unable to access directory: " + path + ". This may be due to the access permissions on this directory or its parent directory." );
			}
		}

        /// <summary>
        /// Finds the base directory of the web application.
        /// </summary>
        /// <returns>the base directory of the web application</returns>
        private static string GetAppBase()
        {
            string appBase;
            string overriddenDirectory = ConfigurationManager.AppSettings["AppBase"];

            if (!string.IsNullOrEmpty(overriddenDirectory))
            {
                // The literal "${CWD}" means the current working directory at first use.
                if (overriddenDirectory.Equals("${CWD}"))
                {
                    appBase = new DirectoryInfo(Directory.GetCurrentDirectory()).FullName;
                }
                else if (Directory.Exists(overriddenDirectory))
                {
                    appBase = new DirectoryInfo(overriddenDirectory).FullName;
                }
                else
                {
                    // An override that names a missing folder falls back to the AppDomain base
                    // without any error.
                    appBase = AppDomain.CurrentDomain.BaseDirectory;
                }
            }
            else
            {
                appBase = AppDomain.CurrentDomain.BaseDirectory;
            }

            return appBase;
        }

    }
}
