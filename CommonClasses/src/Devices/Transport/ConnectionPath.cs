/*
 * Extension methods turn scale connection settings into a path string: "COM" plus the port for
 * serial, or host and port joined by a colon for TCP. Null input, or a subtype other than those
 * two, gives null.
 */
using CommonClasses.ScalesServer.Devices.ConnectProperties;

namespace CommonClasses.Devices.Transport
{
    internal static class ConnectionPath
    {
        public static string GetConnectionPath(this ScaleConnectProperties connectProperties)
        {
            if (connectProperties == null)
                return null;

            // Each case calls the overload for its concrete type; for example, serial port 4 gives
            // COM4.
            switch(connectProperties)
            {
                case ScaleRS232 rs232:
                    return rs232.GetConnectionPath();
                case ScaleTCP tcp:
                    return tcp.GetConnectionPath();
            }

            return null;
        }

        public static string GetConnectionPath(this ScaleRS232 connectProperties)
        {
            if (connectProperties == null)
                return null;

            return "COM" + connectProperties.port.ToString();
        }

        public static string GetConnectionPath(this ScaleTCP connectProperties)
        {
            if (connectProperties == null)
                return null;

            return $"{connectProperties.host}:{connectProperties.port}";
        }
    }

}
