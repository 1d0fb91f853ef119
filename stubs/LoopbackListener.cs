// Part of the stand-ins (compiled into ReportServer and PcServer): a TCP listener on 127.0.0.1
// that hands each connection on, on its own task, until the listener is stopped.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Stubs
{
    internal static class LoopbackListener
    {
        /// <summary>Listens at the port (0 takes a free one); stop the returned listener to end it.</summary>
        public static TcpListener Start(int port, Action<TcpClient> connected)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    TcpClient client;
                    try
                    {
                        client = await listener.AcceptTcpClientAsync();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    _ = Task.Run(() => connected(client));
                }
            });
            return listener;
        }
    }
}
