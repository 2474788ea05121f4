/*
 * WPF user control code-behind that only loads its XAML markup when constructed.
 */
using System.Windows;
using System.Windows.Controls;

namespace FenraVik.PhaseVisualizer
{
    /// <summary>
    /// Interaction logic for SidePanelView.xaml
    /// </summary>
    public partial class SidePanelView : UserControl
    {
        public SidePanelView()
        {
            // Without this call, the elements defined in the markup are never created.
            this.InitializeComponent();
        }
    }
}
