using System;
using System.Windows.Input;
using Welnodex.V16.Core.Base;
using Welnodex.V16.Core.Base.Helper;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Devices;
using Welnodex.V16.Core.Interfaces.Enums;
using Welnodex.V16.Core.Interfaces.Services;
using Welnodex.V16.Mobile.Common;
using Welnodex.V16.Mobile.Definitions;
using Welnodex.V16.Mobile.Enums;
using Unity;
using Xamarin.Forms;
using TimerType = Welnodex.V16.Core.Interfaces.Enums.TimerType;


namespace Welnodex.V16.Mobile.ViewModels
{
    /// <summary>
    /// View model for creating or editing a switching program on the selected timer. An empty
    /// program id means a new program; any other id loads the existing one for editing.
    /// </summary>
    public class SwitchingProgramViewModel : BaseViewModel
    {
        #region Block: Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SwitchingProgramViewModel"/> class.
        /// </summary>
        public SwitchingProgramViewModel(
            IUnityContainer container,
            IDataService dataService,
            FormParameters parameters)
            : base(container, dataService, parameters)
        {
            // The parameter must be present and hold a Guid, or the cast and lookup throw before
            // anything else is set up.
            var switchingProgramId = (Guid) parameters.Parameters[PageParameter.SwitchingProgramId];
            _existSwitchingProgram = !switchingProgramId.Equals(Guid.Empty);
            EditModus = _existSwitchingProgram;

            // The default name is computed even in edit mode, where it is discarded. It is derived
            // from the timer's existing programs.
            var programShortText = Common.Localisation.Translate("program_short");
            var defaultName = DataHelper.DefaultProgramName(
                programShortText,
                DataService.SelectedTimer.TimerProgram.SwitchingPrograms);

            // In add mode the program is a fresh object that is not stored until the save command
            // runs.
            SwitchingProgram = !_existSwitchingProgram
                ? new SwitchingProgram {Name = defaultName}
                : DataService.GetSwitchingProgramById(switchingProgramId);

            Timer = DataService.SelectedTimer;
        }
        #endregion

        #region Block: Public properties

        /// <summary>
        /// Gets the timer.
        /// </summary>
        /// <value>
        /// The timer.
        /// </value>
        public ITimer Timer { get; protected set; }

        /// <summary>
        /// Gets or sets the start date.
        /// </summary>
        /// <value>
        /// The start date.
        /// </value>
        public DateTime StartDate { get; set; }

        /// <summary>
        /// Gets or sets the end date.
        /// </summary>
        /// <value>
        /// The end date.
        /// </value>
        public DateTime EndDate { get; set; }

        /// <summary>
        /// Question, if newly created SwitchingProgram can be checked for validity (valid date)
        /// </summary>
        public bool IsNewSwitchingProgramWithDateAllowed => DataService.IsNewSwitchingProgramWithDateAllowed;

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string SwitchingProgramName
        {
            get => SwitchingProgram.Name;
            set
            {
                // Invalid characters are stripped before the length check, so a pasted value is
                // measured after cleaning.
                value = WelnodexCharacterHelper.RemoveInvalidWelnodexChars(value);
                // Names are limited to 15 characters. A longer value leaves the previous name
                // unchanged rather than being accepted.
                if (SwitchingProgramName != value && value.Length < 16)
                {
                    SwitchingProgram.Name = value;
                }
                // This also cuts down a stored name that is already over 15 characters, for
                // example an existing program loaded with a 20-character name.
                if (SwitchingProgramName.Length > 15)
                {
                    SwitchingProgram.Name = SwitchingProgram.Name.Substring(0, 15);
                }
                // The change is raised even when nothing changed, so the view re-reads the cleaned
                // or truncated name and drops rejected input.
                OnPropertyChanged("SwitchingProgramName");
            }
        }        

        private ISwitchingProgram _switchingProgram;

        /// <summary>
        /// Gets the switching program.
        /// </summary>
        /// <value>
        /// The switching program.
        /// </value>
        public ISwitchingProgram SwitchingProgram
        {
            get => _switchingProgram;
            private set => _switchingProgram = value;
        }

        /// <summary>
        /// Gets or sets the selected priority.
        /// </summary>
        /// <value>
        /// The selected priority.
        /// </value>
        public int SelectedPriority
        {
            // The picker index is zero-based, while the priority enum may start above zero. The
            // index is the offset from the first enum value.
            get => GetIndexByPriorityId(SwitchingProgram.PriorityCode);
            set
            {
                SwitchingProgram.PriorityCode = GetPriorityIdByIndex(value);
                OnPropertyChanged("SelectedPriority");
            }
        }

