/*
 * Connects to a Bluetooth LE device by id and finds a GATT service by UUID. From that service it
 * takes one characteristic to receive on and one to send on. Incoming notification bytes are
 * gathered in a buffer and turned into messages by Frame.ProcessBuffer, and each message is raised
 * as an event. ConnectAsync fills the fields that Active, Write and the notification handler all
 * read. Until ConnectAsync has reported success, Write does nothing. Close unsubscribes and drops
 * the device, so Active turns false.
 */
using System;
using System.Collections.Generic;

using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Storage.Streams;

namespace Gdl90
{
    public class BluetoothReceiver : StatefulReceiver
    {
        public string Id { get; private set; }
        /// <summary>
        /// True only once the device, the service and both characteristics are all set; Connected
        /// gives the same value.
        /// </summary>
        public override bool Active
        {
            get
            {
                return btDevice != null
                    && rxService != null
                    && rxCharacteristic != null
                    && txCharacteristic != null;
            }
        }
        public override bool Connected { get { return Active; } }

        /// <summary>
        /// All GATT handles start null, so Active is false until ConnectAsync succeeds; rxBuffer is
        /// made once here and reused for every notification.
        /// </summary>
        public BluetoothReceiver(string id, bool debug = false)
            : base()
        {
            debugEnable = debug;
            Id = id;
            btDevice = null;
            rxService = null;
            rxCharacteristic = null;
            txCharacteristic = null;
            rxBuffer = new List<byte>();
        }
        /// <summary>
        /// Being async void, the caller learns the outcome only through the OnConnect event; every
        /// failure path raises OnConnect(false) and returns.
        /// </summary>
        public async override void ConnectAsync()
        {
            try
            {
                btDevice = await BluetoothLEDevice.FromIdAsync(Id);
                if (btDevice == null)
                {
                    OnConnect(new ConnectEventArgs(false));
                    return;
                }
                GattDeviceServicesResult servicesResult = await btDevice.GetGattServicesAsync();
                if (servicesResult.Status != GattCommunicationStatus.Success)
                {
                    OnConnect(new ConnectEventArgs(false));
                    return;
                }
                // Every service with the matching UUID is scanned, so a later match replaces the
                // handles found in an earlier one.
                foreach (var service in servicesResult.Services)
                {
                    if (service.Uuid.Equals(RX_SERVICE_UUID))
                    {
                        rxService = service;
                        GattCharacteristicsResult characteristicsResult = await rxService.GetCharacteristicsAsync();
                        if (characteristicsResult.Status != GattCommunicationStatus.Success)
                        {
                            OnConnect(new ConnectEventArgs(false));
                            return;
                        }
                        foreach (var chr in characteristicsResult.Characteristics)
                        {
                            if (chr.Uuid.Equals(RX_CHAR_UUID))
                                rxCharacteristic = chr;
                            else if (chr.Uuid.Equals(TX_CHAR_UUID))
                                txCharacteristic = chr;
                        }
                    }
                }
                // Notifications need the Notify property and a Notify value written to the
                // configuration descriptor; the handler is attached only after that write
                // succeeds.
                if (rxCharacteristic != null && rxCharacteristic.CharacteristicProperties.HasFlag(GattCharacteristicProperties.Notify))
                {
#pragma warning disable CS0618 // Use of obsolete method 'GattCharacteristic.WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue)': Use the WriteClientCharacteristicConfigurationDescriptorWithResultAsync(GattClientCharacteristicConfigurationDescriptorValue) instead
                    if ((await rxCharacteristic.WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue.Notify)) == GattCommunicationStatus.Success)
                        rxCharacteristic.ValueChanged += onBlueToothCharacteristicNotifyValueChanged;
#pragma warning restore CS0618 // restore warning
                    else
                    {
                        OnConnect(new ConnectEventArgs(false));
                        return;
                    }
                }
                else
                {
                    OnConnect(new ConnectEventArgs(false));     // No receive characteristic to be notified by
                    return;
                }
            }
            catch (Exception)
            {
                OnConnect(new ConnectEventArgs(false));
                return;
            }

            // Reports Active rather than true, so if the receive characteristic was found but the
            // transmit one was not, the result is false.
            OnConnect(new ConnectEventArgs(Active));
        }
        /// <summary>
        /// Runs for each notification; exceptions are passed to OnError instead of leaving the
        /// handler.
        /// </summary>
        void onBlueToothCharacteristicNotifyValueChanged(GattCharacteristic sender, GattValueChangedEventArgs args)
        {
            if (sender == null)
                return;
            try
            {
                DataReader dataReader = DataReader.FromBuffer(args.CharacteristicValue);
                byte[] data = new byte[args.CharacteristicValue.Length];
                dataReader.ReadBytes(data);
                // rxBuffer is kept between notifications and handed whole to Frame.ProcessBuffer
                // each time.
                rxBuffer.AddRange(data);
                List<Message> messages = Frame.ProcessBuffer(rxBuffer);
                // The time is taken once, after parsing, so all messages from one notification
                // share the same receive time.
                DateTime messageRxTime = DateTime.UtcNow;
                foreach (Message message in messages)
                    OnMessageReceived(new MessageRxEventArgs(message, messageRxTime));
            }
            catch (Exception ex)
            {
                OnError(new ErrorEventArgs(ex));
            }
        }
        public override void Close()
        {
            // Unsubscribing first stops further notifications from feeding rxBuffer once the
            // device is gone.
            if (rxCharacteristic != null)
                rxCharacteristic.ValueChanged -= onBlueToothCharacteristicNotifyValueChanged;
            btDevice?.Dispose();
            // Clearing the device makes Active and Connected false, so Write stops sending.
            btDevice = null;
        }
        public override void Write(byte[] data)
        {
            // Active is checked first, so txCharacteristic is known to be set before its
            // properties are read; data is dropped if the characteristic does not allow Write.
            if (Active && txCharacteristic.CharacteristicProperties.HasFlag(GattCharacteristicProperties.Write))
            {
                DataWriter dataWriter = new DataWriter();
                dataWriter.WriteBytes(data);
                WriteBuffer(dataWriter.DetachBuffer());
            }
        }
        /// <summary>
        /// Fire and forget: Write returns before the write finishes, and failures arrive only
        /// through OnError.
        /// </summary>
        async public void WriteBuffer(IBuffer buffer)
        {
            try
            {
                var result = await txCharacteristic.WriteValueAsync(buffer);
            }
            catch (Exception e)
            {
                OnError(new ErrorEventArgs(e));
            }
        }
        /// <summary>
        /// UUID of the service that ConnectAsync looks for.
        /// </summary>
        static Guid RX_SERVICE_UUID = Guid.Parse("6e400001-b5a3-f393-e0a9-e50e24dcca9e");
        /// <summary>
        /// The characteristic that Write sends to.
        /// </summary>
        static Guid TX_CHAR_UUID = Guid.Parse("6e400002-b5a3-f393-e0a9-e50e24dcca9e");
        /// <summary>
        /// The characteristic whose notifications carry received data.
        /// </summary>
        static Guid RX_CHAR_UUID = Guid.Parse("6e400003-b5a3-f393-e0a9-e50e24dcca9e");
        private readonly string debugCategory = "GDL90BluetoothRx";
        private BluetoothLEDevice btDevice;
        private GattDeviceService rxService;
        private GattCharacteristic rxCharacteristic;
        private GattCharacteristic txCharacteristic;
        private List<byte> rxBuffer;
        private bool debugEnable;
    }
}
