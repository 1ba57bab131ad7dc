/*
 * Supplies the URL used to configure a SignalR server connector.
 */
namespace Alsazo.AlroLin.Shared.Services
{
    public interface ISignalRServerConnectorConfiguration
    {
        string Url { get; }
    }
}
