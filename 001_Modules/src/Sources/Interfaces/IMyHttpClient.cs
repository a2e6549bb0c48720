/*
 * Wraps one asynchronous GET that returns the raw HttpResponseMessage, so any class with that
 * method can stand in for the real HTTP client.
 */
using System.Runtime.InteropServices;
using System.Threading.Tasks;

using System.Net.Http;

namespace Modules.Sources.Interfaces
{
    [ComVisible(true)]
    public interface IMyHttpClient
    {
        Task<HttpResponseMessage> GetAsync(string requestUri);
    }
}
