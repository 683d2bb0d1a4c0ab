using System.Windows;

namespace FenvaRen.DA.Screens.PopUpDialogs
{
    /// <summary>
    /// Interaction logic for DialogView.xaml
    /// </summary>
    public partial class DialogView : Window
    {
        public DialogView()
        {
            InitializeComponent();
        }
    }
}
