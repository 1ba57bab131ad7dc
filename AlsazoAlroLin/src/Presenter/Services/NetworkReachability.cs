/*
 * Judges internet reachability by resolving the configured Parse host through DNS on every read; a
 * SocketException counts as unreachable.
 */
using System.Net;
using System.Net.Sockets;
using Alsazo.AlroLin.Shared.Services;

namespace Alsazo.AlroLin.Presenter.Services
{
    public class NetworkReachability : INetworkReachability
    {
        private readonly string _parseHost;

        public NetworkReachability(string parseHost)
        {
            _parseHost = parseHost;
        }

        public bool IsInternetReachable
        {
            get
            {
                try
                {
                    // This tests name resolution only, not a connection. Exceptions other than
                    // SocketException, such as one for a null host, reach the caller.
                    Dns.GetHostEntry(_parseHost);
                    return true;
                }
                catch (SocketException )
                {
                    return false;
                }
            }
        }
    }
}
