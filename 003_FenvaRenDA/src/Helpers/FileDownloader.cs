/*
 * Downloads a URL, or a byte range of it, into the temporary file at TempPath. It sends the
 * current user's access token as a bearer header when there is one.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using FenvaRen.DA.Common;
using FenvaRen.DA.DataClasses;

namespace FenvaRen.DA.Helpers
{
    public class FileDownloader
    {
        public string Url { get; set; }
        public int StartRange { get; set; }
        public int EndRange { get; set; }
        public string TempPath { get; set; }

        public FileDownloader(string url, int startRange, int endRange)
        {
            Url = url;
            StartRange = startRange;
            EndRange = endRange;
            // GetTempFileName creates an empty file at once, so the path exists before DoDownload
            // runs.
            TempPath = System.IO.Path.GetTempFileName();
            
        }
        public async Task DoDownload()
        {
            var httpRequest = (HttpWebRequest)WebRequest.Create(Url);

            if (!string.IsNullOrWhiteSpace(App.CurrentUser.UserInfo.AccessToken))
            {
                httpRequest.Headers.Add(HttpRequestHeader.Authorization, "Bearer " + App.CurrentUser.UserInfo.AccessToken);
            }
            // EndRange 0 means the whole resource; otherwise AddRange asks for bytes StartRange
            // through EndRange inclusive, so 0 and 1023 give the first 1024 bytes.
            if(EndRange != 0)
            {
                httpRequest.AddRange(StartRange, EndRange);
            }
            
            // GetResponse waits synchronously for the response; only copying the body is
            // asynchronous.
            using (var response = httpRequest.GetResponse())
            using (var resStream = response.GetResponseStream())
            using (var fs = new FileStream(TempPath, FileMode.OpenOrCreate))
            {
                await resStream.CopyToAsync(fs);
            }
        }
    }
}
