/*
 * Posts a JSON search request to the service-centre endpoint and deserializes the reply into a
 * list of ServiceCenter. The request combines the caller's address and radius with the country
 * code from SFDCClient and the UI language.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using IXVEVO.SupportFramework.Common.AppProperties;
using IXVEVO.SupportFramework.Common.Utilities;

namespace ContactTechnicalSupport.Model
{
    /// <summary>
    /// Searches the service-centre service for the centres within a radius of an address in the
    /// user's country; a failed call gives no centres.
    /// </summary>
    internal class ServiceCenterClient
    {
        public List<ServiceCenter> GetServiceCenters(string address, int radius)
        {
            ServiceCentersParameters parameters = new ServiceCentersParameters();
            parameters.Address = address;
            parameters.Radius = radius;
            // The caller does not pass a country; the search always uses SFDCClient.GetCCC.
            parameters.CountryCd = SFDCClient.GetCCC();
            parameters.Language = SupportAssistantCommon.UILanguage;
            try
            {
                // The URL comes from SFDCClient.GetTestModeURL, which is given a test-mode setting
                // name and a default address.
                HttpWebRequest request = WebRequest.Create(SFDCClient.GetTestModeURL("TestMode-ServiceCenters", "https://caseproxy.example/ServiceCenterLocator/Search")) as HttpWebRequest;
                request.Proxy = HttpWebRequest.DefaultWebProxy;
                request.ContentType = "application/json; charset=utf-8";
                request.Method = "POST";
                // The body must be fully written and its stream closed before GetResponse sends
                // the request.
                byte[] byteArray = Encoding.UTF8.GetBytes(JsonHelper.JsonSerializer(parameters));
                using (Stream postStream = request.GetRequestStream())
                {
                    postStream.Write(byteArray, 0, byteArray.Length);
                }
                using (WebResponse response = request.GetResponse())
                using (Stream streamResponse = response.GetResponseStream())
                {
                    return JsonHelper.JsonDeserialize<List<ServiceCenter>>(streamResponse);
                }
            }
            catch (Exception e)
            {
                // Any exception ends here and yields an empty list: a network failure, an HTTP
                // error status thrown by GetResponse, or a reply that is not valid JSON. Callers
                // therefore cannot tell a failure from a search with no centres nearby.
                if (DebugLog.IsDebug)
                { DebugLog.LogDebugMessage("[ServiceCenterClient] [GetServiceCenters] Exception: " + e.Message); }
                return new List<ServiceCenter>();
            }
        }
    }
}
