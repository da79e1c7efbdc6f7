/*
 * Carries the outcome of an SMTP check: a success flag, a message meant for display and optional
 * details taken from an exception's message. The setters are private, so values come only from the
 * Success and Failure factories.
 */
using Starfish.Monitor.Service.TypeScriptGeneration;

namespace Starfish.Monitor.Service.Services.Notifications
{
    [ExportToTypeScript]
    public class SmtpConnectResult
    {
        public bool IsSuccess { get; private set; }
        public string Message { get; private set; }
        public string Details { get; private set; }

        public static SmtpConnectResult Success()
        {
            return new SmtpConnectResult { IsSuccess = true, Message = "Success." };
        }

        public static SmtpConnectResult Failure(string message, System.Exception ex = null)
        {
            return new SmtpConnectResult
            {
                IsSuccess = false,
                Message = message,
                Details = ex != null ? ex.Message : null
            };
        }
    }
}
