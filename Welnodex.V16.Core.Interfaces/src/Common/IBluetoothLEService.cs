/*
 * Declares a Bluetooth LE service that addresses devices by their Bluetooth address string.
 * Scanning, connecting and disconnecting return nothing, so callers learn the outcome from the
 * events or IsConnectedTo. GATT notifications are switched on per service and characteristic, and
 * CharacteristicValueChanged is the event for value updates. Writes go through
 * ICharacteristicWriteCommand one at a time or as a queue, and reads return raw bytes for the
 * memory, settings and bootloader characteristics.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welnodex.V16.Core.Interfaces.Enums;
using Welnodex.V16.Core.Interfaces.Utils.Connection;
using Welnodex.V16.Core.Interfaces.Utils.Connection.Events;

namespace Welnodex.V16.Core.Interfaces.Common
{
	public interface IBluetoothLEService
	{
		event EventHandler<DeviceDiscoveredEventArgs> DeviceDiscovered;
		event EventHandler<DeviceConnectedEventArgs> DeviceConnected; 
		event EventHandler<DeviceConnectionEventArgs> DeviceConnectionFailed;
		event EventHandler<EventArgs> ScanTimeoutElapsed;
		event EventHandler<DeviceDisconnectedEventArgs> DeviceDisconnected;
        event EventHandler<EventArgs> AllDeviceDisconnected;
		event EventHandler<DeviceDisconnectedEventArgs> DeviceOffline;
		event EventHandler<ProgressEventArgs> WriteProgress;
		event EventHandler<GattValueUpdatedEventArgs> CharacteristicValueChanged;

		void Refresh();

		void RemoveDevice( string bluetoothAddress);

		Task<bool> IsBluetoothEnabled();

		bool IsConnectedTo(string bluetoothAddress);

		bool CheckConnectionSupport();

		void StartBluetoothScan(List<Guid> devicesToScan);

		void StopBluetoothScan();

		void ConnectToDevice( string bluetoothAddress);

		void DisconnectDevice( string bluetoothAddress);

		void DisconnectAll();

		/// <summary>
		/// Returns a string, where IBluetoothLEServiceNew returns a Guid.
		/// </summary>
		Task<string> WaitForUpdateService(string bluetoothAddress);

		Task<bool> EnableValueChanged(string bluetoothAddress, Guid serviceUUID, Guid characteristicUUID);

		void DisableValueChanged(string bluetoothAddress,  Guid serviceUUID, Guid characteristicUUID);

		Task<bool> WriteCharacteristic(ICharacteristicWriteCommand writeCommand);

		/// <summary>
		/// Unlike WriteCharacteristic, this takes a whole queue of commands plus an overheadCount.
		/// </summary>
		Task<bool> WriteCharacteristicQueue(Queue<ICharacteristicWriteCommand> queue, int overheadCount);

              /// <summary>
              /// Memory and settings reads need an IConnectionProtocol and a CharacteristicType
              /// besides the address.
              /// </summary>
              Task<byte[]> ReadMemoryCharacteristic( IConnectionProtocol protocol, string bluetoothAddress,
                              CharacteristicType type);

              Task<byte[]> ReadSettingsCharacteristic( IConnectionProtocol protocol, string bluetoothAddress,
			                                            CharacteristicType type);

		Task<byte[]> ReadBootloaderVersionCharacteristic( string bluetoothAddress);

		Task<byte[]> ReadBootloaderTimerTypeCharacteristic( string bluetoothAddress);

		/// <summary>
		/// Has no counterpart in IBluetoothLEServiceNew.
		/// </summary>
		void RemoveBootloaderDevices ();
	}
}
