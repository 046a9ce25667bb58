// Stand-in for the service-centre locator service (POST .../ServiceCenterLocator/Search) that the
// contact module's ServiceCenterClient posts its ServiceCentersParameters JSON to. It places the
// posted Address at the first centre of servicecenters.json (beside the program) whose city or
// zip code it names, and answers the centres of the posted CountryCd within Radius kilometres of
// that place, nearest first, each with its distance; an address it cannot place gets [].
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web.Script.Serialization;

namespace WebServer
{
    public static class ServiceCenters
    {
        public static string Answer(HttpListenerRequest request, string body)
        {
            var json = new JavaScriptSerializer();
            var centres = Program.ReadData("servicecenters.json");
            var posted = json.Deserialize<Dictionary<string, object>>(body);
            string address = Convert.ToString(posted["Address"]).Trim();
            var place = centres.FirstOrDefault(c => string.Equals((string)c["city"], address, StringComparison.OrdinalIgnoreCase)
                                                 || (string)c["zipCd"] == address);
            if (place == null)
                return "[]";
            foreach (var centre in centres)
                centre["distance"] = Math.Round(Kilometres(place, centre), 1);
            return json.Serialize(centres
                .Where(c => string.Equals((string)c["countryCd"], Convert.ToString(posted["CountryCd"]), StringComparison.OrdinalIgnoreCase)
                         && (double)c["distance"] <= Convert.ToDouble(posted["Radius"]))
                .OrderBy(c => (double)c["distance"]).ToList());
        }

        // Great-circle distance (haversine) between two centres' latitude/longitude.
        private static double Kilometres(Dictionary<string, object> a, Dictionary<string, object> b)
        {
            Func<Dictionary<string, object>, string, double> rad = (c, name) => Convert.ToDouble(c[name]) * Math.PI / 180;
            double dLat = rad(b, "latitude") - rad(a, "latitude"), dLng = rad(b, "longitude") - rad(a, "longitude");
            double h = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(rad(a, "latitude")) * Math.Cos(rad(b, "latitude")) * Math.Pow(Math.Sin(dLng / 2), 2);
            return 2 * 6371 * Math.Asin(Math.Sqrt(h));
        }
    }
}
