/*
 * Windows service alarm configuration that decides which service names to ignore. Ignored holds
 * this configuration's own entries and starts empty, while IgnoredByDefault is a separate shared
 * list sorted by Name. IsIgnored checks a name against each Ignored entry. It treats entries
 * containing "*" as wildcard patterns and all others as plain names.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Starfish.Common.Infrastructure;

namespace Starfish.Monitor.Service.Entities.Configurations.WindowsService
{
    public class WindowsServiceConfiguration : AlarmConfiguration
    {

        public List<WindowsServiceName> Ignored { get; set; }

        public WindowsServiceConfiguration()
        {
            Ignored = new List<WindowsServiceName>();
        }

        /// <summary>
        /// Shared static list; OrderBy sorts the entries by Name before ToList, and the
        /// "OneSyncSvc_*" entry is a wildcard pattern.
        /// </summary>
        public static List<WindowsServiceName> IgnoredByDefault =
            new List<WindowsServiceName>
                {
                    new WindowsServiceName("sppsvc", "Software protection platform service responsibe for digital licenses for Windows."),
                    new WindowsServiceName("IaasVmProvider", "Infrastructure as a service VM provider - stops after 3 mins of inactivity"),
                    new WindowsServiceName("ShellHWDetection", "Shell Hardware Detection - autorun for CDs."),
                    new WindowsServiceName("RemoteRegistry", "RemoteRegistry"),
                    new WindowsServiceName("VSS", "Volume Shadow Copy"),
                    new WindowsServiceName("OneSyncSvc_*", "This service synchronizes mail, contacts, calendar and various other user data. Mail and other."),
                    new WindowsServiceName("tiledatamodelsvc", "Tile Server for tile updates."),
                    new WindowsServiceName("MapsBroker", "Downloaded Maps Manager."),
                    new WindowsServiceName("WbioSrvc", "Windows Biometric Service."),
                    new WindowsServiceName("sppsvc", "Software protection platform service responsibe for digital licenses for Windows."),
                    new WindowsServiceName("CDPSvc", "\tConnected Devices Platform Service.")}.OrderBy(x => x.Name).ToList();


        public override string Name => "Windows Service";

        /// <summary>
        /// Returns true on the first match. Wildcard entries go through a regex with default
        /// options, so they match case-sensitively, while plain entries are compared with AreEqual.
        /// </summary>
        public bool IsIgnored(string name)
        {
            foreach (var service in Ignored)
            {
                if (service.Name.Contains("*"))
                {
                    if (Regex.IsMatch(name, WildCardToRegular(service.Name)))
                        return true;
                }
                else
                {
                    if (name.AreEqual(service.Name))
                        return true;
                }

            }
            return false;
        }

        /// <summary>
        /// Builds an anchored regex from a wildcard. Regex.Escape turns "*" into "\*", which is
        /// then replaced by ".*", so "OneSyncSvc_*" gives "^OneSyncSvc_.*$". That pattern matches
        /// "OneSyncSvc_4f2a" but not "xOneSyncSvc_4f2a".
        /// </summary>
        private static string WildCardToRegular(string value)
        {
            return "^" + Regex.Escape(value).Replace("\\*", ".*") + "$";
        }
    }
}
