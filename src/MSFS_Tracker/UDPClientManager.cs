using System;
using System.Configuration;
using System.Net.Sockets;
using System.Text;

namespace MSFS_Tracker
{
    /// <summary>
    /// Sends each reading as one UDP datagram holding its line to the host and port in App.config.
    /// The client stays unconnected, so a send while nothing listens doesn't break the next one.
    /// </summary>
    public class UDPClientManager : IDisposable
    {
        private readonly UdpClient udpClient = new UdpClient();
        private readonly string host = ConfigurationManager.AppSettings["UdpHost"];
        private readonly int port = int.Parse(ConfigurationManager.AppSettings["UdpPort"]);

        public void SendData(AircraftData aircraftData)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(AircraftDataHelper.AircraftDataToString(aircraftData));
            udpClient.Send(bytes, bytes.Length, host, port);
        }

        public void Dispose()
        {
            udpClient.Close();
        }
    }
}
