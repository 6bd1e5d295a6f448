using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Mobile.Interfaces;
using Robotics.Mobile.Core.Bluetooth.LE;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Welnodex.V16.Core.Interfaces.Enums;
using Welnodex.V16.Core.Interfaces.Utils.Connection.Events;
using Welnodex.V16.Core.Interfaces.Utils.Connection.Protocols;
using Welnodex.V16.Core.Interfaces.Utils.Logging;
using Xamarin.Forms;
using DeviceConnectionEventArgs = Welnodex.V16.Core.Interfaces.Utils.Connection.Events.DeviceConnectionEventArgs;
using DeviceDiscoveredEventArgs = Welnodex.V16.Core.Interfaces.Utils.Connection.Events.DeviceDiscoveredEventArgs;

namespace Welnodex.V16.Mobile.Bluetooth
{
    public class BluetoothLEService : Welnodex.V16.Core.Interfaces.Common.IBluetoothLEService
    {
        #region Fields

        /// <summary> Das Bluetooth-Adapter für den Übergang vom Mobile- zum Core-Teil </summary>
        private readonly IAdapter _adapter;

        /// <summary> Dictionary für alle entdeckten Geräten </summary>
        private Dictionary<string, IDevice> _devices = new Dictionary<string, IDevice>();

        /// <summary> Dictionary für alle neue entdeckten Geräten </summary>
        private Dictionary<string, IDevice> _newDevices = new Dictionary<string, IDevice>();

        /// <summary> Dictionary für alle möglichen Services eines Gerätes </summary>
        private Dictionary<Guid, IService> _servicesCache = new Dictionary<Guid, IService>();

        private ICharacteristic _dfuPacketCharacteristic;

        private bool _isConnecting;
        private bool _isScanning;
        private int _connectCounter;
        private int _timerAck10PackageStored;
        private int _totalWriteCommandsCount;
        private int _writtenCommandsCount;
        #endregion

