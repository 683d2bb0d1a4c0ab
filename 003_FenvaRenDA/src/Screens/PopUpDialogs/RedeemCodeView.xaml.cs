using System.Windows;

namespace FenvaRen.DA.Screens.PopUpDialogs
{
    /// <summary>
    /// Interaction logic for RedeemCodeView.xaml
    /// </summary>
    public partial class RedeemCodeView : Window
    {
        public RedeemCodeView()
        {
            InitializeComponent();
        }
    }
}
