/*
 * Holds the server's settings and keeps them in a JSON file. The constructor that takes a path
 * overlays the file onto the field defaults and corrects out-of-range values. It writes the file
 * back when it changed anything or when the file was missing. SaveConfig serializes each public
 * property not marked JsonIgnore. Setters store only changed values. The server setter also
 * decides, via LoadLocalAddresses, whether the address belongs to this machine, and the channel
 * setters raise ChangedChannel.
 */
using CommonClasses.Logger;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using WebSocketSharp;

namespace CommonClasses;

public class ServerConfig
{
    /// <summary>
    /// Raised by the channel and channelCorporate setters, including while the file is being
    /// loaded. Nothing in this class clears it.
    /// </summary>
    [JsonIgnore] public bool ChangedChannel = false;

    /// <summary>
    /// Generated once per instance and used as client when the loaded file has none. Because it is
    /// private, it is not written to the file.
    /// </summary>
    private readonly string _uuid = Guid.NewGuid().ToString();

    #region [  isLocalServer  ]

    private bool _isLocalServer = true;
    private readonly object _lockIsLocalServer = new();

    [JsonIgnore] public bool isLocalServer
    {
        get { lock (_lockIsLocalServer) { return _isLocalServer; } }
    }

    #endregion

    #region [  server  ]

    private string _server = "127.0.0.1";
    private readonly object _lockServerIP = new();

    public string server
    {
        get { lock (_lockServerIP) { return _server; } }
        // The server lock is taken first and the local-flag lock second. The isLocalServer getter
        // takes only the local-flag lock, so the two cannot block each other in opposite order.
        set
        {
            lock (_lockServerIP)
            {
                if (!_server.Equals(value))
                {
                    _server = value;
                    lock (_lockIsLocalServer)
                    {
                        _isLocalServer = string.IsNullOrWhiteSpace(value) || value.Equals("localhost") || value.Equals("127.0.0.1") || (IPAddress.TryParse(value, out IPAddress ip) && LoadLocalAddresses().Contains(ip));
                        if (!_isLocalServer)
                        {
                            Serilog.Log.Fatal("Remote server IP-address: " + value);
                        }
                    }
                }
            }
        }
    }

    #endregion

    #region [  port  ]

    private uint _port = 9020;

    public uint port
    {
        get { return _port; }
        set { if (_port != value) { _port = value; } }
    }

    #endregion

    #region [  channel  ]

    private string _channel = "main";

    public string channel
    {
        get { return _channel; }
        set
        {
            if (!_channel.Equals(value))
            {
                _channel = value;
                ChangedChannel = true;
            }
        }
    }

    #endregion

    #region [  channelCorporate  ]

    private string _channelCorporate = "";

    public string channelCorporate
    {
        get { return _channelCorporate; }
        set
        {
            if (!_channelCorporate.Equals(value))
            {
                _channelCorporate = value;
                ChangedChannel = true;
            }
        }
    }

    #endregion

    #region [  client  ]

    private string _client = string.Empty;

    /// <summary>
    /// The id the logging service knows this installation by; setting it hands it to the logging sink.
    /// </summary>
    public string client
    {
        get { return _client; }
        set { if (!_client.Equals(value)) { _client = value; Analitics.SerilogLoggingServiceSink.SetClientID(value); } }
    }

    #endregion

    #region [  check_updates_frequency  ]

    /// <summary>
    /// Defaults to 3600, but the loading constructor resets any value of 1000 or more to 60. So an
    /// existing file that lacks this key ends up with 60, which is then saved.
    /// </summary>
    private uint _check_updates_frequency = 3600;

    public uint check_updates_frequency
    {
        get { return _check_updates_frequency; }
        set { if (_check_updates_frequency != value) { _check_updates_frequency = value; } }
    }

    #endregion

    #region [  wait_update_day  ]

    private uint _wait_update_day = 0;

    public uint wait_update_day
    {
        get { return _wait_update_day; }
        set { if (_wait_update_day != value) { _wait_update_day = value; } }
    }

    #endregion

    #region [  updateOnStartApplication  ]

    private bool _updateOnStartApplication = true;

    public bool updateOnStartApplication
    {
        get { return _updateOnStartApplication; }
        set { if (_updateOnStartApplication != value) { _updateOnStartApplication = value; } }
    }

    #endregion

    #region [  standartCloseApplication  ]

    private bool _standartCloseApplication = false;

    public bool standartCloseApplication
    {
        get { return _standartCloseApplication; }
        set { if (_standartCloseApplication != value) { _standartCloseApplication = value; } }
    }

    #endregion

    #region [  _limitDaysLogs  ]

    private uint _limitDaysLogs = 31;

