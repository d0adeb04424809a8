/*
 * Wraps a System.IO.Ports.SerialPort as a transport with eight data bits and one stop bit. Open
 * and Close report failure through a bool and the stored exception, while reads and writes throw,
 * after logging in most paths. One MemoryStream serves as scratch space for the one-argument Read,
 * the polling Read and the ranged Write, so those calls must not run at the same time;
 * DeviceManager holds its lock around them. The asynchronous read and write run on thread-pool
 * tasks, and the read polls the port every 10 ms.
 */
using CommonClasses.Devices.Transport.Models;
using CommonClasses.Logger;
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;
using Serilog;
using Console = CommonClasses.Logger.Console;

namespace CommonClasses.Devices.Transport
{
    internal class RS232Transport : TransportBase, IDisposable
    {
        private void SerialPort_PinChanged(object sender, SerialPinChangedEventArgs e)
        {
            var status = GetPinState(e.EventType);
        }

        /// <summary>
        /// Returns the current level of the CD, CTS or DSR line for those changes, and false for
        /// Break, Ring or any other change. Each named case logs one info message.
        /// </summary>
        private bool GetPinState(SerialPinChange serialPinChange)
        {
            bool result = false;
            
            switch (serialPinChange)
            {
                case SerialPinChange.Break:
                    Console.Log("Сигнал переривання (Break)!", LogType.Info);
                    break;
                case SerialPinChange.CDChanged:
                    Console.Log("Зміна стану Data Carrier Detect (CD).", LogType.Info);
                    result = client.CDHolding;
                    break;
                case SerialPinChange.CtsChanged:
                    Console.Log("Зміна стану Clear to Send (CTS).", LogType.Info);
                    result = client.CtsHolding;
                    break;
                case SerialPinChange.DsrChanged:
                    Console.Log("Зміна стану Data Set Ready (DSR).", LogType.Info);
                    result = client.DsrHolding;
                    break;
                case SerialPinChange.Ring:
                    Console.Log("Індикатор дзвінка (Ring) активовано.", LogType.Info);
                    break;
                default:
                    break;
            }

            return result;
        }

        /// <summary>
        /// Logs one info message per error kind. Kinds other than receive-buffer overflow, overrun,
        /// parity and framing fall to the default message.
        /// </summary>
        private void SerialPort_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
            switch (e.EventType)
            {
                case SerialError.RXOver:
                    Console.Log("Переповнення буфера отриманих даних!", LogType.Info);
                    break;
                case SerialError.Overrun:
                    Console.Log("Переповнення приймача!", LogType.Info);
                    break;
                case SerialError.RXParity:
                    Console.Log("Помилка парності!", LogType.Info);
                    break;
                case SerialError.Frame:
                    Console.Log("Помилка кадру!", LogType.Info);
                    break;
                default:
                    Console.Log("Невідома помилка!", LogType.Info);
                    break;
            }
        }
        
        /// <summary>
        /// May be null, and is used only with a null check in Dispose; Open logs through Serilog's
        /// static Log instead.
        /// </summary>
        private readonly ILogger logger;

        private readonly string _portName;
        private readonly int _baudRate;

        private SerialPort client;

        /// <summary>
        /// DeviceManager reflects on this object, so its parameters are SerialPort properties.
        /// </summary>
        public override object Object => client;

        public override Exception Exception => _exception;
        private Exception _exception;

        public override bool IsConnected => client != null && client.IsOpen;

        /// <summary>
        /// Returns the port name passed in, such as COM3.
        /// </summary>
        public override string GetConnectionPath() => _portName ?? "";


        /// <summary>
        /// This overload does not subscribe to pin or error events and is the only one that stores
        /// the baud rate.
        /// </summary>
        public RS232Transport(string portName, int baudrate = 115200, int ReadTimeout = 120000, ILogger parentLogger = null)
        {
            _portName = portName;
            _baudRate = baudrate;
            logger = parentLogger;

            // ReadTimeout is in milliseconds, so the default of 120000 lets a blocking read wait
            // two minutes.
            client = new SerialPort(portName, baudrate, Parity.None, 8, StopBits.One)
            {
                ReadTimeout = ReadTimeout,
            };

            memoryStream = new MemoryStream();
        }

        public RS232Transport(string serialPort, int baudrate = 115200, int ReadTimeout = 120000, bool DtrEnable = false, bool RtsEnable = false, ILogger parentLogger = null)
        {
            _portName = serialPort;
            logger = parentLogger;

            client = new SerialPort(serialPort, baudrate, Parity.None, 8, StopBits.One)
            {
                ReadTimeout = ReadTimeout,
                DtrEnable = DtrEnable,
                RtsEnable = RtsEnable,
            };

            // SerialPort raises these events on a worker thread, not on the caller's thread.
            client.PinChanged += SerialPort_PinChanged;
            client.ErrorReceived += SerialPort_ErrorReceived;
            memoryStream = new MemoryStream();
        }

