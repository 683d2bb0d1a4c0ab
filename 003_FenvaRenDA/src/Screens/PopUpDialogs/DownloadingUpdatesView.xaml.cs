using System.Windows;

namespace FenvaRen.DA.Screens.PopUpDialogs
{
    /// <summary>
    /// Interaction logic for DownloadingUpdatesView.xaml
    /// </summary>
    public partial class DownloadingUpdatesView : Window
    {
        public DownloadingUpdatesView()
        {
            InitializeComponent();
        }
    }
}
