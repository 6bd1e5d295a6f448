// Stand-in for Robotics.Mobile.Core (the company's fork of Monkey.Robotics): the Bluetooth LE members this
// app calls. The adapter discovers and connects the devices in its DevicesInRange list, which is empty:
// no device is in range of this machine until a simulated backend adds some.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Robotics.Mobile.Core.Bluetooth.LE
{
    /// <summary>
    /// The connection state of a device.
    /// </summary>
    public enum DeviceState
    {
        Disconnected,
        Connected
    }

    /// <summary>
    /// A Bluetooth LE adapter.
    /// </summary>
    public interface IAdapter
    {
        /// <summary>Raised when a scan ends by its timeout.</summary>
        event EventHandler ScanTimeoutElapsed;

        /// <summary>Raised for each device a scan discovers.</summary>
        event EventHandler<DeviceDiscoveredEventArgs> DeviceDiscovered;

        /// <summary>Raised when a device is connected.</summary>
        event EventHandler<DeviceConnectionEventArgs> DeviceConnected;

        /// <summary>Raised when a device is disconnected.</summary>
        event EventHandler<DeviceConnectionEventArgs> DeviceDisconnected;

        /// <summary>Raised when a device cannot be connected.</summary>
        event EventHandler<DeviceConnectionEventArgs> DeviceConnectingFailed;

        /// <summary>The devices the last scan discovered.</summary>
        IList<IDevice> DiscoveredDevices { get; }

        /// <summary>The connected devices.</summary>
        IList<IDevice> ConnectedDevices { get; }

        /// <summary>Whether Bluetooth is on.</summary>
        Task<bool> IsBluetoothEnabled();

        /// <summary>Scans for devices until the timeout (ms) or a stop.</summary>
        void StartScanningForDevices(List<Guid> serviceUuids, int timeoutMs);

        /// <summary>Stops the scan.</summary>
        void StopScanningForDevices();

        /// <summary>Connects the device.</summary>
        void ConnectToDevice(IDevice device);

        /// <summary>Disconnects the device.</summary>
        void DisconnectDevice(IDevice device);

        /// <summary>The address of the device in range that offers the service, null when none does.</summary>
        Task<string> WaitForUpdateService(string address, Guid service);
    }

    /// <summary>
    /// A Bluetooth LE device.
    /// </summary>
    public interface IDevice
    {
        /// <summary>The advertised name.</summary>
        string Name { get; }

        /// <summary>The Bluetooth address.</summary>
        string Address { get; }

        /// <summary>The advertised service.</summary>
        string Service { get; }

        /// <summary>The MAC address from the advertisement.</summary>
        string NativeMac { get; }

        /// <summary>The timer type from the advertisement.</summary>
        int TypeID { get; }

        /// <summary>The connection state.</summary>
        DeviceState State { get; }

        /// <summary>The discovered GATT services.</summary>
        IList<IService> Services { get; }

        /// <summary>Raised when the services are discovered.</summary>
        event EventHandler ServicesDiscovered;

        /// <summary>Discovers the GATT services.</summary>
        void DiscoverServices();

        /// <summary>The GATT service with the id, null when there is none.</summary>
        Task<IService> GetServiceAsync(Guid id);
    }

    /// <summary>
    /// A GATT service.
    /// </summary>
    public interface IService
    {
        /// <summary>The service's UUID.</summary>
        Guid ID { get; }

        /// <summary>The discovered characteristics.</summary>
        IList<ICharacteristic> Characteristics { get; }

        /// <summary>Discovers the characteristics.</summary>
        void DiscoverCharacteristics();

        /// <summary>The characteristic with the id, null when there is none.</summary>
        Task<ICharacteristic> GetCharacteristicAsync(Guid id);
    }

    /// <summary>
    /// A GATT characteristic.
    /// </summary>
    public interface ICharacteristic
    {
        /// <summary>The characteristic's UUID.</summary>
        Guid ID { get; }

        /// <summary>The UUID as text.</summary>
        string Uuid { get; }

        /// <summary>The name.</summary>
        string Name { get; }

        /// <summary>The last value read, written or notified.</summary>
        byte[] Value { get; }

        /// <summary>The value as text.</summary>
        string StringValue { get; }

        /// <summary>Whether it can be read.</summary>
        bool CanRead { get; }

        /// <summary>Whether it can be written.</summary>
        bool CanWrite { get; }

        /// <summary>Whether it notifies changes.</summary>
        bool CanUpdate { get; }

        /// <summary>Raised for each notified value while updates run.</summary>
        event EventHandler<CharacteristicReadEventArgs> ValueUpdated;

        /// <summary>Raised when a write is done.</summary>
        event EventHandler<CharacteristicWriteEventArgs> ValueWritten;

        /// <summary>Starts the notifications.</summary>
        void StartUpdates();

        /// <summary>Stops the notifications.</summary>
        void StopUpdates();

        /// <summary>Reads the value; the characteristic holds it.</summary>
        Task<ICharacteristic> ReadAsync();

        /// <summary>Writes the value; ValueWritten follows.</summary>
        void Write(byte[] data);
    }

    /// <summary>
    /// A device discovered by a scan.
    /// </summary>
    public class DeviceDiscoveredEventArgs : EventArgs
    {
        /// <summary>The device.</summary>
        public IDevice Device { get; set; }
    }

    /// <summary>
    /// A change of a device's connection.
    /// </summary>
    public class DeviceConnectionEventArgs : EventArgs
    {
        /// <summary>The device.</summary>
        public IDevice Device { get; set; }
    }

    /// <summary>
    /// A notified value of a characteristic.
    /// </summary>
    public class CharacteristicReadEventArgs : EventArgs
    {
        /// <summary>The characteristic, holding the value.</summary>
        public ICharacteristic Characteristic { get; set; }
    }

    /// <summary>
    /// A write to a characteristic that is done.
    /// </summary>
    public class CharacteristicWriteEventArgs : EventArgs
    {
        /// <summary>The characteristic, holding the value.</summary>
        public ICharacteristic Characteristic { get; set; }
    }

    /// <summary>
    /// The platform's Bluetooth LE adapter over the devices in range.
    /// </summary>
    public class Adapter : IAdapter
    {
        private CancellationTokenSource _scan;

        /// <summary>
        /// The devices within radio range, which a scan discovers and which can be connected.
        /// </summary>
        public IList<IDevice> DevicesInRange { get; } = new List<IDevice>();

        /// <summary>Raised when a scan ends by its timeout.</summary>
        public event EventHandler ScanTimeoutElapsed;

        /// <summary>Raised for each device a scan discovers.</summary>
        public event EventHandler<DeviceDiscoveredEventArgs> DeviceDiscovered;

        /// <summary>Raised when a device is connected.</summary>
        public event EventHandler<DeviceConnectionEventArgs> DeviceConnected;

        /// <summary>Raised when a device is disconnected.</summary>
        public event EventHandler<DeviceConnectionEventArgs> DeviceDisconnected;

        /// <summary>Raised when a device out of range is to be connected.</summary>
        public event EventHandler<DeviceConnectionEventArgs> DeviceConnectingFailed;

        /// <summary>The devices the last scan discovered.</summary>
        public IList<IDevice> DiscoveredDevices { get; } = new List<IDevice>();

        /// <summary>The connected devices.</summary>
        public IList<IDevice> ConnectedDevices { get; } = new List<IDevice>();

        /// <summary>
        /// Bluetooth is on.
        /// </summary>
        public Task<bool> IsBluetoothEnabled()
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// Scans: discovers every device in range, then waits out the timeout and raises
        /// ScanTimeoutElapsed, unless the scan is stopped first.
        /// </summary>
        public async void StartScanningForDevices(List<Guid> serviceUuids, int timeoutMs)
        {
            _scan = new CancellationTokenSource();
            var token = _scan.Token;
            DiscoveredDevices.Clear();
            foreach (var device in DevicesInRange.ToList())
            {
                DiscoveredDevices.Add(device);
                DeviceDiscovered?.Invoke(this, new DeviceDiscoveredEventArgs { Device = device });
            }

            try
            {
                await Task.Delay(timeoutMs, token);
            }
            catch (TaskCanceledException)
            {
                return;
            }

            ScanTimeoutElapsed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Stops the scan.
        /// </summary>
        public void StopScanningForDevices()
        {
            _scan?.Cancel();
        }

        /// <summary>
        /// Connects a device in range; for one out of range DeviceConnectingFailed is raised.
        /// </summary>
        public void ConnectToDevice(IDevice device)
        {
            if (!DevicesInRange.Contains(device))
            {
                DeviceConnectingFailed?.Invoke(this, new DeviceConnectionEventArgs { Device = device });
                return;
            }

            if (!ConnectedDevices.Contains(device))
            {
                ConnectedDevices.Add(device);
            }

            DeviceConnected?.Invoke(this, new DeviceConnectionEventArgs { Device = device });
        }

        /// <summary>
        /// Disconnects the device.
        /// </summary>
        public void DisconnectDevice(IDevice device)
        {
            if (ConnectedDevices.Remove(device))
            {
                DeviceDisconnected?.Invoke(this, new DeviceConnectionEventArgs { Device = device });
            }
        }

        /// <summary>
        /// The address of the device in range that offers the service, null when none does.
        /// </summary>
        public Task<string> WaitForUpdateService(string address, Guid service)
        {
            return Task.FromResult(DevicesInRange.FirstOrDefault(d => d.Services?.Any(s => s.ID == service) == true)?.Address);
        }
    }
}