        /// <summary>
        /// Only this overload sets a parity; otherwise it matches the previous one.
        /// </summary>
        public RS232Transport(string serialPort, int baudrate = 115200, Parity parity = Parity.None, int ReadTimeout = 120000, bool DtrEnable = false, bool RtsEnable = false, ILogger parentLogger = null)
        {
            _portName = serialPort;
            logger = parentLogger;

            client = new SerialPort(serialPort, baudrate, parity, 8, StopBits.One)
            {
                ReadTimeout = ReadTimeout,
                DtrEnable = DtrEnable,
                RtsEnable = RtsEnable
            };

            client.PinChanged += SerialPort_PinChanged;
            client.ErrorReceived += SerialPort_ErrorReceived;
            memoryStream = new MemoryStream();
        }

        /// <summary>
        /// Releases the scratch stream, then closes an open port, logging any close error instead
        /// of throwing, and finally disposes the port.
        /// </summary>
        public override void Dispose()
        {
            memoryStream?.Dispose();

            if (client == null) return;

            if (client.IsOpen)
            {
                try
                {
                    logger?.Information("Closing COM port");
                    client.Close();
                }
                catch (Exception ex)
                {
                    logger?.Fatal(ex, "Unhandled exception");
                }
            }

            client.Dispose();
        }

        /// <summary>
        /// An already open port returns true unchanged. A successful open starts a fresh scratch
        /// stream and logs the line settings, and a failure is stored for Exception and gives
        /// false.
        /// </summary>
        public override bool Open()
        {
            bool result = IsConnected;

            if (!result)
            {
                try
                {
                    client.Open();

                    Log.Information($"Baudrate = {client.BaudRate}; DataBits = {client.DataBits}; Parity = {client.Parity.ToString()}; StopBits = {client.StopBits}");

                    memoryStream = new MemoryStream();

                    result = true;
                }
                catch (Exception ex)
                {
                    _exception = ex;
                }
            }

            return result;
        }

        /// <summary>
        /// Gives true only when an open port closed without error; an already closed port gives
        /// false with no exception stored.
        /// </summary>
        public override bool Close()
        {
            if (IsConnected)
            {
                try
                {
                    client.Close();
                    return true;
                }
                catch (Exception ex)
                {
                    _exception = ex;
                }
            }

            return false;
        }

        public override void ClearException()
        {
            _exception = null;
        }

        private string errorMessage = string.Empty;

        /// <summary>
        /// SerialPort.BaseStream throws InvalidOperationException while the port is closed.
        /// </summary>
        internal Stream streamBuffer
        {
            get
            {
                return client?.BaseStream;
            }
        }

        public override void DiscardInBuffer()
        {
            client.DiscardInBuffer();
        }

        public override void DiscardOutBuffer()
        {
            client.DiscardOutBuffer();
        }

        public override int InBufferBytesCount => client.BytesToRead;
        public override int OutBufferBytesCount => client.BytesToWrite;

        /// <summary>
        /// Only waiting input is dropped; pending output is kept.
        /// </summary>
        public override void ClearStream() //clear COM port
        {
            if (InBufferBytesCount > 0)
                DiscardInBuffer();
        }

