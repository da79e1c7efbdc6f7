/*
 * Running process alarm configuration listing the process names expected to run, starting with an
 * empty list.
 */
using System.Collections.Generic;
using Starfish.Common.Infrastructure;

namespace Starfish.Monitor.Service.Entities.Configurations.Process
{
    public class ProcessConfiguration : AlarmConfiguration
    {
        public List<ProcessName> ExpectedToRun { get; set; }
        public override string Name => "Running Process";

        public ProcessConfiguration()
        {
            ExpectedToRun = new List<ProcessName>();
        }

        /// <summary>
        /// True when any expected entry's Name matches the given name through AreEqual, false
        /// otherwise.
        /// </summary>
        public bool IsExpectedToRun(string name)
        {
            return ExpectedToRun.Find(x => name.AreEqual(x.Name)) != null;
        }

    }
}
