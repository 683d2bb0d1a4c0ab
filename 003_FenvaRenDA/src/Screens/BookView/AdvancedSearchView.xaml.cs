using System.Windows.Controls;

namespace FenvaRen.DA.Screens.BookView
{
    /// <summary>
    /// Search in the open book: the words, notes included or not, the whole book or one chapter.
    /// </summary>
    public partial class AdvancedSearchView : UserControl
    {
        public AdvancedSearchView()
        {
            InitializeComponent();
        }
    }
}
