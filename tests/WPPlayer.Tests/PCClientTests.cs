/*
 * Checks that PCClient.Connect fails quietly while nothing listens, with isConnected false and no
 * Connected event. Once PcServer listens, Connect must connect and raise Connected once, and the
 * server must print the phone's loopback address. The finally block stops the listener even when
 * an assertion fails.
 */
using System.IO;
using System.Net.Sockets;
using PhoneAppClient;
using Stubs;
using Xunit;

namespace WPPlayer.Tests
{
    public class PCClientTests
    {
        [Fact]
        public void ConnectReachesThePcOnceItListens()
        {
            var client = new PCClient();
            int connected = 0;
            client.Connected += (s, e) => connected++;

            client.Connect();
            Assert.False(client.isConnected);
            Assert.Equal(0, connected);

            var printed = new StringWriter();
            TcpListener pc = PcServer.Start(printed);
            try
            {
                client.Connect();
                Assert.True(client.isConnected);
                Assert.Equal(1, connected);
                Phone.WaitFor(() => printed.ToString().Contains("phone connected from 127.0.0.1:"));
            }
            finally
            {
                pc.Stop();
            }
        }
    }
}
