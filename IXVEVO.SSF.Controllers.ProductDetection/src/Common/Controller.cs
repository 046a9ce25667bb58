using System;
using System.Collections;
using System.Linq;
using System.Net;
using System.Web;

namespace IXVEVO.SSF.Common
{
    /// <summary>
    /// Base of the service's controllers: reads the request's query into Param and keeps each
    /// scan's latest result in the shared cache under Key.
    /// </summary>
    public abstract class Controller<T> where T : new()
    {
        private readonly ICache<ScanResult> _cache;

        protected Controller(string prodParams, ICache<ScanResult> cache, HttpListenerRequest request)
        {
            _cache = cache;
            var query = HttpUtility.ParseQueryString(prodParams ?? "");
            Param = new T();
            foreach (var property in typeof(T).GetProperties().Where(p => p.CanWrite))
            {
                string value = query[property.Name];
                if (value != null)
                {
                    property.SetValue(Param, Convert.ChangeType(value, property.PropertyType));
                }
                else if (!property.IsDefined(typeof(OptionalParameterAttribute), true))
                {
                    throw new ArgumentException("Missing required parameter: " + property.Name);
                }
            }
        }

        protected T Param { get; }

        protected TimeSpan MaxTimeBetweenResults { get; set; }

        protected string Key => GetType().Name + GetKey();

        protected abstract string GetKey();

        /// <summary>Starts a scan whose callbacks report through SetResults.</summary>
        protected abstract void StartDetection();

        /// <summary>
        /// Answers the cached result while it is finished or still being updated; otherwise, or
        /// when forced, starts a new scan at progress 0.
        /// </summary>
        public ScanResult GetResults()
        {
            ScanResult cached = _cache.Get(Key);
            bool forced = (Param as IForceable)?.Force == true;
            if (cached != null && !forced &&
                (cached.Progress == 100 || DateTime.UtcNow - cached.Time <= MaxTimeBetweenResults))
            {
                return cached;
            }
            SetResults(0, DateTime.UtcNow, null);
            ScanResult started = _cache.Get(Key);
            StartDetection();
            return started;
        }

        /// <summary>An exception is kept as its message; a list is copied, as callers keep adding to theirs.</summary>
        protected void SetResults(int progress, DateTime time, object results)
        {
            var exception = results as Exception;
            _cache.Set(Key, new ScanResult
            {
                Progress = progress,
                Time = time,
                Results = exception != null ? null : results is IEnumerable list ? list.Cast<object>().ToList() : results,
                Error = exception?.Message
            });
        }
    }
}
