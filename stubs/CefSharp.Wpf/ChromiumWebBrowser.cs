// Stand-in for CefSharp.Wpf's ChromiumWebBrowser, which no registry here serves (the real one
// embeds Chromium and runs on Windows only). It is a plain stand-in written from the program's own
// calls: an embedded Chromium renderer is not rebuilt, no page is fetched or drawn, and scripts run
// nothing. Setting Address "loads" at once: the load events fire in order and the control shows
// the address as text. Objects registered for page scripts are kept by name.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CefSharp.Wpf
{
    /// <summary>
    /// A WPF control in place of an embedded browser. It renders nothing but its address.
    /// </summary>
    public class ChromiumWebBrowser : ContentControl
    {
        /// <summary>The address to show; setting a non-empty one raises the load events.</summary>
        public static readonly DependencyProperty AddressProperty = DependencyProperty.Register(
            nameof(Address), typeof(string), typeof(ChromiumWebBrowser),
            new FrameworkPropertyMetadata(null, OnAddressChanged));

        private readonly Dictionary<string, object> _jsObjects = new Dictionary<string, object>();
        private readonly TextBlock _addressText;

        public ChromiumWebBrowser()
        {
            _addressText = new TextBlock
            {
                Foreground = Brushes.Gray,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(4),
            };
            Content = _addressText;
            Loaded += (sender, e) => IsBrowserInitialized = true;
        }

        /// <summary>True once the browser exists (the stand-in: once the control has loaded).</summary>
        public bool IsBrowserInitialized { get; private set; }

        /// <summary>Raised when a page starts loading (the stand-in: right after Address is set).</summary>
        public event EventHandler<FrameLoadStartEventArgs> FrameLoadStart;

        /// <summary>Raised when a page has loaded (the stand-in: at once, nothing was loaded).</summary>
        public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;

        /// <summary>Raised when loading starts and again when it ends.</summary>
        public event EventHandler<LoadingStateChangedEventArgs> LoadingStateChanged;

        /// <summary>The page address (a URL or a local file path).</summary>
        public string Address
        {
            get { return (string)GetValue(AddressProperty); }
            set { SetValue(AddressProperty, value); }
        }

        /// <summary>Keeps <paramref name="objectToBind"/> under <paramref name="name"/> for page scripts.</summary>
        public void RegisterJsObject(string name, object objectToBind, bool camelCaseJavascriptNames = true)
        {
            Register(name, objectToBind);
        }

        /// <summary>As <see cref="RegisterJsObject"/>, for objects whose methods page scripts call asynchronously.</summary>
        public void RegisterAsyncJsObject(string name, object objectToBind, bool camelCaseJavascriptNames = true)
        {
            Register(name, objectToBind);
        }

        /// <summary>"Loads" the current address again: the load events fire once more.</summary>
        internal void LoadAddress()
        {
            var address = Address;
            _addressText.Text = address ?? string.Empty;
            if (string.IsNullOrEmpty(address))
            {
                return;
            }

            FrameLoadStart?.Invoke(this, new FrameLoadStartEventArgs());
            LoadingStateChanged?.Invoke(this, new LoadingStateChangedEventArgs());
            FrameLoadEnd?.Invoke(this, new FrameLoadEndEventArgs());
            LoadingStateChanged?.Invoke(this, new LoadingStateChangedEventArgs());
        }

        private void Register(string name, object objectToBind)
        {
            _jsObjects.Add(name, objectToBind);
        }

        private static void OnAddressChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ChromiumWebBrowser)d).LoadAddress();
        }
    }
}
