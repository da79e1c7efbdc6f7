/*
 * A reading for one watched file: its name, whether it exists, and when it was last modified.
 */
using System;

namespace Starfish.Common.Probes.FileIsModified
{
    public class FileIsModifiedMessage : ProbeMessage
    {
        public string Name { get; set; }
        public bool Exists { get; set; }
        public DateTimeOffset LastModified { get; set; }
    }
}
