namespace Sydenor.Ble
{
    /// <summary>
    /// A Bluetooth LE device the watcher sees: its Windows device id (for BleDevice.FromIdAsync) and its name.
    /// </summary>
    public class BleSimpleDeviceInfo
    {
        public BleSimpleDeviceInfo(string id, string name)
        {
            Id = id;
            Name = name;
        }

        public string Id { get; }
        public string Name { get; }
    }

    public class BleWatcherAddedEventArgs
    {
        public BleWatcherAddedEventArgs(BleSimpleDeviceInfo device)
        {
            Device = device;
        }

        public BleSimpleDeviceInfo Device { get; }
    }
}
