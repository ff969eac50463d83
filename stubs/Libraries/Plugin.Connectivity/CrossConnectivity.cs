// A stand-in of Plugin.Connectivity: IsConnected from the machine's network interfaces.
using System.Net.NetworkInformation;
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity.Abstractions
{
    public interface IConnectivity
    {
        bool IsConnected { get; }
    }
}

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static IConnectivity Current { get; } = new Connectivity();

        /// <summary>
        /// Connected when any interface is up, loopback included: the backend stand-in listens on
        /// 127.0.0.1 and a test machine may have no other interface (Linux may report lo as Unknown).
        /// </summary>
        class Connectivity : IConnectivity
        {
            public bool IsConnected => NetworkInterface.GetAllNetworkInterfaces().Any(n => n.OperationalStatus == OperationalStatus.Up
                || n.NetworkInterfaceType == NetworkInterfaceType.Loopback && n.OperationalStatus == OperationalStatus.Unknown);
        }
    }
}