        #region Konstructor
        /// <summary>
        /// Konstruktor des Mobile-Bluetooth-Service.
        /// </summary>
        /// <param name="adapter"> Das Bluetooth-Adapter vom Mobile </param>
        public BluetoothLEService(IAdapter adapter)
        {
            // Errors from wiring the adapter are only logged. A null adapter leaves the service
            // unusable, and later calls fail.
            try
            {
                _adapter = adapter;
                _adapter.ScanTimeoutElapsed += (sender, e) =>
                {
                    StopBluetoothScan();
                    ScanTimeoutElapsed?.Invoke(this, e);
                };
            }
            catch (Exception exception)
            {
                Logger.Write(Level.ERROR, "BluetoothLEService->BluetoothLEService: " + exception.Message);
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Diese Ereignis handelt, wenn ein neues Bluetooth-Gerät entdeckt wurde.
        /// </summary>
        public event EventHandler<DeviceDiscoveredEventArgs> DeviceDiscovered;

        /// <summary>
        /// Diese Ereignis handelt, wenn die Verbindung zum Bluetooth-Gerät erfolgreich aufgebaut wurde.
        /// </summary>
        public event EventHandler<DeviceConnectedEventArgs> DeviceConnected;

        /// <summary>
        /// Diese Ereignis handelt, wenn die Verbindung zum Bluetooth-Gerät fehlgeschlagen ist.
        /// </summary>
        public event EventHandler<DeviceConnectionEventArgs> DeviceConnectionFailed;

        /// <summary>
        /// Diese Ereignis handelt, wenn das Scannen eine bestimmte Zeit abelaufen ist.
        /// </summary>
        public event EventHandler<EventArgs> ScanTimeoutElapsed;

        /// <summary>
        /// Diese Ereignis handelt, wenn die Verbindung zum Bluetooth-Gerät getrennt wurde.
        /// </summary>
        public event EventHandler<DeviceDisconnectedEventArgs> DeviceDisconnected;

        /// <summary>
        /// Diese Ereignis handelt, wenn alle Bluetooth-Geräte getrennt wurden.
        /// </summary>
        public event EventHandler<EventArgs> AllDeviceDisconnected;

        /// <summary>
        /// Diese Ereignis handelt, wenn das Bluetooth-Gerät nicht mehr online ist.
        /// </summary>
        public event EventHandler<DeviceDisconnectedEventArgs> DeviceOffline;

        /// <summary>
        /// Diese Ereignis handelt, wenn der Fortschritt zur Bluetooth-Geräte-Schreibkomamndos gesandt wird.
        /// </summary>
        public event EventHandler<ProgressEventArgs> WriteProgress;

        /// <summary>
        /// Diese Ereignis handelt, wenn den Wert einer angerufene Charakteristik geändert wird.
        /// </summary>
        public event EventHandler<GattValueUpdatedEventArgs> CharacteristicValueChanged;
        
        #endregion
        #region Methoden

        /// <summary>
        /// Diese Methode überprüfet, ob das Gerät Bluetooth unterstützt und angeschaltet ist.
        /// </summary>
        /// <returns>boolean: True, bluetooth enabled; False, bluetooth disabled.</returns>
        public async Task<bool> IsBluetoothEnabled()
        {
            return await _adapter.IsBluetoothEnabled();
        }

        /// <summary>
        /// Diese Methode setzt die DFUPacketCharacteristic auf null.
        /// </summary>
        public void Refresh()
        {
            // The cached DFU packet characteristic belongs to one connection. It must be cleared
            // before using a new connection, or writes would go to the old object.
            _dfuPacketCharacteristic = null;
        }

        /// <summary>
        /// Diese Methode entfernt das Bluetooth-Gerät anhand der Bluetooth-Adresse von der Liste.
        /// </summary>
        /// <param name="bluetoothAddress"> Die Bluetooth-Adresse von zu löschenden Gerät </param>
        public void RemoveDevice(string bluetoothAddress)
        {
            if (_devices.ContainsKey(bluetoothAddress))
            {
                var device = _devices[bluetoothAddress];
                // DeviceOffline is raised before removal, while the device data is still available
                // for the event args.
                DeviceOffline?.Invoke(this, new DeviceDisconnectedEventArgs(device.Name, device.Address));
                _devices.Remove(bluetoothAddress);
            }
        }

        /// <summary>
        /// Diese Methode überprüfet, ob das Gerät das Bluetooth-V4- oder das BLE-Protokoll unterstützt.
        /// </summary>
        /// <returns></returns>
        public bool CheckConnectionSupport()
        {
            return true;
        }

        /// <summary>
        /// Diese Methode fängt das Scannen nach Bluetooth-Geräten an.
        /// </summary>
        /// 
        /// <param name="devicesToScan">Liste von Geräte die gescannt werden sollen.</param>
        /// 
        public async void StartBluetoothScan(List<Guid> devicesToScan)
        {
            DependencyService.Get<IPermissionHandler>().GetLocationPermissionForBluetooth();

            Logger.Write(Level.DEBUG, "BluetoothLEService->StartBluetoothScan");
            if (_adapter == null) return;

            // A running scan is stopped and the method waits until the flag clears, so that two
            // scans never run together. The poll has no timeout: if the flag is never cleared, the
            // method never returns.
            if (_isScanning)
            {
                StopBluetoothScan();

                // This waits in 50 ms steps. The flag is cleared by StopBluetoothScan, which is
                // called above.
                while (_isScanning)
                {
                    await Task.Delay(50);
                }
            }

            // Detaching before attaching keeps exactly one subscription, however often a scan is
            // started.
            _adapter.DeviceDiscovered -= OnDeviceDiscovered;
            _adapter.DeviceDiscovered += OnDeviceDiscovered;
            // A fresh set for each scan lets StopBluetoothScan compare what was seen this time
            // against _devices.
            _newDevices = new Dictionary<string, IDevice>();
            _isScanning = true;
            // The scan timeout is 10000 ms. When it elapses, the constructor's handler stops the
            // scan and forwards ScanTimeoutElapsed.
            _adapter.StartScanningForDevices(devicesToScan, Definitions.Const.TIMER_BLUETOOTH_SEARCH_TIME);   
        }

        /// <summary>
        /// Diese Methode stoppt das Scannen nach Bluetooth-Geräten.
        /// </summary>
        public void StopBluetoothScan()
        {
            Logger.Write(Level.DEBUG, "BluetoothLEService->StopBluetoothScan");
            _adapter.DeviceDiscovered -= OnDeviceDiscovered;

            // The work runs on a separate task, so the method returns before _isScanning is
            // cleared. Callers that must wait, such as StartBluetoothScan, poll that flag.
            new Task(() =>
            {
                if (_isScanning)
                {
                    if (_devices.Count != _newDevices.Count)
                    {
                        foreach (var keyValuePair in _devices)
                        {
                            // Connected devices are not reported offline even when missing from
                            // the scan, because a connected peripheral usually stops advertising.
                            if (!_newDevices.ContainsKey(keyValuePair.Key) && !IsConnectedTo(keyValuePair.Key))
                            {
                                DeviceOffline?.Invoke(this, new DeviceDisconnectedEventArgs(keyValuePair.Value.Name, keyValuePair.Key));
                            }
                            else if (!_newDevices.ContainsKey(keyValuePair.Key))
                            {
                                _newDevices.Add(keyValuePair.Key, keyValuePair.Value);
                            }
                        }

                        // Replacing _devices with this scan's set drops unconnected devices not
                        // seen again.
                        // This happens only when the counts differ, so a scan with the same count
                        // but different devices keeps the old set.
                        _devices = _newDevices;
                    }
                    _adapter.StopScanningForDevices();
                    _isScanning = false;
                }
            }).Start();
        }

        /// <summary>
        /// Diese Methode aufbaut die Verbindung mit einem Bluetooth-Gerät.
        /// </summary>
        /// 
        /// <param name="bluetoothAddress">Bluetooth-Adresse von zu verbindenen Gerät</param>
        /// 
        public void ConnectToDevice(string bluetoothAddress)
        {
            try
            {
                Logger.Write(Level.DEBUG, "BluetoothLEService->ConnectToDevice: " + bluetoothAddress + " start");
                // Only one connection attempt runs at a time. A second call while one is pending
                // is ignored without raising any event.
                if (_isConnecting)
                {
                    return;
                }
                _isConnecting = true;
                _connectCounter = 0;
                // Only devices found by a scan can be connected. An unknown address fails at once
                // with DeviceConnectionFailed.
                if (_devices.ContainsKey(bluetoothAddress))
                {
                    IDevice device = _devices[bluetoothAddress];
                    if (device != null)
                    {
                        // The handlers are detached and attached again so that repeated connects
                        // do not multiply the callbacks.
                        _adapter.DeviceConnected -= OnDeviceConnected;
                        _adapter.DeviceDisconnected -= OnDeviceDisconnected;
                        _adapter.DeviceConnectingFailed -= OnConnectingFailed;
                        _adapter.DeviceConnected += OnDeviceConnected;
                        _adapter.DeviceDisconnected += OnDeviceDisconnected;
                        _adapter.DeviceConnectingFailed += OnConnectingFailed;
                        Logger.Write(Level.DEBUG,
                            "BluetoothLEService->ConnectToDevice: " + bluetoothAddress + " connect");
                        _adapter.ConnectToDevice(device);
                        Logger.Write(Level.DEBUG,
                            "BluetoothLEService->ConnectToDevice: " + bluetoothAddress + " connecting");
                    }
                    else
                    {
                        _isConnecting = false;
                        Logger.Write(Level.ERROR,
                            "BluetoothLEService->ConnectToDevice: " + bluetoothAddress + " | device in list is null");
                        WriteDevicesToLogfile();
                        DeviceConnectionFailed?.Invoke(this,
                            new DeviceConnectionEventArgs(null, bluetoothAddress, 0));
                    }
                }
                else
                {
                    _isConnecting = false;
                    Logger.Write(Level.ERROR,
                        "BluetoothLEService->ConnectToDevice: " +
                        bluetoothAddress + " | device not found in list");
                    WriteDevicesToLogfile();
                    DeviceConnectionFailed?.Invoke(this,
                        new DeviceConnectionEventArgs(null, bluetoothAddress, 0));
                }
            }
            catch (Exception exception)
            {
                _isConnecting = false;
                Logger.Write(Level.ERROR
                    , "BluetoothLEService->ConnectToDevice: " + bluetoothAddress + " | " + exception.Message);
                DeviceConnectionFailed?.Invoke(this,
                    new DeviceConnectionEventArgs(null, bluetoothAddress, 0));
            }
        }

        /// <summary>
        /// Methode fos waiting for update service.
        /// </summary>
        /// <param name="bluetoothAddress"></param>
        /// <returns></returns>
        public async Task<string> WaitForUpdateService(string bluetoothAddress)
        {
            DependencyService.Get<IPermissionHandler>().GetLocationPermissionForBluetooth();

            return await _adapter.WaitForUpdateService(bluetoothAddress, AConnectionProtocol.FirmwareUpdateService);
        }

        /// <summary>
        /// Diese Methode aktiviert den Benachrichtigungsmechanis eines Charakteristik 
        /// </summary>
        /// 
        /// <param name="bluetoothAddress"> Blutooth-Adresse des Gerätes </param>
        /// <param name="serviceUUID"> UUID des besondere Servicen </param>
        /// <param name="characteristicUUID"> UUID des angerufenden Charakteristiks </param>
        /// 
        /// <returns></returns>
        public async Task<bool> EnableValueChanged(string bluetoothAddress, Guid serviceUUID, Guid characteristicUUID)
        {
            var retValue = false;
            var characteristic = await GetCharacteristic(bluetoothAddress, serviceUUID, characteristicUUID);
            if (characteristic != null && characteristic.CanUpdate)
            {
                characteristic.ValueUpdated -= OnValueUpdated;
                characteristic.ValueUpdated += OnValueUpdated;
                // Updates are stopped and then started so that notifications are re-armed even if
                // they were already active. Detaching before attaching keeps exactly one handler.
                characteristic.StopUpdates();
                characteristic.StartUpdates();
                retValue = true;
                // A 500 ms pause after enabling gives notifications time to become active before
                // the caller writes.
                await Task.Delay(500);
            }
            return retValue;
        }

        /// <summary>
        /// Diese Methode deaktiviert den Benachrichtigungsmechanis eines Charakteristik 
        /// </summary>
        /// 
        /// <param name="bluetoothAddress"> Blutooth-Adresse des Gerätes </param>
        /// <param name="serviceUUID"> UUID des besondere Servicen </param>
        /// <param name="characteristicUUID"> UUID des angerufenden Charakteristiks </param>
        /// 
        public async void DisableValueChanged(string bluetoothAddress, Guid serviceUUID, Guid characteristicUUID)
        {
            var characteristic = await GetCharacteristic(bluetoothAddress, serviceUUID, characteristicUUID);
            if (characteristic != null)
            {
                if (characteristic.CanUpdate)
                {
                    characteristic.ValueUpdated -= OnValueUpdated;
                    characteristic.StopUpdates();
                }
            }
        }

        /// <summary>
        /// Diese Methode trennt das Gerät anhand der Bluooth-Adresse.
        /// </summary>
        /// <param name="bluetoothAddress"> Die zu löschende Bluetooth-Adresse.</param>
        public void DisconnectDevice(string bluetoothAddress)
        {
            // Clearing the flag stops a disconnect arriving later from being taken as a dropped
            // connect and retried.
            _isConnecting = false;
            
            var device = GetConnectedDeviceByAddress(bluetoothAddress);
            if (device != null)
            {
                DisconnectDevice(device);
            }
            else
            {
                // When no device with this address is connected, DeviceDisconnected is still
                // raised with a null name, so listeners always get a result.
                _isConnecting = false;
                DeviceDisconnected?.Invoke(this,
                    new DeviceDisconnectedEventArgs(null, bluetoothAddress));
            }
        }

        /// <summary>
        /// Diese Methode trennt die Bluetooth-Geräten.
        /// </summary>
        public void DisconnectAll()
        {
            // Devices in _devices that are not connected are left alone. AllDeviceDisconnected is
            // raised with null event args even when nothing was connected.
            foreach (var device in _devices.Values)
            {
                if (device.State == DeviceState.Connected)
                {
                    DisconnectDevice(device);
                }
            }
            AllDeviceDisconnected?.Invoke(this, null);
        }

        /// <summary>
        /// Diese Methode entfernt das Bootloader-Devices von der Bluetooth-Geräteliste.
        /// </summary>
        public void RemoveBootloaderDevices()
        {
            try
            {
                var devicesToDelete = new List<IDevice>();
                //remove old bootloader
                foreach (var device in _adapter.DiscoveredDevices)
                {
                    // Devices advertising as "TimerUpdate" are removed from the adapter's
                    // discovered list. The list is first copied so that it is not changed while
                    // being enumerated.
                    if (device.Name != null && device.Name.Equals("TimerUpdate"))
                    {
                        //remove old bootloader
                        devicesToDelete.Add(device);
                    }
                }

                foreach (var device in devicesToDelete)
                {
                    _adapter.DiscoveredDevices.Remove(device);
                }
            }
            catch (Exception exception)
            {
                Logger.Write(Level.ERROR, $"{nameof(BluetoothLEService)}->{nameof(RemoveBootloaderDevices)}: {exception}");
            }
        }

        /// <summary>
        /// Diese Methode überprüft ob das Gerät mit einem Bluetooth-Gerät verbunden ist.
        /// </summary>
        /// <param name="bluetoothAddress"> Die zu überprüfende Bluetooth-Adresse.</param>
        /// <returns></returns>
        public bool IsConnectedTo(string bluetoothAddress)
        {
            return _devices.ContainsKey(bluetoothAddress) &&
                   _devices[bluetoothAddress].State == DeviceState.Connected;
        }

        /// <summary>
        /// Diese Methode schreibt den Wert in einen Charakteristik.
        /// </summary>
        /// <param name="writecommand"> Das Charakteristik, in deren der Wert geschrieben werden sollte.</param>
        /// <returns></returns>
        public async Task<bool> WriteCharacteristic(ICharacteristicWriteCommand writecommand)
        {
            return await WriteCharacteristicToDevice(writecommand);
        }

        public async Task<bool> WriteCharacteristicQueue(Queue<ICharacteristicWriteCommand> queue, int OVERHEAD_DATA)
        {
            const int DELAY_BEETWEEN_TO_WRITE_COMMANDS = 400;
            int OFFSET = 0;
            if (queue != null && queue.Count > 0)
            {
                // The counters are reset per queue so that the progress events and the
                // acknowledgement gate start from zero. The total is taken before any dequeue,
                // because the queue shrinks while writing.
                _totalWriteCommandsCount = queue.Count - OFFSET;
                _writtenCommandsCount = 0;
                _timerAck10PackageStored = 0;
                // OnGattValueUpdated is attached on every call and never detached in this method,
                // so repeated queue runs stack further subscriptions. The acknowledgement count
                // only arrives if notifications were enabled through EnableValueChanged, because
                // only OnValueUpdated raises CharacteristicValueChanged.
                CharacteristicValueChanged += OnGattValueUpdated;
                while (queue.Count > 0)
                {
                    // A fixed 400 ms pause comes before every write, including the first, so a
                    // queue of n commands takes at least n * 0.4 s.
                    await Task.Delay(DELAY_BEETWEEN_TO_WRITE_COMMANDS);
                    // Every 10th write past the first OVERHEAD_DATA commands is gated on the
                    // device's acknowledgement. Example: with OVERHEAD_DATA = 2, the gate fires
                    // when _writtenCommandsCount is 2, 12, 22 and so on. At 12 the loop needs
                    // _timerAck10PackageStored >= 10 before the next write. While
                    // _writtenCommandsCount is below OVERHEAD_DATA, the C# remainder is negative,
                    // so the gate fires only when the difference is an exact multiple of 10, e.g.
                    // 0 when both are 0.
                    if ((_writtenCommandsCount - OVERHEAD_DATA) % 10 == 0)
                    {
                        int _countLoop = 0;
                        // The wait is capped at 31 polls of 50 ms, about 1.5 s, before the whole
                        // queue is abandoned with an error alert. The commands not yet sent stay
                        // in the queue.
                        while (_timerAck10PackageStored < _writtenCommandsCount - OVERHEAD_DATA)
                        {
                            await Task.Delay(50);
                            _countLoop += 1;
                            if (_countLoop > 30)
                            {
                                await DependencyService.Get<IMessage>().LongAlert(Common.Localisation.Translate("sendingError"));
                                return false;
                            }
                        }
                    }
                    if (!await WriteCharacteristicToDevice(queue.Dequeue()))
                    {//fail to write
                        await DependencyService.Get<IMessage>().LongAlert(Common.Localisation.Translate("sendingError"));
                        return false;
                    }
                }
                return true;//write success
            }
            return false;
        }

        /// <summary>
        /// Diese Methode liest den Wert im angerufenen Charakteristik des Geräts.
        /// </summary>
        /// <param name="protocol"> Das benutzende Protokoll.</param>
        /// <param name="bluetoothAddress"> Die Bluetooth-Adresse des Gerätes.</param>
        /// <param name="type"> Der Typ des Charakteristikens.</param>
        /// <returns></returns>
        public async Task<byte[]> ReadMemoryCharacteristic(IConnectionProtocol protocol,
            string bluetoothAddress, CharacteristicType type)
        {
            return await ReadCharacteristic(bluetoothAddress, protocol.MemoryService,
                protocol.GetCharacteristic(type).UUID);
        }

        /// <summary>
        /// Diese Methode liest den Wert im Bootloader-Version-Charakteristik des Geräts.
        /// </summary>
        /// <param name="bluetoothAddress"> Die Bluetooth-Adresse des Gerätes.</param>
        /// <returns></returns>
        public async Task<byte[]> ReadBootloaderVersionCharacteristic(string bluetoothAddress)
        {
            return await ReadCharacteristic(bluetoothAddress,
                AConnectionProtocol.FirmwareUpdateService, AConnectionProtocol.DFUVersion.UUID);
        }

        public async Task<byte[]> ReadBootloaderTimerTypeCharacteristic(string bluetoothAddress)
        {
            return await ReadCharacteristic(bluetoothAddress,
                AConnectionProtocol.FirmwareUpdateService, AConnectionProtocol.TimerType.UUID);
        }

        /// <summary>
        /// Diese Methode liest den Wert im angerufenen Charakteristik der 
        /// Verbindung des Geräts.
        /// </summary>
        /// <param name="protocol"> Das benutzende Protokoll.</param>
        /// <param name="bluetoothAddress"> Die Bluetooth-Adresse des Gerätes.</param>
        /// <param name="type"> Der Typ des Charakteristikens.</param>
        /// <returns></returns>
        public async Task<byte[]> ReadSettingsCharacteristic(IConnectionProtocol protocol,
            string bluetoothAddress, CharacteristicType type)
        {
            return await ReadCharacteristic(bluetoothAddress, protocol.ConfigService,
                protocol.GetCharacteristic(type).UUID);
        }
     
        /// <summary>
        /// Diese Methode schreibt die Geräte in den Logfile.
        /// </summary>
        private void WriteDevicesToLogfile()
        {
            var builder = new StringBuilder();
            builder.Append(Environment.NewLine + "DEVICES" + Environment.NewLine);
            foreach (var device in _devices)
            {
                builder.Append($"[Name:{device.Value.Name},Key:{device.Key}, Address:{device.Value.Address}, State:{device.Value.State}]{Environment.NewLine}");
            }
            Logger.Write(Level.DEBUG, $"{nameof(BluetoothLEService)}->{nameof(WriteDevicesToLogfile)}:{builder}");
        }
        

        /// <summary>
        /// Diese Methode trennt das Bluetooth-Gerät.
        /// </summary>
        /// 
        /// <param name="device"> Das zu löschende Bluetooth-Gerät </param>
        private void DisconnectDevice(IDevice device)
        {
            Logger.Write(Level.DEBUG, "BluetoothLEService->DisconnectDevice: " + device.Address);
            _adapter.DisconnectDevice(device);
            DeviceDisconnected?.Invoke(this, new DeviceDisconnectedEventArgs(device.Name, device.Address));
            // The whole services cache is cleared on any single disconnect, not only for this
            // device.
            ClearServicesCache();
        }

        /// <summary>
        /// Diese Methode löscht die Services-Cache.
        /// </summary>
        private void ClearServicesCache()
        {
            _servicesCache = new Dictionary<Guid, IService>();
        }

        /// <summary>
        /// Diese Methode liest den Wert in einem Charakteristik anhand der Bluetooth-Adresse.
        /// </summary>
        /// 
        /// <param name="bluetoothAddress"> Die Bluetooth-Adresse des Gerätes</param>
        /// <param name="serviceUUID"> UUID des besondere Servicen</param>
        /// <param name="characteristicUUID"> UUID des angerufenden Charakteristiks</param>
        /// 
        /// <returns>Value of that Characteristic (byte[])</returns>
        private async Task<byte[]> ReadCharacteristic(string bluetoothAddress, Guid serviceUUID, Guid characteristicUUID)
        {
            try
            {
                // null is returned when the characteristic is missing or unreadable, and also on
                // any exception, so callers cannot tell these cases apart.
                byte[] data = null;
                var characteristic = await GetCharacteristic(bluetoothAddress, serviceUUID, characteristicUUID);
                if (characteristic != null && characteristic.CanRead)
                {
                    characteristic = await characteristic.ReadAsync();
                    data = characteristic.Value;
                }
                return data;
            }
            catch (Exception exception)
            {
                Logger.Write(Level.ERROR, "BluetoothLEService->ReadCharacteristic: " + exception.Message);
                return null;
            }
        }

        /// <summary>
        /// Diese Methode schreibt den Wert in einen Charakteristik anhand der Bluetooth-Adresse.
        /// </summary>
        /// 
        /// <param name="writeCommand">Dateien des Schreibkommandos</param>
        /// 
        /// <returns></returns>
        private async Task<bool> WriteCharacteristicToDevice(ICharacteristicWriteCommand writeCommand)
        {
            ICharacteristic characteristic = null;
            try
            {
                var retValue = false;
                characteristic = await GetCharacteristic(writeCommand.BluetoothAddress
                    , writeCommand.ServiceUUID, writeCommand.CharacteristicUUID);
                if (characteristic != null && characteristic.CanWrite)
                {
                    Logger.Write(Level.DEBUG
                        , $"{nameof(BluetoothLEService)}->{nameof(WriteCharacteristicToDevice)}:Write data to {writeCommand.BluetoothAddress} - {characteristic.ID}, value {BitConverter.ToString(writeCommand.Data)}");
                    // The write result is signalled through ValueWritten. A callback for another
                    // characteristic with a different Uuid does not complete the task, but it
                    // still reaches the logging below.
                    var tcsWritten = new TaskCompletionSource<bool>();
                    EventHandler<CharacteristicWriteEventArgs> callback = (sender, args) =>
                    {
                        if (args.Characteristic.Uuid == characteristic.Uuid)
                            tcsWritten.TrySetResult(true);

                        
                        // The sender is cast to ICharacteristic. A sender of another type throws
                        // here, inside the library's event raise.
                        var writtenCharacteristic = (ICharacteristic)sender;
                        Logger.Write(Level.DEBUG, $"{BitConverter.ToString(writtenCharacteristic.Value)} - {writtenCharacteristic.Name} {writtenCharacteristic.ID} ->{writtenCharacteristic.StringValue}: Value written - {writtenCharacteristic.Uuid}");
                        Logger.Write(Level.DEBUG, $"{BitConverter.ToString(characteristic.Value)} - {characteristic.Name} {characteristic.ID} ->{characteristic.StringValue}: Value written - {characteristic.Uuid}");
                    };

                    // The handler is attached before Write so that a confirmation raised
                    // synchronously inside Write is not missed.
                    characteristic.ValueWritten += callback;

                    characteristic.Write(writeCommand.Data);

                    // If no confirmation arrives within 2000 ms, the method goes on and returns
                    // false, because the task is still incomplete at that point.
                    if (!tcsWritten.Task.IsCompleted)
                        await Task.WhenAny(tcsWritten.Task, Task.Delay(2000));

                    // The handler is detached on both success and timeout, so a late confirmation
                    // no longer touches this call's TaskCompletionSource.
                    characteristic.ValueWritten -= callback;

                    Logger.Write(Level.DEBUG, $"{nameof(BluetoothLEService)}->{nameof(WriteCharacteristicToDevice)}: Value written - {tcsWritten.Task.IsCompleted}");
                    retValue = tcsWritten.Task.IsCompleted;
                }
                // The counter also rises when the characteristic was missing or not writable, or
                // when the 2 s wait timed out. Progress and the ack gate therefore count attempts,
                // not confirmed writes. An exception skips the increment.
                _writtenCommandsCount++;
                UpdateWriteProgress();
                return retValue;
            }
            catch (Exception exception)
            {
                Logger.Write(Level.ERROR, $"{nameof(BluetoothLEService)}->{nameof(WriteCharacteristicToDevice)}: {exception}");
                return false;
            }
        }

        /// <summary>
        /// Diese Methode ruft das bluetoothAddress der angerufenen Gerät.
        /// </summary>
        /// 
        /// <param name="bluetoothAddress">Bluetooth-Adresse der angerufenen Gerät</param>
        /// 
        /// <returns>IDevice</returns>
        private IDevice GetConnectedDeviceByAddress(string bluetoothAddress)
        {
            return _adapter.ConnectedDevices.FirstOrDefault(t => t.Address.Equals(bluetoothAddress));
        }

        /// <summary>
        /// Diese Methode ruft das eine angerufene Characteristik mit der givenen serviceUUID und characteristicUUID,
        /// zuerst wird den Characteristik-Cache überprüft, wenn den Characterkstik-Cache keine den die angerufene servieUUID
        /// und die Charakteristik-UUID enthält, dann wird den Service-Cache wird überprüft, wenn den Service-Cache kein Service 
        /// mit der givenen serviceUUID gibt wird den serice in die den Cache nach der giverb serviceUUID gesucht und bekommt den 
        /// service, danach holt man eine Charakteristik mit der givenen characteristicUUID und gibt diese Charakteristik zurück. 
        /// Wird kein Charakteristik gefund, wird eine Fehlermeldung ausgegeben.
        /// </summary>
        /// 
        /// <param name="bluetoothAddress"> Bluetooth-Adresse der angerufenen Gerät </param>
        /// <param name="serviceUUID"> Die serviceUUID in den Cache gesucht wird </param>
        /// <param name="characteristicUUID"> Die characteristicUUID in den Cache gesucht wird </param>
        /// 
        /// <returns>Robotics.Mobile.Core.Bluetooth.LE.ICharacteristic</returns>
        private async Task<ICharacteristic> GetCharacteristic(string bluetoothAddress, Guid serviceUUID, Guid characteristicUUID)
        {
            try
            {
                // Only the DFU packet characteristic is cached. Every other characteristic is
                // looked up again from the connected device on each call.
                var characteristic = CheckForKnownCharacteristic(characteristicUUID);
                if (characteristic == null)
                {
                    // The characteristic is null when the device is not connected. In that case
                    // nothing is logged as an error.
                    var device = GetConnectedDeviceByAddress(bluetoothAddress);
                    if (device != null)
                    {
                        var service = await GetService(serviceUUID, device);
                        if (service != null)
                        {
                            characteristic = await service.GetCharacteristicAsync(characteristicUUID);
                            Logger.Write(Level.DEBUG, "BluetoothLEService->GetCharacteristic: ID: " + characteristic?.Uuid);
                            KeepCharacteristic(characteristic);
                        }
                        else
                        {
                            Logger.Write(Level.ERROR, "BluetoothLEService->GetCharacteristic: No service found!");
                        }
                    }
                }
                return characteristic;
            }
            catch (Exception exception)
            {
                Logger.Write(Level.ERROR, $"{nameof(BluetoothLEService)}->{nameof(GetCharacteristic)}: {exception}");
            }
            return null;
        }

        /// <summary>
        /// Diese Methode ruft das ein Service aus der givenen serviceUUID.
        /// zuerst wird der Servic-Cache nach der gegebenen serviceUUID überprüft, wenn keine serviceUUID gefund wurde,
        /// dann wird der Service vom Gerät anhand der givenen serviceUUID geholt.
        /// </summary>
        /// 
        /// <param name="serviceUUID"> Diese serviceUUID wird anhand geholen </param>
        /// <param name="device"> Das angerufene Bluetooth-Gerät </param>
        /// 
        /// <returns> Gibt den angerufenen IService zurücl </returns>
        private async Task<IService> GetService(Guid serviceUUID, IDevice device)
        {
            try
            {
                Logger.Write(Level.DEBUG, $"{nameof(BluetoothLEService)}->{nameof(GetService)}: Try get service {serviceUUID}");
                // If the exact service UUID is not found, the fallback matches by prefix. If the
                // fallback also returns null, service.ID throws and the catch returns null.
                var service = await device.GetServiceAsync(serviceUUID)
                              ?? await EvaluateServiceByGivenCharactersticUUID(serviceUUID, device);
                Logger.Write(Level.DEBUG, $"{nameof(BluetoothLEService)}->{nameof(GetService)}: {service.ID}");
                return service;
            }
            catch (Exception exception)
            {
                Logger.Write(Level.ERROR, "BluetoothLEService->GetService: " + exception.Message);
                return null;
            }
        }

        /// <summary>
        /// Diese Methode sucht unter den Services des Gerätes denjenigen, dessen ID mit den ersten
        /// vier Zeichen der gegebenen serviceUUID beginnt und die meisten Charakteristiken hat.
        /// </summary>
        /// <param name="serviceUUID"></param>
        /// <param name="device"></param>
        /// <returns></returns>
        private static async Task<IService> EvaluateServiceByGivenCharactersticUUID(Guid serviceUUID, IDevice device)
        {
            try
            {
                Logger.Write(Level.ERROR, "Service Id and Characteristics Id dismatch. Have conneted CE2 modul characteristic string 0000 instead 001A?");
                // If device.Services is null, a lookup with Guid.Empty is made.
                var serviceID = Guid.Empty;
                if (device.Services != null)
                {
                    // Services are matched by the first four characters of the UUID string, and
                    // the match with the most characteristics wins. If nothing matches, Last
                    // throws and the method returns null.
                    var q = serviceUUID.ToString().Substring(0, 4);
                    serviceID = device.Services.Where(x => x.ID.ToString().StartsWith(q)).OrderBy(x => x.Characteristics.Count).Last().ID;
                }
                return await device.GetServiceAsync(serviceID);

            }
            catch (Exception exception)
            {
                Logger.Write(Level.ERROR, "BluetoothLEService->EvaluateServiceByGivenCharactersticUUID: " + exception.Message);
                return null;
            }
        }

        /// <summary>
        /// Diese Methode aktualisiert die Referent des angerufenen Charakteristiks anhand der WriteProgress-Event.
        /// </summary>
        private void UpdateWriteProgress()
        {
            // The event carries the total and the count written, e.g. 50 and 12 for about 24 %
            // done.
            WriteProgress?.Invoke(
            this,
            new ProgressEventArgs(_totalWriteCommandsCount, _writtenCommandsCount)
        );
        }

        /// <summary>
        /// Diese Methode behält den angerufenen Charakteristik von die Liste mit der DFUPacketUUID.
        /// </summary>
        /// <param name="characteristic"> Der zu behältende Charakteristik </param>
        private void KeepCharacteristic(ICharacteristic characteristic)
        {
            if (characteristic != null)
            {
                // Only the DFU packet characteristic is kept, so the many packet writes of a
                // firmware update skip the service lookup. Refresh clears it, for example after
                // reconnecting.
                if (characteristic.ID.Equals(AConnectionProtocol.DFUPacket.UUID))
                {
                    _dfuPacketCharacteristic = characteristic;
                }
            }
        }

        /// <summary>
        /// Diese Methode überprüft ob der Charakteristik mit der gegebenen characteristicUUID zur Liste mit der DFUPacketUUID dazugehört.
        /// </summary>
        /// 
        /// <param name="characteristicUUID"> Die zu überprüfende characteristicUUID </param>
        /// 
        /// <returns> Der erkannte Charakteristik </returns>
        private ICharacteristic CheckForKnownCharacteristic(Guid characteristicUUID)
        {
            ICharacteristic characteristic = null;
            if (characteristicUUID.Equals(AConnectionProtocol.DFUPacket.UUID) && _dfuPacketCharacteristic != null)
            {
                characteristic = _dfuPacketCharacteristic;
            }
            return characteristic;
        }

        /// <summary>
        /// Diese Methode handelt, wenn eine Bluetooth-Gerät aufgefunden wurde.
        /// </summary>
        /// 
        /// <param name="sender"> Das anderufende Objekt </param>
        /// <param name="e"> Die Event Properties für die Bluetooth-Gerät </param>
        private void OnDeviceDiscovered(object sender, Robotics.Mobile.Core.Bluetooth.LE.DeviceDiscoveredEventArgs e)
        {
            // All dictionary changes from discovery run on the main thread. StopBluetoothScan
            // reads and replaces the same dictionaries on a pool thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                var device = e.Device;
                // Keys are normalised to trimmed upper case, so the same device reported with
                // different casing or spaces is added only once per scan.
                var key = device.Address.Trim().ToUpper();
                // _newDevices collects only this scan's sightings, while _devices keeps earlier
                // ones as well. DeviceDiscovered is raised once per address per scan, even for
                // devices already known.
                if (!_newDevices.ContainsKey(key))
                {
                    _newDevices.Add(key, device);
                    if (!_devices.ContainsKey(key))
                    {
                        try
                        {
                            _devices.Add(key, device);
                            Logger.Write(Level.DEBUG, "BluetoothLEService->OnDeviceDiscovered: Device add  list: " + device.Name);
                        }
                        catch (Exception exception)
                        {
                            Logger.Write(Level.ERROR, "BluetoothLEService->OnDeviceDiscovered: Error: " + exception.Message);
                        }
                    }

#pragma warning disable RCS1231 // Make parameter ref read-only.
                    DeviceDiscovered?.Invoke(this, new DeviceDiscoveredEventArgs(device.Name, device.Address, device.Service, device.NativeMac, device.TypeID));
#pragma warning restore RCS1231 // Make parameter ref read-only.

                }
            });
        }

