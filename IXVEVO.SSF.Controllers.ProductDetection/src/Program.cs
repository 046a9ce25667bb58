/*
 * Runs an HTTP listener that sends each request to a detection controller chosen by URL path and
 * writes the resulting ScanResult as JSON. Main takes the prefix from the first argument or else
 * the ServicePrefix setting, starts listening, and then blocks. Start accepts requests on a
 * background thread and answers each one on the thread pool. All requests share one cache, so a
 * scan started by one request is seen by later requests for the same key.
 */
using System;
using System.Net;
using System.Threading;
using System.Web.Script.Serialization;
using IXVEVO.SSF.Common;

namespace IXVEVO.SSF.Controllers.ProductDetection
{
    /// <summary>
    /// The local product detection service: hands each request to the controller its path names,
    /// with one cache shared by all requests, and answers the scan result as JSON.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // A command-line argument overrides the config setting; HttpListener requires the
            // prefix to end in '/'.
            string prefix = args.Length > 0 ? args[0] : SsfConfigurationManager.AppSettings["ServicePrefix"];
            Start(prefix, new InMemoryCache<ScanResult>());
            Console.WriteLine("Product detection service listening on " + prefix);
            // The accept loop runs on a background thread, which would not keep the process alive,
            // so the main thread sleeps forever.
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Listens on prefix until the returned listener is stopped.</summary>
        public static HttpListener Start(string prefix, ICache<ScanResult> cache)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        // GetContext blocks until a request arrives. Stopping the listener makes
                        // it throw, which ends the loop and the thread.
                        context = listener.GetContext();
                    }
                    catch (Exception)
                    {
                        return; // stopped
                    }
                    // Answering off the accept thread keeps a slow GetResults from delaying later
                    // requests.
                    ThreadPool.QueueUserWorkItem(_ => Answer(context, cache));
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        private static void Answer(HttpListenerContext context, ICache<ScanResult> cache)
        {
            HttpListenerRequest request = context.Request;
            string query = request.Url.Query;
            string body;
            try
            {
                ScanResult result;
                // Only the path selects the controller. The query string goes to the controller's
                // constructor, which throws ArgumentException when a required parameter is
                // missing.
                switch (request.Url.AbsolutePath)
                {
                    case "/ProductDetection":
                        result = new ProductDetectionController(query, cache, request).GetResults();
                        break;
                    case "/Identification":
                        result = new IdentificationController(query, cache, request).GetResults();
                        break;
                    default:
                        throw new ArgumentException("Unknown path: " + request.Url.AbsolutePath);
                }
                body = new JavaScriptSerializer().Serialize(result);
                context.Response.ContentType = "application/json";
            }
            catch (Exception e)
            {
                // Any exception, including an unknown path or a missing parameter, becomes a 400
                // response with the message as the body.
                body = e.Message;
                context.Response.StatusCode = 400;
            }
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(body);
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            // Close sends the response on both the success and the error path.
            context.Response.Close();
        }
    }
}
