/*
 * Passes GET requests to a single static HttpClient, so every instance shares it and its
 * connections instead of creating its own client.
 */
using Modules.Sources.Interfaces;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace Modules.Sources
{
    /// <summary>
    /// IMyHttpClient over System.Net.Http.HttpClient.
    /// </summary>
    [ComVisible(true)]
    public class MyHttpClient : IMyHttpClient
    {
        private static readonly HttpClient Client = new HttpClient();

        public Task<HttpResponseMessage> GetAsync(string requestUri)
        {
            return Client.GetAsync(requestUri);
        }
    }
}
