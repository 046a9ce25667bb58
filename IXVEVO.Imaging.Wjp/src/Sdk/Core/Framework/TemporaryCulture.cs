using System;
using System.Globalization;
using System.Threading;

namespace IXVEVO.Imaging.Wjp.Sdk.Core.Framework
{
    /// <summary>
    /// Sets the thread's culture for a using block and puts the old one back on Dispose.
    /// </summary>
    public class TemporaryCulture : IDisposable
    {
        private readonly CultureInfo _old;

        public TemporaryCulture(CultureInfo culture)
        {
            _old = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = culture;
        }

        public void Dispose()
        {
            Thread.CurrentThread.CurrentCulture = _old;
        }
    }
}
