/*
 * Builds a VB Collection of AttachedDevice objects in two ways: from device subkeys cached under
 * Common.DevicesRegKey, and from a live scan through a COM detection component loaded with
 * DynamicInvoke. On the cache path, RefreshFullSnPrinters first lists printer subkeys whose names
 * are 11 to 14 characters long into fullSNList. MergeFullSn then folds each matching long key into
 * its 10-character key, and the long key is deleted. RenameFullSnPrinters shortens whatever long
 * keys remain, and only after that does each subkey become an AttachedDevice. On the scan path,
 * the firewall rule is reset, the detection EXE is registered, detection methods and a timeout are
 * set, and eligible printers not already in the caller's collection are added.
 */
using System;
using Microsoft.VisualBasic;
using System.Collections.Generic;

using Microsoft.Win32;


using System.Diagnostics;
using System.Text;
using System.Threading;

using IXVEVO.SupportFramework.Common.Utilities;
using HPWarrantyChecker.Utils;

namespace HPWarrantyChecker.Models
{
    /// <summary>
    /// This class communicates with the device detection component and enumerates all devices.
    /// </summary>
    public class DeviceEnumerator
    {
        /// <summary>
        /// File name of the interop assembly, joined to the application path in every DynamicInvoke
        /// call below.
        /// </summary>
        private string detectionAssembly = "Interop.DeviceDetectionCOMLib.dll";
        /// <summary>
        /// Type names inside that assembly for the detector, the collection DetectSync returns, and
        /// one detected device.
        /// </summary>
        private string detectionClass = "DeviceDetectionCOMLib.DeviceDetectionClass";
        private string deviceColClass = "DeviceDetectionCOMLib.DeviceCollectionClass";
        private string deviceClass = "DeviceDetectionCOMLib.DeviceClass";
        

        #region Get devices list from cache
        /// <summary>
        /// Long (11 to 14 character) printer subkey names shared by the three cache helpers;
        /// RefreshFullSnPrinters must fill it before MergeFullSn or RenameFullSnPrinters reads it.
        /// </summary>
        List<string> fullSNList = new List<string>();
      /// <summary>
      /// Returns an empty collection when either registry key is null, and returns the items added
      /// so far if an exception is raised part way through.
      /// </summary>
      public Collection GetAttachedProductsListFromCache()
      {
          if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Entered GetAttachedProductsListFromCache", DebugLog.IndentType.Indent);

          Collection attachedDevices = new Collection();
          try
          {
                // Comma-separated ineligibility codes gathered across devices; for example, codes
                // 3 and 7 give "3,7".
                string ipCipListToPost = String.Empty;
              
              if (Common.WarrantyCheckerRegKey != null && Common.DevicesRegKey != null)
              {
                    // Order matters here: refresh the long-name list, merge long keys into
                    // existing 10-character keys, then rename the leftovers, so the enumeration
                    // below sees only short names.
                    RefreshFullSnPrinters();

                    foreach (string subkeyName in Common.DevicesRegKey.GetSubKeyNames())
                    {
                        string fullsnKey;
                        // Opened writable because MergeFullSn may copy values into this key and
                        // set FullSerialNumber.
                        using (RegistryKey deviceKey = Common.DevicesRegKey.OpenSubKey(subkeyName, true))
                        {
                            fullsnKey = MergeFullSn(deviceKey, subkeyName);
                        }
                        // A non-empty result names the long key whose data now lives in the short
                        // key. Deleting it and dropping it from the list keeps
                        // RenameFullSnPrinters from renaming it onto the short key that already
                        // exists.
                        if (!String.IsNullOrEmpty(fullsnKey))
                        {
                            Common.DevicesRegKey.DeleteSubKeyTree(fullsnKey);
                            fullSNList.Remove(fullsnKey);
                        }
                    }
                    // Any long printer key with no 10-character counterpart is renamed here,
                    // keeping its full serial number as a value.
                    RenameFullSnPrinters();

                    // Get the Registry Keys from the collection.
                    foreach (string subkeyName in Common.DevicesRegKey.GetSubKeyNames())
                  {                     
                      // Opened writable and passed by ref to the AttachedDevice constructor, which
                      // reads the device data from it.
                      RegistryKey deviceKey = Common.DevicesRegKey.OpenSubKey(subkeyName, true);

                      // If WARRANTYCHECKER_Update is not complete then keys have already been changed in registry but they are still reporting from memory, so don't add them again
                      if (!attachedDevices.Contains(subkeyName))
                      {
                          // The subkey name is used as the collection key, so a name that repeats
                          // is added only once.
                          AttachedDevice attachedDevice = new AttachedDevice(ref deviceKey);
                          if (!attachedDevice.IsEligibleForOffers())
                          {
                              if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Product not eligible for offers. Reason: " + attachedDevice.IneligibilityReason, DebugLog.IndentType.None); }
                              // A code is collected only when a metrics object exists and this
                              // device's code has not already been marked as posted.
                              if (Common.AppInstance != null && Common.AppInstance.MetricsObj != null && !attachedDevice.IsIneligibilityCodePosted)
                              {
                                  if (ipCipListToPost != String.Empty)
                                  {
                                      ipCipListToPost += ",";
                                  }
                                  ipCipListToPost += attachedDevice.IneligibilityCode.ToString();
                                  // The device is marked as posted only when CIPSet is true;
                                  // otherwise its code is collected again on the next call.
                                  if (Common.AppInstance.MetricsObj.CIPSet)
                                  {
                                      attachedDevice.IsIneligibilityCodePosted = true;
                                  }
                              }
                          }

                          // Ineligible devices are still added; the ineligibility only affects
                          // logging and the metrics list.
                          attachedDevices.Add(attachedDevice, subkeyName, null, null);
                      }
                  }
              }

                // All collected codes go out in one AddErrorInfo call with error id 1.
                if (ipCipListToPost != String.Empty)
                {
                    // Send IPCIP data to SOM to backup the failure.
                    Common.AppInstance.MetricsObj.AddErrorInfo(1, ipCipListToPost);
                }
            }
          catch (Exception ex)
          {
              // Exceptions are only logged; the caller receives whatever was added before the
              // failure.
              if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Exception in GetAttachedProductsListFromCache: " + ex.Message, DebugLog.IndentType.None); }
          }

          if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exiting GetAttachedProductsListFromCache", DebugLog.IndentType.Outdent);
          return attachedDevices;
      }



