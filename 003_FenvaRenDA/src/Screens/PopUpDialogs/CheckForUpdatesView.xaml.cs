using System.Windows;

namespace FenvaRen.DA.Screens.PopUpDialogs
{
    /// <summary>
    /// Interaction logic for CheckForUpdatesView.xaml
    /// </summary>
    public partial class CheckForUpdatesView : Window
    {
        public CheckForUpdatesView()
        {
            InitializeComponent();
        }
    }
}
