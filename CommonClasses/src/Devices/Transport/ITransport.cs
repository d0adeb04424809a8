using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;

namespace CommonClasses.Devices.Transport
{

    /// <summary>
    /// Defines a standard interface for transport layers used in communication processes.
    /// Provides members for connection management, data reading/writing, and buffer operations.
    /// </summary>
    public interface ITransport : IDisposable
    {
        /// <summary>
        /// Gets the transport object.
        /// This is the underlying communication object, which could be a TcpClient, SerialPort, or any other transport-related object.
        /// </summary>
        object Object { get; }

        /// <summary>
        /// Gets a value indicating whether the transport is currently connected.
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// Gets the number of bytes available in the input buffer.
        /// </summary>
        int InBufferBytesCount { get; }

        /// <summary>
        /// Gets the number of bytes waiting to be sent.
        /// </summary>
        int OutBufferBytesCount { get; }

        /// <summary>
        /// Gets the exception that occurred during the last operation, if any.
        /// </summary>
        Exception Exception { get; }

        /// <summary>
        /// Clears the exception stored in the transport layer.
        /// </summary>
        void ClearException();

        /// <summary>
        /// Discards any unread data in the input buffer.
        /// </summary>
        void DiscardInBuffer();

        /// <summary>
        /// Discards any unwritten data in the output buffer.
        /// </summary>
        void DiscardOutBuffer();

        /// <summary>
        /// Clears the stream shortly before reading data to eliminate incoming noise when communicating with devices.
        /// </summary>
        void ClearStream();

        /// <summary>
        /// Retrieves the connection path where all settings are stored.
        /// </summary>
        /// <returns>
        /// The path where all connection settings are saved.
        /// </returns>
        /// <exception cref="InvalidOperationException">Thrown if the transport properties are not initialized.</exception>
        string GetConnectionPath();

        /// <summary>
        /// Opens the connection using the derived class. Initializes communication objects and handles related events.
        /// </summary>
        /// <returns>True if the connection is successfully opened; otherwise, false.</returns>
        bool Open();

        /// <summary>
        /// Closes the connection using the derived class. Releases the communication resources and unsubscribes from events.
        /// </summary>
        /// <returns>True if the connection is successfully closed; otherwise, false.</returns>
        bool Close();

        /// <summary>
        /// Reads a block of data synchronously from the transport layer with timeout handling.
        /// </summary>
        /// <param name="buffer">The buffer to store the read data.</param>
        /// <param name="offset">The offset in the buffer at which to start storing data.</param>
        /// <param name="count">The number of bytes to read.</param>
        /// <returns>The number of bytes read into the buffer.</returns>
        /// <exception cref="ArgumentNullException">Thrown if the buffer is null.</exception>
        /// <exception cref="ArgumentOutOfRangeException">Thrown if offset or count are out of buffer range.</exception>
        /// <exception cref="TimeoutException">Thrown if the read operation exceeds the timeout.</exception>
        /// <exception cref="InvalidOperationException">Thrown if the transport is not connected.</exception>
        /// <exception cref="IOException">Rethrows any underlying exceptions from the derived class.</exception>
        int Read(byte[] buffer, int offset, int count);

        /// <summary>
        /// Attempts to read a block of data synchronously from the transport layer without throwing an exception on failure.
        /// Reads until at least one byte is received or the timeout is reached.
        /// </summary>
        /// <param name="buffer">The buffer to store the read data.</param>
        /// <param name="offset">The offset in the buffer at which to start storing data.</param>
        /// <param name="count">The number of bytes to read.</param>
        /// <param name="bytesRead">When this method returns, contains the number of bytes read. This parameter is treated as uninitialized.</param>
        /// <returns>True if the read operation succeeded (even if 0 bytes were read); false if an exception occurred.</returns>
        bool TryRead(byte[] buffer, int offset, int count, out int bytesRead);

        /// <summary>
        /// Reads data synchronously from the transport layer and returns it as a byte array.
        /// Reads until the expected number of bytes is received or the timeout is reached.
        /// </summary>
        /// <param name="length">The number of bytes to read.</param>
        /// <returns>A byte array containing the read data.</returns>
        byte[] Read(int length);

        /// <summary>
        /// Writes a block of data synchronously to the transport layer.
        /// </summary>
        /// <param name="buffer">The buffer containing the data to write.</param>
        /// <param name="offset">The offset in the buffer from which to start writing.</param>
        /// <param name="count">The number of bytes to write.</param>
        void Write(byte[] buffer, int offset, int count);

        /// <summary>
        /// Writes an entire buffer and sends immediately.
        /// </summary>
        /// <param name="buffer">Bytes to write.</param>
        void Write(byte[] buffer);

        /// <summary>
        /// Asynchronously reads a block of data from the transport layer.
        /// </summary>
        /// <param name="buffer">The buffer to store the read data.</param>
        /// <param name="offset">The offset in the buffer at which to start storing data.</param>
        /// <param name="count">The number of bytes to read.</param>
        /// <param name="cancellationToken">A cancellation token to cancel the operation.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        Task<int?> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken);

        /// <summary>
        /// Asynchronously writes a block of data to the transport layer.
        /// </summary>
        /// <param name="buffer">The buffer containing the data to write.</param>
        /// <param name="offset">The offset in the buffer from which to start writing.</param>
        /// <param name="count">The number of bytes to write.</param>
        /// <param name="cancellationToken">A cancellation token to cancel the operation.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        Task<int?> WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken);

    }

    /// <summary>
    /// Defines the available transport types.
    /// </summary>
    [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum TransportTypes
    {
        /// <summary>
        /// TCP/IP connection.
        /// </summary>
        [EnumMember(Value = "tcp")]
        [Description("Internet (tcp/ip)")]
        tcp,

        /// <summary>
        /// USB connection (Virtual COM port).
        /// </summary>
        [EnumMember(Value = "rs232")]
        [Description("USB (RS232)")]
        rs232,

        /// <summary>
        /// Serial connection.
        /// </summary>
        [EnumMember(Value = "serial")]
        [Description("Serial")]
        serial
    }

}
