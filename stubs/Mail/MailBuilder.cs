// Stand-in for Mail.dll's MailBuilder and IMail (Limilabs.Mail): builds a MimeKit message.
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Limilabs.Mail.Headers;
using MimeKit;

namespace Limilabs.Mail
{
    public interface IMail
    {
        IList<MailBox> To { get; }
    }

    internal class MimeMail : IMail
    {
        public MimeMail(MimeMessage message, IList<MailBox> to)
        {
            Message = message;
            To = to;
        }

        public MimeMessage Message { get; }
        public IList<MailBox> To { get; }
    }

    public class MailBuilder
    {
        public bool CreatePlainTextAutomatically { get; set; } = true;
        public string Subject { get; set; }
        public string Html { get; set; }
        public string Text { get; set; }
        public IList<MailBox> From { get; } = new List<MailBox>();
        public IList<MailBox> To { get; } = new List<MailBox>();

        /// <summary>
        /// Without Text, and when asked to, the plain text part is the HTML with its tags dropped.
        /// </summary>
        public IMail Create()
        {
            var message = new MimeMessage { Subject = Subject };
            message.From.AddRange(From.Select(x => new MailboxAddress(x.Name, x.Address)));
            message.To.AddRange(To.Select(x => new MailboxAddress(x.Name, x.Address)));
            var text = Text ?? (CreatePlainTextAutomatically && Html != null
                ? WebUtility.HtmlDecode(Regex.Replace(Html, "<[^>]*>", ""))
                : null);
            message.Body = new BodyBuilder { HtmlBody = Html, TextBody = text }.ToMessageBody();
            return new MimeMail(message, To.ToList());
        }
    }
}
