/*
 * Builds the list of timers that can take the currently selected timer's settings as a template,
 * lets the view pick one, and then applies and saves the merge. The constructor fills the list
 * once from DataService. It keeps device timers whose OEM timer type matches the selected timer.
 * When the selected timer is a LAN controller, it also adds the timers connected to any LAN
 * gateway. IsGroups and IsTimer choose which section the view shows, and ApplyTemplate needs
 * SelectedTemplateTimer to be set first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Devices;
using Welnodex.V16.Core.Interfaces.Enums;
using Welnodex.V16.Core.Interfaces.Services;
using Welnodex.V16.Core.Interfaces.Utils.Logging;
using Welnodex.V16.Mobile.Common;
using Welnodex.V16.Mobile.Enums;
using Unity;
using Logger = Welnodex.V16.Core.Interfaces.Utils.Logging.Logger;
using TimerType = Welnodex.V16.Core.Interfaces.Enums.TimerType;

namespace Welnodex.V16.Mobile.ViewModels
{
    public class ApplyTemplateViewModel : BaseViewModel
    {
        private bool _isGroups;
        private bool _isTimer;
        private ITimer _selectedTimer;
        private List<ITimer> _timerList;

        public ApplyTemplateViewModel(IUnityContainer container, IDataService dataService, FormParameters parameters) : base(container, dataService,
            parameters)
        {
            // Parameters must hold a Guid under TimerId and a bool under ShowGroups, because a
            // value of another type makes the cast throw.
            var id = (Guid) parameters.Parameters[PageParameter.TimerId];
            InitFormToMergeWithTemplate(id);
            var groupsPossible = (bool) parameters.Parameters[PageParameter.ShowGroups];
            // Exactly one of the two flags starts true: true here shows groups and hides the timer
            // choice, and false does the reverse.
            IsGroups = groupsPossible;
            IsTimer = !groupsPossible;
        }

        public List<ITimer> TemplateTimers
        {
            get => _timerList;
            set
            {
                if (value != _timerList)
                {
                    _timerList = value;
                    OnPropertyChanged(nameof(TemplateTimers));
                }
            }
        }

        public ITimer SelectedTemplateTimer
        {
            get => _selectedTimer;
            set
            {
                if (value != _selectedTimer)
                {
                    _selectedTimer = value;
                }
            }
        }

        public IGroup SelectedGroup { get; set; }

        public bool IsGroups
        {
            get => _isGroups;
            set
            {
                // Both setters raise both names so that a view bound to either one refreshes, but
                // neither setter changes the other flag.
                _isGroups = value;
                OnPropertyChanged(nameof(IsGroups));
                OnPropertyChanged(nameof(IsTimer));
            }
        }

        public bool IsTimer
        {
            get => _isTimer;
            set
            {
                _isTimer = value;
                OnPropertyChanged(nameof(IsGroups));
                OnPropertyChanged(nameof(IsTimer));
            }
        }

        /// <summary>
        /// Set to true only when the selected timer is a LAN controller, and it raises no change
        /// notification.
        /// </summary>
        public bool ShowGroups { get; set; }

        public ObservableCollection<IGroup> Groups => DataService.Groups;

        private void InitFormToMergeWithTemplate(Guid timerId)
        {
            try
            {
                var activeTimer = DataService.SelectedTimer;
                var timerList = new List<ITimer>();
                var deviceTimerList = DataService.Devices;
                // For example, if the selected timer has OEM type A and the devices are of type A,
                // of type B and one without properties, only the type A device is kept and the
                // other two are logged as warnings.
                foreach (var timer in deviceTimerList)
                    if (timer.TimerProperties == null)
                    {
                        Logger.Write(Level.Warning, $"ApplyTemplateViewModel->InitFormToMergeWithTemplate: Incompatible timer found [{timer.Name}] without TimerProperties, BLE [{timer.BluetoothAddress}]");
                    }
                    else if (timer.TimerProperties.OemTimerType == activeTimer.TimerProperties.OemTimerType)
                    {
                        Logger.Write(Level.Info, $"{nameof(ApplyTemplateViewModel)}->{nameof(InitFormToMergeWithTemplate)}: Compatible timer found [{timer.Name}], Type[{timer.TimerProperties.OemTimerType}], BLE [{timer.BluetoothAddress}]");
                        timerList.Add(timer);
                    }
                    else
                    {
                        Logger.Write(Level.Warning, $"{nameof(ApplyTemplateViewModel)}->{nameof(InitFormToMergeWithTemplate)}: Incompatible timer found [{timer.Name}], Type[{timer.TimerProperties.OemTimerType}], BLE [{timer.BluetoothAddress}]");
                    }
                    
                

                // The null-conditional makes a missing TimerProperties count as not being a LAN
                // controller.
                if (
                    activeTimer.TimerProperties?.TimerType == TimerType.LanController
                )
                {
                    
                    // Distinct drops a timer that appears under more than one gateway, using the
                    // timers' own equality.
                    timerList.AddRange((from timer in DataService.LanGateways.SelectMany(x => x.LanGatewaySettings.ConnectedTimers).Distinct()
                        select timer));
                    ShowGroups = true;
                }

                // This assigns the field rather than the property, so no change is raised, and
                // during construction nothing has subscribed yet.
                _timerList = timerList;
            }
            catch (Exception ex)
            {
                // Any failure, such as a null selected timer, leaves an empty list and logs only
                // the message, so the view shows no candidates.
                _timerList = new List<ITimer>();
                Logger.Write(Level.Warning, ex.Message);
            }
        }

        public void ApplyTemplate()
        {
            var activeTimer = DataService.SelectedTimer;
            // The chosen timer receives the selected timer through ApplyTimerTemplate and is saved
            // afterwards, so the save holds the merged settings.
            _selectedTimer.ApplyTimerTemplate(activeTimer);
            DataService.SaveTimer(_selectedTimer);
        }

        public void DeleteGroup(IGroup group)
        {
            DataService.DeleteGroup(group.GroupId);
            // Groups reads DataService.Groups on every access, so raising its name makes bindings
            // fetch the collection again after the delete.
            OnPropertyChanged(nameof(Groups));
        }
    }
}
