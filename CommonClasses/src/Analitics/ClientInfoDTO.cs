using CommonClasses.AppEnvironment;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace CommonClasses.Analitics
{
    /// <summary>
    /// Application and machine facts of the running process, read once when built.
    /// </summary>
    public class ClientInfoBaseDTO
    {
        public string app_name { get; set; }

        public string app_version { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public OSType os_type { get; set; }

        public string os_version { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public ArchitectureType architecture { get; set; }

        public string machine_name { get; set; }

        public ClientInfoBaseDTO()
            : this(true)
        {
        }

        /// <summary>
        /// With readProcess false every field stays unset.
        /// </summary>
        protected ClientInfoBaseDTO(bool readProcess)
        {
            if (!readProcess)
                return;

            AssemblyName assemblyName = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName();
            app_name = assemblyName.Name;
            app_version = assemblyName.Version?.ToString();

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                os_type = OSType.Win;
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                os_type = OSType.Linux;
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                os_type = OSType.Mac;
            os_version = RuntimeInformation.OSDescription;

            switch (RuntimeInformation.OSArchitecture)
            {
                case Architecture.X86:
                    architecture = ArchitectureType.x86;
                    break;
                case Architecture.X64:
                    architecture = ArchitectureType.x64;
                    break;
                case Architecture.Arm:
                    architecture = ArchitectureType.ARM;
                    break;
                case Architecture.Arm64:
                    architecture = ArchitectureType.ARM64;
                    break;
            }
            machine_name = Environment.MachineName;
        }
    }

    /// <summary>
    /// Client facts sent with each logging-service event.
    /// </summary>
    public class ClientInfoDTO : ClientInfoBaseDTO
    {
        public ClientInfoDTO()
            : base(false)
        {
        }

        /// <summary>
        /// Fills each field still unset from clientInfoBase, so values that came with an event
        /// payload are kept.
        /// </summary>
        public void PrepareData(ClientInfoBaseDTO clientInfoBase)
        {
            app_name ??= clientInfoBase.app_name;
            app_version ??= clientInfoBase.app_version;
            if (os_type == OSType.Unknown)
                os_type = clientInfoBase.os_type;
            os_version ??= clientInfoBase.os_version;
            if (architecture == ArchitectureType.Unknown)
                architecture = clientInfoBase.architecture;
            machine_name ??= clientInfoBase.machine_name;
        }
    }
}
