/*
 * Runs device detection for an identify request and looks detected devices up with the product
 * identification service. StartDetection wires three handlers to the COM detector; with
 * IdentifyAsDetected set, each progress callback sends only new identifiable devices and
 * accumulates good matches in _identifiedDevices, which ShouldBeIdentified checks to avoid repeat
 * lookups. Completion sends every device in one call and reports the answers at 100 percent,
 * falling back to unidentified results with an error message when that call throws. Detector
 * errors become exceptions carrying the error code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using IXVEVO.SSF.Common;
using IXVEVO.SupportFramework.Common.Utilities;

namespace IXVEVO.SSF.Controllers.ProductDetection
{
    public class IdentificationController : Controller<IdentifyParams>
    {
        /// <summary>
        /// Only grows; its count gates lookups in DeviceDetectionProgress and its device fields are
        /// matched in ShouldBeIdentified.
        /// </summary>
        private readonly List<IdentificationResult> _identifiedDevices = new List<IdentificationResult>();
        private DetectionInterop.DeviceDetection _deviceDetector;
        private static readonly string ProductIdentificationServiceUri;

        /// <summary>
        /// Read once per type; a missing setting is logged even with debug logging off, and the
        /// null then makes the Uri constructor throw on each lookup, landing in the callers' catch
        /// blocks.
        /// </summary>
        static IdentificationController()
        {
            ProductIdentificationServiceUri = SsfConfigurationManager.AppSettings["ProductIdentificationServiceBaseUri"];
            if (ProductIdentificationServiceUri == null)
            {
                DebugLog.LogDebugMessage("No Product Identification URL found in config file");
            }
        }

        public IdentificationController(string prodParams, ICache<ScanResult> cache, HttpListenerRequest request)
            : base(prodParams, cache, request)
        {
            MaxTimeBetweenResults = new TimeSpan(0, 4, 0);
        }

        protected override string GetKey()
        {
            return Param.GetKey();
        }

        /// <summary>
        /// Handlers are attached before Detect, since events raised earlier would reach no
        /// subscriber.
        /// </summary>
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
            List<DeviceResult> devices;
            List<IdentificationResult> products = new List<IdentificationResult>();

            // If the COM results cannot be read, the request ends with a detection error; if only
            // the service call fails, the devices are still reported with null identifications and
            // an error message.
            try
            {
                devices = DeviceDetectionUtility.GetDevicesFromCom(results);
            }
            catch (Exception)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Error in Identification/ProductDetection complete. Failed to get Devices from COM.");                    
                }
                SetResults(100, DateTime.UtcNow, new Exception(ErrorCodes.DeviceDetectionError));
                return;
            }

            try
            {
                // Every detected device is sent, even ones IsIdentifiable rejects, and the answers
                // are reported unfiltered.
                products = CallProductIdentification(devices);
            }
            catch (Exception)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Error in Identification/ProductDetection complete. PIDS call failed");
                }
                SetResults(100, DateTime.UtcNow, DeviceResultsToIdentificationResults(devices, "Product Identification Service call failed or service not available."));                
                return;
            }            

            SetResults(100, DateTime.UtcNow, products);
        }

        void DeviceDetectionProgress(int progressPercent, object results)
        {
            // Capped at 98 so only the completion and error handlers report 100; a reported 99
            // shows as 98.
            if (progressPercent > 98)
            {
                progressPercent = 98;
            }
            List<DeviceResult> devices = DeviceDetectionUtility.GetDevicesFromCom(results);

            if (Param.IdentifyAsDetected)
            {
                try
                {
                    var identifiableDevices = new List<DeviceResult>();

                    // With 3 devices and 3 identified nothing is sent; with 4 and 3,
                    // ShouldBeIdentified picks those not yet matched.
                    if (devices.Count > _identifiedDevices.Count)
                    {
                        identifiableDevices.AddRange(devices.Where(ShouldBeIdentified));                        
                    }

                    if (identifiableDevices.Any())
                    {
                        List<IdentificationResult> newlyIdentifiedDevices = CallProductIdentification(identifiableDevices);
                        // Only results with an identification, a real identification method, product
                        // name and number are kept, so unmatched or failed devices are asked about again
                        // on later progress calls.
                        _identifiedDevices.AddRange(
                            newlyIdentifiedDevices.Where(x => x.ProductIdentification != null &&
                                                          x.ProductIdentification.IdMethod != IdentificationMethod.UNIDENTIFIED && 
                                                          !string.IsNullOrEmpty(x.ProductIdentification.ProductName) && 
                                                          !string.IsNullOrEmpty(x.ProductIdentification.ProductNumber)));
                    }

                    // Reports the whole accumulated list, so each progress result holds every
                    // device identified so far.
                    SetResults(progressPercent, DateTime.UtcNow, _identifiedDevices);
                } 
                catch
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Error in ProductDetection progress");                        
                    }
                    // Any failure here, including the service call, turns this progress report
                    // into a detection error.
                    SetResults(progressPercent, DateTime.UtcNow, new Exception(ErrorCodes.DeviceDetectionError));
                }
            }
            else
            {
                // No service call in this mode: identifiable devices are reported with null
                // identifications and empty error messages.
                SetResults(progressPercent, DateTime.UtcNow, 
                    DeviceResultsToIdentificationResults(devices.Where(ShouldBeIdentified)));
            }

            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage($"Device Detection Progress: {progressPercent}%");
            }
        }

        void DeviceDetectionError(int errorCode)
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage($"Identification: Device Detection error occured for key {Key}. Error code: {errorCode}");
            }
            // The code is appended to the message text: code 5 gives the DeviceDetectionErrorCode
            // text followed by 5.
            SetResults(100, DateTime.UtcNow, new Exception(ErrorCodes.DeviceDetectionErrorCode + errorCode));
        }

        private List<IdentificationResult> DeviceResultsToIdentificationResults(
            IEnumerable<DeviceResult> results, 
            string errorMessage = "")
        {
            return results.Select(deviceResult => DeviceResultToIdentificationResult(deviceResult, errorMessage)).ToList();
        }

        private IdentificationResult DeviceResultToIdentificationResult(
            DeviceResult result, 
            string errorMessage = "")
        {
            return new IdentificationResult
            {
                ErrorMessage = errorMessage,
                DeviceDetection = result,
                ProductIdentification = null
            };
        }

        /// <summary>
        /// A new client per call, sending the request's language and country codes, the fixed
        /// client name SSF and the devices in list order.
        /// </summary>
        private List<IdentificationResult> CallProductIdentification(List<DeviceResult> devices)
        {
            var client = new ProductIdentificationClient(new Uri(ProductIdentificationServiceUri));
            var pidsArg = new PidsPostParams
            {
                cc = Param.Cc,
                lc = Param.Lc,
                client = "SSF",
                pk = devices.ToArray()
            };

            return client.IdentifyProducts(pidsArg);
        }

        /// <summary>
        /// Skips devices lacking identifying data and those already matched on the same IP address,
        /// serial number, model number and model name.
        /// </summary>
        private bool ShouldBeIdentified(DeviceResult deviceResult)
        {
            if (!deviceResult.IsIdentifiable())
            {
                return false;
            }

            if (_identifiedDevices.Any(x =>
                    x.DeviceDetection.IpAddress == deviceResult.IpAddress &&
                    x.DeviceDetection.SerialNumber == deviceResult.SerialNumber &&
                    x.DeviceDetection.ModelNumber == deviceResult.ModelNumber &&
                    x.DeviceDetection.ModelName == deviceResult.ModelName))
            {
                return false;
            }
            return true;
        }
    }
}
