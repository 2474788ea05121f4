/*
 * Dialog that asks for a user attribute name. UserAttribute starts empty and takes the text box
 * value only when the close button is clicked, which also sets DialogResult to true and so closes
 * the window.
 */
using Fusion;
using System.Windows;

namespace FenraVik.GenericViewer
{
    /// <summary>
    /// Interaction logic for InputUDA.xaml
    /// </summary>
    public partial class InputUda : Window
    {
        public InputUda()
        {
            InitializeComponent();
            UserAttribute = string.Empty;

        }
        private string _userAttribute;

        public string UserAttribute
        {
            get
            {
                return _userAttribute;
            }
            private set
            {
                _userAttribute = value;
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            UserAttribute = attributeInput.Text;
            this.DialogResult = true;
        }
    }
}
