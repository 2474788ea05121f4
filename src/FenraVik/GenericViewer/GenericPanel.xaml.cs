/*
 * WPF user control whose visual content comes entirely from its XAML markup.
 */
using System.Windows.Controls;

namespace FenraVik.GenericViewer
{
    public partial class GenericPanel : UserControl
    {
        public GenericPanel()
        {
            // Loads that markup; named child elements exist only after this call.
            InitializeComponent();
        }
    }
}
