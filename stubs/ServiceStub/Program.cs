// Stand-in for the update service that CommonClasses.Routes calls (RouteUpdate, RouteDrivers), the
// logging service that SerilogLoggingServiceSink posts to, and the local POS server's device list
// (ServerContext.RouteDevices). Plain HTTP/1.1 on 127.0.0.1, one request per connection. A request
// line with an absolute URI (GET http://host/path, as sent through http_proxy) is routed on its path.
// Every answer is read from the folder given (versions, channels, MD5 of files, packages, devices.json);
// posted log events are appended, one line each, to {logs}/analytics.log and {logs}/errors.log.
// Folder layout (a version's file list, with MD5s, is computed from its files/ folder; packages are the first file of theirs):
//   components/{component}/{channel}/{version}/{platform}/files/...        files of the version, sub-folders kept
//   components/{component}/{channel}/{version}/{platform}/install|archive/  installer or archive package
//   components/{component}/{channel}/{version}/critical                    present: the version is critical
//   drivers/vendor/{idVendor}/product/{idProduct}/os/{archOS}/             terminal driver installer
//   drivers/bank/{bank}/terminal_model/{model}/                            protocol driver installer
//   devices.json                                                           the POS server's device list
// Usage: ServiceStub [port] [folder] [logs folder]   (or SERVICE_STUB_PORT, SERVICE_STUB_ROOT, SERVICE_STUB_LOGS)
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Web;

string Arg(int i, string env, string fallback) => args.Length > i ? args[i] : Environment.GetEnvironmentVariable(env) ?? fallback;

var root = Path.GetFullPath(Arg(1, "SERVICE_STUB_ROOT", "."));
var logs = Path.GetFullPath(Arg(2, "SERVICE_STUB_LOGS", Path.Combine(root, "logs")));
var logLock = new object();
var listener = new TcpListener(IPAddress.Loopback, int.Parse(Arg(0, "SERVICE_STUB_PORT", "9020")));
listener.Start();
Console.WriteLine($"Listening on http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/ serving {root}");

while (true)
{
    var tcp = await listener.AcceptTcpClientAsync();
    _ = Task.Run(async () =>
    {
        using (tcp)
        {
            try { await Serve(tcp.GetStream()); }
            catch (Exception ex) { Console.Error.WriteLine(ex.Message); }
        }
    });
}

async Task Serve(NetworkStream net)
{
    var request = ReadLine(net)?.Split(' ');
    if (request == null || request.Length < 3)
    {
        return;
    }

    var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    for (string line; !string.IsNullOrEmpty(line = ReadLine(net));)
    {
        int colon = line.IndexOf(':');
        if (colon > 0) { headers[line[..colon].Trim()] = line[(colon + 1)..].Trim(); }
    }
    var body = new byte[headers.TryGetValue("Content-Length", out var length) ? int.Parse(length) : 0];
    await net.ReadExactlyAsync(body);

    var target = new Uri(request[1].StartsWith('/') ? "http://" + headers.GetValueOrDefault("Host", "127.0.0.1") + request[1] : request[1]);
    var seg = target.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
    Console.WriteLine($"{request[0]} {target}");
    await Route(net, request[0], target, seg, body);
}

Task Route(Stream net, string method, Uri target, string[] seg, byte[] body)
{
    if (seg.Any(s => s is "." or ".." || s.Contains('/') || s.Contains('\\')))
    {
        return NotFound(net);
    }

    // logging service: POST {url}/api/v1/logging/analytics | errors
    if (method == "POST" && seg is [.., "logging", "analytics" or "errors"])
    {
        lock (logLock)
        {
            Directory.CreateDirectory(logs);
            File.AppendAllText(Path.Combine(logs, seg[^1] + ".log"), Encoding.UTF8.GetString(body).ReplaceLineEndings(" ") + "\n");
        }
        return Json(net, new { });
    }

    // local POS server: GET api/devices/
    if (method == "GET" && seg is [.., "api", "devices"])
    {
        return SendFile(net, Path.Combine(root, "devices.json"), "application/json");
    }

    // update service: {service}/{apiVersion}/ are skipped, the routes start at components/ or drivers/
    int i = Array.FindIndex(seg, s => s is "components" or "drivers");
    if (method != "GET" || i < 0)
    {
        return NotFound(net);
    }
    string current = HttpUtility.ParseQueryString(target.Query)["version"];

    switch (seg[i..])
    {
        case ["drivers", ..]:
            return SendFile(net, FirstFile(Path.Combine([root, .. seg[i..]])));
        case ["components", var c, "channels"]:
            return Json(net, Channels(c).Select(ch => new { name = ch }));
        case ["components", var c, "channels", var ch]:
            var last = Versions(c, ch).LastOrDefault();
            return last.dir == null ? NotFound(net) : Json(net, Info(c, last));
        case ["components", var c, "channels", var ch, "updates"]:
            return Json(net, Newer(c, ch, current).Select(v => Info(c, v)));
        case ["components", var c, "updates"]:
            return Json(net, Newer(c, null, current).DistinctBy(v => v.version).Select(v => Info(c, v)));
        case ["components", var c, "latest", var p, "install"]:
            var latest = Versions(c).LastOrDefault(v => FirstFile(Path.Combine(v.dir, p, "install")) != null);
            return latest.dir == null ? NotFound(net) : Json(net, Link(target, seg[..i], c, latest, p, "install"));
        case ["components", var c, "versions", var v, .. var rest]:
            var found = Versions(c).FirstOrDefault(x => x.version == v);
            if (found.dir == null)
            {
                return NotFound(net);
            }
            switch (rest)
            {
                case []:
                    return Json(net, Info(c, found));
                case [var p, "files"]:
                    return Json(net, Files(Path.Combine(found.dir, p, "files")));
                case [var p, var kind and ("install" or "archive")]:
                    return FirstFile(Path.Combine(found.dir, p, kind)) == null ? NotFound(net) : Json(net, Link(target, seg[..i], c, found, p, kind));
                case [_, _, _, ..]:
                    return SendFile(net, Path.Combine([found.dir, .. rest]));
            }
            break;
    }
    return NotFound(net);
}

