using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace CarScannerXamarinForms.Common
{
    public static class HttpDownloader
    {
        static readonly HttpClient client = new HttpClient();

        /// <summary>
        /// One client for the whole app.
        /// </summary>
        public static HttpClient GetHttpClient()
        {
            return client;
        }

        /// <summary>
        /// The text at the address; throws when it does not come within the given seconds.
        /// </summary>
        public static async Task<string> Get(string url, int timeoutSeconds)
        {
            using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(timeoutSeconds)))
                return await client.GetStringAsync(url, cts.Token);
        }
    }
}
