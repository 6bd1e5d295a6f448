/*
 * Builds a page that shows every switching program as a collapsible section, each holding a
 * date-range section and a time-command section with a list view. Each time the page appears, a
 * 500 ms delay is followed by UpdateContent, which refreshes the storage title and runs
 * RefreshContent. RefreshContent rebuilds the per-program table definitions, clears and rebuilds
 * all views and lookup dictionaries, then recomputes header icon visibility and restores the
 * selection from the model's last-changed info. ActiveSwitchingProgram together with the two
 * selection lists forms shared selection state that is limited to one program at a time. Edit and
 * delete icons appear only for that program, and edit needs exactly one selected item. Tap and
 * toolbar handlers check the model's memory and hand off to other pages through EventOpenNewPage.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Mobile.Common;
using Welnodex.V16.Mobile.Definitions;
using Welnodex.V16.Mobile.Enums;
using Welnodex.V16.Mobile.Extensions;
using Welnodex.V16.Mobile.GridModels;
using Welnodex.V16.Mobile.Helper;
using Welnodex.V16.Mobile.Interfaces;
using Welnodex.V16.Mobile.ViewModels;
using Welnodex.V16.Core.Base;
using Welnodex.V16.Core.Interfaces.Utils.Logging;
using Logger = Welnodex.V16.Core.Interfaces.Utils.Logging.Logger;

namespace Welnodex.V16.Mobile.Views
{
    public partial class SwitchingProgramListView : BaseContentPage
    {
        /// <summary>
        /// Length limit passed to Localisation.Translate for sub-headers. OnSizeAllocated sets it
        /// to 7 on iOS when the width is below 500, and to -1 otherwise. It is read only while
        /// headers are built, so a new value shows after the next rebuild.
        /// </summary>
        private int _maxHeadlineLength = -1;

        /// <summary>
        /// Assigned by every CreateTimeCommandsDropDownStack call, so after a rebuild it holds the
        /// last program's list. Tap handlers then overwrite it with the list the user acted on.
        /// </summary>
        private ListView _currentTimeCommandListView;
        /// <summary>
        /// Keyed by the program object itself, and recreated on every refresh.
        /// CreateTimeCommandsDropDownStack looks entries up with the same instances from
        /// SwitchingPrograms, so this must be rebuilt before LoadDataToForm.
        /// </summary>
        private Dictionary<ISwitchingProgram, TimeCommandTable> _tableDefinitions;

        private const int TABLE_TIME_COMMAND_SPACING = 0;
        private const int TABLE_TIME_COMMAND_PADDING = 0;
        private const int SUB_DROP_DOWN_PADDING = 15;
        /// <summary>
        /// Program whose selection counts; Guid.Empty means none. LoadDataToForm expands this
        /// program's section, and every icon-visibility check compares against it.
        /// </summary>
        private Guid ActiveSwitchingProgram { get; set; }

        /// <summary>
        /// Per program, the sub-dropdowns in SaveStackLayout call order: [0] date ranges, [1] time
        /// commands. UpdateBarHeadlines and GetTimeCommandDropdownStackById depend on that order.
        /// ClearContent recreates it.
        /// </summary>
        private Dictionary<Guid, List<DropdownStack>> _referenceSwitchingProgramToLayout;
        /// <summary>
        /// Unlike the other maps, ClearContent does not reset this one. On each rebuild,
        /// UpdateSwitchingProgramStackMap replaces the entry for every program that is built again.
        /// </summary>
        private readonly Dictionary<Guid, DropdownStack> _referenceSwitchingProgram = new Dictionary<Guid, DropdownStack>();
        /// <summary>
        /// Maps each shown date range to its row so selection highlighting can repaint rows.
        /// Lookups use DateRange equality.
        /// </summary>
        private Dictionary<DateRange, StackLayout> _referenceDateRangeToLayout;
        /// <summary>
        /// Maps a time command id to the wrapper shown in the list, so a selection can be restored
        /// by id after a rebuild recreates every wrapper.
        /// </summary>
        private Dictionary<Guid, OTimeCommand> _referenceTimeCommandToLayout;

        /// <summary>
        /// Ids of selected time commands; the reset methods replace the list with a new instance
        /// instead of clearing it.
        /// </summary>
        private List<Guid> _selectedTimeCommands;
        /// <summary>
        /// Selected date ranges, toggled by taps; all entries belong to ActiveSwitchingProgram.
        /// </summary>
        private List<DateRange> _selectedDateRanges;

        /// <summary>
        /// Cache of x-position constraints keyed by the rounded width fraction, kept for the page's
        /// lifetime.
        /// </summary>
        private readonly Dictionary<double, Constraint> _constraints = new Dictionary<double, Constraint>();
        /// <summary>
        /// When true, the next LoadDataToForm makes the last program in the collection active and
        /// clears the flag. It is set when the page starts with no programs and when the user adds
        /// one, so the new program opens expanded.
        /// </summary>
        private bool _showNewestSwitchingProgram;

        public ItemType ItemTypeEdit => ItemType.TableEdit;
        public ItemType ItemTypeAdd => ItemType.TableAdd;
        public ItemType ItemTypeDelete => ItemType.Delete;

        /// <summary>
        /// ResetSelectedElements must run before anything reads the selection lists, because the
        /// Can/Are checks read their Count and would fail on null lists.
        /// </summary>
        public SwitchingProgramListView(SwitchingProgramListViewModel model)
        {
            InitializeComponent();
            BindingContext = model;
            Model = model;
            ResetSelectedElements(Guid.Empty);
            // With 0 programs this is true, so the first program created here is expanded when the
            // page reappears.
            _showNewestSwitchingProgram = Model.SwitchingPrograms.Count < 1;
            InitToolbar();
        }

        /// <summary>
        /// Header icons for one program: delete, then edit, each bound to the program id through
        /// its own recognizer.
        /// </summary>
        private List<View> GetSwitchingProgramBarIcons(Guid switchingProgramId)
        {
            var barIcons = new List<View>();
            View icon = ImageHelper.GetImageWithClickEvent(ItemType.TableDelete, GetDeleteSwitchingProgramClickEvent(switchingProgramId));
            barIcons.Add(icon);

            icon = ImageHelper.GetImageWithClickEvent(ItemType.Edit, GetEditSwitchingProgramClickEvent(switchingProgramId));
            barIcons.Add(icon);

            return barIcons;
        }

        /// <summary>
        /// Date-range header icons in add, delete, edit order. UpdateDateRangeBarIcons later
        /// toggles the delete and edit icons.
        /// </summary>
        private List<View> GetDateRangesBarIcons(Guid switchingProgramId)
        {
            var barIcons = new List<View>();
            var icon = ImageHelper.GetImageWithClickEvent(ItemTypeAdd, GetAddDateRangeClickEvent(switchingProgramId));
            icon.BackgroundColor = Color.Transparent;
            barIcons.Add(icon);

            icon = ImageHelper.GetImageWithClickEvent(ItemTypeDelete, GetDeleteDateRangeClickEvent(switchingProgramId));
            icon.BackgroundColor = Color.Transparent;
            barIcons.Add(icon);

            icon = ImageHelper.GetImageWithClickEvent(ItemTypeEdit, GetEditDateRangeClickEvent(switchingProgramId));
            icon.BackgroundColor = Color.Transparent;
            barIcons.Add(icon);

            return barIcons;
        }

        /// <summary>
        /// The delete and edit handlers capture the list view because they act on its SelectedItem,
        /// not on _selectedTimeCommands.
        /// </summary>
        private List<View> GetTimeCommandBarIcons(Guid switchingProgramId, ListView contentView)
        {
            var barIcons = new List<View>();

            View icon = ImageHelper.GetImageWithClickEvent(ItemTypeAdd, GetAddTimeCommandClickEvent(contentView, switchingProgramId));
            icon.BackgroundColor = Color.Transparent;
            barIcons.Add(icon);

            icon = ImageHelper.GetImageWithClickEvent(ItemTypeDelete, GetDeleteTimeCommandClickEvent(contentView));
            icon.BackgroundColor = Color.Transparent;
            barIcons.Add(icon);

            icon = ImageHelper.GetImageWithClickEvent(ItemTypeEdit, GetEditTimeCommandClickEvent(contentView, switchingProgramId));
            icon.BackgroundColor = Color.Transparent;
            barIcons.Add(icon);

            return barIcons;
        }

        /// <summary>
        /// Each Get…ClickEvent method builds a fresh TapGestureRecognizer whose lambda captures the
        /// id, so every icon carries its own target.
        /// </summary>
        private TapGestureRecognizer GetEditSwitchingProgramClickEvent(Guid switchingProgramId)
        {
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (sender, e) => OpenNextPage(PageType.SwitchingProgram, PageFunction.Edit, switchingProgramId);

            return tapGestureRecognizer;
        }

        private TapGestureRecognizer GetDeleteSwitchingProgramClickEvent(Guid switchingProgramId)
        {
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (sender, e) => DeleteSelectedSwitchingProgramClicked(switchingProgramId);

            return tapGestureRecognizer;
        }

        private TapGestureRecognizer GetAddDateRangeClickEvent(Guid switchingProgramId)
        {
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (sender, e) => OpenSwitchingProgramPageIfAvailable(switchingProgramId);

            return tapGestureRecognizer;
        }

        private TapGestureRecognizer GetAddTimeCommandClickEvent(ListView contentView, Guid switchingProgramId)
        {
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (sender, e) => OpenTimeCommandPageIfAvailable(contentView, switchingProgramId);

            return tapGestureRecognizer;
        }

        private TapGestureRecognizer GetDeleteTimeCommandClickEvent(ListView contentView)
        {
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (sender, e) => DeleteSelectedTimeCommandsClicked(contentView);

            return tapGestureRecognizer;
        }

        private TapGestureRecognizer GetEditTimeCommandClickEvent(ListView contentView, Guid switchingProgramId)
        {
            var eventHandler = new TapGestureRecognizer();
            eventHandler.Tapped += (sender, args) => OpenTimeCommandEditPage(contentView, switchingProgramId);

            return eventHandler;
        }

        /// <summary>
        /// Requires an OTimeCommand to be selected in contentView; the as-cast gives null otherwise
        /// and reading Id then throws. The list and program are stored before the page opens.
        /// </summary>
        private void OpenTimeCommandEditPage(ListView contentView, Guid switchingProgramId)
        {
            _currentTimeCommandListView = contentView;
            ActiveSwitchingProgram = switchingProgramId;
            var timeCommandId = (contentView.SelectedItem as OTimeCommand).Id;
            EventOpenNewPage(PageType.TimeCommand, PageFunction.Edit, timeCommandId);
        }

        private TapGestureRecognizer GetDeleteDateRangeClickEvent(Guid switchingProgramId)
        {
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (sender, e) => DeleteSelectedDateRangesClicked(switchingProgramId);

            return tapGestureRecognizer;
        }

        private TapGestureRecognizer GetEditDateRangeClickEvent(Guid switchingProgramId)
        {
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (sender, e) => EditDateRange(switchingProgramId);

            return tapGestureRecognizer;
        }

        /// <summary>
        /// Expression-bodied, so every read creates a new ToolbarItem; InitToolbar reads it once.
        /// </summary>
        private ToolbarItem ToolbarItemAddSwitchingProgram => new ToolbarItem
        {
            Text = Localisation.Translate("addSwitchingProgram"),
            Order = ToolbarItemOrder.Primary,
            Command = new Command(OpenNewSwitchingProgramPage),
            IsDestructive = true,
            Icon = (FileImageSource)ImageHelper.SOURCE_PLUS
        };

        private SwitchingProgramListViewModel Model { get; }

        /// <summary>
        /// Landscape modus
        /// </summary>
        public bool LandscapeModus { get; set; }
        /// <summary>
        /// Evaluated on each read, so it uses whatever _maxHeadlineLength holds when a header is
        /// built.
        /// </summary>
        private string TimeCommandText => Localisation.Translate("timeCommands", _maxHeadlineLength);
        /// <summary>
        /// Assumes BindingContext is still the SwitchingProgramListViewModel set in the
        /// constructor; any other value makes the cast throw.
        /// </summary>
        private ObservableCollection<ISwitchingProgram> SwitchingPrograms => ((SwitchingProgramListViewModel)BindingContext).SwitchingPrograms;

        private void InitToolbar()
        {
            UpdateStorageInfo();
            BarItems = new List<ToolbarItem> { ToolbarItemAddSwitchingProgram };
        }

        /// <summary>
        /// Refuses with a noMemory toast when the model disallows a new program without dates or no
        /// memory is left (for example, MemoryLeft 0). Otherwise it clears the selection and the
        /// last-changed info and marks the newest program for expansion.
        /// </summary>
        private void OpenNewSwitchingProgramPage()
        {
            if (!Model.IsNewSwitchingProgramWithoutDateAllowed || Model.MemoryLeft < 1)
            {
                var toastMessage = Localisation.Translate("noMemory");
                DependencyService.Get<IMessage>().LongAlert(toastMessage);
                return;
            }

            ResetSelectedElements(Guid.Empty);
            Model.ResetLastChangedInfo();
            _showNewestSwitchingProgram = true;
            // ResetSelectedElements has just set ActiveSwitchingProgram to Guid.Empty, so the add
            // page receives Guid.Empty.
            EventOpenNewPage(PageType.SwitchingProgram, PageFunction.Add, ActiveSwitchingProgram);
        }

        /// <summary>
        /// async void override: each time the page is shown, including on return from the pages it
        /// opens, the full rebuild runs after a 500 ms delay.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await WaitAndExecute(500, UpdateContent);
        }

        /// <summary>
        /// Warte eine gewisse Zeit und führe anschließend die Aktion aus
        /// </summary>
        protected async Task WaitAndExecute(int milisec, Action actionToExecute)
        {
            // The delay does not block; after the await, a null action is skipped and nothing else
            // happens.
            await Task.Delay(milisec);
            actionToExecute?.Invoke();
        }

        private void UpdateContent()
        {
            UpdateStorageInfo();
            RefreshContent();
        }

        /// <summary>
        /// Restores the selection after a rebuild from the model's last-changed info. A date range
        /// is re-selected by resetting the list and then toggling, which adds it to the empty list.
        /// </summary>
        private void UpdateSelectedElements()
        {
            if (Model.LastDateRange != null)
            {
                ResetSelectedDateRanges();
                UpdateDateRangeSelectionState(_selectedDateRanges, Model.LastDateRange);
            }

            var timeCommandId = Model.LastTimeCommandId;
            if (!timeCommandId.Equals(Guid.Empty))
            {
                ResetSelectedTimeCommands();
                // If the active program has no entry, dropdownStack stays null.
                // GetTimeCommandListView then returns null and UpdateSelectedTimeCommand changes
                // nothing.
                _referenceSwitchingProgram.TryGetValue(ActiveSwitchingProgram, out DropdownStack dropdownStack);
                var timeCommandListView = GetTimeCommandListView(dropdownStack);
                _selectedTimeCommands.Add(Model.LastTimeCommandId);
                UpdateSelectedTimeCommand(timeCommandListView, timeCommandId);
            }
        }

        /// <summary>
        /// Selects the rebuilt wrapper that has the given id; an unknown id clears the list
        /// selection instead.
        /// </summary>
        private void UpdateSelectedTimeCommand(ListView timeCommandListView, Guid timeCommandId)
        {
            if (timeCommandListView != null)
            {
                if (_referenceTimeCommandToLayout.ContainsKey(timeCommandId))
                {
                    _referenceTimeCommandToLayout.TryGetValue(timeCommandId, out OTimeCommand command);
                    timeCommandListView.SelectedItem = command;
                }
                else
                {
                    timeCommandListView.SelectedItem = null;
                }
            }
        }

        private void UpdateStorageInfo()
        {
            // The page title shows the storage info for the current program and timer; resetting
            // the navigation bar makes the new title appear.
            PageName = StringHelper.GetStorageSpaceInfo(Model.TimerProgram, Model.Timer);
            EventResetNavigationItemBar();
        }

        /// <summary>
        /// Example: an iOS portrait width of 375 gives 7, while 800 or any Android width gives -1.
        /// An 800×400 size sets LandscapeModus to true. Nothing is rebuilt here;
        /// DisplayCyleOrImpulseColumns reads the flag at the next refresh.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            if (width < 500 && Device.RuntimePlatform == "iOS")
            {
                _maxHeadlineLength = 7;
            }
            else
            {
                _maxHeadlineLength = -1;
            }

            var landscapeModus =  width > height;
            if (landscapeModus != LandscapeModus)
            {
                LandscapeModus = landscapeModus;
            }
        }

        /// <summary>
        /// Order matters. Definitions come first because CreateTimeCommandsDropDownStack indexes
        /// _tableDefinitions and throws on a missing key. UpdateBarHeadlines walks the maps
        /// LoadDataToForm fills. UpdateSelectedElements needs the rebuilt wrappers and dropdowns.
        /// </summary>
        private void RefreshContent()
        {
            Model.IsLoading = true;
            RefreshTimeCommandTableDefinitions();
            LoadDataToForm();
            UpdateBarHeadlines();
            UpdateSelectedElements();
            Model.IsLoading = false;
            Model.SetNotificationMessage(Localisation.Translate("updateForm"));
        }


        /// <summary>
        /// Toggles membership: with [A], toggling A gives [] and toggling B gives [A, B]. Contains
        /// and Remove use Equals, and Remove drops only the first match.
        /// </summary>
        private void UpdateSavedSelectedElements<T>(List<T> list, T element)
        {
            if (list.Contains(element))
            {
                list.Remove(element);
            }
            else
            {
                list.Add(element);
            }
        }

        private bool IsClickedElementInActiveSwitchingProgram(Guid switchingProgramId)
        {
            return ActiveSwitchingProgram == switchingProgramId;
        }

        /// <summary>
        /// The pair comes from AddDateRangeRow. A tap in another program first resets the selection
        /// and makes that program active, so a selection never spans two programs.
        /// </summary>
        private void OnTappedDateRange(object sender, ControlEventArgs args)
        {
            KeyValuePair<Guid, DateRange> dataRange = (KeyValuePair<Guid, DateRange>)args.Item;
            DateRange dateRange = dataRange.Value;
            Guid switchingProgramId = dataRange.Key;

            if (!IsClickedElementInActiveSwitchingProgram(switchingProgramId))
            {
                ResetSelectedElements(switchingProgramId);
            }

            UpdateDateRangeSelectionState(_selectedDateRanges, dateRange);


        }

        /// <summary>
        /// Toggles the range, repaints every date-range row and recomputes all header icons.
        /// </summary>
        private void UpdateDateRangeSelectionState(List<DateRange> dateRanges, DateRange dateRange)
        {
            UpdateSavedSelectedElements(dateRanges, dateRange);
            UpdateDateRangesBackground();
            UpdateBarHeadlines();

        }

        /// <summary>
        /// For each program, index 0 is the date-range dropdown and index 1 the time-command
        /// dropdown. The time-command header gets true whenever the model has a last time command
        /// id, and that value is the same for every program.
        /// </summary>
        private void UpdateBarHeadlines()
        {
            int countSwitchingProgram = 0;
            foreach (var dropDownLayoutPair in _referenceSwitchingProgramToLayout)
            {
                var switchingProgramId = dropDownLayoutPair.Key;
                var dropdownStackDateRange = dropDownLayoutPair.Value[0];
                var dropdownStackTimeCommand = dropDownLayoutPair.Value[1];

                UpdateDateRangeBarIcons(switchingProgramId, dropdownStackDateRange.BarIcons);
                dropdownStackDateRange.UpdateHeader(false);

                UpdateTimeCommandBarIcons(switchingProgramId, dropdownStackTimeCommand.BarIcons);

                var timeCommandId = Model.LastTimeCommandId;
                bool selectHeadInfo = !timeCommandId.Equals(Guid.Empty);
                dropdownStackTimeCommand.UpdateHeader(selectHeadInfo);


                Logger.Write(Level.Info, $"{nameof(SwitchingProgramListView)}->{nameof(UpdateBarHeadlines)}: [{++countSwitchingProgram}/{_referenceSwitchingProgramToLayout.Count}]");
            }
        }

        /// <summary>
        /// Starts at true and ANDs in each result, so it returns true only if every edit/delete
        /// icon changed visibility. One changed icon and one unchanged icon give false. Icons of
        /// other types are left as they are.
        /// </summary>
        private bool UpdateDateRangeBarIcons(Guid switchingProgramId, List<View> barIcons)
        {
            bool updated = true;

            if (barIcons != null)
            {
                foreach (View barIcon in barIcons)
                {
                    if (ImageHelper.IsImageFromType(barIcon, ItemTypeEdit))
                    {
                        updated &= UpdateIconVisiblilyStatus(barIcon, c => AreSelectedDateRangeEditable(switchingProgramId));
                    }
                    else if (ImageHelper.IsImageFromType(barIcon, ItemTypeDelete))
                    {
                        updated &= UpdateIconVisiblilyStatus(barIcon, c => CanDateRangesDelete(switchingProgramId));
                    }
                }
            }

            return updated;
        }

        /// <summary>
        /// Same rules as UpdateDateRangeBarIcons, applied to the time-command selection.
        /// </summary>
        private bool UpdateTimeCommandBarIcons(Guid switchingProgramId, List<View> barIcons)
        {
            bool updated = true;

            if (barIcons != null)
            {
                foreach (var barIcon in barIcons)
                {
                    if (ImageHelper.IsImageFromType(barIcon, ItemTypeEdit))
                    {
                        updated &= UpdateIconVisiblilyStatus(barIcon, c => AreSelectedTimeCommandsEditable(switchingProgramId));
                    }
                    else if (ImageHelper.IsImageFromType(barIcon, ItemTypeDelete))
                    {
                        updated &= UpdateIconVisiblilyStatus(barIcon, c => CanTimeCommandsDelete(switchingProgramId));
                    }
                }
            }

            return updated;
        }

        /// <summary>
        /// Returns true only when IsVisible actually changed; the lambdas passed here ignore their
        /// View argument.
        /// </summary>
        private bool UpdateIconVisiblilyStatus(View icon, Func<View, bool> func)
        {
            var updated = false;

            var visiblie = func(icon);
            if (icon.IsVisible != visiblie)
            {
                icon.IsVisible = visiblie;
                updated = true;
            }

            return updated;
        }

        /// <summary>
        /// Repaints every registered row: rows whose key is in selectedElements get the highlight
        /// color, and all others get the default.
        /// </summary>
        private void UpdateDateRangeItemBackground<T>(List<T> selectedElements, Dictionary<T, StackLayout> layouts)
        {

            foreach (var layout in layouts)
            {
                if (selectedElements.Contains(layout.Key))
                {
                    layout.Value.BackgroundColor = Design.BackgroundColorHighlightedRow;
                }
                else
                {
                    layout.Value.BackgroundColor = Design.BackgroundColorDefault;
                }
            }
        }
        private void UpdateDateRangesBackground()
        {
            UpdateDateRangeItemBackground(_selectedDateRanges, _referenceDateRangeToLayout);
        }

        private void ResetSelectedTimeCommands()
        {
            _selectedTimeCommands = new List<Guid>();
        }

        private void ResetSelectedDateRanges()
        {
            _selectedDateRanges = new List<DateRange>();
        }

        /// <summary>
        /// Makes the given program active and drops both selections; Guid.Empty leaves no program
        /// active.
        /// </summary>
        private void ResetSelectedElements(Guid switchingProgramId)
        {
            ActiveSwitchingProgram = switchingProgramId;
            ResetSelectedTimeCommands();
            ResetSelectedDateRanges();
        }

        /// <summary>
        /// Delete icons need at least one selected item and edit icons exactly one, and both only
        /// in the active program. For example, 2 selected date ranges in the active program show
        /// delete but hide edit.
        /// </summary>
        private bool CanTimeCommandsDelete(Guid switchingProgramId)
        {
            return ActiveSwitchingProgram == switchingProgramId && _selectedTimeCommands.Count > 0;
        }

        private bool AreSelectedTimeCommandsEditable(Guid switchingProgramId)
        {
            return ActiveSwitchingProgram == switchingProgramId && _selectedTimeCommands.Count == 1;
        }

        private bool AreSelectedDateRangeEditable(Guid switchingProgramId)
        {
            return ActiveSwitchingProgram == switchingProgramId && _selectedDateRanges.Count == 1;
        }

        private bool CanDateRangesDelete(Guid switchingProgramId)
        {
            return ActiveSwitchingProgram == switchingProgramId && _selectedDateRanges.Count > 0;
        }

        /// <summary>
        /// Deletes only the list's currently selected item: the selection list is cleared and
        /// refilled with that one id. The item's own program becomes active, and after the await
        /// the page is rebuilt.
        /// </summary>
        private async void DeleteSelectedTimeCommandsClicked(ListView contentView)
        {
            Model.IsLoading = true;
            _currentTimeCommandListView = contentView;
            var selectedTimeCommand = contentView.SelectedItem as OTimeCommand;
            ActiveSwitchingProgram = selectedTimeCommand.SwitchingProgramId;

            _selectedTimeCommands.Clear();
            _selectedTimeCommands.Add(selectedTimeCommand.Id);
            await Model.DeleteTimeCommands(_selectedTimeCommands);
            ResetSelectedTimeCommands();
            UpdateContent();
            Model.IsLoading = false;
        }

        /// <summary>
        /// Last-changed info is cleared before the rebuild so the deleted ranges are not
        /// re-selected. The program stays active with empty selections.
        /// </summary>
        private async void DeleteSelectedDateRangesClicked(Guid switchingProgramId)
        {
            Model.IsLoading = true;
            Model.ResetLastChangedInfo();
            await Model.DeleteDateRanges(switchingProgramId, _selectedDateRanges);
            ResetSelectedElements(switchingProgramId);

            UpdateContent();
            Model.IsLoading = false;
        }

        private async void DeleteSelectedSwitchingProgramClicked(Guid switchingProgramId)
        {
            // Answering cancel leaves everything unchanged; only confirmation deletes and
            // rebuilds.
            var confirmation = await DisplayAlert(Localisation.Translate("warning"), Localisation.Translate("deleteProgramQuestion"), Localisation.Translate("ok"), Localisation.Translate("cancel"));
            if (confirmation)
            {
                Model.IsLoading = true;
                Model.ResetLastChangedInfo();
                await Model.DeleteSwitchingProgram(switchingProgramId);
                ResetSelectedElements(switchingProgramId);
                UpdateContent();
                Model.IsLoading = false;
            }
        }

        /// <summary>
        /// Each program block is followed by a separator. With no programs, one no-data row is
        /// added and the notification text is cleared.
        /// </summary>
        private void LoadDataToForm()
        {
            ClearContent();
            if (SwitchingPrograms.Count > 0)
            {
                if (_showNewestSwitchingProgram)
                {
                    // Consumes the flag: the last program in the collection is treated as the
                    // newest one.
                    ActiveSwitchingProgram = SwitchingPrograms.Last().Id;
                    _showNewestSwitchingProgram = false;
                }

                foreach (var switchingProgram in SwitchingPrograms)
                {
                    AddSwitchingProgramBlock(switchingProgram);
                    LayoutHelper.AddSeparatorBlock(stkContent);
                }
            }
            else
            {
                AddNoDataRow(stkContent, Localisation.Translate("noSwitchingProgram"));
                Model.SetNotificationMessage(string.Empty);
            }
        }

        /// <summary>
        /// The lookup maps are recreated along with the views so that no entry points to a
        /// discarded view; _referenceSwitchingProgram is not reset here.
        /// </summary>
        private void ClearContent()
        {
            stkContent.Children.Clear();
            _referenceDateRangeToLayout = new Dictionary<DateRange, StackLayout>();
            _referenceTimeCommandToLayout = new Dictionary<Guid, OTimeCommand>();
            _referenceSwitchingProgramToLayout = new Dictionary<Guid, List<DropdownStack>>();
        }

        /// <summary>
        /// One table per program, sized to stkMain's width at refresh time. Duration and Pause are
        /// disabled unless the page is in landscape and the program has a cycle or impulse command.
        /// In portrait they are always disabled.
        /// </summary>
        private void RefreshTimeCommandTableDefinitions()
        {
            _tableDefinitions = new Dictionary<ISwitchingProgram, TimeCommandTable>();
            foreach (var switchingProgram in SwitchingPrograms)
            {
                var definition = new TimeCommandTable(stkMain.Width);
                _tableDefinitions.Add(switchingProgram, definition);
                if (!DisplayCyleOrImpulseColumns(switchingProgram.TimeCommands.ToList()))
                {
                    LayoutHelper.DisableColumns(definition, new List<Column> { Column.Duration, Column.Pause });
                }
            }
        }

        /// <summary>
        /// Only the active program's header starts fully open, and the others start closed. Date
        /// ranges are saved before time commands, which fixes their indexes 0 and 1 in the layout
        /// map.
        /// </summary>
        private void AddSwitchingProgramBlock(ISwitchingProgram switchingProgram)
        {
            var guid = switchingProgram.Id;

            // Head Drop Down
            var stackDisplayStatus = DropdownStack.Visible.Closed;
            if (switchingProgram.Id.Equals(ActiveSwitchingProgram))
            {
                stackDisplayStatus = DropdownStack.Visible.Complete;
            }

            var colorOnActiveBackground = App.GetResource<Color>(nameof(Design.OemColorButtonText));
            var backgroundColor = App.GetResource<Color>(nameof(Design.BackgroundColorApplication));
            var colorOnInactiveBackground = App.GetResource<Color>(nameof(Design.OemColorMain));
            var opener = new DropdownStack(Model.FirmwareDevice, backgroundColor, colorOnInactiveBackground, 20, 14, ItemType.ArrowUp, ItemType.ArrowDown)
            {
                HeaderText = switchingProgram.Name,
                SubHeaderText = Localisation.Translate("priority") + ": " + Localisation.Translate("priority" + "_" + switchingProgram.PriorityCode.ToString()),
                HeaderTextColor = colorOnActiveBackground,
                AlwaysVisibleTypes = new List<ItemType> { ItemType.TableDelete, ItemType.Add },
                BarIcons = GetSwitchingProgramBarIcons(switchingProgram.Id),
                VisibleStatus = stackDisplayStatus,
                ParentType = null,
                ParentId = Guid.Empty
            };
            // The priority sub-header uses the key "priority_" followed by the program's
            // PriorityCode.
            opener.UpdateHeader(false);
            stkContent.Children.Add(opener.Container);

            // DateRanges Drop Down
            var dateRangesDropdown = CreateDateRangesDropDownStack(switchingProgram);

            SaveStackLayout(guid, dateRangesDropdown);
            opener.Content.Children.Add(dateRangesDropdown.Container);

            // TimeCommands Drop Down
            var timeCommandsDropDown = CreateTimeCommandsDropDownStack(switchingProgram);

            SaveStackLayout(guid, timeCommandsDropDown);

            opener.Content.Children.Add(timeCommandsDropDown.Container);

            // The program dropdown is registered after both sub-dropdowns are in its Content,
            // which GetTimeCommandListView later walks.
            UpdateSwitchingProgramStackMap(guid, opener);
        }

        /// <summary>
        /// Replaces any earlier entry for the id, so a rebuild never throws on a duplicate key.
        /// </summary>
        private void UpdateSwitchingProgramStackMap(Guid switchingProgramId, DropdownStack switchingProgramDropdown)
        {
            if (_referenceSwitchingProgram.ContainsKey(switchingProgramId))
            {
                _referenceSwitchingProgram.Remove(switchingProgramId);
            }

            _referenceSwitchingProgram.Add(switchingProgramId, switchingProgramDropdown);
        }

        /// <summary>
        /// Walks fixed child positions: Content must have exactly two children, and the second is
        /// the time-command container. The last step takes child 2, where headlineAndContent holds
        /// the list view after the headline and separator. If any level differs in type or count,
        /// null is returned.
        /// </summary>
        private ListView GetTimeCommandListView(DropdownStack switchingProgramDropDownStack)
        {
            ListView timeCommandListView = null;
            var contentLayout = switchingProgramDropDownStack?.Content;
            if (contentLayout != null && contentLayout.Children.Count == 2)
            {
                if (contentLayout.Children[1] is StackLayout timeComamndStackLayout && timeComamndStackLayout.Children.Count > 1)
                {
                    if (timeComamndStackLayout.Children[1] is StackLayout headlineAndContentStackLayout && headlineAndContentStackLayout.Children.Count > 0)
                    {
                        if (headlineAndContentStackLayout.Children[0] is StackLayout headlineDataTimeCommandStackLayout && headlineDataTimeCommandStackLayout.Children.Count > 0)
                        {
                            timeCommandListView = headlineDataTimeCommandStackLayout.Children[2] as ListView;
                        }
                    }
                }
            }

            return timeCommandListView;
        }

        /// <summary>
        /// The add icon is always visible, and delete/edit follow the selection. The dropdown holds
        /// one tappable row per date range, or a single no-data row when there are none.
        /// </summary>
        private DropdownStack CreateDateRangesDropDownStack(ISwitchingProgram switchingProgram)
        {
            var backgroundColor = App.GetResource<Color>(nameof(Design.BackgroundColorApplication));
            var headlineColor = App.GetResource<Color>(nameof(Design.OemColorSecondary));
            var barIcons = GetDateRangesBarIcons(switchingProgram.Id);
            var dateRangeDropDownLayout = new DropdownStack(
                Model.FirmwareDevice,
                backgroundColor,
                headlineColor,
                14,
                14,
                ItemType.TableArrowUp,
                ItemType.TableArrowDown)
            {
                HeaderText = Localisation.Translate("dateRange", _maxHeadlineLength),
                HeaderTextColor = Design.ChapterTextColor,
                AlwaysVisibleTypes = new List<ItemType> { ItemTypeAdd },
                BarIcons = barIcons,
                IconOrder = new List<ItemType> { ItemTypeAdd, ItemTypeDelete, ItemTypeEdit },
                VisibleStatus = DropdownStack.Visible.Complete,
                Padding = new Thickness(SUB_DROP_DOWN_PADDING, TABLE_TIME_COMMAND_PADDING, TABLE_TIME_COMMAND_PADDING, TABLE_TIME_COMMAND_PADDING),
                ParentType = typeof(SwitchingProgram),
                ParentId = switchingProgram.Id
            };

            if (switchingProgram.DateRanges.Count > 0)
            {
                foreach (var dateRange in switchingProgram.DateRanges)
                {
                    AddDateRangeRow(switchingProgram, dateRange, dateRangeDropDownLayout);
                }
            }
            else
            {
                AddNoDataRow(dateRangeDropDownLayout.Content, Localisation.Translate("noDateRanges"));
            }

            return dateRangeDropDownLayout;
        }

        private DropdownStack CreateTimeCommandsDropDownStack(ISwitchingProgram switchingProgram)
        {
            var definition = _tableDefinitions[switchingProgram];
            // Each command is wrapped with its program id, which the delete handler and
            // ContentOnItemSelected use to find the owning program.
            var collection = new ObservableCollection<OTimeCommand>(switchingProgram.TimeCommands.Select(timeCommand => new OTimeCommand(timeCommand, switchingProgram.Id)).ToList());

            var timeCommandListView = new ListView
            {
                ItemsSource = collection,
                ItemTemplate = new DataTemplate(() => GetTimeComamndDataRow(definition)),
                RowHeight = Const.DATA_COLUMN_HEIGHT,
            };

            _currentTimeCommandListView = timeCommandListView;

            foreach (var cmd in collection)
            {
                // The map is shared by all programs on the page, so Dictionary.Add throws if two
                // programs contain the same time command id.
                _referenceTimeCommandToLayout.Add(cmd.TimeCommand.Id, cmd);
            }

            var backgroundColor = App.GetResource<Color>(nameof(Design.BackgroundColorApplication));
            var headlineColor = App.GetResource<Color>(nameof(Design.OemColorSecondary));
            var headlineLayout = new DropdownStack(
                Model.FirmwareDevice,
                backgroundColor,
                headlineColor,
                14,
                14,
                ItemType.TableArrowUp,
                ItemType.TableArrowDown)
            {
                HeaderText = TimeCommandText,
                HeaderTextColor = Design.ChapterTextColor,
                AlwaysVisibleTypes = new List<ItemType> { ItemTypeAdd },
                BarIcons = GetTimeCommandBarIcons(switchingProgram.Id, timeCommandListView),
                VisibleStatus = DropdownStack.Visible.Complete,
                Padding = new Thickness(SUB_DROP_DOWN_PADDING, TABLE_TIME_COMMAND_PADDING, TABLE_TIME_COMMAND_PADDING, TABLE_TIME_COMMAND_PADDING),
                ParentType = typeof(SwitchingProgram),
                ParentId = switchingProgram.Id
            };

            // ChannelList is static and shared by every OTimeCommand; each channel contributes Id
            // + Offset, and every program build reassigns it from the same timer settings.
            OTimeCommand.ChannelList = Model.Timer.TimerSettings.Channels.Select(ch => ch.Id + ch.Offset).ToArray();

            var headline = GetDataTableHeadline(definition);

            timeCommandListView.ItemSelected += ContentOnItemSelected;
            // One extra row of room plus 1 unit per row: with a RowHeight of 40 and 3 commands,
            // the height is 41 × 4 = 164.
            timeCommandListView.HeightRequest = (timeCommandListView.RowHeight + 1) * (collection.Count + 1);

            var headlineAndContent = new StackLayout();
            headlineAndContent.Children.Add(headline);
            headlineAndContent.Children.Add(LayoutHelper.GetSeparatorLine(false));
            headlineAndContent.Children.Add(timeCommandListView);

            headlineLayout.Content.Children.Add(headlineAndContent);

            return headlineLayout;
        }

        private DropdownStack GetTimeCommandDropdownStackById(Guid switchingProgramId)
        {
            // Takes the time command dropdown at index 1, the order in which AddSwitchingProgramBlock
            // saves it through SaveStackLayout, so a width change since the build does not matter.
            return _referenceSwitchingProgramToLayout[switchingProgramId][1];
        }

        /// <summary>
        /// A cleared selection arrives as null and is ignored. Otherwise the header icons of the
        /// item's own program's time-command dropdown are updated.
        /// </summary>
        private void ContentOnItemSelected(object sender, SelectedItemChangedEventArgs selectedItemChangedEventArgs)
        {
            var selectedItem = (OTimeCommand)selectedItemChangedEventArgs.SelectedItem;
            if (selectedItem == null)
            {
                return;
            }

            var dropDownLayout = GetTimeCommandDropdownStackById(selectedItem.SwitchingProgramId);
            dropDownLayout.UpdateHeaderIcons(true);
        }

        private Constraint GetConstraint(double widthInPercent)
        {
            // Rounds to one decimal, away from zero: 0.25 becomes 0.3 and 0.149 becomes 0.1. The
            // constraint's x is the parent width times that fraction.
            var percentage = Math.Round(widthInPercent, 1, MidpointRounding.AwayFromZero);
            if (!_constraints.ContainsKey(percentage))
            {
                _constraints.Add(percentage, Constraint.RelativeToParent(parent => parent.Width * percentage));
            }

            return _constraints[percentage];
        }

        /// <summary>
        /// Lays out six columns left to right; each x offset is the sum of the earlier columns'
        /// fractions. For example, with Function 0.2 and Time 0.3, Time starts at 0.2 and Days at
        /// 0.5. Column widths are the fraction times MaxWidth.
        /// </summary>
        private ViewCell GetTimeComamndDataRow(TimeCommandTable definition)
        {
            double totalWidth = 0;

            // Relative Layout Container
            var rlContainer = new RelativeLayout();

            // Type
            var widthInPercent = definition.GetColumnWidthInPercent(Column.Function);
            var type = LayoutHelper.GetTimeCommandDataColumn("Type", widthInPercent * definition.MaxWidth);
            rlContainer.Children.Add(type, GetConstraint(totalWidth));
            totalWidth += widthInPercent;

            // Time
            widthInPercent = definition.GetColumnWidthInPercent(Column.Time);
            var time = LayoutHelper.GetTimeCommandTimeColumn(widthInPercent * definition.MaxWidth, Model.Timer.TimerSettings.IsAstroActive);
            rlContainer.Children.Add(time, GetConstraint(totalWidth));
            totalWidth += widthInPercent;

            // Days
            widthInPercent = definition.GetColumnWidthInPercent(Column.WeekDays);
            type = LayoutHelper.GetTimeCommandDataColumn("Days", widthInPercent * definition.MaxWidth);
            rlContainer.Children.Add(type, GetConstraint(totalWidth));
            totalWidth += widthInPercent;

            // Channels
            widthInPercent = definition.GetColumnWidthInPercent(Column.Channels);
            type = LayoutHelper.GetTimeCommandDataColumn("Channels", widthInPercent * definition.MaxWidth);
            rlContainer.Children.Add(type, GetConstraint(totalWidth));
            totalWidth += widthInPercent;

            // Duration
            widthInPercent = definition.GetColumnWidthInPercent(Column.Duration);
            type = LayoutHelper.GetTimeCommandDataColumn("Duration", widthInPercent * definition.MaxWidth);
            rlContainer.Children.Add(type, GetConstraint(totalWidth));
            totalWidth += widthInPercent;

            // Pause
            widthInPercent = definition.GetColumnWidthInPercent(Column.Pause);
            type = LayoutHelper.GetTimeCommandDataColumn("Pause", widthInPercent * definition.MaxWidth);
            rlContainer.Children.Add(type, GetConstraint(totalWidth));

            return new ViewCell { View = rlContainer };
        }

        /// <summary>
        /// Appends in call order, creating the id's list on first use; this call order is the only
        /// source of the [0]/[1] indexes.
        /// </summary>
        private void SaveStackLayout(Guid guid, DropdownStack stack)
        {
            if (!_referenceSwitchingProgramToLayout.ContainsKey(guid))
            {
                _referenceSwitchingProgramToLayout.Add(guid, new List<DropdownStack>());
            }

            _referenceSwitchingProgramToLayout[guid].Add(stack);
        }

        /// <summary>
        /// The row is registered in the page-wide map, so Dictionary.Add throws on a date range
        /// equal to one already shown. The tap closure carries the program id along with the range.
        /// </summary>
        private void AddDateRangeRow(ISwitchingProgram switchingProgram, DateRange dateRange, DropdownStack stack)
        {
            var rowLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
            };

            _referenceDateRangeToLayout.Add(dateRange, rowLayout);
            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) =>
            {
                OnTappedDateRange(sender, new ControlEventArgs { Item = new KeyValuePair<Guid, DateRange>(switchingProgram.Id, dateRange) });
            };

            rowLayout.GestureRecognizers.Add(tap);
            rowLayout.Children.Add(LayoutHelper.GetFormatedDateRangeRow(dateRange));
            stack.Content.Children.Add(rowLayout);
        }

        private RelativeLayout GetTableHeadlineStackLayout()
        {
            // The returned container is an empty RelativeLayout; GetDataTableHeadline fills it
            // with the column labels.
            var rlContainer = new RelativeLayout();
            HeightRequest = Model.FirmwareDevice.GetHeightByDevice(Const.HEADLINE_HEIGHT_SMALL);
            Padding = new Thickness(0, 0, 0, 0);

            return rlContainer;
        }

        private StackLayout GetTableDataStackLayout()
        {
            var dataLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = Model.FirmwareDevice.GetHeightByDevice(Const.DATA_COLUMN_HEIGHT),
                Spacing = TABLE_TIME_COMMAND_SPACING,
                Padding = new Thickness(TABLE_TIME_COMMAND_PADDING, TABLE_TIME_COMMAND_PADDING, TABLE_TIME_COMMAND_PADDING, TABLE_TIME_COMMAND_PADDING)
            };

            return dataLayout;
        }

        /// <summary>
        /// Iterates Column values in enum order and skips hidden columns. Offsets add up only the
        /// visible widths, and label text uses the key "timeCommandColumn_{column}_Short".
        /// </summary>
        private View GetDataTableHeadline(TimeCommandTable definition)
        {
            // Headline - Columns
            var headerLayout = GetTableHeadlineStackLayout();
            double totalWidth = 0;
            foreach (Column column in Enum.GetValues(typeof(Column)))
            {
                if (definition.IsColumnVisible(column))
                {
                    var widthInPercent = definition.GetColumnWidthInPercent(column);

                    var text = Localisation.Translate($"timeCommandColumn_{column}" + "_Short");

                    // Column
                    var colData = new Label
                    {
                        Text = text,
                        HorizontalOptions = LayoutOptions.Start
                    };

                    headerLayout.Children.Add(colData, GetConstraint(totalWidth));
                    totalWidth += widthInPercent;
                }
            }

            return headerLayout;
        }

        private void AddNoDataRow(StackLayout parentLayout, string text)
        {
            var dataLayout = GetTableDataStackLayout();
            dataLayout.HeightRequest = 100;

            // An empty text falls back to the noData translation; a null text would throw on
            // Equals.
            if (text.Equals(string.Empty))
            {
                text = Localisation.Translate("noData");
            }

            var emptyText = new Label
            {
                Text = text,
                FontSize = 20,
                HeightRequest = 50,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            dataLayout.Children.Add(emptyText);
            parentLayout.Children.Add(dataLayout);
        }

        /// <summary>
        /// True only in landscape with at least one cycle or impulse command; an empty list gives
        /// false.
        /// </summary>
        private bool DisplayCyleOrImpulseColumns(List<ITimeCommand> timeCommands)
        {
            var cycleOrImpulseCommands = timeCommands.Count(x => x.Type == CommandType.Cycle || x.Type == CommandType.Impulse);
            return LandscapeModus && cycleOrImpulseCommands > 0;
        }

        private void EditDateRange(Guid switchingProgramId)
        {
            Logger.Write(Level.Info, $"{nameof(SwitchingProgramListViewModel)}->{nameof(EditDateRange)}: {switchingProgramId}");
            ActiveSwitchingProgram = switchingProgramId;
            // Opens the first selected range. The edit icon is shown only when exactly one range
            // is selected, so this is normally the only one.
            EventOpenNewPage(PageType.DateRange, PageFunction.Edit, new KeyValuePair<Guid, DateRange>(switchingProgramId, _selectedDateRanges.First()));
        }

        /// <summary>
        /// Adds a date range. The memory check comes first, then adding is allowed if the program
        /// already has ranges or the model permits a new program with dates. A program with 0
        /// ranges while the flag is false gets the tooManySwitchingProgramsWithDate toast. First()
        /// throws if the id is not in the collection.
        /// </summary>
        private void OpenSwitchingProgramPageIfAvailable(Guid switchingProgramId)
        {
            Model.SetNotificationMessage(string.Empty);
            var switchingProgram = SwitchingPrograms.First(program => program.Id.Equals(switchingProgramId));
            string toastMessage;

            if (Model.MemoryLeft < 1)
            {
                toastMessage = Localisation.Translate("noMemory");
                DependencyService.Get<IMessage>().LongAlert(toastMessage);
                return;
            }

            if (0 < switchingProgram.DateRanges.Count || Model.IsNewSwitchingProgramWithDateAllowed)
            {
                OpenNextPage(PageType.DateRange, PageFunction.Add, switchingProgramId);
                return;
            }

            toastMessage = Localisation.Translate("tooManySwitchingProgramsWithDate");
            DependencyService.Get<IMessage>().LongAlert(toastMessage);
        }

        /// <summary>
        /// The list is stored before the memory check, so it is updated even when the add is
        /// refused with noMemory.
        /// </summary>
        private void OpenTimeCommandPageIfAvailable(ListView contentView, Guid switchingProgramId)
        {
            _currentTimeCommandListView = contentView;
            Model.SetNotificationMessage(string.Empty);
            if (Model.MemoryLeft < 1)
            {
                var toastMessage = Localisation.Translate("noMemory");
                DependencyService.Get<IMessage>().LongAlert(toastMessage);
                return;
            }

            OpenNextPage(PageType.TimeCommand, PageFunction.Add, switchingProgramId);
        }

        /// <summary>
        /// Makes the program active before raising the page event, so the rebuild on return expands
        /// it.
        /// </summary>
        private void OpenNextPage(PageType type, PageFunction function, Guid switchingProgramId)
        {
            Logger.Write(Level.Info, $"{nameof(SwitchingProgramListViewModel)}->{nameof(OpenNextPage)}: {switchingProgramId}");
            ActiveSwitchingProgram = switchingProgramId;
            EventOpenNewPage(type, function, switchingProgramId);
        }
    }
}
