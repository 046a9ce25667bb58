using System.Windows.Controls; 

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
