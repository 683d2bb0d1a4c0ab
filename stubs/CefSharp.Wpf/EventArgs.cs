// Stand-in for the load event arguments of CefSharp, which no registry here serves. It is a plain
// stand-in: an embedded Chromium renderer is not rebuilt, so these carry no frame or browser. The
// program's handlers (PostToFacebookView.xaml.cs) read none of their members.
using System;

namespace CefSharp
{
    /// <summary>Arguments of ChromiumWebBrowser.FrameLoadStart.</summary>
    public class FrameLoadStartEventArgs : EventArgs
    {
    }

    /// <summary>Arguments of ChromiumWebBrowser.FrameLoadEnd.</summary>
    public class FrameLoadEndEventArgs : EventArgs
    {
    }

    /// <summary>Arguments of ChromiumWebBrowser.LoadingStateChanged.</summary>
    public class LoadingStateChangedEventArgs : EventArgs
    {
    }
}
