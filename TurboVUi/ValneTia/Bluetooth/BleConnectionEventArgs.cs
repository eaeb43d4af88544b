/*
 * Carry the details of RFCOMM and BLE connection events. Every string defaults to empty rather
 * than null.
 */
namespace ValneTia.Bluetooth
{
    public class RfCommConnectionEventArgs
    {
        public string Uuid { get; set; } = "";
        public bool IsServer { get; set; } = false;
        public string ExceptionMessage { get; set; } = "";
    }

    public class BleConnectionEventArgs
    {
        public string BleServiceUuid { get; set; } = "";
        public string BleDeviceName { get; set; } = "";
        public string ExceptionMessage { get; set; } = "";
    }
}
