/*
 * Wraps a Plugin.BLE adapter and Bluetooth interface so the app can scan for, connect to, read
 * from and write to BLE devices, and re-raises the adapter's callbacks as this service's own
 * events. A scan fills _newDevices through OnDeviceDiscovered. Stopping the scan swaps that list
 * into _devices and reports vanished, unconnected devices as offline. ConnectToDevice looks a
 * device up in _devices, and OnDeviceDisconnected retries up to five times while _isConnecting is
 * still set. Reads and writes resolve characteristics through GetCharacteristic, which walks the
 * connected device's services. WriteCharacteristicQueue paces queued writes and, every ten
 * packets, waits for an acknowledgement count that OnGattValueUpdated takes from notifications.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Enums;
using Welnodex.V16.Core.Interfaces.Utils.Connection;
using Welnodex.V16.Core.Interfaces.Utils.Connection.Events;
using Welnodex.V16.Core.Interfaces.Utils.Connection.Protocols;
using Welnodex.V16.Core.Interfaces.Utils.Logging;
using Welnodex.V16.Mobile.Common;
using Welnodex.V16.Mobile.Interfaces;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Xamarin.Forms;
using Logger = Welnodex.V16.Core.Interfaces.Utils.Logging.Logger;

namespace Welnodex.V16.Mobile.Bluetooth
{
    /// <summary>
    /// Holds all scan, connection and write state as instance fields, so one instance serves every
    /// device the app talks to.
    /// </summary>
    public class BluetoothLEServiceNew : Core.Interfaces.Common.IBluetoothLEServiceNew
    {
        public event EventHandler<DeviceDiscoveredEventArgs> DeviceDiscovered;

        public event EventHandler<DeviceConnectedEventArgs> DeviceConnected;

        public event EventHandler<DeviceConnectionEventArgs> DeviceConnectionFailed;

        public event EventHandler<EventArgs> ScanTimeoutElapsed;

        public event EventHandler<DeviceDisconnectedEventArgs> DeviceDisconnected;

        public event EventHandler<EventArgs> AllDeviceDisconnected;

        /// <summary>
        /// Raised for devices that a finished scan no longer sees and that are not connected, and
        /// for devices dropped through RemoveDevice.
        /// </summary>
        public event EventHandler<DeviceDisconnectedEventArgs> DeviceOffline;

        /// <summary>
        /// Raised after each single write attempt that does not throw, whether it came alone or
        /// from a queue, carrying the queue total and the running count.
        /// </summary>
        public event EventHandler<ProgressEventArgs> WriteProgress;

        /// <summary>
        /// WriteCharacteristicQueue subscribes this service's own OnGattValueUpdated to this event,
        /// so acknowledgement notifications reach the write pacing as well as outside listeners.
        /// </summary>
        public event EventHandler<GattValueUpdatedEventArgs> CharacteristicValueChanged;

        /// <summary>
        /// Source of scanning, connecting and the DiscoveredDevices and ConnectedDevices lists that
        /// the lookups below search.
        /// </summary>
        private readonly IAdapter _adapter;
        private readonly IBluetoothLE _ble;

        /// <summary>
        /// Devices known to the app, keyed by device Id; ConnectToDevice, IsConnectedTo,
        /// DisconnectAll and RemoveDevice only see devices in here.
        /// </summary>
        private Dictionary<Guid, IDevice> _devices = new Dictionary<Guid, IDevice>();
        /// <summary>
        /// Devices seen during the current scan. StartBluetoothScan replaces it with an empty
        /// dictionary, and StopBluetoothScan compares it with _devices.
        /// </summary>
        private Dictionary<Guid, IDevice> _newDevices = new Dictionary<Guid, IDevice>();

        private Dictionary<Guid, IService> _servicesCache = new Dictionary<Guid, IService>();
        /// <summary>
        /// Reconnect attempts made by OnDeviceDisconnected for the current connection.
        /// ConnectToDevice resets it to 0, and retries stop once it reaches 5.
        /// </summary>
        private int _connectCounter;
        /// <summary>
        /// DFU packet characteristic kept by KeepCharacteristic so later lookups skip service
        /// discovery; Refresh clears it.
        /// </summary>
        private ICharacteristic _dfuPacketCharacteristic;

        /// <summary>
        /// Set while a connection is pending. It stops a second ConnectToDevice from starting and
        /// tells OnDeviceDisconnected that a drop happened mid-connect and may be retried.
        /// </summary>
        private bool _isConnecting;

        /// <summary>
        /// Set when a scan starts and cleared only after StopBluetoothScan's task has stopped the
        /// scanner; the device-list swap only runs while it is set.
        /// </summary>
        private bool _isScanning;

        private bool _searchingForBootloader;

        // Multiple package write to command characteristic
        private int _timerAck10PackageStored;
        /// <summary>
        /// Number of commands in the queue being written, used as the total in WriteProgress.
        /// </summary>
        private int _totalWriteCommandsCount;

        // Keep track of send commands to keep responses and send commands in order
        private int _writtenCommandsCount;

        /// <summary>
        /// Stores the adapter and the Bluetooth interface and forwards the adapter's scan timeout.
        /// An exception here is logged and not rethrown, so the instance can still be created.
        /// </summary>
        public BluetoothLEServiceNew(IAdapter adapter, IBluetoothLE ble)
        {
            try
            {
                _adapter = adapter;
                _ble = ble;
                // Hook the bluetooth scan timeout event to send own event via interface.
                _adapter.ScanTimeoutElapsed += (sender, e) =>
                {
                    // Stopping first starts the device-list reconciliation before listeners hear
                    // of the timeout; that work runs on its own task, so it may still be running
                    // when the event is raised.
                    StopBluetoothScan();
                    ScanTimeoutElapsed?.Invoke(this, e);
                };
            }
            catch (Exception e)
            {
                Logger.Write(Core.Interfaces.Common.Level.Error, "BluetoothLEService->BluetoothLEService: " + e.Message);
            }
        }

        public bool IsBluetoothEnabled()
        {
            // Reads the current on/off state straight from IBluetoothLE, with no caching.
            return _ble.IsOn;
        }

        public void Refresh()
        {
            // After this, the next request for the DFU packet characteristic resolves it again
            // from the connected device's services instead of the kept instance.
            _dfuPacketCharacteristic = null;
        }

        public void RemoveDevice(Guid id)
        {
            // An unknown id does nothing and raises no event.
            if (_devices.ContainsKey(id))
            {
                var device = _devices[id];
                // Raised before the entry is removed, so the device object is still at hand when
                // the event arguments are built.
                DeviceOffline?.Invoke(this,
                    new DeviceDisconnectedEventArgs(device.Name, device.Id, AdvRecToAddress(device)));
                _devices.Remove(id);
            }
        }

        public bool CheckConnectionSupport()
        {
            // Always reports support; there is no check against the hardware.
            return true;
        }

        /// <summary>
        /// Declared async void, so callers cannot await the scan start or observe its exceptions.
        /// If the BLE permission is refused, it returns without scanning or raising any event.
        /// </summary>
        public async void StartBluetoothScan(List<Guid> servicesToScan)
        {
            var blePermission = await DependencyService.Get<IPermissionHandler>().CheckAndRequestBLEPermission();
            if (blePermission == false)
                return;

            Logger.Write(Core.Interfaces.Common.Level.Debug, "BluetoothLEService->StartBluetoothScan");
            if (_adapter != null)
            {
                // A scan already running is stopped and its discovery handler removed, so results
                // from it do not mix into the new _newDevices.
                if (_isScanning == true)
                {
                    _isScanning = false;
                    _adapter.DeviceDiscovered -= OnDeviceDiscovered;
                    await _adapter.StopScanningForDevicesAsync();

                    while (_isScanning)
                    {
                        await Task.Delay(50);
                    }
                }

                // Removing before adding keeps exactly one OnDeviceDiscovered subscription however
                // often a scan is started.
                _adapter.DeviceDiscovered -= OnDeviceDiscovered;
                _adapter.DeviceDiscovered += OnDeviceDiscovered;
                // A fresh dictionary, so StopBluetoothScan compares only this scan's results with
                // _devices.
                _newDevices = new Dictionary<Guid, IDevice>();
                _isScanning = true;
                if (blePermission == true)
                {
                    // When this timeout passes, the adapter raises ScanTimeoutElapsed, which the
                    // constructor routes to StopBluetoothScan.
                    _adapter.ScanTimeout = Definitions.Const.TIMER_BLUETOOTH_SEARCH_TIME;
                    _adapter.ScanMode = ScanMode.Balanced;
                    // Only devices advertising one of the given service UUIDs are reported.
                    await _adapter.StartScanningForDevicesAsync(servicesToScan.ToArray());
                }
            }
        }

        /// <summary>
        /// Removes the discovery handler right away. Reconciling the lists and stopping the scanner
        /// run on a started task that this method does not wait for, so it returns before the scan
        /// has stopped.
        /// </summary>
        public void StopBluetoothScan()
        {
            Logger.Write(Core.Interfaces.Common.Level.Debug, "BluetoothLEService->StopBluetoothScan");

            _adapter.DeviceDiscovered -= OnDeviceDiscovered;

            var task = new Task(async () =>
            {
                if (_isScanning)
                {
                    // For example, if _devices holds A, B and C and this scan found only A and B,
                    // C gets DeviceOffline when it is not connected, and _devices becomes {A, B}.
                    // When the counts are equal, both dictionaries are left as they are.
                    if (_devices.Count != _newDevices.Count)
                    {
                        foreach (var device in _devices)
                            if (_newDevices.ContainsKey(device.Key) == false && IsConnectedTo(device.Key) == false)
                                DeviceOffline?.Invoke(this,
                                    new DeviceDisconnectedEventArgs(device.Value.Name, device.Key,
                                        AdvRecToAddress(device.Value)));
                        _devices = _newDevices;
                    }

                    // The scanning flag is cleared only once the adapter has stopped, so a
                    // StartBluetoothScan that sees _isScanning set restarts cleanly.
                    await _adapter.StopScanningForDevicesAsync();
                    _isScanning = false;
                }
            });

            task.Start();
        }

        /// <summary>
        /// Starts at most one connection at a time; a call while _isConnecting is set returns at
        /// once with no event. Success is reported later by OnDeviceConnected through
        /// DeviceConnected, not by this method's completion. Each failure path clears the flag and
        /// raises DeviceConnectionFailed carrying only the id.
        /// </summary>
        public async Task ConnectToDevice(Guid id)
        {
            try
            {
                Logger.Write(Core.Interfaces.Common.Level.Debug, $"BluetoothLEService->{nameof(ConnectToDevice)}: {id} start");
                if (!_isConnecting)
                {
                    _isConnecting = true;
                    // Starts the retry count of OnDeviceDisconnected over for this connection.
                    _connectCounter = 0;

                    if (_devices.ContainsKey(id))
                    {
                        var device = _devices[id];
                        if (device != null)
                        {
                            // Remove-then-add keeps a single subscription of each handler across
                            // repeated connects.
                            _adapter.DeviceConnected -= OnDeviceConnected;
                            _adapter.DeviceDisconnected -= OnDeviceDisconnected;
                            _adapter.DeviceConnected += OnDeviceConnected;
                            _adapter.DeviceDisconnected += OnDeviceDisconnected;
                            Logger.Write(Core.Interfaces.Common.Level.Debug, $"BluetoothLEService->{nameof(ConnectToDevice)}: {id} connect");
                            // Returns with _isConnecting still set. OnDeviceConnected,
                            // OnDeviceDisconnected or DisconnectDevice clears it later.
                            await _adapter.ConnectToDeviceAsync(device);
                            Logger.Write(Core.Interfaces.Common.Level.Debug, $"BluetoothLEService->{nameof(ConnectToDevice)}: {id} connecting");
                            return;
                        }

                        // Reached when the dictionary holds the id but its value is null.
                        _isConnecting = false;
                        Logger.Write(Core.Interfaces.Common.Level.Error,
                            $"BluetoothLEService->{nameof(ConnectToDevice)}: {id} | device in list is null");
                        // Logs every known device with its name, key, Id and state, to show why
                        // the lookup failed.
                        WriteDevicesToLogfile();
                        DeviceConnectionFailed?.Invoke(this, new DeviceConnectionEventArgs(null, id, 0, null));
                    }
                    else
                    {
                        _isConnecting = false;
                        Logger.Write(Core.Interfaces.Common.Level.Error,
                            $"BluetoothLEService->{nameof(ConnectToDevice)}: {id} | device not found in list");
                        WriteDevicesToLogfile();
                        DeviceConnectionFailed?.Invoke(this, new DeviceConnectionEventArgs(null, id, 0, null));
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception from the adapter connect ends the attempt the same way as a lookup
                // failure, so listeners always see DeviceConnectionFailed.
                _isConnecting = false;
                Logger.Write(Core.Interfaces.Common.Level.Error,
                    $"BluetoothLEService->{nameof(ConnectToDevice)}: {id} | {e.Message}");
                DeviceConnectionFailed?.Invoke(this, new DeviceConnectionEventArgs(null, id, 0, null));
            }
        }

        /// <summary>
        /// Finds a device advertising the name "TimerUpdate", connects to it and returns its Id
        /// once the firmware update service shows up. It returns Guid.Empty on timeout or error.
        /// The adapter handlers are removed first, so this sequence raises none of the service's
        /// discovery or connection events and triggers no reconnect retries. The returned Id can
        /// differ from id, because when no matching device with that id has been discovered, the
        /// first discovered "TimerUpdate" device is used.
        /// </summary>
        public async Task<Guid> WaitForUpdateService(Guid id)
        {
            try
            {
                Guid retValue = Guid.Empty;
                DependencyService.Get<IPermissionHandler>().GetLocationPermissionForBluetooth();

                _adapter.DeviceConnected -= OnDeviceConnected;
                _adapter.DeviceDiscovered -= OnDeviceDiscovered;
                _adapter.DeviceDisconnected -= OnDeviceDisconnected;

                Guid serviceUUID = AConnectionProtocol.FirmwareUpdateService;
                Guid[] services = new[] { serviceUUID };

                Console.WriteLine($"Adapter.WaitForUpdateService: {id.ToString()} | {serviceUUID.ToString()}");
                // A scan is started only when no "TimerUpdate" device with this id is connected or
                // discovered, and no "TimerUpdate" device at all has been discovered.
                if (GetConnectedFirmwareDeviceById(id) == null
                    && GetDiscoveredFirmwareDeviceById(id) == null)
                {
                    if (_adapter.DiscoveredDevices.FirstOrDefault(x => x.Name == "TimerUpdate") == null)
                    {
                        Console.WriteLine("Adapter.WaitForUpdateService: Scan for Bootloader");
                        _adapter.ScanMode = ScanMode.LowLatency;
                        await _adapter.StartScanningForDevicesAsync(services);
                        int abort = 0;
                        // Polls every 500 ms and gives up after 20 rounds, so about 10 seconds.
                        // The scan is then stopped whether or not the device appeared.
                        while (_adapter.DiscoveredDevices.FirstOrDefault(x => x.Name == "TimerUpdate") == null)
                        {
                            await Task.Delay(500);
                            if (++abort == 20)
                                break;
                        }
                        await _adapter.StopScanningForDevicesAsync();
                    }
                }

                var device = GetDiscoveredFirmwareDeviceById(id);
                if (device == null)
                {
                    device = _adapter.DiscoveredDevices.FirstOrDefault(x => x.Name == "TimerUpdate");
                }
				
                if (device != null)
                {
                    Console.WriteLine("WaitForUpdateService: Connect to TimerUpdate");
                    await _adapter.ConnectToDeviceAsync(device);
                    int abort = 0;
                    // Waits the same way, up to 20 checks of 500 ms, for the device to show in
                    // ConnectedDevices.
                    while (_adapter.ConnectedDevices.FirstOrDefault(x => x.Name == "TimerUpdate") == null)
                    {
                        await Task.Delay(500);
                        if (++abort == 20)
                            break;
                    }

                    abort = 0;
                    device = _adapter.ConnectedDevices.FirstOrDefault(x => x.Name == "TimerUpdate");
                    if (device != null)
                    {
                        Console.WriteLine("WaitForUpdateService: Connected - Discover services");
                        // Runs full service discovery and then waits a second before polling for
                        // the update service.
                        await device.GetServicesAsync();
                        await Task.Delay(1000);
                        do
                        {
                            // Up to 20 checks, 500 ms apart. The first hit returns the device Id,
                            // and running out of checks leaves Guid.Empty.
                            if (null != await device.GetServiceAsync(serviceUUID))
                            {
                                retValue = device.Id;
                                break;
                            }
                            await Task.Delay(500);
                        } while (++abort != 20);
                    }
                }

                Console.WriteLine($"WaitForUpdateService: Return value {retValue.ToString()}");
                return retValue;
            }
            catch (Exception ex)
            {
                // Any failure is written to the console only and ends with Guid.Empty.
                Console.WriteLine($"WaitForUpdateService: Error occured: {ex.Message}");
                return Guid.Empty;
            }
        }

        /// <summary>
        /// Returns true only when the characteristic resolves and supports updates. Stopping before
        /// starting restarts notifications that may already be running, and the handler is removed
        /// before it is added so each value is forwarded once.
        /// </summary>
        public async Task<bool> EnableValueChanged(Guid id, Guid serviceUUID, Guid characteristicUUID)
        {
            var retValue = false;

            var characteristic = await GetCharacteristic(id, serviceUUID, characteristicUUID);
            if (characteristic != null)
                if (characteristic.CanUpdate)
                {
                    characteristic.ValueUpdated -= OnValueUpdated;
                    characteristic.ValueUpdated += OnValueUpdated;
                    await characteristic.StopUpdatesAsync();
                    await characteristic.StartUpdatesAsync();
                    retValue = true;
                    await Task.Delay(500); // waiting for etablish connection bevore more start updates will be executed
                }

            return retValue;
        }

        public async void DisableValueChanged(Guid id, Guid serviceUUID, Guid characteristicUUID)
        {
            // Declared async void, so callers cannot wait for it. Removing OnValueUpdated stops
            // values from reaching CharacteristicValueChanged even before the device stops
            // notifying.
            var characteristic = await GetCharacteristic(id, serviceUUID, characteristicUUID);
            if (characteristic != null)
                if (characteristic.CanUpdate)
                {
                    characteristic.ValueUpdated -= OnValueUpdated;
                    characteristic.StopUpdatesAsync();
                }
        }

        public async Task DisconnectDevice(Guid id)
        {
            // Cleared first so that a disconnect callback for a pending connection is not taken as
            // a reason to reconnect.
            _isConnecting = false;
            var device = GetConnectedDeviceById(id);
            if (device != null)
                await DisconnectDevice(device);
            else
            {
                // When no connected device has this id, listeners still get DeviceDisconnected,
                // with a null name.
                _isConnecting = false;
                DeviceDisconnected?.Invoke(this, new DeviceDisconnectedEventArgs(null, id));
            }
        }

        public void DisconnectAll()
        {
            // Only devices in _devices whose state is Connected are disconnected. These calls are
            // not awaited, so AllDeviceDisconnected is raised once they have been started.
            foreach (var device in _devices.Values)
                if (device.State == DeviceState.Connected)
                    DisconnectDevice(device);

            AllDeviceDisconnected?.Invoke(this, null);
        }

        public bool IsConnectedTo(Guid id)
        {
            // A device connected outside _devices, as in WaitForUpdateService, counts as not
            // connected here.
            return _devices.ContainsKey(id) && _devices[id].State == DeviceState.Connected;
        }

        public async Task<bool> WriteCharacteristic(ICharacteristicWriteCommand writecommand)
        {
            // A single write still increments _writtenCommandsCount and raises WriteProgress
            // against the last queue total.
            return await WriteCharacteristicToDevice(writecommand);
        }

        /// <summary>
        ///     Write a Queue of characteristics to a BLE device synchronously. This function will ensure the commands are written to
        ///     the device in the correct order.
        /// </summary>
        public async Task<bool> WriteCharacteristicQueue(Queue<ICharacteristicWriteCommand> queue, int OVERHEAD_DATA)
        {
            // Each command waits 200 ms before it is written, so a queue of 50 takes at least 10
            // seconds.
            var DELAY_BEETWEEN_TO_WRITE_COMMANDS = 200;
            var numberOfAckResponses = 0;

            if (queue != null && queue.Count > 0)
            {
                // numberOfAckResponses stays 0, so the progress total equals the queue length.
                _totalWriteCommandsCount = queue.Count - numberOfAckResponses;
                _writtenCommandsCount = 0;

                // The acknowledgement count restarts from 0, so the first gates compare against
                // this queue only.
                _timerAck10PackageStored = 0;

                // Hooking this service's own event feeds acknowledgement notifications into
                // _timerAck10PackageStored; removing first avoids a double subscription.
                CharacteristicValueChanged -= OnGattValueUpdated;
                CharacteristicValueChanged += OnGattValueUpdated;

                while (queue.Count > 0)
                {
                    await Task.Delay(DELAY_BEETWEEN_TO_WRITE_COMMANDS);

                    // Rspm-10-Package: Every 10 Package Ack will be send
                    if ((_writtenCommandsCount - OVERHEAD_DATA) % 10 == 0)
                    {
                        var _countLoop = 0;
                        // With OVERHEAD_DATA = 2, the gate is checked when 2, 12, 22 and so on
                        // have been written. At 12 it waits until the acknowledgement count
                        // reaches 10. At 2 the target is 0, so it passes at once. With a count of
                        // 0, (0 - 2) % 10 is -2 in C#, so no gate runs.
                        while (_timerAck10PackageStored < _writtenCommandsCount - OVERHEAD_DATA)
                        {
                            // Response not arrived - So product must not programmed wait and continue
                            await Task.Delay(50);
                            _countLoop++;
                            // After 31 polls of 50 ms, about 1.5 seconds, without enough
                            // acknowledgements, the user is alerted and false is returned; the
                            // remaining commands stay in the queue.
                            if (_countLoop > 30)
                            {
                                await DependencyService.Get<IMessage>().LongAlert(
                                    Localisation.Translate("sendingError"));
                                return false;
                            }
                        }
                    }

                    // The command is dequeued before the write, so a failed command is already
                    // gone from the queue when false is returned.
                    if (!await WriteCharacteristicToDevice(queue.Dequeue()))
                    {
                        await DependencyService.Get<IMessage>()
                            .LongAlert(Localisation.Translate("sendingError"));
                        return false;
                    }
                }

                return true;
            }

            // A null or empty queue writes nothing and returns false.
            return false;
        }

        public async Task<byte[]> ReadMemoryCharacteristic(IConnectionProtocol protocol, Guid id,
            CharacteristicType type)
        {
            // The protocol maps the characteristic type to a UUID inside its memory service. The
            // result is null when the characteristic is missing or unreadable, or when reading
            // throws.
            return await ReadCharacteristic(id, protocol.MemoryService, protocol.GetCharacteristic(type).UUID);
        }

        public async Task<byte[]> ReadBootloaderVersionCharacteristic(Guid id)
        {
            // Uses the fixed firmware update service and version characteristic from
            // AConnectionProtocol, independent of any protocol instance.
            return await ReadCharacteristic(id, AConnectionProtocol.FirmwareUpdateService,
                AConnectionProtocol.DFUVersion.UUID);
        }

        public async Task<byte[]> ReadBootloaderTimerTypeCharacteristic(Guid id)
        {
            // Same fixed service as the version read, with the timer type characteristic.
            return await ReadCharacteristic(id, AConnectionProtocol.FirmwareUpdateService,
                AConnectionProtocol.TimerType.UUID);
        }

        public async Task<byte[]> ReadSettingsCharacteristic(IConnectionProtocol protocol, Guid id,
            CharacteristicType type)
        {
            // Same as the memory read, but looks the characteristic up in the protocol's
            // configuration service.
            return await ReadCharacteristic(id, protocol.ConfigService, protocol.GetCharacteristic(type).UUID);
        }

        private void WriteDevicesToLogfile()
        {
            // Builds one log entry listing every device in _devices with name, key, Id and state.
            var strBuilder = new System.Text.StringBuilder();
            strBuilder.Append(Environment.NewLine + "DEVICES" + Environment.NewLine);
            foreach (KeyValuePair<Guid, IDevice> kvp in _devices)
                strBuilder.Append($"[Name:{kvp.Value.Name},Key:{kvp.Key}, Address:{kvp.Value.Id}, State:{kvp.Value.State}]{Environment.NewLine}");
            Logger.Write(Core.Interfaces.Common.Level.Debug,
                $"BluetoothLEService->{nameof(WriteDevicesToLogfile)}:{strBuilder}");
        }

        private async Task DisconnectDevice(IDevice device)
        {
            Logger.Write(Core.Interfaces.Common.Level.Debug,
                $"BluetoothLEService->{nameof(DisconnectDevice)}: {device.Id}");
            // DeviceDisconnected is raised only after the adapter call completes, and the services
            // cache is reset afterwards.
            await _adapter.DisconnectDeviceAsync(device);
            DeviceDisconnected?.Invoke(this,
                new DeviceDisconnectedEventArgs(device.Name, device.Id, AdvRecToAddress(device)));
			ClearServicesCache();
        }

        /// <summary>
        /// Returns the six bytes at offsets 2 to 7 of the manufacturer-specific advertisement data
        /// as colon-separated hex. For example, data 00 00 01 02 03 04 05 06 gives
        /// "01:02:03:04:05:06".
        /// </summary>
        private string AdvRecToAddress(IDevice device)
        {
            var advRec = device.AdvertisementRecords.FirstOrDefault(
                 x => x.Type.Equals(AdvertisementRecordType.ManufacturerSpecificData));

            // Without that record, or with fewer than 8 bytes in it, iOS returns the device Id as
            // text and other platforms return the native device's string form.
            if (advRec?.Data == null || advRec.Data.Length < 8)
                return Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS
                        ? device.Id.ToString()
                        : device.NativeDevice.ToString();

            var byteArrayAddress = new byte[6];
            Array.Copy(advRec.Data, 2, byteArrayAddress, 0, 6);

            return BitConverter.ToString(byteArrayAddress).Replace("-", ":");
        }
        
        private void ClearServicesCache()
        {
            _servicesCache = new Dictionary<Guid, IService>();
        }
		
        /// <summary>
        /// Returns null when the characteristic cannot be resolved or is not readable, and also
        /// when anything throws, so callers cannot tell these cases apart.
        /// </summary>
        private async Task<byte[]> ReadCharacteristic(Guid id, Guid serviceUUID, Guid characteristicUUID)
        {
            try
            {
                byte[] data = null;
                var characteristic = await GetCharacteristic(id, serviceUUID, characteristicUUID);
                if (characteristic != null)
                    if (characteristic.CanRead)
                        data = await characteristic.ReadAsync();

                return data;
            }
            catch (Exception e)
            {
                Logger.Write(Core.Interfaces.Common.Level.Error, "BluetoothLEService->ReadCharacteristic: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns the result of WriteAsync. It returns false when the characteristic is missing or
        /// not writable, or when anything throws.
        /// </summary>
        private async Task<bool> WriteCharacteristicToDevice(ICharacteristicWriteCommand writeCommand)
        {
            try
            {
                bool retValue = false;
                var characteristic = await GetCharacteristic(writeCommand.Id, writeCommand.ServiceUUID, writeCommand.CharacteristicUUID);
                if (characteristic != null && characteristic.CanWrite)
                {
                    Logger.Write(Core.Interfaces.Common.Level.Debug, $"BluetoothLEService->{nameof(WriteCharacteristicToDevice)}" +
                                                                     $":Write data to {writeCommand.BluetoothAddress} - {characteristic.Id}, value {BitConverter.ToString(writeCommand.Data)}");
                    var written = await characteristic.WriteAsync(writeCommand.Data);
                    Logger.Write(Core.Interfaces.Common.Level.Debug, $"BluetoothLEService->{nameof(WriteCharacteristicToDevice)}" +
                                                                     $": Value written - {written}");
                    retValue = written;
                }

                // Counted even when nothing was written, as long as nothing threw, so the
                // ten-packet gate in WriteCharacteristicQueue counts attempts rather than
                // successful writes.
                _writtenCommandsCount++;
                UpdateWriteProgress();
                return retValue;
            }
            catch (Exception e)
            {
                Logger.Write(Core.Interfaces.Common.Level.Error, $"BluetoothLEService->{nameof(WriteCharacteristicToDevice)}: {e}");
                return false;
            }
        }

        private IDevice GetConnectedDeviceById(Guid id)
        {
            // Searches only the adapter's currently connected devices, not _devices.
            return _adapter.ConnectedDevices.FirstOrDefault(t => t.Id.Equals(id));
        }

        private IDevice GetConnectedFirmwareDeviceById(Guid id)
        {
            // Matches a connected device only when both the id and the name "TimerUpdate" fit.
            return _adapter.ConnectedDevices.FirstOrDefault(t => t.Id.Equals(id) && t.Name == "TimerUpdate");
        }

        private IDevice GetDiscoveredFirmwareDeviceById(Guid id)
        {
            // Same match as above, searched in the adapter's discovered devices.
            return _adapter.DiscoveredDevices.FirstOrDefault(t => t.Id.Equals(id) && t.Name == "TimerUpdate");
        }

        /// <summary>
        /// A kept DFU packet characteristic is returned for its UUID no matter which id or
        /// serviceUUID is asked for. Otherwise the device must be connected, and the result is null
        /// when it is not, when no service is found, or when a step throws.
        /// </summary>
        private async Task<ICharacteristic> GetCharacteristic(Guid id, Guid serviceUUID, Guid characteristicUUID)
        {
            try
            {
                var characteristic = CheckForKnownCharacteristic(characteristicUUID);

                if (characteristic == null)
                {
                    var device = GetConnectedDeviceById(id);
                    if (device != null)
                    {
                        var service = await GetService(serviceUUID, device);
                        if (service != null)
                        {
                            await service.GetCharacteristicsAsync(); // Ensure
                            characteristic = await service.GetCharacteristicAsync(characteristicUUID);
                            Logger.Write(Core.Interfaces.Common.Level.Debug, "BluetoothLEService->GetCharacteristic: ID: " + characteristic?.Uuid);
                            // Only the DFU packet characteristic is kept; every other lookup
                            // repeats service discovery.
                            KeepCharacteristic(characteristic);
                        }
                        else
                        {
                            Logger.Write(Core.Interfaces.Common.Level.Error, "BluetoothLEService->GetCharacteristic: No service found!");
                        }
                    }
                }

                return characteristic;
            }
            catch (Exception e)
            {
                Logger.Write(Core.Interfaces.Common.Level.Error, $"BluetoothLEService->{nameof(GetCharacteristic)}: {e}");
            }

            return null;
        }

        /// <summary>
        /// Runs full service discovery, then looks the service up by UUID and falls back to a
        /// prefix match when it is missing. If the fallback also yields null, reading service.Id
        /// throws, and the catch returns null.
        /// </summary>
        private async Task<IService> GetService(Guid serviceUUID, IDevice device)
        {
            try
            {
                await device.GetServicesAsync(CancellationToken.None);
                Logger.Write(Core.Interfaces.Common.Level.Debug, $"BluetoothLEService->{nameof(GetService)}: Try get service {serviceUUID}");

                var service = await device.GetServiceAsync(serviceUUID);

                if (service == null)
                {
                    service = await EvaluateServiceByGivenCharactersticUUID(serviceUUID, device);
                }

                Logger.Write(Core.Interfaces.Common.Level.Debug, $"BluetoothLEService->{nameof(GetService)}: {service.Id}");

                return service;
            }
            catch (Exception e)
            {
                Logger.Write(Core.Interfaces.Common.Level.Error, $"BluetoothLEService->{nameof(GetService)}: {e.Message}");
                return null;
            }
        }

        /// <summary>
        /// Picks among the device's services whose UUID text starts with the first four characters
        /// of serviceUUID, choosing the one with the most characteristics and, on a tie, the first.
        /// For example, with matches X having 3 characteristics and Y having 5, Y is used. With no
        /// match, Max on the empty list throws, and null is returned.
        /// </summary>
        private static async Task<IService> EvaluateServiceByGivenCharactersticUUID(Guid serviceUUID, IDevice device)
        {
            try
            {
                Logger.Write(Core.Interfaces.Common.Level.Error, $"Service Id and Characteristics Id dismatch. Have conneted CE2 modul characteristic string 0000 instead 001A?");
                var newServiceUUID = Guid.Empty;
                var services = await device.GetServicesAsync();
                if (services != null)
                {
                    var serviceString = serviceUUID.ToString().Substring(0, 4);
                    var matchingServices = services.Where(x => x.Id.ToString().StartsWith(serviceString)).ToList();
                    var characteristicCounts = new List<int>();
                    foreach (var service in matchingServices)
                    {
                        var characteristic = await service.GetCharacteristicsAsync();
                        characteristicCounts.Add(characteristic.Count);
                    }

                    // IndexOf finds the first position holding the highest count, which lines up
                    // with matchingServices because both lists are filled in the same order.
                    var bestService = matchingServices.ElementAt(characteristicCounts.IndexOf(characteristicCounts.Max()));
                    newServiceUUID = bestService.Id;
                }

                // When the service list is null, the lookup uses Guid.Empty.
                return await device.GetServiceAsync(newServiceUUID);
            }
            catch (Exception e)
            {
                Logger.Write(Core.Interfaces.Common.Level.Error, $"BluetoothLEService->{nameof(EvaluateServiceByGivenCharactersticUUID)}: " + e.Message);
                return null;
            }
        }

        private void UpdateWriteProgress()
        {
            // Reports the queue total and the number of write attempts so far.
            WriteProgress?.Invoke(this, new ProgressEventArgs(_totalWriteCommandsCount, _writtenCommandsCount));
        }

        private void KeepCharacteristic(ICharacteristic characteristic)
        {
            // Only the DFU packet characteristic is kept, and a null result is ignored.
            if (characteristic != null)
                if (characteristic.Id.Equals(AConnectionProtocol.DFUPacket.UUID))
                    _dfuPacketCharacteristic = characteristic;
        }

        private ICharacteristic CheckForKnownCharacteristic(Guid characteristicUUID)
        {
            ICharacteristic retValue = null;
            // Returns the kept characteristic only for the DFU packet UUID; every other UUID
            // yields null and forces a full lookup.
            if (characteristicUUID.Equals(AConnectionProtocol.DFUPacket.UUID) && _dfuPacketCharacteristic != null)
                retValue = _dfuPacketCharacteristic;
            return retValue;
        }

        //*********************************************************************
        // Delegates
        //*********************************************************************
        private void OnDeviceDiscovered(object sender, DeviceEventArgs e)
        {
            // Runs on the main thread, so the dictionaries are updated and DeviceDiscovered is
            // raised there.
            Device.BeginInvokeOnMainThread(() =>
            {
                var device = e.Device;
                var id = device.Id;

                var advertisementRecords = device.AdvertisementRecords;
                var advRecName = advertisementRecords.FirstOrDefault(x =>
                    x.Type.Equals(AdvertisementRecordType.CompleteLocalName));
                var advRecShortName = advertisementRecords.FirstOrDefault(x =>
                    x.Type.Equals(AdvertisementRecordType.ShortenedLocalName));
                // The name is the raw name bytes as hex, not decoded text; for example, bytes 41
                // 42 give "4142". With no name record, it is an empty string.
                var name = BitConverter.ToString((advRecName ?? advRecShortName)?.Data ?? new byte[0]).Replace("-", "");

                var advRecSerial = advertisementRecords.FirstOrDefault(x =>
                    x.Type.Equals(AdvertisementRecordType.ManufacturerSpecificData));
                // Keeps only the upper four bits of the byte at index 8, so 0x7A becomes 0x70,
                // which is 112. With 8 bytes or fewer of data, the value is 0.
                var rssiPercent = advRecSerial?.Data != null && advRecSerial.Data.Length > 8
                    ? advRecSerial.Data[8] & 0b11110000
                    : 0;

                string address = null;
                var advertisementAddress = AdvRecToAddress(device);

                // The address argument stays null without a manufacturer record, while
                // advertisementAddress always holds a value through the fallback in
                // AdvRecToAddress.
                if (advRecSerial != null)
                    address = advertisementAddress;

                // Each device is reported once per scan, because _newDevices starts empty at every
                // scan start.
                if (!_newDevices.ContainsKey(id))
                {
                    _newDevices.Add(id, device);

                    // Also added to _devices right away, so ConnectToDevice can find it before the
                    // scan ends.
                    if (!_devices.ContainsKey(id))
                    {
                        try
                        {
                            _devices.Add(id, device);
                            Logger.Write(Core.Interfaces.Common.Level.Debug,
                                $"BluetoothLEService->{nameof(OnDeviceDiscovered)}: Device add  list: " + device.Name);
                        }
                        catch (Exception ex)
                        {
                            Logger.Write(Core.Interfaces.Common.Level.Error,
                                $"BluetoothLEService->{nameof(OnDeviceDiscovered)}: Error: " + ex.Message);
                        }
                    }

                    DeviceDiscovered?.Invoke(this,
                        new DeviceDiscoveredEventArgs(device.Name, device.Id, advertisementAddress, name, address,
                            rssiPercent));
                }
            });
        }

        private void OnDeviceConnected(object sender, DeviceEventArgs args)
        {
            try
            {
                // Ends the pending connection, so later disconnects are reported instead of
                // retried.
                _isConnecting = false;
                DeviceConnected?.Invoke(this,
                    new DeviceConnectedEventArgs(args.Device.Name, args.Device.Id, AdvRecToAddress(args.Device)));
            }
            catch (Exception e)
            {
                Logger.Write(Core.Interfaces.Common.Level.Error, "BluetoothLEService->OnDeviceConnected: " + e.Message);
            }
        }

        private void OnDeviceDisconnected(object sender, DeviceEventArgs e)
        {
            Logger.Write(Core.Interfaces.Common.Level.Debug,
                $"BluetoothLEService->{nameof(OnDeviceDisconnected)}: {e.Device.Id}");
            // A drop during a pending connect is retried up to five times. After that, or when no
            // connect is pending, it is reported as DeviceDisconnected.
            if (_isConnecting && _connectCounter < 5)
            {
                _connectCounter++;
                _isConnecting = false;
                Logger.Write(Core.Interfaces.Common.Level.Warning,
                    $"BluetoothLEService->{nameof(OnDeviceDisconnected)}: Device disconnected while connecting");
                Logger.Write(Core.Interfaces.Common.Level.Warning,
                    $"BluetoothLEService->{nameof(OnDeviceDisconnected)}: Try connecting again - Count: {_connectCounter}");
                var retries = _connectCounter;
                // Not awaited; ConnectToDevice sets _isConnecting and resets the counter to 0
                // before its first await.
                ConnectToDevice(e.Device.Id);
                // Puts back the count that ConnectToDevice reset, so the five-retry limit spans
                // all attempts.
                _connectCounter = retries;
            }
            else
            {
                _isConnecting = false;
                DeviceDisconnected?.Invoke(this,
                    new DeviceDisconnectedEventArgs(e.Device.Name, e.Device.Id, AdvRecToAddress(e.Device)));
            }
        }

        private void OnConnectingFailed(object sender, DeviceErrorEventArgs e)
        {
            _isConnecting = false;
            Logger.Write(Core.Interfaces.Common.Level.Error,
                $"BluetoothLEService->{nameof(OnConnectingFailed)}: {e.Device.Id} connection failed");
            DeviceConnectionFailed?.Invoke(this, new DeviceConnectionEventArgs(null, e.Device.Id, 0, null));
        }

        private void OnValueUpdated(object sender, CharacteristicUpdatedEventArgs e)
        {
            // Forwards the characteristic's Id and current Value to CharacteristicValueChanged.
            CharacteristicValueChanged?.Invoke(this, new GattValueUpdatedEventArgs(e.Characteristic.Id, e.Characteristic.Value));
        }

        private void OnGattValueUpdated(object sender, GattValueUpdatedEventArgs e)
        {
            Logger.Write(Core.Interfaces.Common.Level.Debug, "BluetoothLEService->OnValueUpdated: Value of " +
                                                              e.CharacteristicUUID + " changed to " + BitConverter.ToString(e.Value));

            // Important a lot heavily packages overflow receive buffer.
            // After a while some unpredictable THROWS are arrived for processing Rsmp-Commands
            // Additional: Send next write command awaiting an app-ack-response if ack10-package not received:
            // Next Ack after Ack10-Pack should not be possible
            if (e.CharacteristicUUID.ToString().Contains("000d-"))
            {
                // The first two bytes give the acknowledged packet count, read by BitConverter in
                // the platform's byte order. On little-endian devices, 0A 00 gives 10, which
                // releases the gate waiting for 10 packets.
                _timerAck10PackageStored = BitConverter.ToInt16(e.Value, 0);
            }
        }
    }
}