        /// <summary>
        /// Diese Methode hendeel, wenn ein Bluetooth-Gerät verbunden geworden ist.
        /// </summary>
        /// 
        /// <param name="sender"> Das anderufende Objekt </param>
        /// <param name="args"> Die Event Properties für die Verbindung </param>
        private void OnDeviceConnected(object sender, Robotics.Mobile.Core.Bluetooth.LE.DeviceConnectionEventArgs args)
        {
            try
            {
                // A handler is added on every connect event and is never removed.
                args.Device.ServicesDiscovered += delegate
                {
                    foreach (var service in args.Device.Services)
                    {
                        // Characteristic discovery is requested only for services that already
                        // hold characteristics. Services with an empty list are skipped.
                        if (service != null && service.Characteristics.Count != 0)
                        {
                            service.DiscoverCharacteristics();
                        }
                    }
                };
                
                args.Device.DiscoverServices();
                // The connection attempt counts as finished as soon as connected, so later
                // disconnects are reported rather than retried.
                _isConnecting = false;
                DeviceConnected?.Invoke(this,
                    new DeviceConnectedEventArgs(args.Device.Name, args.Device.Address));

            }
            catch (Exception exception)
            {
                Logger.Write(Level.ERROR, "BluetoothLEService->OnDeviceConnected: " + exception.Message);
            }
        }

