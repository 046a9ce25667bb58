/*
 * Builds the segment item view from its XAML markup and holds no logic beyond that initialization.
 */
using System.Windows.Controls; 
using ContactTechnicalSupport.Model;

namespace ContactTechnicalSupport.Controls
{
    /// <summary>
    /// Interaction logic for SegmentItem.xaml
    /// </summary>
    public partial class SegmentItem : UserControl
    {
        public SegmentItem()
        {
            InitializeComponent();
        }
    }
}
