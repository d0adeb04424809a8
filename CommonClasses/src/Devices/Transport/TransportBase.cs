using System;
using System.Threading;
using System.Threading.Tasks;

namespace CommonClasses.Devices.Transport.Models
{
    /// <summary>
    /// Common base of the transports; each one implements the whole ITransport contract.
    /// </summary>
    internal abstract class TransportBase : ITransport
    {
        public abstract object Object { get; }
        public abstract bool IsConnected { get; }
        public abstract int InBufferBytesCount { get; }
        public abstract int OutBufferBytesCount { get; }
        public abstract Exception Exception { get; }
        public abstract void ClearException();
        public abstract void DiscardInBuffer();
        public abstract void DiscardOutBuffer();
        public abstract void ClearStream();
        public abstract string GetConnectionPath();
        public abstract bool Open();
        public abstract bool Close();
        public abstract int Read(byte[] buffer, int offset, int count);
        public abstract bool TryRead(byte[] buffer, int offset, int count, out int bytesRead);
        public abstract byte[] Read(int length);
        public abstract void Write(byte[] buffer, int offset, int count);
        public abstract void Write(byte[] buffer);
        public abstract Task<int?> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken);
        public abstract Task<int?> WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken);
        public abstract void Dispose();
    }
}
