/*
 * Wraps one serial or TCP transport, chosen from the connection properties at construction, behind
 * a lock so that synchronous opens, closes, reads, writes and buffer discards don't overlap.
 * Transport settings are read and changed by name through reflection on the object the transport
 * exposes. Failures there are kept for the Exception property instead of being thrown. Each
 * instance gets a random 64-bit ConnectionId, and Dispose closes an open connection before
 * disposing the transport.
 */
using System;
using CommonClasses.Devices.Transport;
using CommonClasses.Devices.Transport.ConnectProperties;
using CommonClasses.Devices.Transport.ConnectProperties.ConnectPropertiesList;
using CommonClasses.ScalesServer.Devices.ConnectProperties;
using System.IO.Ports;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Reflection;
using Serilog;

namespace CommonClasses.Devices
{
    public class DeviceManager
    {
        public bool IsConnected => _connection != null && _connection.IsConnected;
        public string GetConnectionPath()
        {
            return _connection?.GetConnectionPath();
        }
        public ITransport Transport => _connection;

        /// <summary>
        /// Set once in the constructor from eight bytes of a new GUID; collisions are not checked.
        /// </summary>
        public ulong ConnectionId { get; private set; }

        private object _lock = new object();
        private ITransport _connection;
        private ILogger _logger;

        private Exception _exception;
        /// <summary>
        /// A transport error wins; the manager's own error shows only when the transport reports
        /// none.
        /// </summary>
        public Exception Exception => _connection?.Exception ?? _exception;

        public string Error = string.Empty;

        public DeviceManager(IConnectProperties parameters, ILogger parentLogger)
        {
            _logger = parentLogger;

            // Both RS232 property kinds build the same transport from "COM" plus the port number
            // and a 120000 ms read timeout, so port 3 gives COM3. Any other type throws, so a
            // constructed manager always has a transport.
            switch (parameters)
            {
                case TCPConnectProperties tcpParameters:
                    _connection = new TCPTransport(tcpParameters.host, (int)tcpParameters.port, parentLogger);
                    break;
                case RS232ConnectProperties rs232Parameters:
                    _connection = new RS232Transport("COM" + rs232Parameters.port.ToString(), (int)rs232Parameters.baudrate, 120000, parentLogger);
                    break;
                case ScaleRS232 scaleRS232Parameters:
                    _connection = new RS232Transport("COM" + scaleRS232Parameters.port.ToString(), (int)scaleRS232Parameters.baudrate, 120000, parentLogger);
                    break;
                default:
                    throw new ArgumentException("Unknown connection parameters type.");
            }

            ConnectionId = GenerateUniqueId();
        }

        /// <summary>
        /// Closing runs under the lock and only if the connection is open; disposing the transport
        /// happens afterwards, outside the lock.
        /// </summary>
        public void Dispose()
        {
            lock (_lock)
            {
                if (IsConnected)
                    Close();
            }

            _connection?.Dispose();
        }

        /// <summary>
        /// For the serial transport this is the SerialPort itself, so parameter names are
        /// SerialPort property names.
        /// </summary>
        private object TransportObject
        {
            get
            {
                return _connection?.Object;
            }
        }

        public int InBufferBytesCount => _connection.InBufferBytesCount;

        public int OutBufferBytesCount => _connection.OutBufferBytesCount;

        /// <summary>
        /// Clears both the transport's and the manager's stored error first, so Exception
        /// afterwards describes only this call. Returns false, with the reason in Exception, when
        /// there is no transport object, no public property of that exact name, or no setter.
        /// </summary>
        public bool SetParameter(string parameterName, object value)
        {
            _connection?.ClearException();
            _exception = null;

            var transportObject = TransportObject;
            if (transportObject == null)
            {
                _exception = new InvalidOperationException("Unknown transport type.");
                return false;
            }

            var propertyInfo = transportObject.GetType().GetProperty(parameterName);

            if (propertyInfo == null)
            {
                _exception = new ArgumentException($"Parameter '{parameterName}' not found.");
                return false;
            }

            if (!propertyInfo.CanWrite)
            {
                _exception = new ArgumentException($"Parameter '{parameterName}' is read-only.");
                return false;
            }

            try
            {
                // Convert.ChangeType needs value to be IConvertible; an enum property takes a name
                // or number, and a nullable one its underlying type.
                var type = Nullable.GetUnderlyingType(propertyInfo.PropertyType) ?? propertyInfo.PropertyType;
                // On the serial transport, ("BaudRate", "9600") is converted to the int 9600 and
                // ("Parity", "Even") is parsed to the enum member. A value that can't convert, or
                // a null for an enum property, throws and is caught below.
                propertyInfo.SetValue(transportObject, type.IsEnum ? Enum.Parse(type, value.ToString()) : Convert.ChangeType(value, type));
                return true;
            }
            catch (Exception ex)
            {
                _exception = ex;
                return false;
            }
        }

        /// <summary>
        /// Gives the property's current boxed value, or false with value null. It clears only the
        /// transport's error, not the manager's own.
        /// </summary>
        public bool GetParameter(string parameterName, out object value)
        {
            value = null;

            _connection?.ClearException();

            var transportObject = TransportObject;
            if (transportObject == null)
            {
                _exception = new InvalidOperationException("Unknown transport type.");
                return false;
            }

            var propertyInfo = transportObject.GetType().GetProperty(parameterName);

            if (propertyInfo == null)
            {
                _exception = new ArgumentException($"Parameter '{parameterName}' not found.");
                return false;
            }

            try
            {
                value = propertyInfo.GetValue(transportObject);
                return true;
            }
            catch (Exception ex)
            {
                _exception = ex;
                return false;
            }
        }

        /// <summary>
        /// Open and Close return the transport's result; the reason for a failure is in Exception.
        /// </summary>
        public bool Open()
        {
            lock (_lock)
            {
                return _connection.Open();
            }
        }

        public bool Close()
        {
            lock (_lock)
            {
                return _connection.Close();
            }
        }

        private ulong GenerateUniqueId()
        {
            return BitConverter.ToUInt64(Guid.NewGuid().ToByteArray(), 0);
        }

        public void DiscardInBuffer()
        {
            lock (_lock)
            {
                _connection.DiscardInBuffer();
            }
        }
        public void DiscardOutBuffer()
        {
            lock (_lock)
            {
                _connection.DiscardOutBuffer();
            }
        }

        public void ClearStream()
        {
            lock (_lock)
            {
                _connection.ClearStream();
            }
        }

        /// <summary>
        /// Returns true whenever Write returns; a failed write surfaces as an exception from the
        /// transport instead.
        /// </summary>
        public bool WriteData(byte[] data)
        {
            lock (_lock)
            {
                _connection.Write(data, 0, data.Length);
            }
            
            return true;
        }

        /// <summary>
        /// Delegates to the transport's single-argument Read. For the serial transport this takes
        /// only bytes already waiting and gives null when there are none.
        /// </summary>
        public byte[] ReadData(int length)
        {
            lock (_lock)
            {
                return _connection.Read(length);
            }
        }

        /// <summary>
        /// Here and in WriteAsync the lock covers only starting the transport's task, not its
        /// completion, so other locked calls can run while it is pending.
        /// </summary>
        public Task<int?> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            lock (_lock)
            {
                return _connection.ReadAsync(buffer, offset, count, cancellationToken);
            }
        }

        public Task<int?> WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            lock (_lock)
            {
                return _connection.WriteAsync(buffer, offset, count, cancellationToken);
            }
        }
    }
}
