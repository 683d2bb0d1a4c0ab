/*
 * Extends Caliburn.Micro's IScreen with an instance Guid and a CefSharp ChromiumWebBrowser.
 */
using Caliburn.Micro;
using CefSharp.Wpf;
using System;

namespace FenvaRen.DA
{
    public interface ICSAScreen : IScreen
    {
        Guid InstanceId { get; }
        ChromiumWebBrowser WebBrowser { get; }
    }
}
