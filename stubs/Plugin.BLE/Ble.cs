// Stand-in for Plugin.BLE 2.x: the Bluetooth LE members this app calls. The adapter discovers and
// connects the devices in its DevicesInRange list: the simulated timers (SimulatedTimer.cs), if any.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;

namespace Plugin.BLE
{
    /// <summary>
    /// The Bluetooth LE of the device.
    /// </summary>
    public static class CrossBluetoothLE
    {
        /// <summary>
        /// The Bluetooth LE in use; a test or a simulated backend may replace it.
        /// </summary>
        public static IBluetoothLE Current { get; set; } = new BluetoothLE();
    }

    /// <summary>
    /// The Bluetooth LE of this machine: on, with one adapter.
    /// </summary>
    public class BluetoothLE : IBluetoothLE
    {
        /// <summary>
        /// Bluetooth is on.
        /// </summary>
        public bool IsOn => true;

        /// <summary>
        /// The adapter.
        /// </summary>
        public IAdapter Adapter { get; } = new Adapter();
    }

    /// <summary>
    /// A Bluetooth LE adapter over the devices in range.
    /// </summary>
    public class Adapter : IAdapter
    {
        private readonly List<IDevice> _discovered = new List<IDevice>();
        private readonly List<IDevice> _connected = new List<IDevice>();
        private CancellationTokenSource _scan;

        /// <summary>
        /// An adapter with the simulated timers in range.
        /// </summary>
        public Adapter()
        {
            DevicesInRange = SimulatedTimer.Load(this);
        }

        /// <summary>
        /// The devices within radio range, which a scan discovers and which can be connected.
        /// </summary>
        public IList<IDevice> DevicesInRange { get; }

        /// <summary>Raised for each device a scan discovers.</summary>
        public event EventHandler<DeviceEventArgs> DeviceDiscovered;

        /// <summary>Raised when a device is connected.</summary>
        public event EventHandler<DeviceEventArgs> DeviceConnected;

        /// <summary>Raised when a device is disconnected.</summary>
        public event EventHandler<DeviceEventArgs> DeviceDisconnected;

        /// <summary>Raised when a scan ends by its timeout.</summary>
        public event EventHandler ScanTimeoutElapsed;

        /// <summary>Milliseconds a scan lasts.</summary>
        public int ScanTimeout { get; set; } = 10000;

        /// <summary>The scan's power mode.</summary>
        public ScanMode ScanMode { get; set; }

        /// <summary>The devices the last scan discovered.</summary>
        public IReadOnlyList<IDevice> DiscoveredDevices => _discovered;

        /// <summary>The connected devices.</summary>
        public IReadOnlyList<IDevice> ConnectedDevices => _connected;

        /// <summary>
        /// Scans: discovers every device in range, then waits out ScanTimeout and raises
        /// ScanTimeoutElapsed, unless the scan is stopped first.
        /// </summary>
        public async Task StartScanningForDevicesAsync(Guid[] serviceUuids = null, CancellationToken cancellationToken = default)
        {
            _scan = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            var token = _scan.Token;
            _discovered.Clear();
            foreach (var device in DevicesInRange.ToList())
            {
                _discovered.Add(device);
                DeviceDiscovered?.Invoke(this, new DeviceEventArgs { Device = device });
            }

            try
            {
                await Task.Delay(ScanTimeout, token);
            }
            catch (TaskCanceledException)
            {
                return;
            }

            ScanTimeoutElapsed?.Invoke(this, System.EventArgs.Empty);
        }

        /// <summary>
        /// Stops the scan.
        /// </summary>
        public Task StopScanningForDevicesAsync()
        {
            _scan?.Cancel();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Connects a device in range; one out of range fails.
        /// </summary>
        public Task ConnectToDeviceAsync(IDevice device, CancellationToken cancellationToken = default)
        {
            if (!DevicesInRange.Contains(device))
            {
                throw new InvalidOperationException($"Device {device.Name} is out of range.");
            }

            if (!_connected.Contains(device))
            {
                _connected.Add(device);
                (device as SimulatedTimer)?.Connect();
            }

            DeviceConnected?.Invoke(this, new DeviceEventArgs { Device = device });
            return Task.CompletedTask;
        }

        /// <summary>
        /// Disconnects the device.
        /// </summary>
        public Task DisconnectDeviceAsync(IDevice device)
        {
            if (_connected.Remove(device))
            {
                DeviceDisconnected?.Invoke(this, new DeviceEventArgs { Device = device });
            }

            return Task.CompletedTask;
        }
    }
}

namespace Plugin.BLE.Abstractions
{
    /// <summary>
    /// The power mode of a scan.
    /// </summary>
    public enum ScanMode
    {
        Balanced,
        LowLatency
    }

    /// <summary>
    /// The connection state of a device.
    /// </summary>
    public enum DeviceState
    {
        Disconnected,
        Connected
    }

    /// <summary>
    /// Advertisement data types (the Bluetooth AD type codes).
    /// </summary>
    public enum AdvertisementRecordType
    {
        ShortenedLocalName = 0x08,
        CompleteLocalName = 0x09,
        ManufacturerSpecificData = 0xFF
    }

    /// <summary>
    /// A record of a device's advertisement.
    /// </summary>
    public class AdvertisementRecord
    {
        /// <summary>
        /// A record of the type with its data.
        /// </summary>
        public AdvertisementRecord(AdvertisementRecordType type, byte[] data)
        {
            Type = type;
            Data = data;
        }

