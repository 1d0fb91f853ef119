// Stand-in for the crash-report server that ErrorReport posts to. It listens on loopback and is
// reached as an HTTP proxy (http_proxy=http://127.0.0.1:PORT), so the report URL in the app's code
// stays as it is. For each report it prints the subject, the message and the decoded playlist, and
// answers 200.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Stubs
{
    public static class ReportServer
    {
        public static void Main(string[] args)
        {
            TcpListener listener = Start(args.Length > 0 ? int.Parse(args[0]) : 8080, Console.Out);
            Console.WriteLine("report server on 127.0.0.1:{0}; send with http_proxy=http://127.0.0.1:{0}", ((IPEndPoint)listener.LocalEndpoint).Port);
            Task.Delay(-1).Wait();
        }

        /// <summary>Listens on 127.0.0.1 at the port (0 takes a free one) until the listener is stopped.</summary>
        public static TcpListener Start(int port, TextWriter output)
        {
            return LoopbackListener.Start(port, client => Answer(client, output));
        }

        private static void Answer(TcpClient client, TextWriter output)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                string requestLine = ReadLine(stream);
                var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                for (string line = ReadLine(stream); line.Length > 0; line = ReadLine(stream))
                {
                    int colon = line.IndexOf(':');
                    headers[line.Substring(0, colon)] = line.Substring(colon + 1).Trim();
                }
                if (headers.TryGetValue("Expect", out string expect) && expect.Equals("100-continue", StringComparison.OrdinalIgnoreCase))
                    Send(stream, "HTTP/1.1 100 Continue\r\n\r\n");

                var body = new byte[headers.TryGetValue("Content-Length", out string length) ? int.Parse(length) : 0];
                stream.ReadExactly(body);

                var form = new Dictionary<string, string>();
                foreach (string pair in Encoding.UTF8.GetString(body).Split('&'))
                {
                    int equals = pair.IndexOf('=');
                    if (equals > 0)
                        form[pair.Substring(0, equals)] = WebUtility.UrlDecode(pair.Substring(equals + 1));
                }
                lock (output)
                {
                    output.WriteLine("report: " + requestLine);
                    output.WriteLine("subject: " + form.GetValueOrDefault("subject"));
                    output.WriteLine("message: " + form.GetValueOrDefault("message"));
                    output.WriteLine("playlist: " + (form.TryGetValue("playlist", out string playlist) ? Encoding.UTF8.GetString(Convert.FromBase64String(playlist)) : "(none)"));
                    output.Flush();
                }
                Send(stream, "HTTP/1.1 200 OK\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
            }
        }

        private static string ReadLine(Stream stream)
        {
            var line = new StringBuilder();
            for (int b = stream.ReadByte(); b >= 0 && b != '\n'; b = stream.ReadByte())
            {
                if (b != '\r')
                    line.Append((char)b);
            }
            return line.ToString();
        }

        private static void Send(Stream stream, string text)
        {
            byte[] data = Encoding.ASCII.GetBytes(text);
            stream.Write(data, 0, data.Length);
        }
    }
}
