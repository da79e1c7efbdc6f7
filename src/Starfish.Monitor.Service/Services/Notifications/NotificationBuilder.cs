/*
 * Turns an alarm into a notification with a subject, a plain-text body and an HTML body, rendered
 * from three embedded templates that each builder loads once. The subject is rendered straight
 * from the alarm. Both bodies use a separate data object of arm and alarm fields, which also holds
 * HTML-escaped copies for the HTML template.
 */
using System.Text;
using Limilabs.Mail.Templates;
using Starfish.Common.Infrastructure;
using Starfish.Monitor.Service.Entities;
using Starfish.Monitor.Service.Web.Api.Labels;

namespace Starfish.Monitor.Service.Services.Notifications
{
    public class NotificationBuilder : INotificationBuilder
    {
        private readonly Template _subject = Template.Create(new Resource<NotificationBuilder>().ReadAllText("subject.txt"));
        private readonly Template _html = Template.Create(new Resource<NotificationBuilder>().ReadAllText("body.html"));
        private readonly Template _text = Template.Create(new Resource<NotificationBuilder>().ReadAllText("body.txt"));

        public Notification Create(Alarm alarm)
        {
            return new Notification
            {
                Subject = _subject.DataFrom(alarm).Render().Limit80(),
                Text = RenderOnTemplate(alarm, _text),
                Html = RenderOnTemplate(alarm, _html)
            };
        }

        private string RenderOnTemplate(Alarm alarm, Template template)
        {
            return template.DataFrom(CreateTemplateData(alarm)).Render();
        }

        private static object CreateTemplateData(Alarm alarm)
        {
            // The sorter's return value is discarded, so any ordering takes effect through the
            // arm's own label list, which Tags then filters to drop default labels.
            new LabelSorter().Sort(alarm.Arm.Labels);
            return new
            {
                ArmName = alarm.Arm.MachineName,
                Tags = alarm.Arm.Labels.FindAll(x => !x.IsDefault),
                EnHtmlArmName = EscapeHtml(alarm.Arm.MachineName),
                Date = alarm.Created.FormatDateTime(),
                IsOpen = alarm.Status == AlarmStatus.Open,
                Status = alarm.Status,
                HasSource = !string.IsNullOrEmpty(alarm.Source),
                Source = alarm.Source,
                Message = alarm.Message,
                EnHtmlMessage = EscapeHtml(alarm.Message),
                HasRaw = !string.IsNullOrEmpty(alarm.Raw),
                Raw = alarm.Raw,
                EnHtmlRaw = EscapeHtml(alarm.Raw),
                Url = "http://www.product.example"
            };
        }

        private static string EscapeHtml(string s)
        {
            // Null and empty input are returned unchanged, so the template gets null wherever the
            // alarm field was null.
            if (string.IsNullOrEmpty(s))
            {
                return s;
            }

            var builder = new StringBuilder();

            using (var strReader = new System.IO.StringReader(s))
            {
                string line;
                while ((line = strReader.ReadLine()) != null)
                {
                    // The ampersand is replaced first so the entities added for angle brackets are
                    // not escaped a second time.
                    line = line.Replace("&", "&amp;")
                        .Replace("<", "&lt;")
                        .Replace(">", "&gt;");
                    builder.Append(line);
                    // Every line, including the last, gets CRLF appended, so a<b, then a newline,
                    // then c becomes a&lt;b CRLF c CRLF.
                    builder.Append("\r\n"); // to emphasizes single new lines.
                }
            }

            return builder.ToString();
        }
    }
}
