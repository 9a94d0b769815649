/*
 * Wraps a Windows GATT characteristic so callers deal in byte arrays, Guids and bool results
 * rather than WinRT buffers and status codes. The constructor hooks the characteristic's change
 * event and computes a normalized UUID once. SubscribeAsync and UnsubscribeAsync write the client
 * configuration descriptor and keep IsSubscribed in step with it. After a successful subscribe,
 * each incoming value is copied into a fresh array and raised through ValueChanged.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth.GenericAttributeProfile;

namespace Sydenor.Ble
{
    public class BleGattCharacteristic
    {
        /// <summary>
        /// Twelve bytes compared against bytes 4 to 15 of Guid.ToByteArray(); the first four bytes
        /// are the only part kept when a UUID matches this suffix.
        /// </summary>
        private static readonly byte[] CharacteristicsShortSuffix = { 0x00, 0x00, 0x00, 0x10, 0x80, 0x00, 0x00, 0x80, 0x5F, 0x9b, 0x34, 0xFB };
        private static readonly byte[] CharacteristicsShortSuffixZeros = new byte[CharacteristicsShortSuffix.Length];
        private static log4net.ILog log = LogHelper.GetLogger(MethodBase.GetCurrentMethod());

        private readonly GattCharacteristic characteristic;

        public event EventHandler<byte[]> ValueChanged;

        public BleGattCharacteristic(GattCharacteristic characteristic)
        {
            this.characteristic = characteristic;
            // Cached here, so NormalizedUuid never changes for this instance.
            NormalizedUuid = NormalizeCharacteristicUuid(characteristic.Uuid);
            this.characteristic.ValueChanged += Characteristic_ValueChanged; ;
        }

        /// <summary>
        /// Each property test masks the flags and checks for any set bit, so IsWritable is true if
        /// either write mode is offered.
        /// </summary>
        public bool IsWritable => (characteristic.CharacteristicProperties & (GattCharacteristicProperties.WriteWithoutResponse | GattCharacteristicProperties.Write)) > 0;
        public bool SupportWriteWithoutResponse => (characteristic.CharacteristicProperties & GattCharacteristicProperties.WriteWithoutResponse) > 0;
        public bool IsNotifying => (characteristic.CharacteristicProperties & (GattCharacteristicProperties.Notify | GattCharacteristicProperties.Indicate)) > 0;
        public bool IsSubscribed { get; private set; }

        public Guid NormalizedUuid { get; private set; }

        public Guid Service => characteristic.Service.Uuid;
        public Guid Uuid => characteristic.Uuid;

        /// <summary>
        /// Reverses NormalizeCharacteristicUuid: a UUID whose last twelve ToByteArray bytes are all
        /// zero gets the suffix written back. Any other UUID is returned with the same bytes.
        /// </summary>
        public static Guid DenormalizeCharacteristicUuid(Guid uuid)
        {
            byte[] uuidBytes = uuid.ToByteArray();
            var suffix = uuidBytes.Skip(4);

            if (CharacteristicsShortSuffixZeros.SequenceEqual(suffix))
            {
                for (int i = 0; i < CharacteristicsShortSuffix.Length; i++)
                {
                    uuidBytes[i + 4] = CharacteristicsShortSuffix[i];
                }
            }
            return new Guid(uuidBytes);
        }

        /// <summary>
        /// Returns the UUID with bytes 4 to 15 zeroed when they equal the suffix. UUIDs with an
        /// all-zero suffix or any other suffix come back unchanged, so denormalizing a normalized
        /// value restores the original.
        /// </summary>
        public static Guid NormalizeCharacteristicUuid(Guid uuid)
        {
            var uuidBytes = uuid.ToByteArray();
            var suffix = uuidBytes.Skip(4);

            if (CharacteristicsShortSuffixZeros.SequenceEqual(suffix))
            {
                return uuid;
            }

            if (!CharacteristicsShortSuffix.SequenceEqual(suffix))
            {
                return uuid;
            }

            // Only bytes from index 4 on are overwritten; bytes 0 to 3 keep their order because
            // the same array is turned back into a Guid.
            for (int i = 0; i < CharacteristicsShortSuffixZeros.Length; i++)
            {
                uuidBytes[i + 4] = CharacteristicsShortSuffixZeros[i];
            }
            return new Guid(uuidBytes);
        }


        public async Task<byte[]> ReadValueAsync()
        {
            var result = await characteristic.ReadValueAsync();
            if (result.Status != GattCommunicationStatus.Success)
            {
                // A failed read yields null rather than an exception, so callers must null-check.
                return null;
            }
            return result.Value.ToByteArray();
        }

        public async Task<bool> SubscribeAsync()
        {
            GattCharacteristicProperties properties = characteristic.CharacteristicProperties;
            GattClientCharacteristicConfigurationDescriptorValue cccdValue = GattClientCharacteristicConfigurationDescriptorValue.None;
            // Notify is checked first, so a characteristic offering both modes is subscribed with
            // Notify.
            if (properties.HasFlag(GattCharacteristicProperties.Notify))
            {
                cccdValue = GattClientCharacteristicConfigurationDescriptorValue.Notify;
            }
            else if (properties.HasFlag(GattCharacteristicProperties.Indicate))
            {
                cccdValue = GattClientCharacteristicConfigurationDescriptorValue.Indicate;
            }
            else
            {
                return false;
            }

            GattCommunicationStatus status;
            try
            {
                // Exceptions from the descriptor write are caught and turned into false, leaving
                // IsSubscribed unchanged.
                status = await characteristic.WriteClientCharacteristicConfigurationDescriptorAsync(cccdValue);
            }
            catch (Exception e)
            {
                log.Warn($"Cannot subscribe to BLE service: {Service}, characteristics: {Uuid}", e);
                return false;
            }
            var success = status == GattCommunicationStatus.Success;
            // IsSubscribed only changes on success, so a failed write keeps the previous state.
            if (status == GattCommunicationStatus.Success)
            {
                IsSubscribed = true;
            }
            return success;
        }

        public async Task<bool> UnsubscribeAsync()
        {
            GattCommunicationStatus status;
            try
            {
                // Writing None stops notifications and indications alike.
                status =  await characteristic.WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue.None);
            }
            catch (Exception e)
            {
                log.Warn($"Cannot unsubscribe to BLE service: {Service}, characteristics: {Uuid}", e);
                return false;
            }
            var success = status == GattCommunicationStatus.Success;
            if (status == GattCommunicationStatus.Success)
            {
                IsSubscribed = false;
            }
            return success;
        }

        /// <summary>
        /// No try/catch here, unlike subscribe, so exceptions from the write reach the caller.
        /// withResponse is passed through without checking SupportWriteWithoutResponse.
        /// </summary>
        public async Task<bool> WriteValueAsync(byte[] value, bool withResponse)
        {
            var ibuffer = value.ToIBuffer();
            var option = withResponse ? GattWriteOption.WriteWithResponse : GattWriteOption.WriteWithoutResponse;
            var status = await characteristic.WriteValueAsync(ibuffer, option);
            return status == GattCommunicationStatus.Success;
        }

        private void Characteristic_ValueChanged(GattCharacteristic sender, GattValueChangedEventArgs args)
        {
            // Copies the buffer into a new array, so each handler call gets its own data.
            var data = args.CharacteristicValue.ToByteArray();
            ValueChanged?.Invoke(this, data);
        }
    }
}
