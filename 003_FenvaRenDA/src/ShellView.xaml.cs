namespace FenvaRen.DA
{
    using System.Windows;
    using System.Windows.Input;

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

        /// <summary>
        /// Escape leaves full screen.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape && this.DataContext is ShellViewModel shell)
            {
                shell.EscFullScreen();
            }
        }
    }
}
