using System.Windows.Controls; 
using IXVEVO.SupportFramework.Localization;

namespace ContactTechnicalSupport.Controls
{
    /// <summary>
    /// Interaction logic for Connect.xaml
    /// </summary>
    public partial class Connect : UserControl
    {
        public Connect()
        {
            InitializeComponent();

            
        }
    }
}
