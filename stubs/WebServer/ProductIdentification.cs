// Stand-in for the product identification service (POST .../Solutions/ProductIdentification).
// It reads the posted {client, lc, cc, pk: [device...]} and answers one product per device, in
// order, from the catalogue products.json beside the program: matched by product number (the
// device's ModelNumber), else by product name (its ModelName); otherwise IdMethod UNIDENTIFIED.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web.Script.Serialization;

namespace WebServer
{
    public static class ProductIdentification
    {
        public static string Answer(HttpListenerRequest request, string body)
        {
            var json = new JavaScriptSerializer();
            var catalogue = Program.ReadData("products.json");
            var posted = json.Deserialize<PidsPostParams>(body);
            return json.Serialize(posted.pk.Select(device => Identify(catalogue, device)).ToList());
        }

        private class PidsPostParams
        {
            public List<Dictionary<string, object>> pk { get; set; }
        }

        private static Dictionary<string, object> Identify(List<Dictionary<string, object>> catalogue, Dictionary<string, object> device)
        {
            string method = "PRODUCT_NUMBER";
            var product = Find(catalogue, "ProductNumber", device["ModelNumber"]);
            if (product == null)
            {
                method = "PRODUCT_NAME";
                product = Find(catalogue, "ProductName", device["ModelName"]);
            }
            var answer = product == null
                ? new Dictionary<string, object> { { "IdMethod", "UNIDENTIFIED" } }
                : new Dictionary<string, object>(product) { { "IdMethod", method } };
            answer["SerialNumber"] = device["SerialNumber"];
            return answer;
        }

        private static Dictionary<string, object> Find(List<Dictionary<string, object>> catalogue, string field, object value)
        {
            return catalogue.FirstOrDefault(p => value is string text && text.Length > 0 &&
                string.Equals(p[field] as string, text, StringComparison.OrdinalIgnoreCase));
        }
    }
}