// channels are the folders of components/{component}
IEnumerable<string> Channels(string component)
{
    var dir = Path.Combine(root, "components", component);
    return Directory.Exists(dir) ? Directory.GetDirectories(dir).Select(Path.GetFileName).Order() : [];
}

// version folders of one channel (or of all), oldest first
IEnumerable<(string channel, string version, string dir)> Versions(string component, string channel = null)
{
    return Channels(component).Where(ch => channel == null || ch == channel)
        .SelectMany(ch => Directory.GetDirectories(Path.Combine(root, "components", component, ch)).Select(d => (channel: ch, version: Path.GetFileName(d), dir: d)))
        .OrderBy(v => v.version, Comparer<string>.Create(CompareVersions));
}

IEnumerable<(string channel, string version, string dir)> Newer(string component, string channel, string current)
{
    return Versions(component, channel).Where(v => string.IsNullOrEmpty(current) || CompareVersions(v.version, current) > 0);
}

int CompareVersions(string a, string b)
{
    return Version.TryParse(a, out var x) && Version.TryParse(b, out var y) ? x.CompareTo(y) : string.CompareOrdinal(a, b);
}

// a version is critical when its folder holds a file named "critical"
object Info(string component, (string channel, string version, string dir) v)
{
    return new { v.version, actual_version = Versions(component, v.channel).Last().version, critical_update = File.Exists(Path.Combine(v.dir, "critical")) };
}

object Files(string dir)
{
    if (!Directory.Exists(dir))
    {
        return Array.Empty<object>();
    }
    return Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Order(StringComparer.Ordinal)
        .Select(f => new { file = Path.GetRelativePath(dir, f).Replace('\\', '/'), md5 = Md5(f) });
}

string Md5(string file)
{
    using var stream = File.OpenRead(file);
    return Convert.ToHexStringLower(MD5.HashData(stream));
}

string FirstFile(string dir)
{
    return Directory.Exists(dir) ? Directory.GetFiles(dir).Order(StringComparer.Ordinal).FirstOrDefault() : null;
}

// absolute link to the package file, on the host and service prefix the request came with
string Link(Uri target, string[] prefix, string component, (string channel, string version, string dir) v, string platform, string kind)
{
    string[] parts = [.. prefix, "components", component, "versions", v.version, platform, kind, Path.GetFileName(FirstFile(Path.Combine(v.dir, platform, kind)))];
    return $"http://{target.Authority}/" + string.Join('/', parts.Select(Uri.EscapeDataString));
}

string ReadLine(Stream stream)
{
    var line = new StringBuilder();
    int b;
    while ((b = stream.ReadByte()) >= 0 && b != '\n')
    {
        line.Append((char)b);
    }
    return b < 0 && line.Length == 0 ? null : line.ToString().TrimEnd('\r');
}

async Task Send(Stream net, int code, string type, Stream body, string extra = "")
{
    var head = $"HTTP/1.1 {code} {(code == 200 ? "OK" : "Not Found")}\r\nContent-Type: {type}\r\nContent-Length: {body.Length}\r\n{extra}Connection: close\r\n\r\n";
    await net.WriteAsync(Encoding.ASCII.GetBytes(head));
    await body.CopyToAsync(net);
}

Task Json(Stream net, object value)
{
    return Send(net, 200, "application/json", new MemoryStream(JsonSerializer.SerializeToUtf8Bytes(value)));
}

Task NotFound(Stream net)
{
    return Send(net, 404, "text/plain", new MemoryStream(Encoding.UTF8.GetBytes("not found")));
}

async Task SendFile(Stream net, string file, string type = "application/octet-stream")
{
    if (!File.Exists(file))
    {
        await NotFound(net);
        return;
    }
    using var stream = File.OpenRead(file);
    await Send(net, 200, type, stream, $"Content-Disposition: attachment; filename=\"{Path.GetFileName(file)}\"\r\n");
}
