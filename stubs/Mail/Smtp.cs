// Stand-in for Mail.dll's SMTP client (Limilabs.Client.SMTP.Smtp): hands every call on to MailKit's SmtpClient.
using System;
using System.Threading.Tasks;
using Limilabs.Mail;
using MailKit.Net.Smtp;
using MailKit.Security;

namespace Limilabs.Client.SMTP
{
    public class Smtp : IDisposable
    {
        private readonly Client _client = new Client();
        private string _host;
        private int _port;

        public TimeSpan SendTimeout { get; set; } = TimeSpan.FromMinutes(2);
        public TimeSpan ReceiveTimeout { get; set; } = TimeSpan.FromMinutes(2);
        public bool Connected => _client.IsConnected;
        public bool IsEncrypted => _client.IsSecure;

        /// <summary>
        /// Connects on a worker thread; MailKit has one timeout, the longer of the two is used.
        /// </summary>
        public IAsyncResult BeginConnect(string host, int port, bool useSsl)
        {
            _host = host;
            _port = port;
            _client.Timeout = (int)Math.Max(SendTimeout.TotalMilliseconds, ReceiveTimeout.TotalMilliseconds);
            var options = useSsl ? SecureSocketOptions.SslOnConnect : SecureSocketOptions.None;
            return Task.Run(() => _client.Connect(host, port, options));
        }

        public void EndConnect(IAsyncResult result)
        {
            ((Task)result).GetAwaiter().GetResult();
        }

        /// <summary>
        /// MailKit negotiates STARTTLS only while connecting, so the session is opened again with it;
        /// throws when the server does not offer STARTTLS.
        /// </summary>
        public void StartTLS()
        {
            _client.Disconnect(true);
            _client.Connect(_host, _port, SecureSocketOptions.StartTls);
        }

        /// <summary>
        /// Logs in with the strongest mechanism both sides support.
        /// </summary>
        public void UseBestLogin(string user, string password)
        {
            _client.Authenticate(user, password);
        }

        /// <summary>
        /// Throws when the server answers with an error (4xx or 5xx).
        /// </summary>
        public void SendCommand(string command)
        {
            var response = _client.Command(command);
            if ((int)response.StatusCode >= 400)
            {
                throw new InvalidOperationException((int)response.StatusCode + " " + response.Response);
            }
        }

        public void SendMessage(IMail mail)
        {
            _client.Send(((MimeMail)mail).Message);
        }

        /// <summary>
        /// Ends the session with QUIT unless forced.
        /// </summary>
        public void Close(bool force)
        {
            _client.Disconnect(!force);
        }

        public void Dispose()
        {
            _client.Dispose();
        }

        private class Client : SmtpClient
        {
            public SmtpResponse Command(string command) => SendCommand(command);
        }
    }
}
