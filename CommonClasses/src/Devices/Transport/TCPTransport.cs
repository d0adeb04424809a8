using CommonClasses.Devices.Transport.Models;
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Serilog;

namespace CommonClasses.Devices.Transport
{
    /// <summary>
    /// TCP transport over a TcpClient with the same contract as RS232Transport: synchronous reads
    /// block up to the read timeout, Read(length) returns only what is already waiting.
    /// </summary>
    internal class TCPTransport : TransportBase, IDisposable
    {
        private readonly ILogger logger;
        private readonly string _host;
        private readonly int _port;
        private readonly int _readTimeout;

        private TcpClient client;
        private NetworkStream stream;

        public override object Object => client;

        public override Exception Exception => _exception;
        private Exception _exception;

        public override bool IsConnected => client?.Client != null && client.Connected && stream != null;

        public override string GetConnectionPath() => $"{_host}:{_port}";

        public TCPTransport(string host, int port, ILogger parentLogger = null, int ReadTimeout = 120000)
        {
            _host = host;
            _port = port;
            _readTimeout = ReadTimeout;
            logger = parentLogger;

            client = new TcpClient { ReceiveTimeout = ReadTimeout };
        }

        public override void Dispose()
        {
            stream?.Dispose();
            client?.Dispose();
        }

        public override bool Open()
        {
            if (IsConnected)
                return true;

            try
            {
                // A closed or dropped TcpClient can't connect again, so a new one takes its place.
                if (client.Client == null || stream != null)
                {
                    client.Dispose();
                    client = new TcpClient { ReceiveTimeout = _readTimeout };
                }

                client.Connect(_host, _port);
                stream = client.GetStream();
                logger?.Information($"Connected to {GetConnectionPath()}");
                return true;
            }
            catch (Exception ex)
            {
                _exception = ex;
                return false;
            }
        }

        public override bool Close()
        {
            if (IsConnected)
            {
                try
                {
                    stream.Dispose();
                    stream = null;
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

        private NetworkStream Stream => stream ?? throw new InvalidOperationException("The connection is not open.");

        public override int InBufferBytesCount => client.Client != null ? client.Available : 0;

        // A socket sends at once, so nothing waits to be sent.
        public override int OutBufferBytesCount => 0;

        public override void DiscardInBuffer()
        {
            var buffer = new byte[4096];
            while (InBufferBytesCount > 0)
                Stream.Read(buffer, 0, Math.Min(buffer.Length, InBufferBytesCount));
        }

        public override void DiscardOutBuffer()
        {
            Stream.Flush();
        }

        public override void ClearStream()
        {
            if (InBufferBytesCount > 0)
                DiscardInBuffer();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            try
            {
                return Stream.Read(buffer, offset >= 0 ? offset : 0, count > 0 ? count : buffer.Length);
            }
            catch (IOException ex) when (ex.InnerException is SocketException se && se.SocketErrorCode == SocketError.TimedOut)
            {
                throw new TimeoutException("The read timed out.", ex);
            }
        }

        /// <summary>
        /// Non-blocking: returns at most length bytes of what is already waiting, or null when
        /// nothing is waiting.
        /// </summary>
        public override byte[] Read(int length = 4096)
        {
            int availableBytes = InBufferBytesCount;
            if (availableBytes <= 0)
                return null;

            byte[] buffer = new byte[Math.Min(availableBytes, length)];
            int bytesRead = Stream.Read(buffer, 0, buffer.Length);
            if (bytesRead <= 0)
                return null;

            Array.Resize(ref buffer, bytesRead);
            return buffer;
        }

        public override bool TryRead(byte[] buffer, int offset, int count, out int bytesRead)
        {
            bytesRead = 0;

            try
            {
                bytesRead = Read(buffer, offset, count);
                return true;
            }
            catch (Exception ex)
            {
                logger?.Warning(ex.Message);
                return false;
            }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            Stream.Write(buffer, offset, count);
        }

        public override void Write(byte[] data)
        {
            if (data.Length > 0)
                Stream.Write(data, 0, data.Length);
        }

        /// <summary>
        /// Polls every 10 ms until count bytes arrive; returns null on cancellation, and throws on a
        /// socket error.
        /// </summary>
        public override async Task<int?> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            int readBytesTotal = 0;

            try
            {
                while (readBytesTotal < count)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    int availableBytes = InBufferBytesCount;
                    if (availableBytes > 0)
                        readBytesTotal += Stream.Read(buffer, offset + readBytesTotal, Math.Min(count - readBytesTotal, availableBytes));
                    else
                        await Task.Delay(10, cancellationToken);
                }
            }
            catch (OperationCanceledException)
            {
                return null;
            }

            return readBytesTotal;
        }

        /// <summary>
        /// Returns count once the write is done, or null if cancelled.
        /// </summary>
        public override async Task<int?> WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            try
            {
                await Stream.WriteAsync(buffer, offset, count, cancellationToken);
                return count;
            }
            catch (OperationCanceledException)
            {
                return null;
            }
        }
    }
}
