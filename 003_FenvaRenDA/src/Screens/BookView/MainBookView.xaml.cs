using System.Windows.Controls;

namespace FenvaRen.DA.Screens.BookView
{
    /// <summary>
    /// The reading area: a tab per screen of MainBookViewModel (the book content and the docked
    /// popups), each shown through its own view.
    /// </summary>
    public partial class MainBookView : UserControl
    {
        public MainBookView()
        {
            InitializeComponent();
        }
    }
}
