using Starfish.Monitor.Service.TypeScriptGeneration;

namespace Starfish.Monitor.Service.Web.Api.Labels
{
    /// <summary>
    /// Adds or removes the label LabelId on the alarm configuration Id.
    /// </summary>
    [ExportToTypeScript]
    public class LabelRequest
    {
        public int Id { get; set; }
        public int LabelId { get; set; }
    }

    /// <summary>
    /// Creates a label named LabelName on the alarm configuration Id.
    /// </summary>
    [ExportToTypeScript]
    public class NewLabelRequest
    {
        public int Id { get; set; }
        public string LabelName { get; set; }
    }
}
