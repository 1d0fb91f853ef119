using System;
using System.Net.Sockets;

namespace PhoneAppClient
{
    /// <summary>
    /// The phone's side of syncing with the PC. Connect tries one TCP connection to the PC and, once
    /// it stands, sets isConnected and raises Connected, off the UI thread.
    /// </summary>
    public class PCClient
    {
        /// <summary>The PC that the phone syncs with: this machine.</summary>
        public const string Host = "localhost";
        public const int Port = 7331;

        private static readonly TimeSpan ConnectTimeout = TimeSpan.FromSeconds(3);

        /// <summary>Kept open while connected.</summary>
        private TcpClient _client;

        public bool isConnected;

        public event EventHandler Connected;

        /// <summary>
        /// Waits at most ConnectTimeout; when the PC does not answer, returns with isConnected
        /// still false.
        /// </summary>
        public void Connect()
        {
            var client = new TcpClient();
            try
            {
                if (!client.ConnectAsync(Host, Port).Wait(ConnectTimeout))
                {
                    client.Dispose();
                    return;
                }
            }
            catch (AggregateException)
            {
                client.Dispose();
                return;
            }

            _client = client;
            isConnected = true;
            if (Connected != null)
            {
                Connected(this, EventArgs.Empty);
            }
        }
    }
}
