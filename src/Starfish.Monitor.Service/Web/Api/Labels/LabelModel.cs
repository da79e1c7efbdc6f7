/*
 * Copies a Label's id and flags for the web client, taking the display name from ToString, which
 * is the same text LabelSorter orders by.
 */
using Starfish.Monitor.Service.Entities;
using Starfish.Monitor.Service.TypeScriptGeneration;

namespace Starfish.Monitor.Service.Web.Api.Labels
{
    /// <summary>
    /// A label as the web client shows it.
    /// </summary>
    [ExportToTypeScript]
    public class LabelModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool IsDefault { get; set; }
        public bool IsSystem { get; set; }

        public LabelModel(Label label)
        {
            Id = label.Id;
            Name = label.ToString();
            IsDefault = label.IsDefault;
            IsSystem = label.IsSystem;
        }
    }
}
