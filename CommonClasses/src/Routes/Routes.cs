using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json;
using Serilog;

namespace CommonClasses.Routes
{
    /// <summary>
    /// Address of the update service: http://{server}[:{port}]/{service}/{apiVersion}/,
    /// port and apiVersion left out when empty.
    /// </summary>
    public class Routes
    {
        public string server { get; set; } = string.Empty;
        public int port { get; set; }
        public string service { get; set; } = string.Empty;
        public string apiVersion { get; set; } = string.Empty;

        /// <summary>
        /// Client made by CreateClient, its BaseAddress is the service address
        /// </summary>
        public HttpClient client { get; private set; }

        /// <summary>
        /// Create the HTTP client of the service; false when the address can't be built
        /// </summary>
        public bool CreateClient()
        {
            string address = "http://" + server + (port > 0 ? ":" + port : "") + "/";
            foreach (var part in new[] { service, apiVersion }.Where(p => !string.IsNullOrWhiteSpace(p)))
            {
                address += part.Trim('/') + "/";
            }

            if (string.IsNullOrWhiteSpace(server) || !Uri.TryCreate(address, UriKind.Absolute, out Uri baseAddress))
            {
                Log.Fatal($"Wrong service address '{address}'");
                return false;
            }

            client = new HttpClient { BaseAddress = baseAddress };
            return true;
        }

        /// <summary>
        /// Relative route from its parts, each part escaped; '/' and '\' inside a part split it further
        /// </summary>
        internal static string RoutePath(params string[] parts)
        {
            return string.Join("/", parts.SelectMany(p => (p ?? "").Replace('\\', '/').Split('/')).Select(Uri.EscapeDataString));
        }

        /// <summary>
        /// GET a route and read its JSON answer; default when it fails
        /// </summary>
        internal T GetJson<T>(string path)
        {
            try
            {
                using (var response = client.GetAsync(path).ConfigureAwait(false).GetAwaiter().GetResult())
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        Log.Error($"GET {path} > {(int)response.StatusCode}");
                        return default;
                    }

                    return JsonConvert.DeserializeObject<T>(response.Content.ReadAsStringAsync().ConfigureAwait(false).GetAwaiter().GetResult());
                }
            }
            catch (Exception ex) { Log.Fatal($"GET {path} > {ex.Message}"); }

            return default;
        }

        /// <summary>
        /// GET a file and write it to destPath under destFile (or the name the server gives);
        /// returns the local path, null when it fails
        /// </summary>
        internal string Download(string path, string destPath, string destFile = "")
        {
            try
            {
                using (var response = client.GetAsync(path, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false).GetAwaiter().GetResult())
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        Log.Error($"GET {path} > {(int)response.StatusCode}");
                        return null;
                    }

                    if (string.IsNullOrWhiteSpace(destFile))
                    {
                        destFile = response.Content.Headers.ContentDisposition?.FileName?.Trim('"');
                    }
                    destFile = Path.GetFileName(string.IsNullOrWhiteSpace(destFile) ? Uri.UnescapeDataString(path.Split('/').Last()) : destFile);

                    Directory.CreateDirectory(destPath);
                    string localFile = Path.Combine(destPath, destFile);
                    using (var file = File.Create(localFile))
                    {
                        response.Content.CopyToAsync(file).ConfigureAwait(false).GetAwaiter().GetResult();
                    }

                    return localFile;
                }
            }
            catch (Exception ex) { Log.Fatal($"GET {path} > {ex.Message}"); }

            return null;
        }
    }

    /// <summary>
    /// One version of a component: its number, the newest version of its channel and whether it must be installed
    /// </summary>
    public class VersionInfo
    {
        public string version { get; set; }
        public string actual_version { get; set; }
        public bool critical_update { get; set; }
    }

    /// <summary>
    /// Update channel of a component
    /// </summary>
    public class Channel
    {
        public string name { get; set; }
    }
}
