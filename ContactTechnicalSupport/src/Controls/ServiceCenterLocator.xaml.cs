/*
 * Lets the user search for service centers and shows them on a map page hosted in a floating
 * Windows Forms browser. ServiceCenterLocator passes the typed city or zip and the radius to its
 * view model and runs searches. When an item is selected, or when the result list changes
 * visibility, it sends coordinates and HTML-encoded phone and street text to the view model's
 * WebBrowserNavigate. WebBrowserWF fills an embedded map template, writes it to a temp file, loads
 * it in a borderless Form, and keeps that Form positioned over a WPF placeholder by following the
 * owner window's moves and the placeholder's resizes. AddToWPFControl must run before Show or
 * OnSizeLocationChanged, since both use the owner and placeholder it records.
 */
using System.Windows;
using System.Windows.Controls;
using IXVEVO.SupportFramework.Common;
using System.IO;
using System.Collections.Generic;
using System.Text;
using ContactTechnicalSupport.Model;
using System.Windows.Media;
using System;
using System.Windows.Threading;
using System.Windows.Interop;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Globalization;

using System.Web.Script.Serialization;
using System.Web;
 

namespace ContactTechnicalSupport.Controls
{
    /// <summary>
    /// Interaction logic for ServiceCenterLocator.xaml
    /// </summary>

    public partial class ServiceCenterLocator : System.Windows.Controls.UserControl
    {
        #region constructors
        public ServiceCenterLocator()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(ServiceCenterLocator_Loaded);

        }

        /// <summary>
        /// Runs on every load. Setting the radius to "20" raises txtRadius_TextChanged, which also
        /// pushes 20 into the view model if one is set; the handler then picks the SegmentItem
        /// template, focuses the search box and hands the browser placeholder to the view model's
        /// browser.
        /// </summary>
        void ServiceCenterLocator_Loaded(object sender, RoutedEventArgs e)
        {
            this.txtRadius.Text = "20";
            this.lstSegments.ItemTemplate = this.FindResource("SegmentItem") as DataTemplate;

            this.CityOrZip.Focus();
            ViewModel.ServiceCenterLocatorVM vm = this.DataContext as ViewModel.ServiceCenterLocatorVM;
            if (vm != null)
            {
                vm.ChatWebBrowser.AddToWPFControl(this._webBrowserPlacementTarget);
            }
        }

