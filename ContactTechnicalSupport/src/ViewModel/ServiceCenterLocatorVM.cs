using System.Collections.ObjectModel;
using System.Windows.Controls;
using ContactTechnicalSupport.Controls;
using ContactTechnicalSupport.Model;

namespace ContactTechnicalSupport.ViewModel
{
    /// <summary>The service-centre locator's state: the search input and the map page shown beside it.</summary>
    public class ServiceCenterLocatorVM
    {
        public WebBrowserWF ChatWebBrowser { get; private set; }
        public string CityOrZipCode { get; set; }
        public int Radius { get; set; }
        public string Country { get { return SFDCClient.GetCCC(); } }
        public ObservableCollection<ServiceCenter> ServiceCenters { get; } = new ObservableCollection<ServiceCenter>();

        public ServiceCenterLocatorVM()
        {
            ChatWebBrowser = CreateBrowser(null, "United States", "", "", "");
        }

        /// <summary>Fills ServiceCenters with the centres within Radius of CityOrZipCode, nearest first.</summary>
        public void Search()
        {
            ServiceCenters.Clear();
            foreach (ServiceCenter sc in new ServiceCenterClient().GetServiceCenters(CityOrZipCode, Radius))
            {
                ServiceCenters.Add(sc);
            }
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
