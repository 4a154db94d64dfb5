// Stand-in for the web service client of Fenriro.CommArch, which sends each request to the maker's
// online services. There is no server for those services here, so every request fails as a
// request to a host that cannot be reached does.
using System.Net;

namespace Fenriro.CommArch
{
    internal static class ServiceClient
    {
        /// <summary>
        /// Sends one request to the online services and returns its answer. Always throws a
        /// WebException (ConnectFailure), as no server answers here.
        /// </summary>
        public static object Request(string Method, params object[] Arguments)
        {
            throw new WebException("Unable to connect to the remote server: no server answers " + Method + " here.", WebExceptionStatus.ConnectFailure);
        }
    }
}
