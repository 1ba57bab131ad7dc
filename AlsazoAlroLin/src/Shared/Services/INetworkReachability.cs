/*
 * Exposes a flag telling whether the internet is reachable.
 */
namespace Alsazo.AlroLin.Shared.Services
{
    public interface INetworkReachability
    {
        bool IsInternetReachable { get; }
    }
}
