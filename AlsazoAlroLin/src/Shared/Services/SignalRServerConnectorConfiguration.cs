/*
 * Holds the server URL given at construction; its setter is private, so only this class can change
 * it.
 */
namespace Alsazo.AlroLin.Shared.Services
{
    public class SignalRServerConnectorConfiguration : ISignalRServerConnectorConfiguration
    {
        public SignalRServerConnectorConfiguration(string url)
        {
            Url = url;
        }

        public string Url { get; private set; }
    }
}
