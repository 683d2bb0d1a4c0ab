using Caliburn.Micro;
using System.Windows;
using System.Windows.Controls;

namespace FenvaRen.DA.Screens.HomePage
{
	/// <summary>
	/// Interaction logic for HomePageView.xaml
	/// </summary>
	public partial class HomePageView : UserControl
	{
		public HomePageView()
		{
			// Loads the XAML and creates the named buttons before Caliburn.Micro binds them by
			// name.
			InitializeComponent();
		}
	}
}