        /// <summary>
        /// Returns the long key name that was copied into this short key, or String.Empty when
        /// nothing should be deleted. Only 10-character names of printer keys (ProductType empty or
        /// "1") are considered.
        /// </summary>
        private string MergeFullSn(RegistryKey wcDeviceKey, string sn)
        {
            if (wcDeviceKey == null || sn.Length != 10)
                return String.Empty;

            string fullsnKey = String.Empty;
            // Takes the first long name that contains sn anywhere; for example, "ABCDEFGHIJ"
            // matches "ABCDEFGHIJ1234".
            foreach (string fsn in fullSNList)
            {
                if (fsn.Contains(sn))
                {
                    fullsnKey = fsn;
                    break; // already existing one, merge data and delete
                }

            }

            string productType = wcDeviceKey.GetValue("ProductType", "").ToString();

            if (string.IsNullOrEmpty(productType) || productType == "1")
            {
                // make sure entry exists in normal reg keys
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("there is a 10 digit equivalent serial key for a long serial key and it is a printer: " + sn, DebugLog.IndentType.None);
                // With no long counterpart, FullSerialNumber is set to the short name if it is
                // missing, and nothing is deleted.
                if (String.Empty == fullsnKey)
                {
                    string fullSerialNumber = wcDeviceKey.GetValue("FullSerialNumber", String.Empty).ToString();
                    if (String.IsNullOrEmpty(fullSerialNumber))
                    {
                        wcDeviceKey.SetValue("FullSerialNumber", sn);
                    }

                    return String.Empty;
                }
                else
                {
                    
                    // Opened read-only because it is only the copy source; the caller deletes it
                    // afterwards.
                    using (RegistryKey sourceKey = Common.DevicesRegKey.OpenSubKey(fullsnKey))
                    {
                        
                        // Copies the long key's values and subkeys into the short key so that no
                        // data is lost when the long key is deleted.
                        RegistryUtilities.RecurseCopyKey(sourceKey, wcDeviceKey, false);
                    }

                    // And make sure the destination key has a fullsn value for when something comes along that needs to use the fullsn list.
                    string fullSerialNumber = wcDeviceKey.GetValue("FullSerialNumber", String.Empty).ToString();
                    // The long name is stored as FullSerialNumber, so the full serial still exists
                    // after the long key is gone.
                    if (!fullSerialNumber.Equals(fullsnKey))
                    {
                        wcDeviceKey.SetValue("FullSerialNumber", fullsnKey);
                    }

                    return fullsnKey;
                }
            }

            // Non-printer product types are left untouched and never cause a deletion.
            return String.Empty;
        }

