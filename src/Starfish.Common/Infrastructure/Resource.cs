using System.Collections.Generic;
using System.IO;

namespace Starfish.Common.Infrastructure
{
    /// <summary>
    /// Reads a resource embedded beside T: its name is T's namespace and the file name.
    /// </summary>
    public class Resource<T>
    {
        public string ReadAllText(string fileName)
        {
            var type = typeof(T);
            var name = type.Namespace + "." + fileName;

            using (var stream = type.Assembly.GetManifestResourceStream(name))
            {
                if (stream == null)
                {
                    throw new FileNotFoundException("Embedded resource '" + name + "' not found.");
                }

                using (var reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// The resource's non-empty lines, trimmed.
        /// </summary>
        public List<string> ReadAllLines(string fileName)
        {
            var lines = new List<string>();
            foreach (var line in ReadAllText(fileName).Split('\n'))
            {
                if (line.Trim().Length > 0)
                {
                    lines.Add(line.Trim());
                }
            }

            return lines;
        }
    }
}
