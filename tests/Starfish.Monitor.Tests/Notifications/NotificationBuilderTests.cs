/*
 * Tests how NotificationBuilder renders an alarm as a notification. The subject is built from
 * status, machine name and short text. The plain-text body shows values unescaped, while the HTML
 * body escapes every value and puts message and raw text in pre blocks. A closed alarm with no
 * source and empty raw text leaves those parts out, and a long short text is cut so the subject is
 * 80 characters.
 */
using System;
using Starfish.Monitor.Service.Entities;
using Starfish.Monitor.Service.Services.Notifications;
using Xunit;

namespace Starfish.Monitor.Tests.Notifications
{
    public class NotificationBuilderTests
    {
        private static Alarm CreateAlarm(AlarmStatus status, string source, string raw)
        {
            // Angle brackets and an ampersand in names make escaping visible in the HTML asserts.
            var arm = new Arm { Thumbprint = "AB12", MachineName = "web<1>" };
            arm.Labels.Add(new Label { Name = "prod&co" });
            // The default label is added, yet the Labels line ends after prod&co, so default
            // labels are not listed.
            arm.Labels.Add(Label.CreateDefault());
            return new Alarm("AB12", AlarmKey.ProcessorHigh)
            {
                Arm = arm, Status = status, Short = "CPU high", Message = "Load <b>95%</b>\nfor 5 min",
                Source = source, Raw = raw, Created = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc)
            };
        }

        [Fact]
        public void Create_renders_the_alarm_as_text_and_escaped_html()
        {
            var notification = new NotificationBuilder().Create(CreateAlarm(AlarmStatus.Open, "cpu<0>", "a & b"));

            // The subject joins a prefix, the status, the machine name and the short text, with
            // nothing escaped.
            Assert.Equal("[Starfish] Open: web<1> - CPU high", notification.Subject);
            Assert.Contains("web<1>: Open", notification.Text);
            // The creation time is written as UTC, down to seconds.
            Assert.Contains("Date: 2024-05-06 07:08:09 UTC", notification.Text);
            Assert.Contains("Labels: prod&co\n", notification.Text.Replace("\r", ""));
            Assert.Contains("Source: cpu<0>", notification.Text);
            Assert.Contains("Load <b>95%</b>\nfor 5 min", notification.Text);
            Assert.Contains("a & b", notification.Text);
            // In HTML the status is lowercased and the machine name escaped; the CRLF inside the
            // bold element is part of the expected output.
            Assert.Contains("<b>web&lt;1&gt;\r\n</b>: <b>open</b>", notification.Html);
            Assert.Contains("Labels: prod&amp;co</p>", notification.Html);
            Assert.Contains("Source: cpu&lt;0&gt;", notification.Html);
            // The message goes into a pre block, escaped, its \n written as CRLF and a CRLF added
            // at the end; the raw text below follows the same rule.
            Assert.Contains("<pre>Load &lt;b&gt;95%&lt;/b&gt;\r\nfor 5 min\r\n</pre>", notification.Html);
            Assert.Contains("<pre>a &amp; b\r\n</pre>", notification.Html);
        }

        [Fact]
        public void Create_leaves_out_what_a_closed_alarm_lacks_and_limits_the_subject()
        {
            var alarm = CreateAlarm(AlarmStatus.Closed, null, "");
            // 100 characters, so the subject with its prefix exceeds 80 and must be cut.
            alarm.Short = new string('x', 100);

            var notification = new NotificationBuilder().Create(alarm);

            Assert.Equal(80, notification.Subject.Length);
            Assert.Contains("closed", notification.Html);
            Assert.DoesNotContain("Source:", notification.Text + notification.Html);
            // Exactly one pre block remains: empty raw text gets none, leaving only the message's.
            Assert.Single(notification.Html.Split(new[] { "<pre>" }, StringSplitOptions.None), x => x.Contains("</pre>"));
        }
    }
}
