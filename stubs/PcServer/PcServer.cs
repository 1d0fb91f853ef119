// Stand-in for the PC side of syncing: listens on PCClient's port on loopback and prints each
// phone that connects.
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading.Tasks;
using PhoneAppClient;

namespace Stubs
{
    public static class PcServer
    {
        public static void Main()
        {
            Start(Console.Out);
            Console.WriteLine("PC side listening on 127.0.0.1:{0}", PCClient.Port);
            Task.Delay(-1).Wait();
        }

        /// <summary>Listens until the listener is stopped; the phones' connections are kept open.</summary>
        public static TcpListener Start(TextWriter output)
        {
            return LoopbackListener.Start(PCClient.Port, phone =>
            {
                lock (output)
                {
                    output.WriteLine("phone connected from " + phone.Client.RemoteEndPoint);
                    output.Flush();
                }
            });
        }
    }
}
