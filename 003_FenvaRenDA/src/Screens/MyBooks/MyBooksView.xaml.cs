using System.Windows.Controls;

namespace FenvaRen.DA.Screens.MyBooks
{
    /// <summary>
    /// Interaction logic for MyBooksView.xaml
    /// </summary>
    public partial class MyBooksView : UserControl
    {
        public MyBooksView()
        {
            InitializeComponent();
        }
    }
}
