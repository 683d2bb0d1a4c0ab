namespace FenvaRen.DA
{
    using System.Windows;

    /// <summary>
    /// Interaction logic for ShellView.xaml
    /// </summary>
    public partial class ShellView : Window
    {
        public ShellView()
        {
            // Builds the named XAML elements that Caliburn.Micro binds by name.
            this.InitializeComponent();
        }
    }
}
