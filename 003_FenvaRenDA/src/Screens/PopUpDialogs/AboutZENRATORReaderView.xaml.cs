/*
 * Code-behind of the About dialog's view; the constructor only loads the layout defined in XAML
 * through InitializeComponent.
 */
using System.Windows.Controls;

namespace FenvaRen.DA.Screens.PopUpDialogs
{
    /// <summary>
    /// Interaction logic for AboutZENRATORReaderView.xaml
    /// </summary>
    public partial class AboutZENRATORReaderView : UserControl
    {
        public AboutZENRATORReaderView()
        {
            InitializeComponent();
        }
    }
}
