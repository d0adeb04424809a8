using AltaBex.DeviceParams.Models;
using CommonClasses.Devices.POSTerminal.Statuses;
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
        public async Task<(TerminalStatuses, List<DeviceDataUSB>)> SearchOnRS232Async(RS232ConnectPropertiesPOS connectProperties)
        {
            await Task.CompletedTask;
            return (TerminalStatuses.NoTerminal, new List<DeviceDataUSB>());
        }

        public SearchTerminalResult<IPAddress> SearchNetworkTerminals(int port, CancellationToken cancellationToken)
        {
            var result = new SearchTerminalResult<IPAddress>();

            return result;
        }
    }
}
