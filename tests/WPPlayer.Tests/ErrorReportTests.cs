/*
 * Runs ErrorReport against ReportServer, a TCP listener set as the default web proxy, so the
 * report's HTTP request reaches it and what arrives is written to _received. The listener starts
 * on port 0, so the system picks a free port, which is then read back from LocalEndpoint. Each
 * test begins with an empty store, and Dispose stops the listener and restores the previous proxy.
 * Report waits up to 20 s for an ErrorHandler event with Handled true. It returns every Handled
 * value seen, which the tests expect to be false and then true.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Stubs;
using Xunit;

namespace WPPlayer.Tests
{
    /// <summary>ErrorReport posting to the report-server stand-in, reached as the proxy.</summary>
    public class ErrorReportTests : IDisposable
    {
        private readonly StringWriter _received = new StringWriter();
        private readonly TcpListener _server;
        private readonly IWebProxy _proxy = WebRequest.DefaultWebProxy;

        public ErrorReportTests()
        {
            Phone.NewStore();
            _server = ReportServer.Start(0, _received);
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)_server.LocalEndpoint).Port);
        }

        public void Dispose()
        {
            _server.Stop();
            WebRequest.DefaultWebProxy = _proxy;
        }

        private List<bool> Report()
        {
            var handled = new List<bool>();
            var answered = new ManualResetEventSlim();
            var report = new ErrorReport();
            report.ErrorHandler += (s, e) =>
            {
                // The lock guards the list against the handler running on another thread; only the
                // Handled event releases the wait.
                lock (handled) handled.Add(((ErrorEventArgs)e).Handled);
                if (((ErrorEventArgs)e).Handled)
                    answered.Set();
            };
            report.Report();
            Assert.True(answered.Wait(TimeSpan.FromSeconds(20)));
            return handled;
        }

        [Fact]
        public void ReportSendsTheLogAndThePlaylistAndRemovesTheLog()
        {
            Phone.Put("error_log", Encoding.UTF8.GetBytes("Version SW: 1.0\nboom & bust+1"));
            Phone.Put("localplaylist.xml", Encoding.UTF8.GetBytes("<PlaylistXML><Track><Title>Żółw</Title></Track></PlaylistXML>"));

            Assert.Equal(new[] { false, true }, Report());

            // The & and + in the log and the non-ASCII playlist title must arrive exactly as
            // written. Replace turns CRLF into LF so line ends do not affect the comparison.
            Assert.Equal(
                "report: POST http://reports.example/debug/debuger.php HTTP/1.1\n" +
                "subject: WP PLayer app has crashed!\n" +
                "message: Version SW: 1.0\nboom & bust+1\n" +
                "playlist: <PlaylistXML><Track><Title>Żółw</Title></Track></PlaylistXML>\n",
                _received.ToString().Replace("\r\n", "\n"));
            Assert.False(Phone.Exists("error_log"));
        }

        [Fact]
        public void ReportWithoutALogSendsAnEmptyMessageAndNoPlaylist()
        {
            Phone.Put("localplaylist.xml", Encoding.UTF8.GetBytes("<PlaylistXML />"));

            Assert.Equal(new[] { false, true }, Report());

            // With no error_log the message is empty, and the playlist line reads (none) even
            // though localplaylist.xml exists.
            Assert.Contains("subject: WP PLayer app has crashed!\nmessage: \nplaylist: (none)\n", _received.ToString().Replace("\r\n", "\n"));
        }

        [Fact]
        public void ReportThatReachesNoServerStillEndsTheSending()
        {
            // With the listener stopped the proxy port refuses connections, yet the same two
            // events must still come.
            _server.Stop();
            Assert.Equal(new[] { false, true }, Report());
        }
    }
}
