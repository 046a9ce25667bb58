// Stand-in for the outside web services the program calls, which cannot be had here. One small
// HTTP server: each path is answered by a handler in its own file, listed once in Handlers.
// Usage: mono WebServer.exe [prefix]   (default http://localhost:8089/)
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace WebServer
{
    public static class Program
    {
        /// <summary>Path → handler(request, request body) → JSON answer.</summary>
        private static readonly Dictionary<string, Func<HttpListenerRequest, string, string>> Handlers =
            new Dictionary<string, Func<HttpListenerRequest, string, string>>(StringComparer.OrdinalIgnoreCase)
            {
                { "/Solutions/ProductIdentification", ProductIdentification.Answer },
                { "/SfdcProxy/SfdcCaseCreate", CaseProxy.Answer },
                { "/ServiceCenterLocator/Search", ServiceCenters.Answer },
            };

        /// <summary>Reads a JSON data file shipped beside the program.</summary>
        internal static List<Dictionary<string, object>> ReadData(string fileName)
        {
            return new System.Web.Script.Serialization.JavaScriptSerializer().Deserialize<List<Dictionary<string, object>>>(
                File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName)));
        }

        public static void Main(string[] args)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(args.Length > 0 ? args[0] : "http://localhost:8089/");
            listener.Start();
            Console.WriteLine("Stand-in web server listening on " + string.Join(" ", listener.Prefixes));
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                // Repeated slashes count as one, as on most web servers ("base/" + "/path").
                string path = Regex.Replace(context.Request.Url.AbsolutePath, "/{2,}", "/");
                string answer;
                if (!Handlers.TryGetValue(path, out var handler))
                {
                    context.Response.StatusCode = 404;
                    answer = "No handler for " + path;
                }
                else
                {
                    try
                    {
                        answer = handler(context.Request, body);
                        context.Response.ContentType = "application/json";
                    }
                    catch (Exception e)
                    {
                        context.Response.StatusCode = 500;
                        answer = e.Message;
                    }
                }
                byte[] bytes = Encoding.UTF8.GetBytes(answer);
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }
    }
}
