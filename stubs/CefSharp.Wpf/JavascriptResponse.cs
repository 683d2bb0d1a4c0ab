// Stand-in for CefSharp's JavascriptResponse, which no registry here serves. It is a plain
// stand-in: an embedded Chromium renderer is not rebuilt and scripts run nothing, so every
// response says so (Success false, a Message, Result null).
namespace CefSharp
{
    /// <summary>The outcome of evaluating a script.</summary>
    public class JavascriptResponse
    {
        /// <summary>Whether the script ran and returned a value.</summary>
        public bool Success { get; set; }

        /// <summary>Why the script did not succeed.</summary>
        public string Message { get; set; }

        /// <summary>The value the script returned.</summary>
        public object Result { get; set; }
    }
}
