// Stand-in for the Windows Bluetooth LE API (Windows.Devices.Bluetooth) and a device: one loopback device.
// Only what Gdl90.BluetoothReceiver calls is here; see README.md.
using System;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth.GenericAttributeProfile;

namespace Windows.Devices.Bluetooth
{
    public class BluetoothLEDevice : IDisposable
    {
        private readonly GattDeviceService service = new GattDeviceService();

        // No such device for a null or empty id.
        public static Task<BluetoothLEDevice> FromIdAsync(string deviceId)
        {
            return Task.FromResult(string.IsNullOrEmpty(deviceId) ? null : new BluetoothLEDevice());
        }

        public Task<GattDeviceServicesResult> GetGattServicesAsync()
        {
            return Task.FromResult(new GattDeviceServicesResult(new[] { service }));
        }

        public void Dispose()
        {
            service.Dispose();
        }
    }
}
