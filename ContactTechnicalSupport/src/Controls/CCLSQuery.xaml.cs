/*
 * Code-behind for a WPF user control; its constructor only loads the control's XAML-defined
 * content through InitializeComponent.
 */
using System.Windows.Controls;
using System.Windows.Markup;
using ContactTechnicalSupport.Model;
using Microsoft.Win32;


namespace ContactTechnicalSupport.Controls
{
    public partial class CCLSQuery : System.Windows.Controls.UserControl
    {
        public CCLSQuery()
        {
            this.InitializeComponent();
        }
    }
}