        /// <summary>
        /// Diese Methode handelt, wenn ein Bluetooth-Gerät getrennt geworden ist.
        /// </summary>
        /// 
        /// <param name="sender"> Das anderufende Objekt </param>
        /// <param name="e"> Die Event Properties für die Trennung </param>
        private void OnDeviceDisconnected(object sender, Robotics.Mobile.Core.Bluetooth.LE.DeviceConnectionEventArgs e)
        {
            Logger.Write(Level.DEBUG,
                "BluetoothLEService->OnDeviceDisconnected: " + e.Device.Address);
            // A disconnect during a connection attempt counts as a dropped connect and is retried
            // at most 5 times. After that, or outside a connection attempt, it is reported as a
            // normal disconnect.
            if (_isConnecting && _connectCounter < 5)
            {
                _connectCounter = _connectCounter + 1;
                // _isConnecting is cleared first, because ConnectToDevice returns at once while
                // the flag is set and would skip the retry.
                _isConnecting = false;
                Logger.Write(Level.WARNING,
                    "BluetoothLEService->OnDeviceDisconnected: Device disconnected while connecting");
                Logger.Write(Level.WARNING,
                    $"{nameof(BluetoothLEService)}->{nameof(OnDeviceDisconnected)}: Try connecting again - Count: {_connectCounter}");
                // ConnectToDevice resets _connectCounter to 0, so the value is saved and restored
                // around the call to keep the retry count rising across attempts.
                var connectCounter = _connectCounter;
                // The retry looks the device up in _devices by e.Device.Address. Discovery stores
                // keys trimmed and upper-cased, so an address in another form fails the lookup and
                // raises DeviceConnectionFailed.
                ConnectToDevice(e.Device.Address);
                _connectCounter = connectCounter;
            }
            else
            {
                _isConnecting = false;
                DeviceDisconnected?.Invoke(this,
                    new DeviceDisconnectedEventArgs(e.Device.Name, e.Device.Address));
            }
        }

