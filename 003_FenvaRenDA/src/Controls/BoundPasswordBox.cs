/*
 * Attaches a BoundPassword string to a PasswordBox so the box's text can take part in data
 * binding. A new property value is copied into Password, and typing in the box writes Password
 * back into the property through the PasswordChanged handler. The static _updating flag, shared by
 * every box, stops that write-back from being copied into Password a second time.
 */
using System.Windows;
using System.Windows.Controls;

namespace FenvaRen.DA.Controls
{
    public class BoundPasswordBox
    {
        /// <summary>
        /// True only while PasswordChanged is writing the property, so OnBoundPasswordChanged
        /// leaves Password alone during that write.
        /// </summary>
        private static bool _updating = false;

        public static readonly DependencyProperty BoundPasswordProperty =
            DependencyProperty.RegisterAttached("BoundPassword",
                typeof(string),
                typeof(BoundPasswordBox),
                new FrameworkPropertyMetadata(string.Empty, OnBoundPasswordChanged));

        public static string GetBoundPassword(DependencyObject d)
        {
            return (string)d.GetValue(BoundPasswordProperty);
        }

        public static void SetBoundPassword(DependencyObject d, string value)
        {
            d.SetValue(BoundPasswordProperty, value);
        }

        private static void OnBoundPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The handler is removed here and added again at the end, so each box keeps one
            // subscription however often the property changes.
            var passwordBox = d as PasswordBox;
            if (passwordBox != null)
                passwordBox.PasswordChanged -= PasswordChanged;

            if (e.NewValue != null)
            {
                if (!_updating)
                    passwordBox.Password = e.NewValue.ToString();
            }
            else
                passwordBox.Password = string.Empty;
            passwordBox.PasswordChanged += PasswordChanged;
        }

        private static void PasswordChanged(object sender, RoutedEventArgs e)
        {
            var passwordBox = sender as PasswordBox;
            _updating = true;
            SetBoundPassword(passwordBox, passwordBox.Password);
            _updating = false;
        }
    }
}
