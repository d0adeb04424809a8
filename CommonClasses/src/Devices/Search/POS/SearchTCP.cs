/*
 * Scans for hosts that answer on a given TCP port, then drops any address whose "address:port"
 * pair is already known to ServerContext as a TCP terminal. The result holds only new candidates.
 * Any error or cancellation returns whatever was gathered so far, never null.
 */
using CommonClasses.SearchingTerminals;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;

namespace CommonClasses.Devices.Search.POS
{
    internal static class SearchTCP
    {
        /// <summary>
        /// Ищет сетевые терминалы указанного порта
        /// </summary>
        /// <param name="port">Порт</param>
        public static List<IPAddress> SearchNetworkTerminals(int port, CancellationToken cancellationToken)
        {
            // Filled only with addresses that pass the known-terminal check, and returned as it
            // stands from every path, including the catch.
            List<IPAddress> ipFilteredList = new List<IPAddress>();

            CommonClasses.SearchingTerminals.Search search = new CommonClasses.SearchingTerminals.Search(15);

            try
            {
                // Network.ScanAddresses does the probing with the search settings above;
                // cancellation is passed through so a long scan can stop early.
                List<IPAddress> ipList = CommonClasses.SearchingTerminals.Network.ScanAddresses(search, port, cancellationToken);

                if (!cancellationToken.IsCancellationRequested && ipList.Count > 0)
                {
                    string[] checkAddresses = ServerContext.GetTerminalsTypeConnect(ConnectType.tcp);

                    Serilog.Log.Debug("Available addresses:");

                    foreach (IPAddress ipAddress in ipList)
                    {
                        // An exact string match is needed, so the same host on another port still
                        // counts as new.
                        if (!checkAddresses.Any(s => (s == $"{ipAddress}:{port}")))
                        {
                            Serilog.Log.Debug(ipAddress.ToString() ?? "");
                            ipFilteredList.Add(ipAddress);

                            // Cancellation is checked only after an address has been added, so a
                            // cancelled call still returns the partial list.
                            if (cancellationToken.IsCancellationRequested)
                                break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Serilog.Log.Fatal($"Error occurred during scanning addresses.");
                Serilog.Log.Fatal(e.ToString());
            }

            // Empty when nothing answered, when the scan was cancelled before filtering, or when
            // an exception was logged.
            return ipFilteredList;
        }
    }
}
