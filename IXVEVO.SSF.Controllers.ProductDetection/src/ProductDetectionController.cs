/*
 * Runs device detection alone and reports raw DeviceResult lists at each progress step and at
 * completion. StartDetection wires the handlers before Detect. Each handler copies the COM results
 * into managed objects through GetDevicesFromCom before releasing the COM result object, and the
 * completion and error handlers also release the detector itself.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.InteropServices;
using DetectionInterop;
using IXVEVO.SSF.Common;
using IXVEVO.SupportFramework.Common.Utilities;

namespace IXVEVO.SSF.Controllers.ProductDetection
{
    public class ProductDetectionController : Controller<ProductDetectionParams>
    {
        DeviceDetection _deviceDetector;

        public ProductDetectionController(string prodParams, ICache<ScanResult> cache, HttpListenerRequest request)
            : base(prodParams, cache, request)
        {
            MaxTimeBetweenResults = new TimeSpan(0, 4, 0);
        }

        protected override string GetKey()
        {
            return Param.GetKey();
        }

        protected override void StartDetection()
        {
            _deviceDetector = DeviceDetectionUtility.InstantiateDeviceDetection(Param);
            _deviceDetector.DetectionProgress += DeviceDetectionProgress;
            _deviceDetector.DetectionComplete += DeviceDetectionCompleted;
            _deviceDetector.DetectionError += DeviceDetectionError;
            _deviceDetector.Detect();
        }

        void DeviceDetectionCompleted(object results)
        {
            // Read failures are reported with the original exception as inner exception; the
            // results and the detector are released afterwards on both paths.
            try
            {
                List<DeviceResult> devices = DeviceDetectionUtility.GetDevicesFromCom(results);
                SetResults(100, DateTime.UtcNow, devices);
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Error in ProductDetection complete");
                }
                SetResults(100, DateTime.UtcNow, new Exception(ErrorCodes.DeviceDetectionError, e));
            }
            // Released only after SetResults, since GetDevicesFromCom has already copied every
            // value out and reading a released COM object throws.
            if (results != null)
            {
                Marshal.FinalReleaseComObject(results);
            }
            CleanUpDeviceDetection();
        }

        void DeviceDetectionProgress(int progressPercent, object results)
        {
            // Capped at 98 so only completion and error report 100.
            if (progressPercent > 98)
            {
                progressPercent = 98;
            }
            try
            {
                    List<DeviceResult> devices = DeviceDetectionUtility.GetDevicesFromCom(results);
                    SetResults(progressPercent, DateTime.UtcNow, devices);                
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Error in ProductDetection progress");                    
                }
                SetResults(progressPercent, DateTime.UtcNow, new Exception(ErrorCodes.DeviceDetectionError, e));
            }
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage($"Device Detection Progress: {progressPercent}%");
            }
            // Each progress callback's results object is released here, while the detector stays
            // alive for further events.
            if (results != null)
            {
                Marshal.FinalReleaseComObject(results);
            }
        }

        void DeviceDetectionError(int errorCode)
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage($"Device Detection error occured for key {Key}. Error code: {errorCode}");
            }
            // Code 5 becomes the DeviceDetectionErrorCode text followed by 5; the detector is then
            // released as on completion.
            SetResults(100, DateTime.UtcNow, new Exception(ErrorCodes.DeviceDetectionErrorCode + errorCode));
            CleanUpDeviceDetection();
        }

        /// <summary>
        /// Fully releases the runtime wrapper for the detector regardless of its reference count,
        /// then forces a garbage collection.
        /// </summary>
        private void CleanUpDeviceDetection()
        {
            if (_deviceDetector != null)
            {
                Marshal.FinalReleaseComObject(_deviceDetector);
                GC.Collect();
            }
        }
    }
}
