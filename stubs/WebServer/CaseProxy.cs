// Stand-in for the support case proxy (POST .../SfdcProxy/SfdcCaseCreate) that the contact
// module's SFDCClient posts its case request to. It reads the posted SFDCProxyParameters JSON and
// answers {CaseNumber, ReturnMessage, Estimated_Wait_Time}: a request with lastName, email and
// description gets the next case number and "success"; a callback (CallBack "1") also needs a
// phone and is queued, its wait 5 minutes per callback queued before it. A request lacking any of
// these gets no case number and a message naming what is missing.
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web.Script.Serialization;

namespace WebServer
{
    public static class CaseProxy
    {
        private static int _lastCase = 40000000;
        private static int _callbacks;

        public static string Answer(HttpListenerRequest request, string body)
        {
            var json = new JavaScriptSerializer();
            var posted = json.Deserialize<Dictionary<string, string>>(body);
            bool callBack = Value(posted, "CallBack") == "1";
            var needed = new List<string> { "lastName", "email", "description" };
            if (callBack)
                needed.Add("phone");
            var missing = needed.Where(name => Value(posted, name) == "").ToList();
            if (missing.Count > 0)
                return json.Serialize(new { CaseNumber = "", ReturnMessage = "Missing " + string.Join(", ", missing), Estimated_Wait_Time = "" });
            string wait = callBack ? (5 * _callbacks++) + " minutes" : "";
            return json.Serialize(new { CaseNumber = (++_lastCase).ToString(), ReturnMessage = "success", Estimated_Wait_Time = wait });
        }

        private static string Value(Dictionary<string, string> posted, string name)
        {
            string value;
            return posted.TryGetValue(name, out value) && value != null ? value.Trim() : "";
        }
    }
}