        /// <summary>
        /// For a 10-byte buffer, offset -2 and count 0 read up to 10 bytes into position 0.
        /// SerialPort.Read returns as soon as any bytes are available, so fewer than count may
        /// arrive.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            // A negative offset becomes 0 and a count of 0 or less means the rest of the buffer
            // from offset; the call blocks until ReadTimeout when no data arrives.
            return client.Read(buffer, offset >= 0 ? offset : 0, count > 0 ? count : buffer.Length - (offset >= 0 ? offset : 0));
        }

        MemoryStream memoryStream = new MemoryStream();
        
        /// <summary>
        /// Takes only the bytes already waiting, at most length, without blocking: with 10 bytes
        /// waiting and length 4096 it returns those 10. Returns null when nothing is waiting; a
        /// read error is logged and rethrown.
        /// </summary>
        public override byte[] Read(int length = 4096)
        {
            // Emptying the shared scratch stream first makes the returned array hold only this
            // read.
            memoryStream.SetLength(0);

            try
            {
                int availableBytes = client.BytesToRead;
                if (availableBytes > 0)
                {
                    int bufferSize = Math.Min(availableBytes, length);
                    byte[] buffer = new byte[bufferSize];
                    int bytesRead = client.Read(buffer, 0, bufferSize);

                    if (bytesRead > 0)
                    {
                        memoryStream.Write(buffer, 0, bytesRead);
                        return memoryStream.ToArray();
                    }
                }
            }
            catch (Exception ex)
            {
                Console.Log("Error reading data: " + ex.Message, LogType.Fatal);
                throw;
            }

            return null;
        }

        /// <summary>
        /// A call with one argument binds to the override above, since it needs no default, so this
        /// loop is reached only with both arguments. It polls without pausing until length bytes
        /// are gathered or, at a check with nothing waiting, more than timeOut seconds have passed
        /// since the call began. For length 100, chunks of 60 and 40 return 100 bytes; if only 60
        /// arrive, those 60 return after the timeout. If nothing arrives it returns an empty array.
        /// </summary>
        public byte[] Read(int length = 4096, int timeOut = 120)
        {
            memoryStream.SetLength(0);

            try
            {
                bool bHasAnyData = true;

                DateTime startTime = DateTime.Now;
                while (bHasAnyData)
                {
                    int availableBytes = client.BytesToRead;

                    if (availableBytes > 0)
                    {
                        int bufferSize = Math.Min(availableBytes, length);
                        byte[] tmpBuffer = new byte[bufferSize];
                        int bytesRead = client.Read(tmpBuffer, 0, bufferSize);

                        if (bytesRead > 0)
                        {
                            memoryStream.Write(tmpBuffer, 0, bytesRead);
                            length -= bytesRead;
                        }

                        bHasAnyData = length > 0;
                    }
                    else
                    {
                        bHasAnyData = (DateTime.Now - startTime).TotalSeconds <= timeOut;
                    }

                    availableBytes = client.BytesToRead;
                }

                return memoryStream.ToArray();
            }
            catch (Exception ex)
            {
                Console.Log("Error reading data: " + ex.Message, LogType.Fatal);
                throw;
            }
        }

        /// <summary>
        /// Any exception from the blocking read, such as a timeout, gives false with bytesRead 0
        /// and the exception's message kept in errorMessage.
        /// </summary>
        public override bool TryRead(byte[] buffer, int offset, int count, out int bytesRead)
        {
            bool result = false;
            errorMessage = string.Empty;
            bytesRead = 0;

            try
            {
                bytesRead = Read(buffer, offset, count);
                result = true;
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
            }
            return result;
        }

        /// <summary>
        /// Unlike Write(byte[]), this does not discard pending output first. The finally block
        /// empties the shared scratch stream even if the port write throws.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            try
            {
                // Only count bytes from offset are sent.
                memoryStream.SetLength(0);
                memoryStream.Write(buffer, offset, count);

                client.Write(memoryStream.ToArray(), 0, (int)memoryStream.Length);
            }
            finally
            {
                memoryStream.SetLength(0);
            }
        }

        /// <summary>
        /// An empty array sends nothing. Otherwise queued, unsent output is dropped before writing,
        /// and errors are logged and rethrown.
        /// </summary>
        public override void Write(byte[] data)
        {
            try
            {
                if (data.Length == 0)
                {
                    // Do nothing
                }
                else
                {
                    client.DiscardOutBuffer();
                    client.Write(data, 0, data.Length);
                }
            }
            catch (Exception ex)
            {
                Console.Log("Error writing data: " + ex.Message, LogType.Fatal);
                throw;
            }
        }

        /// <summary>
        /// The result is the byte count once count bytes have landed in the buffer starting at
        /// offset, null if the token is cancelled first, and 0 for a count of 0 since the loop
        /// never runs. For count 8 with 5 bytes and then 3 arriving, the loop reads 5, then 3, and
        /// returns 8. A port error completes the result with that exception, which the await
        /// rethrows.
        /// </summary>
        public override async Task<int?> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            var tcs = new TaskCompletionSource<int?>();

            int readBytesTotal = 0;

            // Awaiting the polling task means the result is already set by the time it is read
            // below.
            await Task.Run(async () =>
            {
                try
                {
                    while (readBytesTotal < count && !cancellationToken.IsCancellationRequested)
                    {
                        int availableBytes = client.BytesToRead;
                        if (availableBytes > 0)
                        {
                            int bufferSize = Math.Min(count - readBytesTotal, availableBytes);
                            // Each chunk is placed after the bytes already read and never exceeds
                            // what is still needed.
                            readBytesTotal += client.Read(buffer, offset + readBytesTotal, bufferSize);
                        }
                       
                        await Task.Delay(10);
                    }

                    if (readBytesTotal >= count)
                        tcs.TrySetResult(readBytesTotal);
                    else
                        tcs.TrySetResult(null);
                }
                catch (Exception ex)
                {
                    tcs.TrySetException(ex);
                }
            });

            // Task.Run gets no token, so a token cancelled before the loop starts also ends the loop
            // and becomes null.
            try
            {
                return await tcs.Task;
            }
            catch (TaskCanceledException)
            {
                return null;
            }
        }

        /// <summary>
        /// A token already cancelled gives null; once the write has started it is not interrupted.
        /// Queued output is dropped, count bytes are written while blocking a pool thread, and
        /// count is returned.
        /// </summary>
        public override async Task<int?> WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            try
            {
                return await Task.Run(() =>
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    client.DiscardOutBuffer();
                    client.Write(buffer, offset, count);

                    return count;
                }, cancellationToken);
            }
            catch (OperationCanceledException)
            {
                return null;
            }
        }
    }
}
