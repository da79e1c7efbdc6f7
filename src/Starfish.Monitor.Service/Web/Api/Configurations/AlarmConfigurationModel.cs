using System.Collections.Generic;
using Starfish.Monitor.Service.Entities.Configurations;
using Starfish.Monitor.Service.TypeScriptGeneration;
using Starfish.Monitor.Service.Web.Api.Labels;

namespace Starfish.Monitor.Service.Web.Api.Configurations
{
    /// <summary>
    /// Exported so the web client gets a matching TypeScript type; renaming members changes that
    /// contract.
    /// </summary>
    [ExportToTypeScript]
    public class AlarmConfigurationModel
    {
        /// <summary>
        /// The underlying Alarm Configuration that this wraps.
        /// </summary>
        private readonly AlarmConfiguration _configuration;

        /// <summary>
        /// The ID of the configuration this represents.
        /// </summary>
        public int? Id
        {
            get
            {
                return _configuration.Id;
            }
        }

        /// <summary>
        /// The name of the alarm configuration this represents.
        /// </summary>
        public string Name
        {
            get
            {
                return _configuration.Name;
            }
        }

        /// <summary>
        /// Flag indicating whether the configuration this represents is enabled or not.
        /// </summary>
        public bool Enabled
        {
            get
            {
                return _configuration.Enabled;
            }
        }

        /// <summary>
        /// The labels that this configuration applies to.
        /// </summary>
        public List<LabelModel> Labels
        {
            get
            {
                // A new list of new LabelModel objects is built on every read, so changes made to
                // the returned list never reach the configuration. Its order is the sorted order
                // from construction.
                return _configuration.Labels.ConvertAll((l => new LabelModel(l)));
            }
        }

        /// <summary>
        /// Flag to indicate whether the labels applied to this configuration can be edited or not.
        /// </summary>
        public bool CanEditLabels
        {
            get
            {
                // The default configuration's labels are fixed; this flag and CanDelete share the
                // same rule.
                return (!_configuration.IsDefault);
            }
        }

        /// <summary>
        /// Flag indicating whether this configuration can be deleted.
        /// </summary>
        public bool CanDelete
        {
            get
            {
                return (!_configuration.IsDefault);
            }
        }

        /// <summary>
        /// Collection of labels that are available to this configuration.
        /// </summary>
        public List<LabelModel> AvailableLabels { get; set; }

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        /// <param name="configuration">The configuration to wrap.</param>
        public AlarmConfigurationModel(AlarmConfiguration configuration)
        {
            // Sorting happens once, here, and in place on the wrapped configuration's own list, so
            // the configuration passed in is changed too. Labels added to that list later are not
            // re-sorted.
            _configuration = configuration;
            new LabelSorter().Sort(_configuration.Labels);
        }
    }
}
