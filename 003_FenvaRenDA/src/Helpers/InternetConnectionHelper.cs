/*
 * Checks network reachability in two steps. The first is a DNS lookup of a well-known public host.
 * The second is a HEAD request to the API URL read from the application settings. The combined
 * check sends the API request only when the lookup succeeds.
 */
using System.Configuration;
using System.Net;
using System.Net.Sockets;

namespace FenvaRen.DA.Helpers {
    public class InternetConnectionHelper {
        public static bool IsConnectedOnInternet()
        {
            try {
                Dns.GetHostEntry("www.google.com");
                return true;
            } catch (SocketException) {
                return false;
            }
        }

        public static bool IsAPIAvailable()
        {
            HttpWebResponse response = null;
            var request = (HttpWebRequest)WebRequest.Create(ConfigurationManager.AppSettings.Get("ZENRATORApiUrl"));
            // HEAD asks for headers only. An error status or a failed connection surfaces as a
            // WebException and counts as unavailable.
            request.Method = "HEAD";
            try {
                response = (HttpWebResponse)request.GetResponse();
                return true;
            } catch (WebException) {
                return false;
            } finally {
                if (response != null) {
                    response.Close();
                }
            }
        }

        public static bool IsConnectedOnInternetAndAPIAvailable()
        {
            return IsConnectedOnInternet() && IsAPIAvailable();
        }
    }
}
