// Stand-in for Mail.dll's MailBox header value (Limilabs.Mail.Headers): an address with an optional display name.
using System.Collections.Generic;

namespace Limilabs.Mail.Headers
{
    public class MailBox
    {
        public MailBox(string address, string name = null)
        {
            Address = address;
            Name = name;
        }

        public string Address { get; }
        public string Name { get; }

        /// <summary>
        /// A mailbox stands for itself alone.
        /// </summary>
        public IList<MailBox> GetMailboxes()
        {
            return new[] { this };
        }
    }
}
