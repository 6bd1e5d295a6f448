/*
 * Declares the same Bluetooth LE events and most of the operations of IBluetoothLEService, but
 * identifies devices by Guid instead of an address string. Here connecting and disconnecting
 * return Tasks that can be awaited and IsBluetoothEnabled answers synchronously.
 * WaitForUpdateService yields a Guid, and RemoveBootloaderDevices is absent.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welnodex.V16.Core.Interfaces.Enums;
using Welnodex.V16.Core.Interfaces.Utils.Connection;
using Welnodex.V16.Core.Interfaces.Utils.Connection.Events;

namespace Welnodex.V16.Core.Interfaces.Common
{
	public interface IBluetoothLEServiceNew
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

		void RemoveDevice(Guid id);

		bool IsBluetoothEnabled();

		bool IsConnectedTo(Guid Id);

		bool CheckConnectionSupport();

		void StartBluetoothScan(List<Guid> devicesToScan);

		void StopBluetoothScan();

		/// <summary>
		/// Awaitable here, whereas IBluetoothLEService.ConnectToDevice returns void. The
		/// DeviceConnected and DeviceConnectionFailed events are still declared.
		/// </summary>
		Task ConnectToDevice(Guid id);

		Task DisconnectDevice(Guid id);

		void DisconnectAll();

		Task<Guid> WaitForUpdateService(Guid id);

		Task<bool> EnableValueChanged(Guid id, Guid serviceUUID, Guid characteristicUUID);

		void DisableValueChanged(Guid id, Guid serviceUUID, Guid characteristicUUID);

		/// <summary>
		/// ICharacteristicWriteCommand carries both Id and BluetoothAddress, so one command type
		/// serves this interface and the address-based one.
		/// </summary>
		Task<bool> WriteCharacteristic(ICharacteristicWriteCommand writeCommand);

		Task<bool> WriteCharacteristicQueue(Queue<ICharacteristicWriteCommand> queue, int overheadCount);

		Task<byte[]> ReadMemoryCharacteristic( IConnectionProtocol protocol, Guid id,
											  CharacteristicType type);

		Task<byte[]> ReadSettingsCharacteristic( IConnectionProtocol protocol, Guid id,
													CharacteristicType type);

		Task<byte[]> ReadBootloaderVersionCharacteristic( Guid id);

		Task<byte[]> ReadBootloaderTimerTypeCharacteristic( Guid id);
	}
}