        /// <summary>The record's type.</summary>
        public AdvertisementRecordType Type { get; }

        /// <summary>The record's data.</summary>
        public byte[] Data { get; }
    }
}

namespace Plugin.BLE.Abstractions.Contracts
{
    /// <summary>
    /// The Bluetooth LE of the device.
    /// </summary>
    public interface IBluetoothLE
    {
        /// <summary>Whether Bluetooth is on.</summary>
        bool IsOn { get; }

        /// <summary>The adapter.</summary>
        IAdapter Adapter { get; }
    }

    /// <summary>
    /// A Bluetooth LE adapter.
    /// </summary>
    public interface IAdapter
    {
        /// <summary>Raised for each device a scan discovers.</summary>
        event EventHandler<DeviceEventArgs> DeviceDiscovered;

        /// <summary>Raised when a device is connected.</summary>
        event EventHandler<DeviceEventArgs> DeviceConnected;

        /// <summary>Raised when a device is disconnected.</summary>
        event EventHandler<DeviceEventArgs> DeviceDisconnected;

        /// <summary>Raised when a scan ends by its timeout.</summary>
        event EventHandler ScanTimeoutElapsed;

        /// <summary>Milliseconds a scan lasts.</summary>
        int ScanTimeout { get; set; }

        /// <summary>The scan's power mode.</summary>
        ScanMode ScanMode { get; set; }

        /// <summary>The devices the last scan discovered.</summary>
        IReadOnlyList<IDevice> DiscoveredDevices { get; }

        /// <summary>The connected devices.</summary>
        IReadOnlyList<IDevice> ConnectedDevices { get; }

        /// <summary>Scans for devices until the timeout or a stop.</summary>
        Task StartScanningForDevicesAsync(Guid[] serviceUuids = null, CancellationToken cancellationToken = default);

        /// <summary>Stops the scan.</summary>
        Task StopScanningForDevicesAsync();

        /// <summary>Connects the device.</summary>
        Task ConnectToDeviceAsync(IDevice device, CancellationToken cancellationToken = default);

        /// <summary>Disconnects the device.</summary>
        Task DisconnectDeviceAsync(IDevice device);
    }

    /// <summary>
    /// A Bluetooth LE device.
    /// </summary>
    public interface IDevice
    {
        /// <summary>The device's id.</summary>
        Guid Id { get; }

        /// <summary>The advertised name.</summary>
        string Name { get; }

        /// <summary>The connection state.</summary>
        DeviceState State { get; }

        /// <summary>The platform's device object (on Android its MAC address).</summary>
        object NativeDevice { get; }

        /// <summary>The records of the last advertisement.</summary>
        IList<AdvertisementRecord> AdvertisementRecords { get; }

        /// <summary>The GATT services.</summary>
        Task<IList<IService>> GetServicesAsync(CancellationToken cancellationToken = default);

        /// <summary>The GATT service with the id, null when there is none.</summary>
        Task<IService> GetServiceAsync(Guid id, CancellationToken cancellationToken = default);
    }

    /// <summary>
    /// A GATT service.
    /// </summary>
    public interface IService
    {
        /// <summary>The service's UUID.</summary>
        Guid Id { get; }

        /// <summary>The characteristics.</summary>
        Task<IList<ICharacteristic>> GetCharacteristicsAsync();

        /// <summary>The characteristic with the id, null when there is none.</summary>
        Task<ICharacteristic> GetCharacteristicAsync(Guid id);
    }

    /// <summary>
    /// A GATT characteristic.
    /// </summary>
    public interface ICharacteristic
    {
        /// <summary>The characteristic's UUID.</summary>
        Guid Id { get; }

        /// <summary>The UUID as text.</summary>
        string Uuid { get; }

        /// <summary>The last value read, written or notified.</summary>
        byte[] Value { get; }

        /// <summary>Whether it can be read.</summary>
        bool CanRead { get; }

        /// <summary>Whether it can be written.</summary>
        bool CanWrite { get; }

        /// <summary>Whether it notifies changes.</summary>
        bool CanUpdate { get; }

        /// <summary>Raised for each notified value while updates run.</summary>
        event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;

        /// <summary>Reads the value.</summary>
        Task<byte[]> ReadAsync();

        /// <summary>Writes the value; true when written.</summary>
        Task<bool> WriteAsync(byte[] data);

        /// <summary>Starts the notifications.</summary>
        Task StartUpdatesAsync();

        /// <summary>Stops the notifications.</summary>
        Task StopUpdatesAsync();
    }
}

namespace Plugin.BLE.Abstractions.EventArgs
{
    /// <summary>
    /// An event of a device.
    /// </summary>
    public class DeviceEventArgs : System.EventArgs
    {
        /// <summary>The device.</summary>
        public IDevice Device { get; set; }
    }

    /// <summary>
    /// A failure of a device.
    /// </summary>
    public class DeviceErrorEventArgs : DeviceEventArgs
    {
    }

    /// <summary>
    /// A notified value of a characteristic.
    /// </summary>
    public class CharacteristicUpdatedEventArgs : System.EventArgs
    {
        /// <summary>The characteristic, holding the value.</summary>
        public ICharacteristic Characteristic { get; set; }
    }
}
