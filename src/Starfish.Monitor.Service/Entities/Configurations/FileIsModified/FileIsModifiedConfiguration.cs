/*
 * File modification alarm configuration holding the files to watch, starting with an empty list.
 */
using System.Collections.Generic;
using Starfish.Common.Infrastructure;

namespace Starfish.Monitor.Service.Entities.Configurations.FileIsModified
{
    public class FileIsModifiedConfiguration : AlarmConfiguration
    {
        public List<FileToWatchIfModified> Files { get; set; }

        public override string Name => "File Is Modified";

        public FileIsModifiedConfiguration()
        {
            Files = new List<FileToWatchIfModified>();
        }

        /// <summary>
        /// Returns the first watched file whose Name matches through AreEqual, or null when none
        /// does.
        /// </summary>
        public FileToWatchIfModified Find(string name)
        {
            return Files.Find(x => x.Name.AreEqual(name));
        }
    }
}
