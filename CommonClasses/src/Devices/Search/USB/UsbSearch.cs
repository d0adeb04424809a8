/*
 * Adapts the Windows USB driver check to the common ISearchBlock search contract. It runs
 * VerifyDriverWindows.USBDevicesCheck for the stored terminal catalogue on a worker thread and
 * turns each result with a device into a UsbDeviceInfo. Percentage progress is reported as it
 * goes. Errors inside the worker are stored in the result's Error field, while cancellation before
 * the worker starts returns null.
 */
using CommonClasses.Drivers;
using CommonClasses.Drivers.POSDevice;
using CommonClasses.TerminalsData;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace CommonClasses.Devices.Search.USB
{
    /// <summary>
    /// Поиск устройств, подключенных по usb (поиск терминалов с определённым идентификаторов устройств)
    /// </summary>
    public class UsbSearch : Core.ISearchBlock<UsbDeviceInfo>
    {
        /// <summary>
        /// The catalogue passed to every driver check this instance performs.
        /// </summary>
        private readonly Terminals _terminals;

        public UsbSearch(Terminals terminals)
        {
            _terminals = terminals;
        }
        public async Task<Core.FindDevices<UsbDeviceInfo>> StartAsync(CancellationToken cancellationToken, IProgress<int> progress = null)
        {
            try
            {
                return await Task.Run(() =>
                {
                    var result = new Core.FindDevices<UsbDeviceInfo>();
                    try
                    {
                        // Runs synchronously inside Task.Run, and cancellation cannot interrupt
                        // it; the token is checked only between results.
                        List<USBDeviceCheckResult> devicesCheck = VerifyDriverWindows.USBDevicesCheck(_terminals);
                        int total = devicesCheck.Count;
                        int current = 0;

                        foreach (USBDeviceCheckResult res in devicesCheck)
                        {
                            // Breaking out returns the devices gathered so far, not a cancelled
                            // result.
                            if (cancellationToken.IsCancellationRequested) break;

                            // Null results, and results without a device, are skipped without
                            // advancing progress.
                            if (res?.Device != null)
                            {
                                result.Devices.Add(new UsbDeviceInfo()
                                {
                                    VendorId = res.Device.VendorId,
                                    DeviceId = res.Device.DeviceId,
                                    Port = res.Device.Port,
                                    DeviceName = res.Device.DeviceName,
                                    DriverStatus = res.DriverStatus,

                                    DisplayName = res.Device.DeviceName,
                                    Address = res.Device.Port
                                });
                                current++;

                                // Example: with 4 results, the second device reports 2 * 100 / 4 =
                                // 50. Because skipped entries still count in total, the reported
                                // value may end below 100.
                                progress?.Report(Math.Min(100, current * 100 / total));
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Devices added before the exception stay in the returned result alongside
                        // the message.
                        result.Error = ex.Message;
                    }

                    return result;

                }, cancellationToken);
            }
            catch (OperationCanceledException)
            {
                // Task.Run throws this when the token is already cancelled before the delegate
                // starts.
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
