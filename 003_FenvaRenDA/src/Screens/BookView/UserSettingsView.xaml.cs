using System.Windows.Controls;

namespace FenvaRen.DA.Screens.BookView
{
    /// <summary>
    /// The reader's page settings: font size, text and background colours, page layout.
    /// </summary>
    public partial class UserSettingsView : UserControl
    {
        public UserSettingsView()
        {
            InitializeComponent();
        }
    }
}