        /// <summary>
        /// Runs after the merge loop, so fullSNList holds only long keys that had no short
        /// counterpart. Each one gets FullSerialNumber set to its own name and is renamed to its
        /// first 10 characters; for example, "ABCDEFGHIJ1234" becomes "ABCDEFGHIJ" with
        /// FullSerialNumber "ABCDEFGHIJ1234".
        /// </summary>
        private void RenameFullSnPrinters()
        {
            if (Common.DevicesRegKey == null)
                return;

            // And change the subkey to be the 10 digit (for pickers and offers)
            foreach (string fsnSubkey in fullSNList)
            {
                using (RegistryKey fsnKey = Common.DevicesRegKey.OpenSubKey(fsnSubkey, true))
                {
                    // The product type is checked again, although RefreshFullSnPrinters admitted
                    // only printer types into the list.
                    string productType = fsnKey.GetValue("ProductType", "").ToString();

                    if (string.IsNullOrEmpty(productType) || productType == "1")
                    {
                        // make sure entry exists in normal reg keys
                        string fullSerialNumber = fsnKey.GetValue("FullSerialNumber", String.Empty).ToString();
                        if (!fullSerialNumber.Equals(fsnSubkey))
                        {
                            fsnKey.SetValue("FullSerialNumber", fsnSubkey);
                        }

                        // Rename the 14 digit keys to the 10 digit sn, and preserve all the stuff copied before.
                        RegistryUtilities.RenameSubKey(Common.DevicesRegKey, fsnSubkey, fsnSubkey.Substring(0, 10));

                    }
                }
            }
        }


        /// <summary>
        /// Cleared first so that names from an earlier call, possibly since deleted or renamed, do
        /// not remain in the shared list.
        /// </summary>
        private void RefreshFullSnPrinters()
        {
            fullSNList.Clear();


            if (Common.DevicesRegKey == null)
                return;

            foreach (string fsnSubkey in Common.DevicesRegKey.GetSubKeyNames())
            {
                // The 11 to 14 range makes Substring(0, 10) in RenameFullSnPrinters always valid
                // and excludes the 10-character keys themselves.
                if (fsnSubkey.Length > 10 && fsnSubkey.Length <= 14)
                {
                    // Read-only access is enough, since only ProductType is read.
                    using (RegistryKey fsnKey = Common.DevicesRegKey.OpenSubKey(fsnSubkey))
                    {
                        string productType = fsnKey.GetValue("ProductType", "").ToString();
                        if (string.IsNullOrEmpty(productType) || productType == "1")
                        {
                            fullSNList.Add(fsnSubkey);
                        }
                    }
                }

            }
        }

        #endregion

        #region Get devices list from live device detection


        /// <summary>
            /// This is used when the Warranty Checker is instantiated using the COM interface (the default is to use the CSharp DLL). 
            /// </summary>
            private object InstantiateBasicDetection(string appPath)
        {
            // The detection executable is expected directly under appPath; the same path is used
            // for the firewall rule and for registration.
            string exeFile = appPath + "\\HPDeviceDetection3.exe";
            try
            {
                // The rule is deleted and then added, so repeated runs leave one rule for this
                // name and program instead of stacking duplicates. Only an exception from starting
                // netsh makes this method return null; a nonzero netsh exit code is only logged.
                if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Disabling and enabling firewall", DebugLog.IndentType.None); }
                AllowFirewall(false, "IXVEVO Device Detection", exeFile);
                AllowFirewall(true, "IXVEVO Device Detection", exeFile);
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Allow firewall command exception: " + ex.Message, DebugLog.IndentType.None); }
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exiting GetAttachedProductsListFromDeviceScan", DebugLog.IndentType.Outdent);
                return null;
            }

