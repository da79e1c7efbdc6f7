/*
 * Runs a minimal SMTP responder on a loopback port chosen by the OS. The constructor starts
 * listening and a background accept thread. Each client gets its own background thread that greets
 * it, logs every line to Commands and answers by command, keeping each DATA body up to the lone
 * dot line in Messages. Dispose stops the listener, after which AcceptTcpClient throws and the
 * accept loop ends. Tests read Commands and Messages while these threads write them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Starfish.Monitor.Tests.Notifications
{
    /// <summary>
    /// A loopback SMTP server speaking just enough SMTP for the client: offers AUTH (no STARTTLS),
    /// answers 550 to a command starting with Reject, and keeps the commands and message data it got.
    /// </summary>
    internal sealed class FakeSmtpServer : IDisposable
    {
        /// <summary>
        /// Port 0 lets the OS pick a free port; Port reads it back after Start.
        /// </summary>
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);

        public FakeSmtpServer(string reject = null)
        {
            Reject = reject;
            _listener.Start();
            // Background threads don't keep the test process alive.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public string Reject { get; }
        public List<string> Commands { get; } = new List<string>();
        public List<string> Messages { get; } = new List<string>();
        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        private void Serve()
        {
            try
            {
                while (true)
                {
                    var client = _listener.AcceptTcpClient();
                    new Thread(() => Talk(client)) { IsBackground = true }.Start();
                }
            }
            catch (Exception) // stopped
            {
            }
        }

        private void Talk(TcpClient client)
        {
            using (client)
            {
                var reader = new StreamReader(client.GetStream(), Encoding.ASCII);
                // CRLF line ends as SMTP expects, and AutoFlush so each reply reaches the client
                // before the next read blocks.
                var writer = new StreamWriter(client.GetStream(), Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
                writer.WriteLine("220 localhost ESMTP");
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // Every line is logged first; the rejection check comes before the others, so
                    // even EHLO or DATA gets 550 when it matches.
                    lock (Commands) Commands.Add(line);
                    // A case-insensitive prefix, so a reject of "mail from" also matches "MAIL
                    // FROM:<...>".
                    if (Reject != null && line.StartsWith(Reject, StringComparison.OrdinalIgnoreCase))
                    {
                        writer.WriteLine("550 rejected");
                    }
                    else if (line.StartsWith("EHLO"))
                    {
                        // The hyphen after the first 250 marks a continued reply; the last line
                        // uses a space.
                        writer.WriteLine("250-localhost\r\n250 AUTH PLAIN LOGIN");
                    }
                    else if (line == "DATA")
                    {
                        writer.WriteLine("354 go on");
                        var data = new StringBuilder();
                        while ((line = reader.ReadLine()) != ".") data.AppendLine(line);
                        // Messages is guarded by the Commands lock, so readers of Messages must
                        // lock Commands too.
                        lock (Commands) Messages.Add(data.ToString());
                        writer.WriteLine("250 queued");
                    }
                    else
                    {
                        // Any AUTH line gets 235, QUIT gets 221 without closing the connection,
                        // and every other line gets 250.
                        writer.WriteLine(line.StartsWith("AUTH") ? "235 accepted" : line == "QUIT" ? "221 bye" : "250 ok");
                    }
                }
            }
        }

        public void Dispose()
        {
            _listener.Stop();
        }
    }
}
