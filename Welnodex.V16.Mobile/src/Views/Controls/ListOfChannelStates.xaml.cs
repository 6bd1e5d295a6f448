/*
 * Shows one ChannelBox per channel of a connected device, keeps each box in step with the device's
 * channel states, and writes a state the user picks back to the device. Setting Channels,
 * ConnectionAddress or ConnectionId, directly or through binding, starts a read pass. That pass
 * refreshes each channel via DataHelper, then creates the boxes on the first pass and updates them
 * on later ones. When a box raises StateChanged, the state is written and read back with all boxes
 * disabled and a spinner overlay shown; on failure the old state is restored and an alert appears.
 * The flags _readingChannelStates and _inProgress keep read passes from overlapping and clicks
 * from overlapping.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using Welnodex.V16.Core.Base.Helper;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Enums;
using Welnodex.V16.Core.Interfaces.Utils.Connection.Events;
using Welnodex.V16.Core.Interfaces.Utils.Logging;
using Welnodex.V16.Mobile.Common;
using Unity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Application = Xamarin.Forms.Application;
using Color = Xamarin.Forms.Color;
using Logger = Welnodex.V16.Core.Interfaces.Utils.Logging.Logger;

namespace Welnodex.V16.Mobile.Views.Controls
{
	public partial class ListOfChannelStates : ContentView, INotifyPropertyChanged
	{
		/// <summary>
		/// The changed callback sends binding updates through the Channels setter, so a bound
		/// collection also starts a read pass; the two other properties use the same pattern.
		/// </summary>
		public static Xamarin.Forms.BindableProperty ChannelsProperty = Xamarin.Forms.BindableProperty.Create<ListOfChannelStates, ObservableCollection<IChannel>>(ctrl => ctrl.Channels, default(ObservableCollection<IChannel>), Xamarin.Forms.BindingMode.TwoWay, null, null, (bindable, oldValue, newValue) =>
		{
			var ctrl = (ListOfChannelStates) bindable;
			ctrl.Channels = newValue;
		});
		public static Xamarin.Forms.BindableProperty ConnectionAddressProperty = Xamarin.Forms.BindableProperty.Create<ListOfChannelStates, string>(ctrl => ctrl.ConnectionAddress, string.Empty, Xamarin.Forms.BindingMode.TwoWay, null, null, (bindable, oldValue, newValue) =>
		{
			var ctrl = (ListOfChannelStates) bindable;
			ctrl.ConnectionAddress = newValue;
		});
		/// <summary>
		/// The default is Guid.Empty, the same value the ConnectionId setter treats as a failed
		/// connection.
		/// </summary>
		public static Xamarin.Forms.BindableProperty ConnectionIdProperty = Xamarin.Forms.BindableProperty.Create<ListOfChannelStates, Guid?>(ctrl => ctrl.ConnectionId, Guid.Empty, Xamarin.Forms.BindingMode.TwoWay, null, null, (bindable, oldValue, newValue) =>
		{
			var ctrl = (ListOfChannelStates) bindable;
			ctrl.ConnectionId = newValue;
		});
		/// <summary>
		/// Maps a channel Id to its box. InitChannelBoxView fills it and UpdateChannelStates looks
		/// boxes up in it; Add throws if two channels share an Id.
		/// </summary>
		private readonly Dictionary<int, ChannelBox> _channelBoxMap = new Dictionary<int, ChannelBox>();
		/// <summary>
		/// Copies of the bindable values, which the async methods read instead of calling GetValue.
		/// </summary>
		private ObservableCollection<IChannel> _channels;
		private string _connectionAddress;
		private Guid? _connectionId;
		private StackLayout _container;
		/// <summary>
		/// Set for the whole write-then-read round trip started by a box; clicks that arrive
		/// meanwhile are logged and dropped.
		/// </summary>
		private bool _inProgress;
		/// <summary>
		/// Each of the three setters can start a read pass, so this flag makes later calls return
		/// while a pass is running.
		/// </summary>
		private bool _readingChannelStates;

		public ListOfChannelStates()
		{
			InitializeComponent();
			StkContainer.BackgroundColor = Color.White;
			// StkContainer is built in code rather than XAML, and its child count later decides
			// whether boxes are created or updated.
			stkContent.Children.Add(StkContainer);
			// An alpha of 0.4 lets the list stay visible behind the busy overlay.
			cvOverlay.BackgroundColor = new Color(255, 255, 255, 0.4);
		}

		private IConnectionManagerNew Connection => ConnectionManagerMobile.Instance.ConnectionManager;

		private StackLayout StkContainer => _container ?? (_container = new StackLayout());

		public ObservableCollection<IChannel> Channels
		{
			get => (ObservableCollection<IChannel>) GetValue(ChannelsProperty);
			set
			{
				SetValue(ChannelsProperty, value);
				_channels = value;
				// Runs on every set, including the one that comes through the binding callback.
				ReadChannelsStatesFromTimer();
			}
		}

		public string ConnectionAddress
		{
			get => (string) GetValue(ConnectionAddressProperty);
			set
			{
				Dev("ConnectionAddress", "SET", null, value);
				SetValue(ConnectionAddressProperty, value);
				_connectionAddress = value;
				// The literal "failed" swaps the content for the failure panel and skips reading.
				if (_connectionAddress != null && _connectionAddress.Equals("failed"))
				{
					HideOverlay();
					stkContent.IsVisible = false;
					stkFailed.IsVisible = true;
				}
				else
				{
					stkFailed.IsVisible = false;
					stkContent.IsVisible = true;

					ReadChannelsStatesFromTimer();
				}
			}
		}

		public Guid? ConnectionId
		{
			// Casting to Guid?, not Guid, means a null stored value is returned as null
			// instead of throwing.
			get => (Guid?) GetValue(ConnectionIdProperty);
			set
			{
				Dev("ConnectionId", "SET", value);
				SetValue(ConnectionIdProperty, value);
				_connectionId = value;
				// Only Guid.Empty counts as failed; a null id shows the content and still starts a
				// read pass.
				if (_connectionId != null && _connectionId.Equals(Guid.Empty))
				{
					HideOverlay();
					stkContent.IsVisible = false;
					stkFailed.IsVisible = true;
				}
				else
				{
					stkFailed.IsVisible = false;
					stkContent.IsVisible = true;
					ReadChannelsStatesFromTimer();
				}
			}
		}

		public int LastClickedChannel { get; private set; }

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Shows the overlay and leaves it up. UpdateChannelStates on a later pass hides it, as do
		/// the failure branches in the setters.
		/// </summary>
		private void InitChannelBoxView(ObservableCollection<IChannel> channels)
		{
			if (channels == null)
			{
				return;
			}

			// Generates and draws all channel boxes
			ShowOverlay();
			foreach (var channel in channels)
			{
				var key = channel.Id;
				var channelBox = new ChannelBox
				{
					Channel = channel
				};
				// This is the only link from a box's state change to the write logic below.
				channelBox.StateChanged += OnChannelStateChanged;
				_channelBoxMap.Add(key, channelBox);
				StkContainer.Children.Add(channelBox);
			}
		}

		private void ShowOverlay()
		{
			cvOverlay.IsVisible = true;
			aiActive.IsRunning = true;
		}

		private void HideOverlay()
		{
			cvOverlay.IsVisible = false;
			aiActive.IsRunning = false;
		}

		/// <summary>
		/// Channels whose Id has no box are skipped. Assigning Channel again pushes the refreshed
		/// state into an existing box. The overlay is hidden at the end, whatever was updated.
		/// </summary>
		private void UpdateChannelStates(ObservableCollection<IChannel> channels)
		{
			lock (this)
			{
				foreach (var channel in channels)
				{
					var key = channel.Id;
					if (_channelBoxMap.ContainsKey(key))
					{
						var updatedChannelBox = _channelBoxMap[key];
						Dev("OnChannelStateChanged", "Updating gui channel", ConnectionId, ConnectionAddress, channel);
						updatedChannelBox.Channel = channel;
					}
				}

				HideOverlay();
			}
		}

		/// <summary>
		/// The flag is set before the first await, so a setter firing during the awaits returns at
		/// once. For example, with three channels there are three reads in sequence, then one
		/// create or update step.
		/// </summary>
		private async void ReadChannelsStatesFromTimer()
		{
			if (_readingChannelStates)
			{
				return;
			}

			_readingChannelStates = true;
			if (_channels != null && _channels.Count > 0)
			{
				foreach (var channel in _channels)
				{
					// The test runs for each channel, so if a setter marks the connection failed
					// during the pass, the remaining reads are skipped.
					if (!_connectionId.Equals(Guid.Empty) && _connectionAddress != "failed")
					{
						// The result is ignored, so boxes are drawn or updated even when some
						// reads fail.
						await ReadChannelStatesFromTimer(_connectionId ?? Guid.Empty, channel, 1000);
					}
				}

				if (StkContainer.Children.Count == 0)
				{
					InitChannelBoxView(_channels);
				}
				else
				{
					UpdateChannelStates(_channels);
				}
			}

			_readingChannelStates = false;
		}

		/// <summary>
		/// Writes the state the box now shows, reads it back with zero delay, and then refreshes
		/// every box.
		/// </summary>
		private async void OnChannelStateChanged(object sender, ChannelStateEventArgs eventArgs)
		{
			ShowOverlay();
			if (_connectionAddress != null && _connectionAddress.Equals("failed"))
			{
				return;
			}

			if (!(sender is ChannelBox channelBox))
			{
				return;
			}

			if (_inProgress)
			{
				var busyChannel = channelBox.Channel;
				Dev("OnChannelStateChanged", $"Cannot change the state of {busyChannel?.DefaultName} to {busyChannel?.State} because it's already in progress", null, null, busyChannel);
				return;
			}
			
			_inProgress = true;

			// Disabling the buttons on every box stops new clicks during the round trip.
			SetEnabledCheckBoxes(false);

			// read save values
			LastClickedChannel = channelBox.Channel.Id;

			// If list is null or doesn't contain channel return
			if (Channels == null || Channels.Count <= LastClickedChannel)
			{
				_inProgress = false;
				SetEnabledCheckBoxes(true);
				HideOverlay();
				return;
			}

			// The clicked Id is used as a position in Channels, which is why the Count check above
			// guards it; for example, Id 2 needs at least three channels.
			var channel = Channels[LastClickedChannel];
			channel.State = channelBox.Channel.State;
			var delay = 0;
			// The write comes before the read so the read returns the state the device actually
			// applied.
			var successfulWrite = await WriteChannelStateToTimer(_connectionId ?? Guid.Empty, channel, delay);
			var successfulRead = await ReadChannelStatesFromTimer(_connectionId ?? Guid.Empty, channel, delay);

			if (!successfulWrite || !successfulRead)
			{
				// Restores the state saved in the event args before the alert is shown.
				channel.State = eventArgs.OldState;
				await Application.Current.MainPage.DisplayAlert(Localisation.Translate("error"), Localisation.Translate("connectionFailed"), Localisation.Translate("ok"));
			}

			// This also hides the overlay shown at the start of the handler.
			UpdateChannelStates(_channels);

			_inProgress = false;

			SetEnabledCheckBoxes(true);
		}

		private void SetEnabledCheckBoxes(bool enabled)
		{
			// Only boxes created by InitChannelBoxView are in the map, so only they are affected.
			foreach (var channelBox in _channelBoxMap)
			{
				channelBox.Value.SetButtonsEnabled(enabled);
			}
		}

		/// <summary>
		/// Returns false when the device is not connected or when any exception is thrown;
		/// exceptions are logged and do not reach the caller.
		/// </summary>
		public async Task<bool> ReadChannelStatesFromTimer(Guid id, IChannel channel, int delay)
		{
			var result = true;
			Dev("OnChannelStateChanged", $"Read channel state: {id}");
			
			try
			{
				if (Connection.IsDeviceConnected(id))
				{
					Dev("ReadChannelStatesFromTimer", "", id, null, channel);
					await DataHelper.UpdateChannelData(Connection, id, channel);
				}
				else
				{
					Fatal("ReadChannelStatesFromTimer", "Unable to read channel state of channel " + channel.DefaultName + ". Extension is not connected!", id, null, channel);
					result = false;
				}
			}
			catch (Exception e)
			{
				Fatal("ReadChannelStatesFromTimer", $"Error: {e}", id, null, channel);
				result = false;
			}

			return result;
		}

		/// <summary>
		/// Same pattern as the read. It sends the channel number, state and delay to the Bluetooth
		/// write and returns false if the device is not connected or the write throws.
		/// </summary>
		public async Task<bool> WriteChannelStateToTimer(Guid id, IChannel channel, int delay)
		{
			var result = true;

			try
			{
				if (Connection.IsDeviceConnected(id))
				{
					Dev("WriteChannelStateToTimer", "", id, null, channel);
					await Connection.BluetoothConnection.WriteChannelState(id, channel.ChannelNr, channel.State, delay);
				}
				else
				{
					Fatal("WriteChannelStateToTimer", "Unable to write channel state of channel " + channel.DefaultName + ". Extension is not connected!", id, null, channel);
					result = false;
				}
			}
			catch (Exception e)
			{
				Fatal("WriteChannelStateToTimer", "Error: " + e.Message, id, null, channel);
				result = false;
			}

			return result;
		}

		private void Dev(string methodName, string msg, Guid? id = null, string bluetoothAddress = null, IChannel channel = null)
		{
			Log(Level.Dev, methodName, msg, id, bluetoothAddress, channel);
		}
		
		private void Fatal(string methodName, string msg, Guid? id = null, string bluetoothAddress = null, IChannel channel = null)
		{
			Log(Level.Fatal, methodName, msg, id, bluetoothAddress, channel);
		}
		
		/// <summary>
		/// Leaves out each part whose value is null. For example, an id with no address and no
		/// channel gives "ListOfChannelStates-&gt;Name: Id: … | msg".
		/// </summary>
		private void Log(Level logLevel, string methodName, string msg, Guid? id = null, string bluetoothAddress = null, IChannel channel = null)
		{
			var logId = id != null ? $"Id: {id} | " : "";
			var logAddress = bluetoothAddress != null ? "Address: " + bluetoothAddress + " | " : "";
			var logChannel = channel != null ? $"Name: {channel.DefaultName} | ChannelNr: {channel.ChannelNr} | ChannelOffset: {channel.Offset} | State: {channel.State} | " : "";
			
			Logger.Write(logLevel, "ListOfChannelStates->" + methodName + ": " + logId + logAddress + logChannel + msg);
		}
	}
}
