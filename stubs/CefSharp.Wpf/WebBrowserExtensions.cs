// Stand-in for CefSharp's browser extension methods, which no registry here serves. It is a plain
// stand-in: an embedded Chromium renderer is not rebuilt and scripts run nothing. ExecuteScriptAsync
// ShowDevTools and Copy do nothing, EvaluateScriptAsync answers at once that no script ran, and Reload
// raises the load events again.
using System;
using System.Threading.Tasks;
using CefSharp.Wpf;

namespace CefSharp
{
    public static class WebBrowserExtensions
    {
        /// <summary>The message of every <see cref="JavascriptResponse"/> this stand-in returns.</summary>
        public const string NoScriptEngineMessage = "No script engine: this CefSharp stand-in runs no JavaScript.";

        /// <summary>Would run <paramref name="script"/> in the page without waiting; runs nothing.</summary>
        public static void ExecuteScriptAsync(this ChromiumWebBrowser browser, string script)
        {
            CheckBrowser(browser);
        }

        /// <summary>
        /// Would evaluate <paramref name="script"/> in the page; returns a completed task whose
        /// response reports that nothing ran.
        /// </summary>
        public static Task<JavascriptResponse> EvaluateScriptAsync(this ChromiumWebBrowser browser, string script, TimeSpan? timeout = null)
        {
            CheckBrowser(browser);
            return Task.FromResult(new JavascriptResponse
            {
                Success = false,
                Message = NoScriptEngineMessage,
                Result = null,
            });
        }

        /// <summary>"Loads" the current address again, raising the load events.</summary>
        public static void Reload(this ChromiumWebBrowser browser)
        {
            CheckBrowser(browser);
            browser.LoadAddress();
        }

        /// <summary>Would open the developer tools; there are none, so it does nothing.</summary>
        public static void ShowDevTools(this ChromiumWebBrowser browser)
        {
            CheckBrowser(browser);
        }

        /// <summary>Would copy the page's selection to the clipboard; there is no page, so it does nothing.</summary>
        public static void Copy(this ChromiumWebBrowser browser)
        {
            CheckBrowser(browser);
        }

        private static void CheckBrowser(ChromiumWebBrowser browser)
        {
            if (browser == null)
            {
                throw new ArgumentNullException(nameof(browser));
            }
        }
    }
}
