/*
 * Read-only API view of an Arm that forwards most values from the wrapped entity; constructing it
 * sorts the entity's own label list in place.
 */
using System;
using System.Collections.Generic;
using Starfish.Common;
using Starfish.Common.Infrastructure;
using Starfish.Monitor.Service.Entities;
using Starfish.Monitor.Service.TypeScriptGeneration;
using Starfish.Monitor.Service.Web.Api.Labels;

namespace Starfish.Monitor.Service.Web.Api.Arms
{
    [ExportToTypeScript]
    public class ArmModel
    {
        private readonly Arm _arm;

        public string Thumbprint => _arm.Thumbprint;

        public string MachineName => _arm.MachineName;

        public bool IsConnected => _arm.IsConnected;
        
        public string LastHeartbeatAgo => _arm.LastHeartbeat.AgoOrDateTime();

        /// <summary>
        /// True only for a connected arm whose reported version is known and differs from this
        /// service's version; for example, a connected arm reporting "1.4" against "1.5" gives
        /// true, and a disconnected arm gives false.
        /// </summary>
        public bool MustUpdate => IsConnected && _arm.MachineVersion != null && _arm.MachineVersion != MachineInfo.GetVersionNumber();

        public List<LabelModel> Labels => _arm.Labels.ConvertAll(x => new LabelModel(x));
        public List<LabelModel> AvailableLabels { get; set; }

        public ArmModel(Arm arm)
        {   
            _arm = arm;
            new LabelSorter().Sort(_arm.Labels);
        }
    }
}
