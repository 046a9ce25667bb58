/*
 * Posts a list of detected devices as JSON to the identification service and pairs each answer
 * with the device it belongs to.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Web.Script.Serialization;
using IXVEVO.SSF.Common;

namespace IXVEVO.SSF.Controllers.ProductDetection
{
    public class ProductIdentificationClient
    {
        private readonly Uri _basePidsUri;

        public ProductIdentificationClient(Uri basePidsUri)
        {
            _basePidsUri = basePidsUri;
        }

        public List<IdentificationResult> IdentifyProducts(PidsPostParams pidsArg)
        {
            // The fixed path follows the base URI's string form; the body is written and closed
            // before GetResponse sends the request.
            var req = (HttpWebRequest)WebRequest.Create($"{_basePidsUri}/Solutions/ProductIdentification");
            req.ContentType = "application/json";
            req.Method = "POST";
            Stream dataStream;
            var ret = new List<IdentificationResult>();

            var streamWriter = new StreamWriter(req.GetRequestStream());
            var jsonSerializer = new JavaScriptSerializer();
            string argumentJson = jsonSerializer.Serialize(pidsArg);
            streamWriter.Write(argumentJson);
            streamWriter.Close();           

            string responseFromServer;
            // Closing the response closes its stream and hands the connection back to the pool.
            using (WebResponse response = req.GetResponse())
            {
                dataStream = response.GetResponseStream();
                if (dataStream == null)
                {
                    // A response with no stream gives null rather than an empty list.
                    return null;
                }

                var reader = new StreamReader(dataStream);
                responseFromServer = reader.ReadToEnd();
            }

            // Answers pair with devices by position: product 0 goes with pk[0], product 1 with
            // pk[1], so the service must return one entry per device in the same order.
            IdentifiedProduct[] products = jsonSerializer.Deserialize<IdentifiedProduct[]>(responseFromServer);
            int index = 0;
            foreach (DeviceResult deviceResult in pidsArg.pk)
            {
                
                ret.Add(new IdentificationResult
                {  
                    DeviceDetection = deviceResult,
                    ProductIdentification = products[index]
                });
                index++;
            }

            return ret;
        }

    }
}