        /// <summary>
        /// Diese Methode handelt, wenn das Bluetooth-Gerät nicht verbunden geworden ist.
        /// </summary>
        /// 
        /// <param name="sender"> Das anderufende Objekt </param>
        /// <param name="e"> Die Event Properties für die Trennung </param>
        private void OnConnectingFailed(object sender, Robotics.Mobile.Core.Bluetooth.LE.DeviceConnectionEventArgs e)
        {
            // A failed connect is not retried, unlike a disconnect during connecting.
            _isConnecting = false;
            Logger.Write(Level.ERROR,
                "BluetoothLEService->OnConnectingFailed: " + e.Device.Address + " connection failed");

            DeviceConnectionFailed?.Invoke(this, new DeviceConnectionEventArgs(null, e.Device.Address, 0));
        }

        /// <summary>
        /// Diese Methode handelt, wenn ein Charakteristik den Wert aktualisiert hat.
        /// </summary>
        /// 
        /// <param name="sender"> Das anderufende Objekt </param>
        /// <param name="e"> Die Event Properties für den Chatakteristik </param>
        private void OnValueUpdated(object sender, CharacteristicReadEventArgs e)
        {
            CharacteristicValueChanged?.Invoke(this,
                new GattValueUpdatedEventArgs(e.Characteristic.ID, e.Characteristic.Value));
        }

        private void OnGattValueUpdated(object sender, GattValueUpdatedEventArgs e)
        {
            Logger.Write(Level.DEBUG, "BluetoothLEService->OnValueUpdated: Value of " + e.CharacteristicUUID.ToString() + " changed to " + BitConverter.ToString(e.Value));
            // Only the first byte of the notification is taken as the acknowledged package count,
            // so the value can never exceed 255. An empty value array throws an
            // IndexOutOfRangeException here, inside the event raise.
            _timerAck10PackageStored = e.Value[0];
        }


        #endregion
    }
}
