using System;
using System.Globalization;

namespace Starfish.Licensing
{
    /// <summary>
    /// When the assembly was built (UTC, round-trip text); set by the build.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public class BuildTimeAttribute : Attribute
    {
        public DateTime BuildTime { get; private set; }

        public BuildTimeAttribute(string buildTime)
        {
            BuildTime = DateTime.Parse(buildTime, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        }
    }
}
