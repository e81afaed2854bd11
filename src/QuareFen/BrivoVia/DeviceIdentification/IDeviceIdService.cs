/*
 * Supplies this device's identifier as a string.
 */
namespace QuareFen.BrivoVia.DeviceIdentification;

public interface IDeviceIdService
{
    string GetDeviceId();
}
