/*
 * Builds a holiday list for a chosen country, optional region and year span, and lets the user
 * pick holidays one by one or through shortcut groups (all, fixed, floating). The picked holidays'
 * date ranges are then appended to a switching program and saved. The constructor loads countries,
 * looks up the switching program, preselects a country by name, fills its regions and builds the
 * list. The country, region and year setters only store indices, so UpdateHolidayList has to be
 * called afterwards. Each rebuild clears the selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Welnodex.V16.Core.Base;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Enums;
using Welnodex.V16.Core.Interfaces.Services;
using Welnodex.V16.Core.Interfaces.Utils.Logging;
using Welnodex.V16.Core.Interfaces.Utils.Sorting.Comparer;
using Welnodex.V16.Mobile.Common;
using Welnodex.V16.Mobile.Definitions;
using Welnodex.V16.Mobile.Enums;
using Unity;
using Xamarin.Forms;
using XLabs.Ioc;
using Logger = Welnodex.V16.Core.Interfaces.Utils.Logging.Logger;

namespace Welnodex.V16.Mobile.ViewModels
{
  public class HolidayWizardViewModel : BaseViewModel
  {
    private const int DEFAULT_REGION = 2;
    private List<string> _countries;

    private List<IHolidayCalculation> _fixHolidays;
    private List<IHolidayCalculation> _floatingHolidays;
    private ICommand _holidayWizardShortcutCommand;
    /// <summary>
    /// Region index remembered across country changes so that a new country can reuse it; starts at
    /// DEFAULT_REGION.
    /// </summary>
    private int _lastSelectedRegion = DEFAULT_REGION;
    private ObservableCollection<string> _regions;
    private List<IHolidayCalculation> _selectedHolidays = new List<IHolidayCalculation>();
    private int _selectedCountry;
    private int _selectedEndYearIndex;
    /// <summary>
    /// Index into Regions, with -1 meaning no region is selected.
    /// </summary>
    private int _selectedRegion;
    private int _selectedStartYearIndex;

    public HolidayWizardViewModel(IUnityContainer container, IDataService dataService,
      FormParameters parameters) : base(container, dataService, parameters)
    {
      Countries = DataService.GetCountries();
      WizardStatus = HolidayWizardType.None;
      // The form parameters must hold a Guid under PageParameter.SwitchingProgramId, or this cast
      // fails.
      var switchingProgramId = (Guid) parameters.Parameters[PageParameter.SwitchingProgramId];
      SwitchingProgram = DataService.GetSwitchingProgramById(switchingProgramId);

      _selectedCountry = Countries.IndexOf("Deutschland");

      UpdateRegions();

      // UpdateRegions has just reset the region to -1; this replaces it with the remembered index,
      // which is DEFAULT_REGION on first load.
      _selectedRegion = _lastSelectedRegion;
      // Start and end both take the first entry of Const.ListOfYears, so the first list covers a
      // single year.
      _selectedStartYearIndex = 0;
      _selectedEndYearIndex = 0;
      UpdateHolidayList();
    }

    public HolidayWizardType WizardStatus { get; private set; }

    public List<IHolidayCalculation> SelectedHolidays
    {
      get => _selectedHolidays;
      set
      {
        // Only AreHolidaysSelected is notified here; the shortcut and toggle handlers change the
        // list in place and raise SelectedHolidays themselves.
        if (SelectedHolidays == value)
          return;

        _selectedHolidays = value;

        OnPropertyChanged("AreHolidaysSelected");
      }
    }

    public List<IHolidayCalculation> HolidayList { get; private set; }

    public ISwitchingProgram SwitchingProgram { get; }

    public int SelectedCountry
    {
      get => _selectedCountry;
      set
      {
        if (SelectedCountry == value)
          return;
        // Saves the current region before UpdateRegions resets it to -1; skipping -1 keeps the
        // earlier index when passing through a country with no region selected.
        if (_selectedRegion != -1)
          _lastSelectedRegion = _selectedRegion;
        _selectedCountry = value;
        UpdateRegions();
        // The restored index is used only when the new country has that many regions; otherwise
        // no region stays selected.
        if (Regions.Count > 0 && _lastSelectedRegion < Regions.Count)
          _selectedRegion = _lastSelectedRegion;
      }
    }

    public List<string> Countries
    {
      get => _countries;
      private set
      {
        if (Countries == value)
        {
          return;
        }

        _countries = value;
        OnPropertyChanged("Countries");
      }
    }

    public ObservableCollection<string> Regions
    {
      get => _regions;

      private set
      {
        if (Regions == value)
        {
          return;
        }

        _regions = value;
        OnPropertyChanged("Regions");
        OnPropertyChanged("HasCountryRegions");
      }
    }

    public int SelectedRegion
    {
      get => _selectedRegion;
      set
      {
        if (SelectedRegion == value)
          return;
        _selectedRegion = value;
      }
    }

    public int SelectedStartYearIndex
    {
      get => _selectedStartYearIndex;
      set
      {
        if (SelectedStartYearIndex == value)
          return;

        _selectedStartYearIndex = value;
      }
    }

    public int SelectedEndYearIndex
    {
      get => _selectedEndYearIndex;
      set
      {
        if (SelectedEndYearIndex == value)
          return;

        _selectedEndYearIndex = value;
      }
    }

    private int StartYear => GetYear(_selectedStartYearIndex);

    private int EndYear => GetYear(_selectedEndYearIndex);

    public ICommand HolidayWizardShortcutCommand => _holidayWizardShortcutCommand ?? (_holidayWizardShortcutCommand =
                                                      new Command<HolidayWizardType>(
                                                        HandleHolidayWizardShortcutCommand));

    public bool IsHolidaySelectionValid
    {
      get
      {
        if (SelectedHolidays == null)
          return false;
        // Each selected holiday becomes one date range and needs one free memory space on the
        // selected timer. For example, 20 spaces with 15 used allows at most 5 holidays.
        var availableDateRanges = DataService.SelectedTimer.TimerProperties.MemorySpaces - DataService.UsedMemorySpace;

        return SelectedHolidays.Count <= availableDateRanges;
      }
    }

    public List<IHolidayCalculation> FloatingHolidays
    {
      get => _floatingHolidays;
      private set
      {
        if (FloatingHolidays == value)
          return;
        _floatingHolidays = value;
      }
    }

    public List<IHolidayCalculation> FixHolidays
    {
      get => _fixHolidays;
      private set
      {
        if (FixHolidays == value)
          return;
        _fixHolidays = value;
      }
    }

    public bool HasCountryRegions => Regions.Count > 0;

    public bool AreHolidaysSelected => SelectedHolidays != null && SelectedHolidays.Count > 0;

    private void UpdateRegions()
    {
      // Assigning a new collection raises the Regions and HasCountryRegions notifications while it
      // is still empty; the items added below then arrive as collection changes.
      Regions = new ObservableCollection<string>();
      IEnumerable<string> regions = new List<string>();

      // A negative country index, such as IndexOf returns for an unknown name, leaves Regions
      // empty and the region index untouched.
      if (SelectedCountry >= 0)
      {
        regions = DataService.GetRegionsForCountry(Countries[SelectedCountry]);
        _selectedRegion = -1;
      }

      foreach (var region in regions)
        Regions.Add(region);
    }

    public void UpdateHolidayList()
    {
      // When no region is selected, the service receives an empty region name.
      var selectedRegion = _selectedRegion == -1 ? string.Empty : Regions[_selectedRegion];
      // When start is after end, the fixed and floating lists keep their previous contents, while
      // CreateHolidayList produces an empty list.
      if (StartYear <= EndYear)
      {
        var country = Countries[_selectedCountry];
        FixHolidays = DataService.GetFixedHolidaysByCountry(country, selectedRegion);
        FloatingHolidays = DataService.GetFloatingHolidaysByCountry(StartYear, EndYear, country, selectedRegion);
      }

      CreateHolidayList();
      // The final order of the list comes from HolydayDateRangeComparer, applied after the
      // ordering inside the helpers.
      var comparer = new HolydayDateRangeComparer();
      HolidayList.Sort(comparer);

      OnPropertyChanged("SelectedStartYear");
      OnPropertyChanged("SelectedEndYear");
      OnPropertyChanged("SelectedCountry");
      OnPropertyChanged("AreHolidaysSelected");
      OnPropertyChanged("HasCountryRegions");
    }

    private int GetYear(int selectedYear)
    {
      return Convert.ToInt16(Const.ListOfYears[selectedYear]);
    }

    /// <summary>
    ///   Creates the holiday list.
    /// </summary>
    private void CreateHolidayList()
    {
      Logger.Write(Level.Info, "Creating holyday list");
      HolidayList = new List<IHolidayCalculation>();
      // The selection is cleared in place, so the same list instance stays referenced;
      // UpdateHolidayList raises AreHolidaysSelected afterwards.
      SelectedHolidays.Clear();

      if (EndYear >= StartYear)
      {
        // For 2024 to 2026, the start part holds every fixed holiday plus the 2024 floating ones,
        // and the following part adds the 2025 and 2026 floating ones.
        HolidayList = GetHolidaysForStartYear();
        HolidayList.AddRange(GetHolidaysForFollowingYears());
      }

      Logger.Write(Level.Info, "Holyday list created");
    }

    /// <summary>
    ///   Gets the holidays for following year
    ///   The holidays are only used if the start year is different end year
    ///   The fixholidays are only create for the start year
    /// </summary>
    /// <returns></returns>
    private List<IHolidayCalculation> GetHolidaysForFollowingYears()
    {
      var holidaysForFollowingYears = new List<IHolidayCalculation>();
      if (EndYear > StartYear)
      {
        // Every floating holiday must be a HolidayCalculation, since each is cast to read its
        // year, day and month.
        holidaysForFollowingYears.AddRange(
          FloatingHolidays.Where(x => ((HolidayCalculation) x).Year > StartYear && ((HolidayCalculation) x).Year <= EndYear));
        holidaysForFollowingYears = holidaysForFollowingYears.OrderBy(x => ((HolidayCalculation) x).Day)
          .ThenBy(x => ((HolidayCalculation) x).Month)
          .ThenBy(x => ((HolidayCalculation) x).Year).ToList();
      }

      return holidaysForFollowingYears;
    }

    private List<IHolidayCalculation> GetHolidaysForStartYear()
    {
      var holidaysForStartYear = new List<IHolidayCalculation>();

      holidaysForStartYear.AddRange(FixHolidays);
      holidaysForStartYear.AddRange(FloatingHolidays.Where(x => ((HolidayCalculation) x).Year == StartYear));

      return holidaysForStartYear.OrderBy(x => ((HolidayCalculation) x).Day)
        .ThenBy(x => ((HolidayCalculation) x).Month).ToList();
    }

    public void SetNotificationMessage(string message)
    {
      NotificationMessage = message;
    }

    public void SaveHolidaySelectionToSwitchingProgram()
    {
      // With no selection, nothing is added, saved or sent.
      if (SelectedHolidays != null && SelectedHolidays.Count > 0)
      {
        foreach (var selectedHoliday in SelectedHolidays)
        {
          // SortedAdd places each new range among the program's existing ranges. The priority
          // update runs only after all ranges are in and before the save.
          SwitchingProgram.DateRanges.SortedAdd(selectedHoliday.GetDateRange());
        }

        DataService.UpdateSwitchingProgramPriority(SwitchingProgram);
        DataService.SaveSwitchingProgram(SwitchingProgram, false);
        // Subscribers to SaveHolidays receive this view model as sender and the translated
        // confirmation text.
        MessagingCenter.Send(this, "SaveHolidays", Localisation.Translate("holidaysAdded"));
      }
    }

    public void ResetHolidayWizardType()
    {
      // Passing None always ends with status None and an empty selection. If the status differs,
      // the switch has no None case; if it is already None, the toggle branch clears it.
      HandleHolidayWizardShortcutCommand(HolidayWizardType.None);
    }

    private void HandleHolidayWizardShortcutCommand(HolidayWizardType clickedType)
    {
      // Clicking the active shortcut again turns it off. For example, pressing All twice first
      // selects the whole HolidayList, then clears the selection.
      if (WizardStatus != clickedType)
      {
        WizardStatus = clickedType;
        SelectedHolidays.Clear();
        switch (WizardStatus)
        {
          case HolidayWizardType.All:
            SelectedHolidays.AddRange(HolidayList);
            break;
          case HolidayWizardType.Fix:
            SelectedHolidays.AddRange(FixHolidays);
            break;
          case HolidayWizardType.Floating:
            SelectedHolidays.AddRange(FloatingHolidays);
            break;
        }
      }
      else
      {
        WizardStatus = HolidayWizardType.None;
        SelectedHolidays.Clear();
      }

      OnPropertyChanged("SelectedHolidays");
      OnPropertyChanged("AreHolidaysSelected");
    }

    public void UpdateSelectedHolidays(IHolidayCalculation holiday)
    {
      // A tap toggles the holiday's membership. The status is then recomputed, so a manual
      // selection that matches a whole group reports that group.
      if (SelectedHolidays.Contains(holiday))
      {
        SelectedHolidays.Remove(holiday);
      }
      else
      {
        SelectedHolidays.Add(holiday);
      }

      UpdateWizardStatus();
      OnPropertyChanged("SelectedHolidays");
      OnPropertyChanged("AreHolidaysSelected");
    }

    private void UpdateWizardStatus()
    {
      WizardStatus = HolidayWizardType.None;
      // Checks run Fix, Floating, All and the first match wins. When there are no floating
      // holidays and the selection equals HolidayList, the status is Fix.
      if (CompareLists(SelectedHolidays, _fixHolidays))
      {
        WizardStatus = HolidayWizardType.Fix;
        return;
      }

      if (CompareLists(SelectedHolidays, _floatingHolidays))
      {
        WizardStatus = HolidayWizardType.Floating;
        return;
      }

      if (CompareLists(SelectedHolidays, HolidayList))
      {
        WizardStatus = HolidayWizardType.All;
      }
    }

    private bool CompareLists(List<IHolidayCalculation> first, List<IHolidayCalculation> second)
    {
      // Order is ignored: the lists match when their counts agree and no element of the first is
      // missing from the second.
      return first.Count == second.Count && first.Except(second).ToList().Count == 0;
    }
  }
}
