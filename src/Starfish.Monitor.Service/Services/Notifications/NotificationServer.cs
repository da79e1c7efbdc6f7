/*
 * Delivers queued notifications by e-mail on a background thread. A bus notification wakes the
 * thread. On each pass it opens one context, keeps it in _context for every helper, loads the SMTP
 * settings, then mails each stored notification to every opted-in user and deletes it. Problems
 * are logged and queued as Error rows on the same context. The static Test and
 * ConnectAndAuthenticate methods let callers check SMTP settings without a running server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Limilabs.Client.SMTP;
using Limilabs.Mail;
using Limilabs.Mail.Headers;
using Starfish.Monitor.Service.DB;
using Starfish.Monitor.Service.Entities;
using Starfish.Monitor.Service.Services.Bus;

namespace Starfish.Monitor.Service.Services.Notifications
{
    public class NotificationServer
    {
        // all access through _context only

        private readonly IContextFactory _cf;

        private static readonly log4net.ILog _log =
            log4net.LogManager.GetLogger(typeof(NotificationServer));

        private SmtpConfiguration _config;
        /// <summary>
        /// Valid only during a SendAll pass, because Send and AddError read it and need that pass's
        /// open context.
        /// </summary>
        private StarfishDbContext _context;
        private bool _stop;
        private Thread _thread;

        /// <summary>
        /// Starts signaled, so the first wait returns at once and a second pass follows the first
        /// one. A Set that lands while a pass runs likewise triggers one more pass.
        /// </summary>
        private readonly AutoResetEvent _wakeUp = new AutoResetEvent(true);

        public NotificationServer(IInfoBus bus, IContextFactory cf)
        {
            _cf = cf;
            bus.NewNotification += () => _wakeUp.Set();
        }

        public void Start()
        {
            _thread = new Thread(() =>
            {
                // ugly, but we need to process without delay at server start
                do
                {
                    SendAll();
                    _wakeUp.WaitOne();
                } while (!_stop);
            });
            _thread.Start();
        }

        public void Stop()
        {
            // The thread finishes the notification it is sending, then sees the flag either inside
            // SendAll or after the wake-up.
            _stop = true;
            _wakeUp.Set();
        }

        private void SendAll()
        {
            using (_context = _cf.GetContext())
            {
                // Settings are reloaded on every pass, so edits apply from the next wake-up.
                _config = _context.Configurations.OfType<SmtpConfiguration>().FirstOrDefault();
                if (_config == null)
                {
                    AddError("SMTP access was is not configured yet.");
                    return;
                }

                foreach (var notification in _context.Notifications)
                {
                    // Each notification is removed and saved right after its send attempt, failed
                    // sends included. That SaveChanges also stores any Error rows AddError queued
                    // during the send.
                    Send(notification);
                    _context.Notifications.Remove(notification);
                    _context.SaveChanges();

                    if (_stop) return;
                }
            }
        }

        private void Send(Notification notification)
        {
            // Builds one mail per opted-in user. When no user opts in, the list is empty and
            // SendMessages never opens a connection.
            var messages =
                _context.Users.Where(x => x.SendNotifications == true)
                    .Select(x => x.Email)
                    .ToList()
                    .ConvertAll(to => CreateEmail(to, notification));

            SendMessages(messages);

            _log.InfoFormat("Notification '{0}' sent.", notification.Subject);
        }

        private void SendMessages(IEnumerable<IMail> messages)
        {
            Smtp client = null;
            try
            {
                foreach (var message in messages)
                {
                    // Connects lazily on the first message, and connects again after a dropped
                    // connection has been discarded below.
                    if (client == null)
                    {
                        client = new Smtp();
                        var result = ConnectAndAuthenticate(client, _config);
                        if (!result.IsSuccess)
                        {
                            client.Dispose();
                            client = null;
                            AddError(result);
                            // there is no point in trying to send all messages now
                            return;
                        }
                    }

                    try
                    {
                        client.SendMessage(message);
                    }
                    catch (Exception ex)
                    {
                        // Reports the first address of the first To entry, which is the only
                        // recipient CreateEmail sets.
                        string to = message.To[0].GetMailboxes()[0].Address;
                        AddError("Sending message to '" + to + "' failed.", ex);
                        // A client that is still connected is reused for the next message. A
                        // dropped one is discarded so the next message reconnects.
                        if (!client.Connected)
                        {
                            client.Dispose();
                            client = null;
                        }
                    }
                }
            }
            finally
            {
                // Closes whichever client is still open, whether the loop ended, returned early or
                // threw.
                if (client != null)
                {
                    client.Close(false);
                    client.Dispose();
                }
            }
        }

        public static SmtpConnectResult Test(SmtpConfiguration config)
        {
            SmtpConnectResult result;
            using (var client = new Smtp())
            {
                // Short timeouts keep a test from hanging; ConnectAndAuthenticate also uses
                // ReceiveTimeout as its connect wait.
                client.SendTimeout = client.ReceiveTimeout = TimeSpan.FromSeconds(2);

                result = ConnectAndAuthenticate(client, config);
                if (result.IsSuccess)
                {
                    try
                    {
                        // Checks after login that the server accepts the configured sender
                        // address, without sending any mail.
                        client.SendCommand("MAIL FROM: <" + config.FromAddress + ">");
                    }
                    catch (Exception ex)
                    {
                        result = SmtpConnectResult.Failure(
                            "MAIL FROM failed. Verify 'Requires authentication' and 'From address' fields.", ex);
                    }
                }

                if (result.IsSuccess)
                {
                    client.Close(false);
                }
            }

            return result;
        }

        public static SmtpConnectResult ConnectAndAuthenticate(Smtp client, SmtpConfiguration config)
        {
            IAsyncResult connectResult;
            try
            {
                connectResult = client.BeginConnect(config.Server, config.GetPort(), config.UseSsl);
                // Waits at most the client's ReceiveTimeout. A timeout throws, so it ends in the
                // same connect-failure result as a refused connection.
                if (!connectResult.AsyncWaitHandle.WaitOne(client.ReceiveTimeout, true))
                {
                    throw new Exception("Timeout exceeded.");
                }
                client.EndConnect(connectResult);
            }
            catch (Exception ex) // separate message for this error
            {
                return SmtpConnectResult.Failure(
                    "Unable to connect to SMTP server. Verify that 'Server', 'Port' and 'Use SSL' options are set correctly.",
                    ex);
            }

            try
            {
                // STARTTLS is tried only on a connection that UseSsl has not already encrypted.
                if (!client.IsEncrypted && config.UseTls) // starttls
                {
                    client.StartTLS();
                }
            }
            catch (Exception ex) // separate message for this error
            {
                return SmtpConnectResult.Failure("Using STARTTLS failed. Uncheck 'Use TLS (STARTTLS)' option.", ex);
            }

            try
            {
                if (config.RequiresAuthentication)
                {
                    client.UseBestLogin(config.User, config.Password);
                }
            }
            catch (Exception ex)
            {
                client.Dispose();
                return SmtpConnectResult.Failure(
                    "Authentication failed. Verify that 'User', 'Password' and 'Requires authentication' options are set correctly.",
                    ex);
            }
            return SmtpConnectResult.Success();
        }

        private IMail CreateEmail(string to, Notification notification)
        {
            // Each mail has a single To address, so a failed send affects only one recipient. The
            // plain-text part comes from the notification rather than being derived from the HTML.
            var builder = new MailBuilder
            {
                CreatePlainTextAutomatically = false,
                Subject = notification.Subject,
                Html = notification.Html,
                Text = notification.Text,
                From = { new MailBox(_config.FromAddress, "Starfish monitor") },
                To = { new MailBox(to) }
            };
            return builder.Create();
        }

        /// <summary>
        /// Both AddError overloads reduce their input to a message and optional details, then pass
        /// them to the three-argument overload below.
        /// </summary>
        private void AddError(string message, Exception ex = null)
        {
            AddError(message, ex != null ? ex.Message : null);
        }

        private void AddError(SmtpConnectResult result)
        {
            AddError(result.Message, result.Details);
        }

        private void AddError(string message, string details)
        {
            _log.Warn(message);
            if (details != null)
            {
                _log.Warn(details);
            }
            // The Error row is only queued on the context and is written by the next SaveChanges
            // on it.
            _context.Errors.Add(new Error { Message = message, Details = details });
        }
    }
}