    public uint limitDaysLogs
    {
        get { return _limitDaysLogs; }
        set { if (_limitDaysLogs != value) { _limitDaysLogs = value; } }
    }

    #endregion

    #region [  autoRun  ]

    private bool _autoRun = true;

    public bool autoRun
    {
        get { return _autoRun; }
        set { if (_autoRun != value) { _autoRun = value; } }
    }

    #endregion

    #region [  TcpSocketPort  ]

    private uint _TcpSocketPort = 9021;

    public uint TcpSocketPort
    {
        get { return _TcpSocketPort; }
        set { if (_TcpSocketPort != value) { _TcpSocketPort = value; } }
    }

    #endregion

    #region [  is_windows_7_or_lower_allowed  ]

    /// <summary>
    /// Null means the key was absent. The loading constructor turns null into true for an existing
    /// file and sets false when it creates a new file.
    /// </summary>
    private bool? _IsWindows7OrLowerAllowed = null;

    public bool? is_windows_7_or_lower_allowed
    {
        get { return _IsWindows7OrLowerAllowed; }
        set { _IsWindows7OrLowerAllowed = value; }
    }

    #endregion

    /// <summary>
    /// Stays empty for the parameterless constructor, in which case SaveConfig writes nothing and
    /// returns false.
    /// </summary>
    private string fileConfig = string.Empty;

    public ServerConfig() { }

    /// <summary>
    /// The reader's using declaration closes it when return leaves the if block. That happens
    /// before the finally block rewrites the same file.
    /// </summary>
    public ServerConfig(string _fileConfig)
    {
        fileConfig = _fileConfig;
        bool saveToFile = false;

        try
        {
            if (File.Exists(fileConfig))
            {
                using StreamReader r = new(fileConfig);
                // PopulateObject goes through the property setters, so loading can raise
                // ChangedChannel, recompute isLocalServer and pass client to the logging sink.
                JsonConvert.PopulateObject(r.ReadToEnd(), this);

                if (client.IsNullOrEmpty())
                {
                    client = _uuid;
                    saveToFile = true;
                }
                if (check_updates_frequency >= 1000)
                {
                    check_updates_frequency = 60;
                    saveToFile = true;
                }
                // Keeps log retention at a week or more: 3 becomes 7, while 7 and above are left
                // as they are.
                if (limitDaysLogs <= 6)
                {
                    limitDaysLogs = 7;
                    saveToFile = true;
                }
                if (!is_windows_7_or_lower_allowed.HasValue)
                {
                    is_windows_7_or_lower_allowed = true;
                    saveToFile = true;
                }

                // Returning still runs finally, which saves only if one of the corrections above
                // applied.
                return;
            }

            // With no file, the defaults plus this flag are written out as a new file.
            is_windows_7_or_lower_allowed = false;
            saveToFile = true;

        }
        catch (Exception e)
        {
            // A read or parse error is only logged. The finally block still saves if a correction
            // had already been flagged.
            Logger.Console.Log(e.Message, LogType.Fatal);
        }
        finally
        {
            if (saveToFile) { SaveConfig();}
        }
    }

    public bool SaveConfig()
    {
        if (string.IsNullOrEmpty(fileConfig))
        {
            return false;
        }
        try
        {
            if (!File.Exists(fileConfig))
            {
                var directory = Path.GetDirectoryName(fileConfig);
                // A bare file name has no folder to create: it is written to the current one.
                if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }
            }

            // Enums are written by name, and Formatting.None puts the whole object on one line.
            // The StreamWriter then replaces the previous contents of the file.
            var result = JsonConvert.SerializeObject(this, Formatting.None,
            new JsonSerializerSettings
            {
                Converters = new List<JsonConverter> { new StringEnumConverter() },
            });

            using (var tw = new StreamWriter(fileConfig))
            {
                tw.WriteLine(result);
                tw.Flush();
                tw.Close();
            }
        }
        catch (Exception e)
        {
            Log.Fatal(e, "Unhandled exception");
            return false;
        }
        return true;
    }

    /// <summary>
    /// Collects the IPv4 addresses of interfaces that are up and not loopback, so IPv6 addresses
    /// are not included. On a NetworkInformationException, the addresses gathered so far are
    /// returned.
    /// </summary>
    private static List<IPAddress> LoadLocalAddresses()
    {
        var list = new List<IPAddress>();
        try
        {
            foreach (var item in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (item.OperationalStatus == OperationalStatus.Up && item.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                {
                    foreach (var ip in item.GetIPProperties().UnicastAddresses)
                    {
                        if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            list.Add(ip.Address);
                        }
                    }
                }
            }
        }
        catch (NetworkInformationException e)
        {
            Log.Fatal("NetworkInformationException > " + e.Message);
        }

        return list;
    }
}
