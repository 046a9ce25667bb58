/*
 * Bridges the DetectionInterop COM component and the managed controllers: one method builds a
 * configured detector from request parameters, and the other copies a COM device collection into a
 * list of DeviceResult objects. Both controllers use the first in StartDetection and the second in
 * each progress and completion callback, so later code works on managed copies.
 */
using System.Collections.Generic;
using DetectionInterop;
using IXVEVO.SSF.Common;
using IXVEVO.SupportFramework.Common.Utilities;

namespace IXVEVO.SSF.Controllers.ProductDetection
{
    public class DeviceDetectionUtility
    {
        /// <summary>
        /// Copies the seven protocol switches and the timeout; nothing runs until the caller
        /// subscribes to the events and calls Detect.
        /// </summary>
        public static DeviceDetection InstantiateDeviceDetection(ProductDetectionParams detectionParams )
        {
            return new DeviceDetectionClass
            {
                USB = detectionParams.USB,
                SystemBios = detectionParams.SystemBios,
                HTTP = detectionParams.HTTP,
                SNMP = detectionParams.SNMP,
                EnumPrinter = detectionParams.EnumPrinter,
                SLP = detectionParams.SLP,
                WSD = detectionParams.WSD,
                MaximumTimeOut = detectionParams.MaximumTimeOut
            };
        }

        public static List<DeviceResult> GetDevicesFromCom(object results)
        {
            // A null or non-collection argument gives a count of zero and an empty list rather
            // than an exception.
            var detectedDevices = results as DeviceCollection;
            var numDetected = detectedDevices?.Count ?? 0;
            var detectionResults = new List<DeviceResult>();
            
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage($"Device Detection Finished: {numDetected} devices detected.");
            }

            if (detectedDevices != null)
            {
                // Indexes run from 1 to Count inclusive, so three devices are items 1, 2 and 3;
                // null entries are skipped.
                for (var i = 1; i <= numDetected; i++)
                {
                    if (detectedDevices[i] != null)
                    {
                            detectionResults.Add(new DeviceResult {
                                DetectMethod = detectedDevices[i].DetectMethod,
                                DeviceType = detectedDevices[i].DeviceType,
                                IpAddress = detectedDevices[i].IpAddress,
                                IsDefaultPrinter = detectedDevices[i].IsDefaultPrinter,
                                ModelName = detectedDevices[i].ModelName,
                                ModelNumber = detectedDevices[i].ModelNumber,
                                SerialNumber = detectedDevices[i].SerialNumber,
                                VidPid = detectedDevices[i].VidPid
                            });

                    }
                }
            }
            return detectionResults;
        }
    }
}
