/*
 * Connection settings expose which transport type they describe through Mode.
 */
namespace CommonClasses.Devices.Transport.ConnectProperties
{
    public interface IConnectProperties
    {
        TransportTypes Mode { get; }
    }

}
