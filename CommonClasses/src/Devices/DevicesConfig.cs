/*
 * Holds the device list and the path it came from, and reads and writes that list as a JSON file.
 * Loading fills this object in place, and saving writes it back to the same path, creating the
 * folder if needed. Errors are logged and reported as false rather than thrown.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.IO;
using CommonClasses.Logger;
using Console = CommonClasses.Logger.Console;

namespace CommonClasses.Devices
{
    public class DevicesConfig
    {
        /// <summary>
        /// Each list element is read and written through DeviceJsonConverter, since the list holds
        /// the IDevice interface.
        /// </summary>
        [JsonProperty(ItemConverterType = typeof(DeviceJsonConverter))]
        public List<IDevice> Devices
        {
            get => devices;
            private set => devices = value;
        }
        public string FileConfig => fileConfig;
        private List<IDevice> devices = new List<IDevice>();
        private string fileConfig = string.Empty;

        public DevicesConfig() { }
        public DevicesConfig(string fileConfig) => LoadFromFile(fileConfig);

        /// <summary>
        /// The path is kept even when the file is missing or unreadable, so SaveConfig can still
        /// create it. Returns false for a missing file or for a read or parse error, which is
        /// logged as fatal.
        /// </summary>
        public bool LoadFromFile(string fileConfig)
        {
            this.fileConfig = fileConfig;
            try
            {
                if (File.Exists(fileConfig))
                {
                    using (StreamReader sr = new StreamReader(fileConfig))
                    {
                        string json = sr.ReadToEnd();

                        // Populating reuses the existing list, so loaded devices are added after
                        // any already held.
                        JsonConvert.PopulateObject(json, this);
                    }

                    return true;
                }
            }
            catch (Exception ex)
            {
                Console.Log(ex.Message, LogType.Fatal);
            }

            return false;
        }

        /// <summary>
        /// Returns false when there is no path, for example after the parameterless constructor
        /// with no load.
        /// </summary>
        public bool SaveConfig()
        {
            if (string.IsNullOrEmpty(fileConfig))
                return false;

            try
            {
                if(!File.Exists(fileConfig))
                {
                    string directoryPath = Path.GetDirectoryName(fileConfig);
                    if (!string.IsNullOrEmpty(directoryPath) && !Directory.Exists(directoryPath))
                    {
                        Directory.CreateDirectory(directoryPath); 
                    }
                }

                // Enums are written as their names. The whole object is written, including its
                // public FileConfig property.
                var json = JsonConvert.SerializeObject(
                    this,
                    Formatting.None,
                    new JsonSerializerSettings { 
                        Converters = new List<JsonConverter> { new Newtonsoft.Json.Converters.StringEnumConverter() } 
                    }
                );

                // StreamWriter replaces any existing content of the file.
                using (var sw = new StreamWriter(fileConfig))
                {
                    sw.WriteLine(json);
                    sw.Flush();
                    sw.Close();
                }
            }
            catch (Exception ex)
            {
                Serilog.Log.Fatal(ex, "Unhandled exception");
                return false;
            }

            return true;
        }
    }
}
