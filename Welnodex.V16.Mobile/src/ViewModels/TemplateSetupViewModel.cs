using System;
using System.Linq;
using System.Windows.Input;
using Welnodex.V16.Core.Base;
using Welnodex.V16.Core.Base.Helper;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Devices;
using Welnodex.V16.Core.Interfaces.Enums;
using Welnodex.V16.Core.Interfaces.Services;
using Welnodex.V16.Core.Interfaces.Utils.Logging;
using Welnodex.V16.Mobile.Common;
using Unity;
using Xamarin.Forms;
using Logger = Welnodex.V16.Core.Interfaces.Utils.Logging.Logger;

namespace Welnodex.V16.Mobile.ViewModels
{
    /// <summary>
    /// TemplateSetup ViewModel
    /// </summary>
    public class TemplateSetupViewModel : BaseViewModel
    {
        #region Block: Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TemplateSetupViewModel"/> class.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <param name="dataService">The data service.</param>
        public TemplateSetupViewModel(
            IUnityContainer container,
            IDataService dataService,
            FormParameters parameters)
            : base(container, dataService, null)
        {
            // Parameters are read from the argument because null is passed to the base
            // constructor. The TimerId entry must be present.
            var timerId = (Guid)parameters.Parameters[Enums.PageParameter.TimerId];
            DataService.SetSelectedTimer(timerId);

            // InitTimer replaces the selected timer with its clone, so the state and name captured
            // below belong to the clone.
            InitTimer();

            IsTimerTypeS25 = Timer.TimerProperties.TimerType == TimerType.S25;
            // The unique name is kept so that clearing the name field falls back to it.
            _oldTimerName = TimerName;
        }
        #endregion

        #region Block: Public properties

        /// <summary>
        /// Gets the timer.
        /// </summary>
        /// <value>
        /// The timer.
        /// </value>
        public ITimer Timer { get; private set; }

        /// <summary>
        /// Gets or sets the timer settings.
        /// </summary>
        /// <value>
        /// The timer settings.
        /// </value>
        public ITimerSettings TimerSettings { get; set; }

        /// <summary>
        /// Gets or sets the name of the timer.
        /// </summary>
        /// <value>
        /// The name of the timer.
        /// </value>
        public string TimerName
        {
            get => Timer.Name;
            set
            {
                if (TimerName != value)
                {
                    // An empty entry restores the initial name instead of leaving the template
                    // unnamed. A null value throws on Length.
                    Timer.Name = value.Length > 0 ? value : _oldTimerName;
                }
            }
        }

        /// <summary>
        /// Gets the update channel extensions command.
        /// </summary>
        /// <value>
        /// The update channel extensions command.
        /// </value>
        public ICommand UpdateChannelExtensionsCommand =>
            _updateChannelExtensionsCommand ?? (_updateChannelExtensionsCommand = new Command<string>(UpdateChannelInfo));

        public bool IsTimerTypeS25;
        public bool TemplateCreated;
        #endregion

        #region Block: Private fields

        private readonly string _oldTimerName;
        private ICommand _updateChannelExtensionsCommand;

        #endregion

        #region Block: Command actions

        /// <summary>
        /// Updates the channel info.
        /// </summary>
        /// <param name="channelCountStr">The channel count string.</param>
        private void UpdateChannelInfo(string channelCountStr)
        {
            // int.Parse throws on a non-numeric command parameter.
            var channelCount = int.Parse(channelCountStr);
            DataHelper.UpdateChannelExtensions(Timer, channelCount);
        }

        #endregion Command actions

        #region Block: Private methods

        /// <summary>
        /// Initializes the timer.
        /// </summary>
        private void InitTimer()
        {
            // Setup edits a copy, so the source device is left untouched. The log lines record
            // both ids to trace the clone.
            Timer = DataService.SelectedTimer.Clone();
            Logger.Write(Level.Debug, $"{nameof(TemplateSetupViewModel)}->{nameof(InitTimer)}: Cloning timer with id {DataService.SelectedTimer.TimerID}");
            Logger.Write(Level.Debug, $"{nameof(TemplateSetupViewModel)}->{nameof(InitTimer)}: Resulting timer has id {Timer.TimerID}");
            TimerSettings = Timer.TimerSettings;
            DataHelper.ApplyAppSettingsToTimerSettings(TimerSettings, ApplicationContext.Instance.Settings);
            // The name is made unique before the timer is added, so it never collides with an
            // existing template.
            Timer.Name = GetUniqueTemplateName(DataService.Templates, Timer.Name);

            // The clone is stored and selected immediately. CleanUp must remove it if setup is
            // abandoned.
            DataService.AddTimer(Timer);
            DataService.SetSelectedTimer(Timer.TimerID);

            OnPropertyChanged("Timer");
        }

        /// <summary>
        /// Remove the new created timer, if the user didnt finish/save the template wizzard.
        /// </summary>
        public void CleanUp()
        {
            if (Timer == null)
            {
                Logger.Write(Level.Debug, $"{nameof(TemplateSetupViewModel)}->{nameof(CleanUp)}: timer is null");
                return;
            }

            var timerId = Timer.TimerID;
            Logger.Write(Level.Debug, $"{nameof(TemplateSetupViewModel)}->{nameof(CleanUp)}: removing timer {timerId}");
            // The selection is cleared because the selected timer no longer exists.
            DataService.DeleteTimer(timerId);
            DataService.SetSelectedTimer(Guid.Empty);
        }

        /// <summary>
        /// Gets or creates a template name that doesn't exit yet.
        /// </summary>
        /// <param name="templates">The templates.</param>
        /// <param name="name">The name.</param>
        /// <returns>A template name not used by any of the templates.</returns>
        private string GetUniqueTemplateName(System.Collections.ObjectModel.ObservableCollection<ITimer> templates, 
            string name)
        {
            var resultName = name;
            var i = 0;
            // The comparison is ordinal and case-sensitive. For "Clock" with "Clock" and "Clock
            // (1)" taken, the result is "Clock (2)".
            while (templates.Any(x => x.Name.Equals(resultName)))
            {
                resultName = $"{name} ({i += 1})";
            }
            return resultName;
        }

        #endregion Private methods
    }
}
