using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using alroVel.Device;
using alroVel.Device.BLE;
using alroVel.Device.WinBle;

namespace alroVel.Tests
{
    /// <summary>
    /// A connected Bluetooth LE device in place of Windows' transport: it has the characteristics the test names,
    /// answers reads from its values, records the writes and, one after another on a thread of their own (as a device's
    /// notifications come), sends the answers the test's Answer gives to each write.
    /// </summary>
    internal class TestBleDevice : WinBleDevice
    {
        private readonly HashSet<Guid> characteristics;
        private readonly List<KeyValuePair<Guid, byte[]>> writes = new List<KeyValuePair<Guid, byte[]>>();
        /// <summary>
        /// Each write's answers are chained onto this task, so notifications come in the order of
        /// the writes and never on the writing thread.
        /// </summary>
        private Task answers = Task.CompletedTask;

        public TestBleDevice(params Guid[] characteristics) : base(new WinBleDeviceInfo("BluetoothLE#test") { DeviceName = "test" })
        {
            this.characteristics = new HashSet<Guid>(characteristics);
        }

        public override event CharacteristicDataEvent BleDataReceived;

        public Dictionary<Guid, byte[]> Values { get; } = new Dictionary<Guid, byte[]>();

        public Func<Guid, byte[], IEnumerable<KeyValuePair<Guid, byte[]>>> Answer { get; set; }

        public override dravivioDeviceConnectionStatus ConnectionStatus => dravivioDeviceConnectionStatus.Connected;

        public override bool SupportCharacterictic(Guid characteristic) => characteristics.Contains(characteristic);

        public override bool SupportService(Guid service) => false;

        public override void ReadCharacteristicData(Guid characteristic)
        {
            // A characteristic with no value gives no notification at all, so a read of it waits
            // as it would on a silent device.
            if (Values.TryGetValue(characteristic, out var value))
                Receive(characteristic, value);
        }

        public override bool WriteCharacteristicData(Guid characteristic, byte[] data) => WriteCharacteristicData(characteristic, data, true, false);

        public override bool WriteCharacteristicData(Guid characteristic, byte[] data, bool withResponse, bool wait)
        {
            // A characteristic the device was not built with refuses the write, and the write is
            // not recorded.
            if (!characteristics.Contains(characteristic))
                return false;
            lock (writes)
            {
                writes.Add(new KeyValuePair<Guid, byte[]>(characteristic, data));
                // The answer is run and listed under the lock, at the time of the write, so a lazy
                // sequence is read once and later changes to Answer or Values do not alter it.
                var answer = Answer?.Invoke(characteristic, data)?.ToList();
                if (answer != null)
                    answers = answers.ContinueWith(_ => answer.ForEach(a => Receive(a.Key, a.Value)));
            }
            return true;
        }

        /// <summary>The device notifies a characteristic's value.</summary>
        public void Receive(Guid characteristic, byte[] data)
        {
            // The controller and the event subscribers both see each value, the controller first.
            Controller?.ReceiveData(characteristic, data);
            BleDataReceived?.Invoke(this, characteristic, data);
        }

        public byte[][] WritesTo(Guid characteristic)
        {
            // The writes are copied under the lock because answers and writes may run on other
            // threads.
            lock (writes)
                return writes.Where(w => w.Key == characteristic).Select(w => w.Value).ToArray();
        }
    }
}
