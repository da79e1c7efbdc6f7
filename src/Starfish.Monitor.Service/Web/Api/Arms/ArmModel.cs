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
        private readonly Arm _status;

        public string Thumbprint => _status.Thumbprint;

        public string MachineName => _status.MachineName;

        public bool IsConnected => _status.IsConnected;
        
        public string LastHeartbeatAgo => _status.LastHeartbeat.AgoOrDateTime();

        public bool MustUpdate => IsConnected && _status.MachineVersion != null && _status.MachineVersion != MachineInfo.GetVersionNumber();

        public List<LabelModel> Labels => _status.Labels.ConvertAll(x => new LabelModel(x));
        public List<LabelModel> AvailableLabels { get; set; }

        public ArmModel(Arm status)
        {   
            _status = status;
            new LabelSorter().Sort(_status.Labels);
        }
    }
}
