/*
 * Code-behind for a WPF user control whose constructor only loads its XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace FenraVik.AssemblyViewer
{
    public partial class AssemblyViewerView : UserControl
    {
        public AssemblyViewerView()
        {
            InitializeComponent();
        }
    }
}
