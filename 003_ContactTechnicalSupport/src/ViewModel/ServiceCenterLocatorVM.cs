using System.Windows.Controls;
using ContactTechnicalSupport.Controls;

namespace ContactTechnicalSupport.ViewModel
{
    /// <summary>The service-centre locator's state: the search input and the map page shown beside it.</summary>
    public class ServiceCenterLocatorVM
    {
        public WebBrowserWF ChatWebBrowser { get; private set; }
        public string CityOrZipCode { get; set; }
        public int Radius { get; set; }

        public ServiceCenterLocatorVM()
        {
            ChatWebBrowser = CreateBrowser(null, "United States", "", "", "");
        }

        /// <summary>Replaces the map page shown over the placement target with the one for these values.</summary>
        public void WebBrowserNavigate(Border target, string country, string lat, string lng, string param)
        {
            ChatWebBrowser.Hide();
            ChatWebBrowser = CreateBrowser(target, country, lat, lng, param);
        }

        // Each page is shown once it has loaded.
        private static WebBrowserWF CreateBrowser(Border target, string country, string lat, string lng, string param)
        {
            WebBrowserWF browser = null;
            browser = new WebBrowserWF(() => browser.Show(), target, country, lat, lng, param);
            return browser;
        }
    }
}
