// Stand-in for the Windows Bluetooth LE API (Windows.Devices.Bluetooth.GenericAttributeProfile) and a device:
// the device's UART service loops what is written to its Write characteristic back as notifications.
// Only what Gdl90.BluetoothReceiver calls is here; see README.md.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}

namespace Windows.Devices.Bluetooth.GenericAttributeProfile
{
    public enum GattCommunicationStatus
    {
        Success = 0,
    }

    [Flags]
    public enum GattCharacteristicProperties : uint
    {
        Write = 0x08,
        Notify = 0x10,
    }

    public enum GattClientCharacteristicConfigurationDescriptorValue
    {
        Notify = 1,
    }

    public class GattDeviceServicesResult
    {
        internal GattDeviceServicesResult(IReadOnlyList<GattDeviceService> services)
        {
            Services = services;
        }

        /// <summary>
        /// Status is fixed at Success in this stub, while the Windows result can also report
        /// failures such as Unreachable.
        /// </summary>
        public GattCommunicationStatus Status { get { return GattCommunicationStatus.Success; } }
        public IReadOnlyList<GattDeviceService> Services { get; }
    }

    public class GattCharacteristicsResult
    {
        internal GattCharacteristicsResult(IReadOnlyList<GattCharacteristic> characteristics)
        {
            Characteristics = characteristics;
        }

        public GattCommunicationStatus Status { get { return GattCommunicationStatus.Success; } }
        public IReadOnlyList<GattCharacteristic> Characteristics { get; }
    }

    public class GattDeviceService
    {
        private readonly GattCharacteristic notify;
        private readonly GattCharacteristic write;

        internal GattDeviceService()
        {
            notify = new GattCharacteristic(Guid.Parse("6e400003-b5a3-f393-e0a9-e50e24dcca9e"), GattCharacteristicProperties.Notify, null);
            write = new GattCharacteristic(Guid.Parse("6e400002-b5a3-f393-e0a9-e50e24dcca9e"), GattCharacteristicProperties.Write, notify);
        }

        public Guid Uuid { get; } = Guid.Parse("6e400001-b5a3-f393-e0a9-e50e24dcca9e");

        public Task<GattCharacteristicsResult> GetCharacteristicsAsync()
        {
            return Task.FromResult(new GattCharacteristicsResult(new[] { notify, write }));
        }

        /// <summary>
        /// Here Dispose is internal and only stops the loopback notifications; the Windows service
        /// is publicly disposable and releases the service.
        /// </summary>
        internal void Dispose()
        {
            notify.notifying = false;
        }
    }

    public class GattCharacteristic
    {
        internal bool notifying;
        private readonly GattCharacteristic loopback;

        internal GattCharacteristic(Guid uuid, GattCharacteristicProperties properties, GattCharacteristic loopback)
        {
            Uuid = uuid;
            CharacteristicProperties = properties;
            this.loopback = loopback;
        }

        public Guid Uuid { get; }
        public GattCharacteristicProperties CharacteristicProperties { get; }

        public event TypedEventHandler<GattCharacteristic, GattValueChangedEventArgs> ValueChanged;

        [Obsolete("Use the WriteClientCharacteristicConfigurationDescriptorWithResultAsync(GattClientCharacteristicConfigurationDescriptorValue) instead")]
        public Task<GattCommunicationStatus> WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue value)
        {
            notifying = value == GattClientCharacteristicConfigurationDescriptorValue.Notify;
            return Task.FromResult(GattCommunicationStatus.Success);
        }

        // The device answers what is written with the same bytes, as a notification.
        public Task<GattCommunicationStatus> WriteValueAsync(IBuffer value)
        {
            if (loopback != null && loopback.notifying)
                loopback.ValueChanged?.Invoke(loopback, new GattValueChangedEventArgs(value));
            return Task.FromResult(GattCommunicationStatus.Success);
        }
    }

    public class GattValueChangedEventArgs
    {
        internal GattValueChangedEventArgs(IBuffer value)
        {
            CharacteristicValue = value;
        }

        public IBuffer CharacteristicValue { get; }
    }
}
