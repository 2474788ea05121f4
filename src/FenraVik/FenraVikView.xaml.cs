using System.Windows;
using System.Windows.Controls;

using Tekla.Structures.Dialog;

namespace FenraVik
{
    /// <summary>
    /// Interaction logic for FenraVikView.xaml
    /// </summary>
    public partial class FenraVikView : UserControl
    {
        /// <summary>
        /// The matching XAML shows the three panels, each bound to its view model.
        /// </summary>
        public FenraVikView()
        {
            // Loads the XAML markup; it must run first in the constructor.
            InitializeComponent();
        }
    }
}
