using System;
using System.Threading;
using Starfish.Common.Shell;

namespace Starfish.Common.Update
{
    /// <summary>
    /// Registers, starts, stops and removes a service through the service control tool 'sc'.
    /// </summary>
    public class ServiceManager
    {
        private readonly string _name;

        public ServiceManager(string name)
        {
            _name = name;
        }

        /// <summary>
        /// Stops the service and waits for it; nothing happens when it is not installed or not running.
        /// </summary>
        public void Stop()
        {
            if (!IsRunning())
            {
                return;
            }

            Sc($"stop \"{_name}\"");
            for (var i = 0; i < 60 && IsRunning(); i++)
            {
                Thread.Sleep(500);
            }
        }

        /// <summary>
        /// Registers the service to start automatically with the given binary and its run command,
        /// or points an existing one at it.
        /// </summary>
        public void CreateOrReconfigure(string binPath, string description)
        {
            var verb = Query().Success ? "config" : "create";
            Sc($"{verb} \"{_name}\" binPath= \"\\\"{binPath}\\\" -run\" start= auto");
            Sc($"description \"{_name}\" \"{description}\"");
        }

        public void OnFailureStartAfter5Seconds2Times()
        {
            Sc($"failure \"{_name}\" reset= 86400 actions= restart/5000/restart/5000//");
        }

        public void Start()
        {
            Sc($"start \"{_name}\"");
        }

        public void Delete()
        {
            Sc($"delete \"{_name}\"");
        }

        private bool IsRunning()
        {
            var response = Query();
            return response.Success && !response.Output.Contains("STOPPED");
        }

        private ShellResponse Query() => ShellCommand.Run("sc", $"query \"{_name}\"");

        private static void Sc(string arguments)
        {
            var response = ShellCommand.Run("sc", arguments);
            if (!response.Success)
            {
                throw new InvalidOperationException("'sc " + arguments + "' failed: " + response.Output.Trim());
            }
        }
    }
}
