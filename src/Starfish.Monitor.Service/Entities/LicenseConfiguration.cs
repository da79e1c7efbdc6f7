/*
 * A configuration record that carries license XML and is marked for TypeScript export.
 */
using Starfish.Monitor.Service.TypeScriptGeneration;

namespace Starfish.Monitor.Service.Entities
{
	[ExportToTypeScript]
	public class LicenseConfiguration : Configuration
	{
		public string LicenseXml { get; set; }
	}
}