        /// <summary>
        /// Whitespace-only input disables Search and keeps the view model's previous CityOrZipCode.
        /// Any other input is passed on untrimmed and enables Search, so " Austin " is sent with
        /// its spaces.
        /// </summary>
        private void CityOrZip_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(this.CityOrZip.Text.Trim()))
            {
                this.Search.IsEnabled = false;
                return;
            }
            ViewModel.ServiceCenterLocatorVM vm = this.DataContext as ViewModel.ServiceCenterLocatorVM;
            if (vm != null)
            {
                vm.CityOrZipCode = this.CityOrZip.Text;
            }
            this.Search.IsEnabled = true;
        }

        /// <summary>
        /// Only text that parses as an int updates Radius. Empty or non-numeric text such as "2x"
        /// keeps the last good value, while "-5" parses and is passed on.
        /// </summary>
        private void txtRadius_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(this.txtRadius.Text.Trim()))
            {
                int radius = 0;
                if (int.TryParse(this.txtRadius.Text.Trim(), out radius))
                {
                    ViewModel.ServiceCenterLocatorVM vm = this.DataContext as ViewModel.ServiceCenterLocatorVM;
                    if (vm != null)
                    {
                        vm.Radius = radius;
                    }
                }
            }
        }

        private void Search_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.ServiceCenterLocatorVM vm = this.DataContext as ViewModel.ServiceCenterLocatorVM;
            if (vm != null)
            {
                vm.Search();
            }
        }

        /// <summary>
        /// Centers the map on the chosen center. Invariant culture keeps a dot as the decimal
        /// separator, so 47.6 is sent as "47.6" even under a locale that writes "47,6". Phone and
        /// street are HTML-encoded because the "&lt;br&gt;" joining them shows the text is treated
        /// as HTML.
        /// </summary>
        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ServiceCenter sc = lstServiceCenters.SelectedItem as ServiceCenter;
            if(sc != null)
            {
                string lat = sc.latitude.ToString(CultureInfo.InvariantCulture);
                string lng = sc.longitude.ToString(CultureInfo.InvariantCulture);

                ViewModel.ServiceCenterLocatorVM vm = this.DataContext as ViewModel.ServiceCenterLocatorVM;
                if (vm != null)
                {
                    vm.WebBrowserNavigate(this._webBrowserPlacementTarget, txtCountry.Text, lat, lng, "ServiceCenters:" + System.Net.WebUtility.HtmlEncode(sc.phone) + "<br>" + System.Net.WebUtility.HtmlEncode(sc.street1));
                }
            }              
        }

        #endregion

        /// <summary>
        /// This runs on both showing and hiding, and only when the list has items. Each
        /// ServiceCenter adds "|lat_lng_phone_street", and Substring(1) drops the leading bar, so
        /// two centers give "lat1_lng1_phone1_street1|lat2_lng2_phone2_street2"; the map centers on
        /// the first.
        /// </summary>
        private void lstServiceCenters_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (lstServiceCenters.Items != null && lstServiceCenters.Items.Count > 0)
            {
                List<ServiceCenter> searchResult = new List<ServiceCenter>();
                foreach( object item in lstServiceCenters.Items)
                {
                    ServiceCenter sc = item as ServiceCenter;
                    if(sc != null)
                    {
                        searchResult.Add(sc);
                    }
                }

                StringBuilder param = new StringBuilder();
                foreach (ServiceCenter sc in searchResult)
                {
                    param.Append("|" + sc.latitude.ToString(CultureInfo.InvariantCulture) + "_" + sc.longitude.ToString(CultureInfo.InvariantCulture) + "_" + System.Net.WebUtility.HtmlEncode(sc.phone) + "_" + System.Net.WebUtility.HtmlEncode(sc.street1));
                }
                
                ViewModel.ServiceCenterLocatorVM vm = this.DataContext as ViewModel.ServiceCenterLocatorVM;
                if (vm != null)
                {
                    vm.WebBrowserNavigate(this._webBrowserPlacementTarget, txtCountry.Text, searchResult[0].latitude.ToString(CultureInfo.InvariantCulture), searchResult[0].longitude.ToString(CultureInfo.InvariantCulture), param.ToString().Substring(1));
                }
            }
        }
    }

    /// <summary>
    /// COM visibility is needed because the instance is set as the browser's ObjectForScripting,
    /// which exposes its public methods, such as CaseAssigned, to page script through
    /// window.external.
    /// </summary>
    [ComVisible(true), PermissionSetAttribute(SecurityAction.Demand, Name = "FullTrust")]
    public class WebBrowserWF
    {
        #region members and constructor
        Window _owner;
        FrameworkElement _placementTarget;
        Form _form;
        System.Windows.Forms.WebBrowser _wb;
        /// <summary>
        /// Called after each completed navigation and from CaseAssigned; the creator supplies it.
        /// </summary>
        WebBrowserReadyCallback _readyCallback;
        bool _noticeIfCaseAssigned = false;

        /// <summary>
        /// Counts navigations to the chat-related paths checked in _wb_Navigated.
        /// </summary>
        private int _iStepLoading = 0;
        private bool _bidirectionalLanguage;
        public delegate void WebBrowserReadyCallback();

        /// <summary>
        /// Builds a borderless Form filled by a WebBrowser, then fills the embedded map template
        /// and loads it; a given placeholder is registered first. If the template reads as empty,
        /// nothing is navigated and the callback never fires from navigation.
        /// </summary>
        public WebBrowserWF(WebBrowserReadyCallback callBack, Border placeHolder, string country = "United States", string lat = "", string lng = "", string param = "")
        {
            if (placeHolder != null)
            {
                this.AddToWPFControl(placeHolder);
            }

            _readyCallback = callBack;

            // This is read once here; OnSizeLocationChanged uses it to decide on which side of the
            // target point the form is placed.
            _bidirectionalLanguage = IXVEVO.SupportFramework.Common.AppProperties.SupportAssistantCommon.IsBidirectionalLanguage;

            // SuspendLayout holds layout during the setup below until ResumeLayout(false) and
            // PerformLayout run once at the end.
            _form = new Form();
            _form.SuspendLayout();
            _wb = new System.Windows.Forms.WebBrowser();

            _wb.Dock = System.Windows.Forms.DockStyle.Fill;
            _wb.Location = new System.Drawing.Point(3, 3);
            _wb.Margin = new System.Windows.Forms.Padding(5);
            _wb.MinimumSize = new System.Drawing.Size(20, 20);
            _wb.ScrollBarsEnabled = false;
            _wb.WebBrowserShortcutsEnabled = false;
            _wb.AllowWebBrowserDrop = false;
            // Page script can call this object's public members through window.external.
            _wb.ObjectForScripting = this;

            _wb.Navigated += _wb_Navigated;

            _form.Dock = System.Windows.Forms.DockStyle.Fill;
            _form.Padding = new System.Windows.Forms.Padding(2, 0, 2, 0);
            _form.BackColor = System.Drawing.Color.DarkGray;
            _form.MinimumSize = new System.Drawing.Size(275, 275);
            // With no taskbar entry and no border, the form looks like part of the WPF window
            // rather than a separate window.
            _form.ShowInTaskbar = false;
            _form.FormBorderStyle = FormBorderStyle.None;
            _form.Controls.Add(_wb);
            _form.ResumeLayout(false);
            _form.PerformLayout();
            _form.SizeChanged += _form_SizeChanged;

            string html = "";
            
            // Empty coordinates fall back to fixed defaults, and other values are inserted as
            // given, so callers must pass dot-decimal strings as the locator does.
            string latitude = string.IsNullOrEmpty(lat) ? "37.37028" : lat;
            string longitude = string.IsNullOrEmpty(lng) ? "-122.04056" : lng;

            // If the resource name doesn't match, GetManifestResourceStream returns null and the
            // StreamReader constructor throws.
            using (Stream stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("ContactTechnicalSupport.Controls.GoogleMap.html"))
            using (StreamReader reader = new StreamReader(stream))
            {
                html = reader.ReadToEnd();
            }

            if (!string.IsNullOrEmpty(html))
            {
                // Every occurrence of each bracketed token is replaced; [ServiceCenters] stays in
                // the page as is when param is empty.
                html = html.Replace("[latValue]", latitude);
                html = html.Replace("[lngValue]", longitude);
                html = html.Replace("[country]", country);

                if(!string.IsNullOrEmpty(param))
                {
                    html = html.Replace("[ServiceCenters]", param);
                }
                  
                // The page is loaded from a fixed Map.html in the temp folder, so each new
                // instance overwrites the previous file.
                string path = Path.Combine(Path.GetTempPath(), "Map.html");
                StreamWriter sw = new StreamWriter(path);
                sw.Write(html);
                sw.Close();
                _wb.Navigate(path);
            }


 
        }

        /// <summary>
        /// Repaints after a resize so the hosted page is redrawn at the new size.
        /// </summary>
        void _form_SizeChanged(object sender, EventArgs e)
        {
            if (_form != null)
            {
                this._form.Refresh();
            }
        }

        /// <summary>
        /// Paths are lowercased so the substring checks ignore case, and each navigation containing
        /// one of the three fragments raises the count. Once the count passes 2, _firstTag is
        /// cleared if _noticeIfCaseAssigned is false.
        /// </summary>
        void _wb_Navigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            if (e != null)
            {
                string url = e.Url.AbsolutePath.ToLowerInvariant();
                if (url.Contains("saytext") || url.Contains("chatview") || url.Contains("chatuserskim"))
                {
                    this._iStepLoading++;
                }

                if (this._iStepLoading > 2 && _firstTag && !_noticeIfCaseAssigned)
                {
                    _firstTag = false;
                }

                // Each completed navigation reports ready once; the map page is shown by it.
                this._readyCallback();
            }
        }
        #endregion

        bool _firstTag = true;

        /// <summary>
        /// Reports ready at most once. It needs both flags set and clears _firstTag before calling
        /// the callback, so a second call does nothing.
        /// </summary>
        public void CaseAssigned()
        {
            if (_firstTag && _noticeIfCaseAssigned)
            {
                _firstTag = false;

                this._readyCallback();
            }
        }

        /// <summary>
        /// This method registers a WPF element as the placementTarget for the popup.
        /// </summary>
        /// <param name="placementTarget">WPF FrameworkElement to be assigned as the placementTarget for show()</param>
        public void AddToWPFControl(FrameworkElement placementTarget)
        {
            // A repeated call (the control loads again) moves the handlers instead of adding more.
            if (_owner != null)
            {
                _owner.LocationChanged -= Owner_LocationChanged;
                _placementTarget.SizeChanged -= PlacementTarget_SizeChanged;
            }

            _placementTarget = placementTarget;

            // Window.GetWindow returns null for an element not yet in a window, and the
            // subscription below would then throw, so this must be called after the target is
            // loaded.
            _owner = Window.GetWindow(placementTarget); // owner must be a Window

            _owner.LocationChanged += Owner_LocationChanged;
            _placementTarget.SizeChanged += PlacementTarget_SizeChanged;
        }

        void Owner_LocationChanged(object d, EventArgs e) { OnSizeLocationChanged(); }

        void PlacementTarget_SizeChanged(object d, System.Windows.SizeChangedEventArgs e) { OnSizeLocationChanged(); }

        /// <summary>
        /// This method positions the invisible popup and makes it visible.  
        /// This method should only be called after _owner and placementTarget have been assigned in AddToWPFControl()
        /// </summary>
        public void Show()
        {
            // A temporary NativeWindow wraps the WPF window's handle so that Form.Show can take it
            // as owner, keeping the form above that window. ReleaseHandle at the end detaches the
            // wrapper without destroying the WPF window.
            NativeWindow ownerNativeWindow = new NativeWindow();
            ownerNativeWindow.AssignHandle(((HwndSource)PresentationSource.FromVisual(_owner)).Handle);
            // Position and size are synced before the first show, so the form does not appear at
            // its default location.
            OnSizeLocationChanged();
            if (!_form.Visible)
            {
                _form.Show(ownerNativeWindow);
            }
            else
            {
                _form.Refresh();
            }
            _wb.Visible = true;
            ownerNativeWindow.ReleaseHandle();
        }

        /// <summary>
        /// Hides both the form and the browser; Show makes both visible again after re-syncing the
        /// position.
        /// </summary>
        public void Hide()
        {
            _form.Visible = false;
            _wb.Visible = false;
        }

        /// <summary>
        /// this method synchronizes the invisible popup's size and location
        /// with the placementTarget FrameworkElement's size and location.
        /// </summary>
        public void OnSizeLocationChanged()
        {
            // Coordinates go from owner-relative DIPs to device pixels to screen pixels, because
            // MoveWindow and the form region work in physical pixels.
            HwndSource owner = (HwndSource)PresentationSource.FromVisual(_owner);

            CompositionTarget compositionTarget = owner.CompositionTarget;

            Point elementPoint = _placementTarget.TranslatePoint(new Point(), _owner);
            elementPoint = compositionTarget.TransformToDevice.Transform(elementPoint);
            Win32.POINT wpfClientLocation = new Win32.POINT(elementPoint);
            Win32.ClientToScreen(owner.Handle, ref wpfClientLocation);
            
            double actualWidth = _placementTarget.ActualWidth;
            double actualHeight = _placementTarget.ActualHeight;

            // Unless the target is exactly half the owner's width minus 50, the size is derived
            // from the owner. For example, an owner of 1000x700 with the target at Y 100 gives
            // 1000*3/5-20 = 580 wide and 700-100-8-45 = 547 high.
            if (_owner.ActualWidth / 2 - 50 != actualWidth)
            {
                actualWidth = _owner.ActualWidth * 3 / 5 - 20;
                actualHeight = _owner.ActualHeight - elementPoint.Y - 8 - 45;
            }

            Point size = new Point(actualWidth, actualHeight);
            // At 150% scaling, the 580x547 DIP size becomes 870 by about 820 device pixels.
            size = compositionTarget.TransformToDevice.Transform(size);
            Win32.POINT wpfClientSize = new Win32.POINT(size);

            // The region clips the form to the computed size from its own origin, with corners
            // rounded by a 4x4 ellipse.
            IntPtr region = CreateRoundRectRgn(0, 0, wpfClientSize.X, wpfClientSize.Y, 4, 4);
            _form.Region = System.Drawing.Region.FromHrgn(region);
            // FromHrgn copies the region, so the native one is deleted here.
            DeleteObject(region);

            // For right-to-left languages the form is shifted left by its width, so its right edge
            // sits on the target point; otherwise its left edge does.
            if (_bidirectionalLanguage)
            {
                Win32.MoveWindow(_form.Handle, wpfClientLocation.X - wpfClientSize.X, wpfClientLocation.Y, wpfClientSize.X, wpfClientSize.Y, true);
            }
            else
            {
                Win32.MoveWindow(_form.Handle, wpfClientLocation.X, wpfClientLocation.Y, wpfClientSize.X, wpfClientSize.Y, true);
            }
        }

        /// <summary>
        /// Returns a native GDI region handle that the caller owns and must free with DeleteObject.
        /// </summary>
        [DllImport("Gdi32.dll", EntryPoint = "CreateRoundRectRgn")]
        private static extern IntPtr CreateRoundRectRgn(
    int nLeftRect,      // x-coordinate of upper-left corner
    int nTopRect,       // y-coordinate of upper-left corner
    int nRightRect,     // x-coordinate of lower-right corner
    int nBottomRect,    // y-coordinate of lower-right corner
    int nWidthEllipse,  // width of ellipse
    int nHeightEllipse  // height of ellipse
);

        [DllImport("Gdi32.dll", EntryPoint = "DeleteObject")]
        private static extern bool DeleteObject(IntPtr hObject);
    }

}