        /// <summary>
        /// Gets a value indicating whether the priority should be shown for
        /// the selected timer type.
        /// </summary>
        public bool ShowPriority =>
            DataService.SelectedTimer.TimerProperties.TimerType != TimerType.V16
            && EditModus;

        /// <summary>
        /// Gets or sets a value indicating whether [edit modus].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [edit modus]; otherwise, <c>false</c>.
        /// </value>
        public bool EditModus
        {
            get => _editModus;
            set
            {
                _editModus = value;
                OnPropertyChanged("EditModus");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [add modus].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [add modus]; otherwise, <c>false</c>.
        /// </value>
        public bool AddModus
        {
            // AddModus and EditModus share one field and are always opposites. Each setter raises
            // a change only for its own name.
            get => !_editModus;
            set
            {
                _editModus = !value;
                OnPropertyChanged("AddModus");
            }
        }

        /// <summary>
        /// Gets or sets the save switching program command.
        /// </summary>
        /// <value>
        /// The save switching program command.
        /// </value>
        public ICommand SaveSwitchingProgramCommand
        {
            // The command is created lazily on first access. The parameter is typed as NextStep,
            // though the handler does not read it.
            get => _saveSwitchingProgram ?? (_saveSwitchingProgram = new Command<NextStep>(HandleSaveSwitchingProgramCommand));
            set => _saveSwitchingProgram = value;
        }

        /// <summary>
        /// Gets a column definition with a width of 100.
        /// </summary>
        public object ButtonUnusedWidth => new ColumnDefinition { Width = new GridLength(100) };

        /// <summary>
        /// Gets the width of the button (column width).
        /// </summary>
        public object ButtonWidth => 700;

        #endregion

        #region Block: Private fields

        private bool _editModus;
        private bool _existSwitchingProgram;
        private ICommand _saveSwitchingProgram;

        #endregion

        #region Block: Properties

        /// <summary>
        /// Gets the first priority ID (index 0 of PriorityId enum).
        /// </summary>
        private static PriorityId FirstPriorityId =>
            (PriorityId)Enum.GetValues(typeof(PriorityId))
                .GetValue(0);

        #endregion

        #region Block: Command handler

        /// <summary>
        /// Handles the save switching program command.
        /// </summary>
        private void HandleSaveSwitchingProgramCommand(NextStep step)
        {
            // The boolean passed tells the data service whether this is a new program. The result
            // records whether the program now exists.
            if (AddModus)
            {
                _existSwitchingProgram = DataService.SaveSwitchingProgram(SwitchingProgram, true);
            }
            else
            {
                _existSwitchingProgram = DataService.SaveSwitchingProgram(SwitchingProgram, false);
            }
        }

        #endregion

        #region Block: Private methods

        /// <summary>
        /// Checks the priority.
        /// </summary>
        /// <param name="switchingProgram">The switching program.</param>
        private void CheckPriority(ISwitchingProgram switchingProgram)
        {
            // Priorities below the first enum value are raised to it through SelectedPriority,
            // which also raises the change.
            if (switchingProgram.Priority >= (int)FirstPriorityId)
                return;

            SelectedPriority = GetIndexByPriorityId(FirstPriorityId);
        }

        /// <summary>
        /// Resets the selected priority to be the same priority as the
        /// one of the switching program.
        /// </summary>
        public void ResetSelectedPriority()
        {
            SelectedPriority = GetIndexByPriorityId(SwitchingProgram.PriorityCode);
        }

        /// <summary>
        /// Returns the PriorityId by the index, because the enum is maybe not
        /// starting at 1 anymore. 
        /// E.g. a PriorityId of 0 is not valid anymore, 
        /// but should remain valid to ensure compatibility with the WelnodexIQ backend.
        /// Because in the Mobile app the list is starting at 0, all GetPriorityIdByIndex() 
        /// must be adapted. 
        /// </summary>
        /// <param name="index">De index.</param>
        private PriorityId GetPriorityIdByIndex(int index)
        {
            // With the first enum value at 1, index 0 maps to priority 1 and index 2 maps to
            // priority 3.
            return (PriorityId)(index + FirstPriorityId);
        }

        private int GetIndexByPriorityId(PriorityId priorityId)
        {
            // This is the inverse of GetPriorityIdByIndex. A priority below the first enum value
            // gives a negative index.
            return ((int)priorityId - (int)FirstPriorityId);
        }

        #endregion
    }
}
