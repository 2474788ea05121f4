using System.Windows;
using System.Windows.Controls;

// template-added
using Tekla.Structures.Dialog;
// template-added

namespace FenraVik
{
    /// <summary>
    /// Interaction logic for FenraVikView.xaml
    /// </summary>
    public partial class FenraVikView : UserControl
    {
        /// <summary>
        /// The matching XAML declares no child elements, so this control renders nothing.
        /// </summary>
        public FenraVikView()
        {
            // Loads the XAML markup; it must run first in the constructor.
            InitializeComponent();
        }
    }
}
