/*
 * Drives the screen that creates a group or edits an existing one, letting the user pick its
 * timers from all timers connected to the data service's LAN gateways. The constructor reads the
 * mode, group ID and origin flag from the form parameters. It then loads or creates the group
 * before building the timer lists, because building the lists reads Group.TimerList. Each offered
 * timer is wrapped in a GroupTimer whose IsInCurrentGroup flag holds the selection. Saving copies
 * the flagged timers back into the group and, unless only the timer list is being edited, writes
 * the group through the data service.
 */
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Services;
using Welnodex.V16.Core.Interfaces.Utils.Logging;
using Welnodex.V16.Mobile.Common;
using Welnodex.V16.Mobile.Enums;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Unity;
using Logger = Welnodex.V16.Core.Interfaces.Utils.Logging.Logger;

namespace Welnodex.V16.Mobile.ViewModels
{
    public class EditGroupViewModel : BaseViewModel
    {
        /// <summary>
        /// Only used in edit mode; in add mode the group comes from NewGroup instead.
        /// </summary>
        private readonly Guid _groupId;
        private readonly bool _isAddMode;
        private string _btnSaveText;
        private bool _editTimerList;
        private ObservableCollection<GroupTimer> _possibleTimerList;
        private ObservableCollection<GroupTimer> _timerInGroupList;
        public EditGroupViewModel(IUnityContainer container, IDataService dataService, FormParameters parameters) : base(container, dataService, null)
        {
            // The unboxing casts below throw if the stored values are not exactly a Guid and a
            // bool.
            this._isAddMode = parameters.Parameters[PageParameter.Modus].Equals(PageFunction.Add);
            this._groupId = (Guid)parameters.Parameters[PageParameter.GroupId];
            this.FromGroupView = (bool)parameters.Parameters[PageParameter.Value];

            this.BtnSaveText = this._isAddMode ? Localisation.Translate("createGroup") : Localisation.Translate("apply");
            this.InitGroup();
            this.InitTimerList();
        }

        public bool FromGroupView { get; set; }

        public bool EditTimerList
        {
            get
            {
                return this._editTimerList;
            }
            set
            {
                this._editTimerList = value;
                // Shows the create label only while adding a group and not editing the timer list;
                // every other combination shows the apply label.
                this.BtnSaveText = this._isAddMode && !this._editTimerList ? Localisation.Translate("createGroup") : Localisation.Translate("apply");
                this.OnPropertyChanged(nameof(this.EditTimerList));
            }
        }

        public IGroup Group { get; set; }

        public ObservableCollection<GroupTimer> TimerInGroupList
        {
            get
            {
                return this._timerInGroupList;
            }
            set
            {
                this._timerInGroupList = value;
                this.OnPropertyChanged(nameof(this.TimerInGroupList));
            }
        }

        public ObservableCollection<GroupTimer> PossibleTimerList
        {
            get
            {
                return this._possibleTimerList;
            }
            set
            {
                this._possibleTimerList = value;
                this.OnPropertyChanged(nameof(this.PossibleTimerList));
            }
        }

        public string BtnSaveText
        {
            get
            {
                return this._btnSaveText;
            }
            set
            {
                this._btnSaveText = value;
                this.OnPropertyChanged(nameof(this.BtnSaveText));
            }
        }

        private void InitGroup()
        {
            this.Group = this._isAddMode ? this.DataService.NewGroup(Localisation.Translate("group")) : this.DataService.GetGroupById(this._groupId);
        }

        private void CheckIfTimersInGroup()
        {
            // Each flag is reset first, so a timer no longer listed in Group.TimerList ends up
            // unselected rather than keeping an old value.
            foreach (var groupTimer in this.PossibleTimerList)
            {
                groupTimer.IsInCurrentGroup = false;

                foreach (var id in this.Group.TimerList)
                {
                    if (groupTimer.TimerID.Equals(id))
                    {
                        groupTimer.IsInCurrentGroup = true;
                    }
                }
            }
        }

        public void HandleSaveGroup()
        {
            // Runs whether or not the group is persisted, so the group's timer list always
            // reflects the current selection after a save.
            this.AddTimersToGroup();

            if (!this.EditTimerList)
            {
                if (this._isAddMode)
                {
                    this.DataService.AddGroup(this.Group);
                }
                else
                {
                    // An existing group is replaced by deleting it by ID and then adding the
                    // updated object again.
                    this.DataService.DeleteGroup(this.Group.GroupId);
                    this.DataService.AddGroup(this.Group);
                }
            }
        }

        private void AddTimersToGroup()
        {
            var stringsFromTimers = new ObservableCollection<Guid>();
            // Assigns the field rather than the property, so the change notification is raised
            // once, explicitly, after the list is filled. Example: with timer A flagged and B not,
            // TimerList becomes [A] and TimerInGroupList holds only A.
            this._timerInGroupList = new ObservableCollection<GroupTimer>();

            foreach (var groupTimer in this.PossibleTimerList)
            {
                if (groupTimer.IsInCurrentGroup)
                {
                    stringsFromTimers.Add(groupTimer.TimerID);
                    this._timerInGroupList.Add(groupTimer);
                }
            }
            this.Group.TimerList = stringsFromTimers;
            this.OnPropertyChanged(nameof(this.TimerInGroupList));
        }

        private void InitTimerList()
        {
            try
            {
                this._possibleTimerList = new ObservableCollection<GroupTimer>();
                this._timerInGroupList = new ObservableCollection<GroupTimer>();
                var allTimers = new ObservableCollection<GroupTimer>();

                foreach (var device in this.DataService.LanGateways)
                {
                    if (device.LanGatewayProperties != null)
                    {
                        foreach (var timer in device.LanGatewaySettings.ConnectedTimers)
                        {
                            allTimers.Add(new GroupTimer(timer));
                        }
                    }
                }
                // Timers that IsTimerInGroup flags are offered only when this group's TimerList
                // already holds their ID. Unflagged timers are always offered, but they are not
                // added to TimerInGroupList here.
                foreach (var timer in allTimers)
                {
                    if (this.DataService.IsTimerInGroup(timer.TimerID))
                    {
                        if (this.Group.TimerList.Any(x => x.Equals(timer.TimerID)))
                        {
                            this._timerInGroupList.Add(timer);
                            this._possibleTimerList.Add(timer);
                        }
                    }
                    else
                    {
                        this._possibleTimerList.Add(timer);
                    }
                }

                // Sets the selection flags from Group.TimerList, which is why InitGroup must run
                // before this method.
                this.CheckIfTimersInGroup();
                this.OnPropertyChanged(nameof(this.PossibleTimerList));
                this.OnPropertyChanged(nameof(this.TimerInGroupList));
            }
            catch (Exception ex)
            {
                // On failure the error is logged and the lists keep whatever was added before the
                // exception, with no change notification raised.
                Logger.Write(Level.Error, $@"{nameof(EditGroupViewModel)}->{nameof(this.InitTimerList)}: {ex}");
            }
        }
    }
}
