/*
 * Base entity for every alarm configuration kind: an identity key, an enabled flag and its
 * assigned labels. The labels start empty, so IsDefault is false until a default label is added.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using Starfish.Monitor.Service.TypeScriptGeneration;
using TypeLite;

namespace Starfish.Monitor.Service.Entities.Configurations
{
    [ExportToTypeScript]
    public class AlarmConfiguration
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int? Id { get; set; }

        public bool Enabled { get; set; }

        [TsIgnore]
        public List<Label> Labels { get; set; }

        /// <summary>
        /// DriveConfiguration gives "Drive"; subclasses with spaced names override this.
        /// </summary>
        public virtual string Name => GetType().Name.Replace("Configuration", "");

        public bool IsDefault => Labels.Any(x => x.IsDefault);

        public AlarmConfiguration()
        {
            Labels = new List<Label>();
        }
    }
}