            // If the detection dll cannot be instantiated then register the EXE file. Remember that the CSharp DLL implementation was replaced with the EXE as it was causing intermittent resource contention issues
            object detection = null;
            if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Registering HPDeviceDetection3.exe from app path", DebugLog.IndentType.None); }
            // Registration runs every time, before instantiation is attempted; its own failures
            // are only logged inside RegisterEXE.
            RegisterEXE(exeFile);
            try
            {
                // A null member name with no target yields the detection object itself; any
                // exception leaves detection null.
                detection = DynamicInvoke.Invoke(appPath + "\\" + detectionAssembly, detectionClass, null, null, null, true, false);
                if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Successfully registered dll and instantiated DeviceDetection", DebugLog.IndentType.None); }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Error instantiating even after registering: " + ex.Message, DebugLog.IndentType.None); }

            }

            // Null means either the firewall step threw or the detection class could not be
            // created.
            return detection;
        }

        /// <summary>
        /// Runs the executable with /regserver to register its COM interface
        /// </summary>
        /// <param name="exeFile"></param>
        public void RegisterEXE(string exeFile)
        {
            // Starts the EXE with /regserver, waits for it to exit and then pauses another 500 ms.
            // Any exception, including a missing file, is logged and swallowed, so the caller
            // cannot tell whether registration succeeded.
            try
            {
                ProcessStartInfo procInfo = new ProcessStartInfo(exeFile);
                procInfo.Arguments = "/regserver";
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Registering with command: " + procInfo.FileName + " " + procInfo.Arguments, DebugLog.IndentType.None);
                using (Process proc = Process.Start(procInfo))
                {
                    proc.WaitForExit();
                    // An extra half second after exit before the caller tries to use the
                    // registration.
                    System.Threading.Thread.Sleep(500);
                    if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Done. Exit code: " + proc.ExitCode.ToString(), DebugLog.IndentType.None);
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Error in RegisterEXE: " + ex.Message, DebugLog.IndentType.None); }
            }
        }

        /// <summary>
        /// Use regsvr32 to register the COM interface in a unmanaged dll
        /// </summary>
        /// <param name="dllFile"></param>
        public void RegisterDLL(string dllFile)
        {
            // Runs regsvr32 from the system folder with /s, so no dialog is shown; it waits for
            // exit, pauses 500 ms and logs the exit code. Exceptions are logged and swallowed.
            try
            {
                ProcessStartInfo procInfo = new ProcessStartInfo(System.Environment.GetFolderPath(System.Environment.SpecialFolder.System) + "\\regsvr32.exe");
                procInfo.Arguments = dllFile + " /s ";
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Registering with command: " + procInfo.FileName + " " + procInfo.Arguments, DebugLog.IndentType.None);
                Process proc = Process.Start(procInfo);
                proc.WaitForExit();
                System.Threading.Thread.Sleep(500);
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Done. Exit code: " + proc.ExitCode.ToString(), DebugLog.IndentType.None);
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Error in RegisterDLL: " + ex.Message, DebugLog.IndentType.None); }
            }
        }

        /// <summary>
        /// Builds a netsh advfirewall command: allow adds an enabled inbound allow rule tied to
        /// exeFile, and otherwise the rule with that name and program is deleted. It has no try
        /// block, so start failures propagate to InstantiateBasicDetection.
        /// </summary>
        private void AllowFirewall(bool allow, string ruleName, string exeFile)
        {

            ProcessStartInfo procInfo = new ProcessStartInfo(System.Environment.GetFolderPath(System.Environment.SpecialFolder.System) + "\\netsh.exe");
            if (allow)
            {
                procInfo.Arguments = "advfirewall firewall add rule name=\"" + ruleName + "\" dir=in action=allow program=\"" + exeFile + "\" enable=yes";
            }
            else
            {
                procInfo.Arguments = "advfirewall firewall delete rule name=\"" + ruleName + "\" program=\"" + exeFile + "\"";
            }

            if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Running firewall command: " + procInfo.FileName + " " + procInfo.Arguments, DebugLog.IndentType.None);
            // The netsh console is kept hidden while it runs.
            procInfo.CreateNoWindow = true;
            procInfo.WindowStyle = ProcessWindowStyle.Hidden;

            using (Process proc = Process.Start(procInfo))
            {
                proc.WaitForExit();
                System.Threading.Thread.Sleep(500);
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("addFireWallProc allow=" + allow.ToString() + ": Done. Exit code: " + proc.ExitCode.ToString(), DebugLog.IndentType.None);
            }
        }

        /// <summary>
        /// Reads one property of a detected device. Both an exception and a null result give
        /// string.Empty, so callers can always call ToString and compare with string.Empty.
        /// </summary>
        private object GetDeviceProp(string appPath, object device, string propName)
        {
            object value = null;
            try
            {
                value = DynamicInvoke.Invoke(appPath + "\\" + detectionAssembly, deviceClass, propName, null, device, true, false);
            }
            catch (Exception)
            {

            }

            if (value != null)
                return value;

            return string.Empty;
        }

            /// <summary>
            /// Uses the DeviceDetection library to check for any supported hardware connected to the computer. This library checks for any IXVEVO hardware
            /// that has a method setup for scanning. 
            /// </summary>
            public void GetAttachedProductsListFromDeviceScan(string appPath, ref Collection attachedDevices)
        {
            // Without the warranty checker key the scan does not run at all and the caller's
            // collection is left unchanged.
            if (Common.WarrantyCheckerRegKey == null)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Warranty checker is not initialized. Cannot run device scan", DebugLog.IndentType.None);
                }
                return;
            }

            if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Entered GetAttachedProductsListFromDeviceScan", DebugLog.IndentType.Indent);

            object device = null;
            try
            {
                if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Attempting to instnatiate DeviceDetection", DebugLog.IndentType.None); }
                // A null result skips the whole scan below, and the method still logs its exit.
                device = InstantiateBasicDetection(appPath);
                if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("DeviceDetection successfully instantiated", DebugLog.IndentType.None); }
            }
            catch { }

            if (device != null)
            {
                try
                {
                    // Sets the detection switches: SystemBios is turned off, and printer
                    // enumeration, USB, SNMP, SLP, WSD and HTTP are turned on.
                    DynamicInvoke.Invoke(appPath + "\\" + detectionAssembly, detectionClass, "SystemBios", false, null, true, false);
                    DynamicInvoke.Invoke(appPath + "\\" + detectionAssembly, detectionClass, "EnumPrinter", true, null, true, false);
                    DynamicInvoke.Invoke(appPath + "\\" + detectionAssembly, detectionClass, "USB", true, null, true, false);
                    DynamicInvoke.Invoke(appPath + "\\" + detectionAssembly, detectionClass, "SNMP", true, null, true, false);
                    DynamicInvoke.Invoke(appPath + "\\" + detectionAssembly, detectionClass, "SLP", true, null, true, false);
                    DynamicInvoke.Invoke(appPath + "\\" + detectionAssembly, detectionClass, "WSD", true, null, true, false);
                    DynamicInvoke.Invoke(appPath + "\\" + detectionAssembly, detectionClass, "HTTP", true, null, true, false);

                    // Timeout selection: in HPSA mode, MaxTimeout is applied only if it is
                    // positive, otherwise the component default stands. Otherwise the registry
                    // value Use5secTimeout gives 5 when "True" and 120 when absent or "False"; a
                    // non-boolean string throws and ends the scan through the outer catch.
                    if (CommandLineOptions.IsForHPSA)
                    {
                        if (CommandLineOptions.MaxTimeout > 0)
                        {
                            DynamicInvoke.Invoke(appPath + "\\" + detectionAssembly, detectionClass, "MaximumTimeOut", CommandLineOptions.MaxTimeout, null, true, false);
                        }
                    }
                    else
                    {
                        if (Convert.ToBoolean(Common.WarrantyCheckerRegKey.GetValue("Use5secTimeout", "False")))
                        {
                            DynamicInvoke.Invoke(appPath + "\\" + detectionAssembly, detectionClass, "MaximumTimeOut", 5, null, true, false);
                        }
                        else
                        {
                            DynamicInvoke.Invoke(appPath + "\\" + detectionAssembly, detectionClass, "MaximumTimeOut", 120, null, true, false);
                        }
                    }

                    if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Running device scan on basic detection dll", DebugLog.IndentType.None); }
                    // DetectSync returns the collection object that Count and get_Item are then
                    // called on.
                    object detectDevices = DynamicInvoke.Invoke(appPath + "\\" + detectionAssembly, detectionClass, "DetectSync", null, null, true, false);

                    int devCount = (int)DynamicInvoke.Invoke(appPath + "\\" + detectionAssembly, deviceColClass, "Count", null, detectDevices, true, false);
                    if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Devices enumerated: " + devCount.ToString() + ". Entering validation loop for selected devices", DebugLog.IndentType.Indent); }
                    // Process through all the found printers and check serial number and model name to verify
                    for (int i = 1; i <= devCount; i++)
                    {
                        object detectedDevice = DynamicInvoke.Invoke(appPath + "\\" + detectionAssembly, deviceColClass, "get_Item", i, detectDevices, true, false);

                        if (DebugLog.IsDebug)
                        {
                            StringBuilder debugBuilder = new StringBuilder();
                            // Built only when debug logging is on; each attribute costs one extra
                            // DynamicInvoke call.
                            string[] attribList = new string[] { "ModelName", "ModelNumber", "SerialNumber", "IpAddress", "VidPid", "IsDefaultPrinter", "DeviceType", "DetectMethod" };
                            foreach (string attribute in attribList)
                            {
                                debugBuilder.Append(attribute + ": " + GetDeviceProp(appPath, detectedDevice, attribute).ToString());
                            }
                            DebugLog.LogDebugMessage("--->Device " + i.ToString() + ": " + debugBuilder.ToString(), DebugLog.IndentType.None);
                        }

                        string serialNumber = GetDeviceProp(appPath, detectedDevice, "SerialNumber").ToString();
                        // Devices that report no serial number are skipped entirely.
                        if (serialNumber != string.Empty)
                        {
                            string modelNumber = GetDeviceProp(appPath, detectedDevice, "ModelNumber").ToString();
                            string modelName = GetDeviceProp(appPath, detectedDevice, "ModelName").ToString();

                            try
                            {
                                if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Creating printer device in registry", DebugLog.IndentType.None); }
                                // Model number and serial number are upper-cased before the
                                // AttachedDevice is built and before its SerialNumber is used as
                                // the collection key.
                                AttachedDevice printer = new AttachedDevice("PRN", modelNumber.ToUpper(), serialNumber.ToUpper(), modelName, false, false);

                                // If the printer is already in the collection then discard it as we don't want to deal with it.
                                if (attachedDevices.Contains(printer.SerialNumber))
                                {
                                    printer = null;
                                    // A serial already present, for example from the registry
                                    // cache, keeps its existing entry, and the scanned one is
                                    // dropped.
                                    continue;
                                }
                                else if (printer.IsEligibleForOffers())
                                {
                                    if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Adding following eligible printer to the list: " + printer.ToString(), DebugLog.IndentType.None); }
                                    // Only eligible printers are added, keyed by serial number,
                                    // which is the key the duplicate check above looks up.
                                    attachedDevices.Add(printer, printer.SerialNumber, null, null);
                                }
                                else
                                {
                                    if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("The printer " + modelName + "(" + printer.SerialNumber + ":" + printer.ProductNumber + ") is not eligible since: " + printer.IneligibilityReason, DebugLog.IndentType.None); }
                                    printer = null;
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failure on one device is logged, and the loop continues with
                                // the next index.
                                if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Error adding detected device " + serialNumber + ": " + ex.Message, DebugLog.IndentType.None); }
                            }
                        }
                    }
                    if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("End of validation loop", DebugLog.IndentType.Outdent); }
                }
                catch (Exception e)
                {
                    if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Error running device detection: " + e.Message, DebugLog.IndentType.Outdent); }
                }
            }

            if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exiting GetAttachedProductsListFromDeviceScan", DebugLog.IndentType.Outdent);
        }

        //the following functions are called from the COM event handler
        private static void OnDevDetectError(int err)
        {
            // Only logs the error code; no state changes.
            if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("OnDevDetectError: " + err.ToString(), DebugLog.IndentType.None); }
        }

        /// <summary>
        /// Each element is unboxed as an int and turned into a character with Strings.Chr; for
        /// example, {72, 105} gives "Hi". A non-int element throws InvalidCastException.
        /// </summary>
        private static string ConvertArrayToString(Array source)
        {
            StringBuilder sb = new StringBuilder();

            foreach (int i in source)
            {
                sb.Append(Strings.Chr(i));
            }
            return sb.ToString();
        }


        #endregion
    }
}
