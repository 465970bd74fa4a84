using Xamarin.Essentials;

namespace PELRAZO.Network
{
    /// <summary>
    /// Tells Request whether the device can reach the server: ConnectedData while it has internet
    /// access, Disconnected while it has none.
    /// </summary>
    public class NetworkStatusMonitor
    {
        public NetworkState State { get; private set; } = NetworkState.Unknown;

        public void UpdateNetworkStatus()
        {
            State = Connectivity.NetworkAccess == NetworkAccess.Internet ? NetworkState.ConnectedData : NetworkState.Disconnected;
        }
    }
}
