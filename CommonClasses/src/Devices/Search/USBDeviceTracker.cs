/*
 * Waits for new serial USB devices to appear and returns them. It first takes a WMI snapshot of
 * COM devices, then listens for device-arrival events. On each event it compares a fresh snapshot
 * against the known set by DeviceId. The first event that finds new devices cancels the shared
 * token source, which ends the blocking wait. A timeout in seconds, and in one overload an
 * external token source, can also end it, in which case an empty list comes back.
 */
using CommonClasses.TerminalsData;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Threading;
using System.Threading.Tasks;

namespace CommonClasses.Devices.Search
{

    internal class USBDeviceTracker
    {
        /// <summary>
        /// Shared between a StartTracking call and DeviceInserted; each call replaces it, so
        /// overlapping calls on one instance would cancel each other's source.
        /// </summary>
        CancellationTokenSource _cts;

        /// <summary>
        /// Calls such as StartTracking() or StartTracking(30) bind to the single-parameter
        /// overload, so this one is chosen only when a token source argument is given.
        /// </summary>
        public List<DeviceDataUSB> StartTracking(int timeOut = 60, CancellationTokenSource externalToken = null)
        {
            _cts = new CancellationTokenSource(TimeSpan.FromSeconds(timeOut));
            // The linked token ends the wait on either timeout or external cancellation, while
            // DeviceInserted cancels only _cts.
            CancellationTokenSource linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(_cts.Token, externalToken?.Token ?? CancellationToken.None);

            List<DeviceDataUSB> connectedDevices = new List<DeviceDataUSB>();
            // The baseline comes from GetUSBDevices, which lists only entries whose names contain
            // "(COM".
            List<DeviceDataUSB> initialDevices = USBDevices.GetUSBDevices(); // Получаем начальный список устройств

            try
            {
                // EventType 2 in Win32_DeviceChangeEvent is device arrival, so removals do not
                // wake the handler.
                WqlEventQuery query = new WqlEventQuery("SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = 2");

                var watcher = new ManagementEventWatcher(query);
                watcher.EventArrived += (sender, e) =>
                {
                    // The handler runs on a WMI callback thread and appends to the lists that this
                    // method returns.
                    DeviceInserted(watcher, connectedDevices, initialDevices);
                };

                watcher.Start();

                // The wait runs on the thread pool, but the .Wait() still blocks the calling
                // thread for the whole tracking period.
                Task.Run(() =>
                {
                    try
                    {
                        // WaitOne returns once the token is cancelled and does not throw, so the
                        // empty catch is only a guard.
                        linkedTokenSource.Token.WaitHandle.WaitOne();
                    }
                    catch (OperationCanceledException)
                    {

                    }
                    finally
                    {
                        // The watcher is stopped and released on every exit path so that no more
                        // events arrive after the method returns.
                        watcher.Stop();
                        watcher.Dispose();
                    }
                }).Wait();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
            }
            finally
            {
                // Disposal happens only after the watcher has been stopped, so the handler cannot
                // reach a disposed _cts through a later event.
                linkedTokenSource.Dispose();
                _cts.Dispose();
            }

            return connectedDevices;
        }


        public List<DeviceDataUSB> StartTracking(int timeOut = 60)
        {
            List<DeviceDataUSB> connectedDevices = new List<DeviceDataUSB>();
            List<DeviceDataUSB> initialDevices = USBDevices.GetUSBDevices(); // Получаем начальный список устройств

            // The local copy is what gets disposed, and _cts points to the same source, so
            // DeviceInserted's Cancel ends this wait.
            CancellationTokenSource timeoutTokenSource = _cts = new CancellationTokenSource(TimeSpan.FromSeconds(timeOut));

            try
            {
                WqlEventQuery query = new WqlEventQuery("SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = 2");

                var watcher = new ManagementEventWatcher(query);
                watcher.EventArrived += (sender, e) =>
                {
                    DeviceInserted(watcher, connectedDevices, initialDevices);
                };

                watcher.Start();

                Task.Run(() =>
                {
                    try
                    {
                        // Only the timeout or DeviceInserted can end this wait, because there is
                        // no external token.
                        _cts.Token.WaitHandle.WaitOne();
                    }
                    catch (OperationCanceledException)
                    {

                    }
                    finally
                    {
                        watcher.Stop();
                        watcher.Dispose();
                    }
                }).Wait();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
            }
            finally
            {
                timeoutTokenSource?.Dispose();
            }

            return connectedDevices;
        }

        void DeviceInserted(ManagementEventWatcher watcher, List<DeviceDataUSB> connectedDevices, List<DeviceDataUSB> initialDevices)
        {
            try
            {
                // Получаем текущий список устройств
                List<DeviceDataUSB> currentDevices = USBDevices.GetUSBDevices();

                // Находим новые устройства
                foreach (var device in currentDevices)
                {
                    // Matching uses the WMI DeviceID, so a device that is unplugged and plugged in
                    // again under the same ID is not reported.
                    if (!initialDevices.Any(d => d.DeviceId == device.DeviceId))
                    {
                        connectedDevices.Add(device);
                        // Adding to the baseline keeps a later event from reporting the same
                        // device twice.
                        initialDevices.Add(device); // Обновляем начальный список
                    }
                }

                // Cancelling _cts releases the wait in StartTracking, so the first event that
                // brings new devices ends tracking, once all of them are in the list.
                if (connectedDevices.Count > 0)
                {
                    _cts.Cancel();
                    // Stopped from inside its own callback so no further arrivals are processed
                    // while the waiting task shuts down.
                    watcher.Stop();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error retrieving USB device info: " + ex.Message);
            }
        }
    }

}
