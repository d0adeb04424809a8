using AltaBex.DeviceParams.Models;
using CommonClasses.Devices.POSTerminal.Statuses;
using CommonClasses.Devices.Search.POS;
using CommonClasses.Devices.Transport.ConnectProperties.POS;
using CommonClasses.TerminalsData;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace AltaBex.DeviceParams.Services
{
    internal class SearchDevices
    {
        /// <summary>
        /// SearchUSB stops at the first known terminal and fills connectProperties.Port only when
        /// the COM port bears the driver's title; without that the driver counts as missing.
        /// </summary>
        public async Task<(TerminalStatuses, List<DeviceDataUSB>)> SearchOnRS232Async(RS232ConnectPropertiesPOS connectProperties, Terminals terminals, CancellationTokenSource cancellationToken)
        {
            var devices = await Task.Run(() => SearchUSB.SearchOnRS232(connectProperties, terminals, cancellationToken));

            if (devices.Count == 0)
                return (TerminalStatuses.NoTerminal, devices);

            return (devices[0].DriverInstalled ? TerminalStatuses.Success : TerminalStatuses.SPP_DriverNotInstalled, devices);
        }

        public SearchTerminalResult<IPAddress> SearchNetworkTerminals(int port, CancellationToken cancellationToken)
        {
            var result = new SearchTerminalResult<IPAddress>
            {
                Devices = SearchTCP.SearchNetworkTerminals(port, cancellationToken)
            };
            result.TerminalStatuses = result.Devices.Count > 0 ? TerminalStatuses.Success : TerminalStatuses.NoTerminal;

            return result;
        }
    }
}
