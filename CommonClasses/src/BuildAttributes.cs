using System;
using System.Globalization;

namespace CommonClasses
{
    /// <summary>
    /// Version stamped on the assembly by the build (CommonClasses.csproj), read by ProgramSettings.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public class BuildVersionAttribute : Attribute
    {
        public string BuildVersion { get; }

        public BuildVersionAttribute(string buildVersion)
        {
            BuildVersion = buildVersion;
        }
    }

    /// <summary>
    /// Build time stamped on the assembly by the build as a round-trip ("o") UTC time.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public class BuildTimeAttribute : Attribute
    {
        public DateTime BuildDateTime { get; }

        public BuildTimeAttribute(string buildDateTime)
        {
            BuildDateTime = DateTime.Parse(buildDateTime, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        }
    }
}
