/*
 * Backs the add-gateway screen. A first step chooses between adding a gateway by network address
 * or adding a cloud thing by GUID, and the network path can also scan the LAN. The choice flags
 * are plain auto-properties, so the Handle methods raise their change notifications explicitly. A
 * scan holds a multicast lock from its start until the LAN connection reports that the scan has
 * stopped, and HandleAdd chooses its path from AddNetwork alone.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Welnodex.V16.Core.Base;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Services;
using Welnodex.V16.Core.Interfaces.Utils.Connection;
using Welnodex.V16.Core.Interfaces.Utils.Definitions;
using Welnodex.V16.Core.Interfaces.Utils.Logging;
using Welnodex.V16.Mobile.Common;
using Welnodex.V16.Mobile.Interfaces;
using Unity;
using Xamarin.Forms;
using Logger = Welnodex.V16.Core.Interfaces.Utils.Logging.Logger;

namespace Welnodex.V16.Mobile.ViewModels
{
    public class LanGatewayAddSelectionViewModel : BaseViewModel
    {
        private string _address;
        private readonly ConnectionManagerMobile _connectionManager;
        private IMulticastLockHandler _multicastLock;

        public LanGatewayAddSelectionViewModel(IUnityContainer container, IDataService dataService,
            FormParameters parameters) : base(container, dataService, parameters)
        {
            IsFirstStep = true;
            Address = "";
            Port = "80";
            Guid = "";
            _connectionManager = ConnectionManagerMobile.Instance;
        }

        /// <summary>
        /// The setter raises a change only for IsAddressValid; a change of Address itself is raised
        /// by HandleScanNetwork.
        /// </summary>
        public string Address
        {
            get => _address;
            set
            {
                _address = value;
                OnPropertyChanged(nameof(IsAddressValid));
            }
        }

        public string Port { get; set; }
        public string Guid { get; set; }
        public bool IsFirstStep { get; set; }
        /// <summary>
        /// The scan option appears only after the network path has been chosen.
        /// </summary>
        public bool ShowScan => !IsFirstStep && AddNetwork;
        public bool AddNetwork { get; set; }
        public bool AddAws { get; set; }
        public bool AddScan { get; set; }
        /// <summary>
        /// A new Regex is built on each read from the shared patterns; an empty or null value fails
        /// before matching.
        /// </summary>
        public bool IsAddressValid => !string.IsNullOrEmpty(Address) && new Regex(Const.REGEX_IPV4_OR_HOSTNAME).IsMatch(Address);
        public bool IsGuidValid => !string.IsNullOrEmpty(Guid) && new Regex(Const.REGEX_GUID).IsMatch(Guid);

        /// <summary>
        /// The flags are auto-properties without notification, so every dependent name, including
        /// ShowScan, is raised here.
        /// </summary>
        public void HandleAddToAws()
        {
            AddAws = true;
            AddNetwork = false;
            AddScan = false;
            IsFirstStep = false;
            OnPropertyChanged(nameof(AddAws));
            OnPropertyChanged(nameof(AddNetwork));
            OnPropertyChanged(nameof(AddScan));
            OnPropertyChanged(nameof(IsFirstStep));
            OnPropertyChanged(nameof(ShowScan));
        }

        /// <summary>
        /// AddAws is left as it was, but HandleAdd checks only AddNetwork, so the network path is
        /// used.
        /// </summary>
        public void HandleAddToNetwork()
        {
            AddNetwork = true;
            AddScan = false;
            IsFirstStep = false;
            OnPropertyChanged(nameof(AddNetwork));
            OnPropertyChanged(nameof(AddScan));
            OnPropertyChanged(nameof(IsFirstStep));
            OnPropertyChanged(nameof(ShowScan));
        }

        /// <summary>
        /// async void: if LAN permission is denied the method returns without a message, and errors
        /// are only logged. The stop handler is attached before the lock is taken and the scan
        /// starts, so the release cannot be missed.
        /// </summary>
        public async void HandleScanNetwork()
        {
            try
            {
                if (!await DependencyService.Get<IPermissionHandler>().GetPermissionForLAN()) return;

                _connectionManager.ConnectionManager.LanConnection.NetworkScanStopped += OnNetworkScanStopped;

                _multicastLock = DependencyService.Get<IMulticastLockHandler>();
                _multicastLock.Lock();

                Logger.Write(Level.DEBUG, "LanGatewayAddSelectionViewModel->HandleScanNetwork: Scan network");
                _connectionManager.ConnectionManager.LanConnection.StartLanScan();
                OnPropertyChanged(nameof(Address));
                OnPropertyChanged(nameof(Port));
            }
            catch (Exception e)
            {
                Logger.WriteWithDetails(Level.ERROR, e.Message);
            }
        }

        /// <summary>
        /// Runs once per scan: it releases the lock taken in HandleScanNetwork and detaches itself,
        /// so the next scan attaches afresh.
        /// </summary>
        private void OnNetworkScanStopped(object sender, EventArgs e)
        {
            try
            {
                if (_multicastLock != null)
                    _multicastLock.Release();
                _connectionManager.ConnectionManager.LanConnection.NetworkScanStopped -= OnNetworkScanStopped;
            }
            catch (Exception exception)
            {
                Logger.WriteWithDetails(Level.ERROR, exception.Message);
            }
        }

        /// <summary>
        /// Returns true whenever no exception occurs, even if the cloud add reports failure. The
        /// network lookup is started without using its result. An invalid GUID makes Guid.Parse
        /// throw, which returns false. Settings are fetched only after a successful add.
        /// </summary>
        public async Task<bool> HandleAdd()
        {
            try
            {
                if (AddNetwork)
                {
                    _connectionManager.ConnectionManager.LanConnection.TryFindDeviceByIpAddress(Address, Port);
                }
                else
                {
                    var result = await _connectionManager.ConnectionManager.AwsConnection.TryAddThingByGuid(System.Guid.Parse(Guid));
                    if (result.Successful)
                        await _connectionManager.ConnectionManager.AwsConnection.ReceiveSettings(System.Guid.Parse(Guid));
                }
                return true;
            }
            catch (Exception exception)
            {
                Logger.Write(Level.ERROR, "LanGatewayAddSelectionViewModel->HandleAdd: " + exception.Message);
                return false;
            }
        }
    }
}
