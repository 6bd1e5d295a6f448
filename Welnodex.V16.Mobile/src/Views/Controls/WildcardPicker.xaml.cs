/*
 * Lets the user pick a day, month and year from three pickers, where month and year may be a
 * wildcard entry containing "*", and exposes the result as bindable DateAsString, Date, wildcard
 * flags and a validity flag. When a picker changes, DateChanged reads all three, builds a
 * "day.month.year" string, checks it with CheckDate and, only if it passes, writes DateAsString
 * and Date. Setting Date stores it in _date and moves the pickers to match through
 * UpdateDateFields, whose month and year helpers read back from _date. Each bindable property's
 * change callback calls its own CLR setter again, so the setters guard against repeat work.
 */
using Welnodex.V16.Mobile.Definitions;
using System;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace Welnodex.V16.Mobile.Views.Controls
{
    public partial class WildcardPicker : ContentView
    {
        /// <summary>
        /// The change callback routes every binding-driven update back through the DateAsString
        /// setter, so the label follows changes made from a binding too.
        /// </summary>
        public static BindableProperty DateAsStringProperty =
            BindableProperty.Create<WildcardPicker, string>(ctrl => ctrl.DateAsString,
                                                            string.Empty,
                                                            BindingMode.TwoWay,
                                                            null,
                                                            null,
                                                            (bindable, oldValue, newValue) => ((WildcardPicker)bindable).DateAsString = newValue);

        /// <summary>
        /// The DateTime.Now default is evaluated once, when the static field is initialised, not
        /// once per control.
        /// </summary>
        public static BindableProperty DateProperty =
            BindableProperty.Create<WildcardPicker, DateTime>(ctrl => ctrl.Date,
                                                              DateTime.Now,
                                                              BindingMode.TwoWay,
                                                              null,
                                                              null,
                                                              (bindable, oldValue, newValue) => ((WildcardPicker)bindable).Date = newValue);

        public static BindableProperty MonthWildcardProperty =
            BindableProperty.Create<WildcardPicker, bool>(ctrl => ctrl.MonthWildcard,
                                                          false,
                                                          BindingMode.TwoWay,
                                                          null,
                                                          null,
                                                          (bindable, oldValue, newValue) => ((WildcardPicker)bindable).MonthWildcard = newValue);

        public static BindableProperty YearWildcardProperty =
            BindableProperty.Create<WildcardPicker, bool>(ctrl => ctrl.YearWildcard,
                                                          false,
                                                          BindingMode.TwoWay,
                                                          null,
                                                          null,
                                                          (bindable, oldValue, newValue) => ((WildcardPicker)bindable).YearWildcard = newValue);

        /// <summary>
        /// Starts true and is rewritten by CheckDate on every picker change.
        /// </summary>
        public static BindableProperty IsDateValideProperty =
            BindableProperty.Create<WildcardPicker, bool>(ctrl => ctrl.IsDateValide,
                                                          true,
                                                          BindingMode.TwoWay,
                                                          null,
                                                          null,
                                                          (bindable, oldValue, newValue) => ((WildcardPicker)bindable).IsDateValide = newValue);

        /// <summary>
        /// Last date pushed into the pickers; kept apart from the bindable value because that value
        /// is already stored when the change callback re-enters the setter.
        /// </summary>
        private DateTime _date;

        public WildcardPicker()
        {
            InitializeComponent();
        }

        public string DateAsString
        {
            get => (string)GetValue(DateAsStringProperty);
            set
            {
                // Compared against the label text, because the bindable value is already stored
                // when the property-changed callback runs. The label is only updated on a real change.
                if (lblDateAsString.Text != value)
                {
                    SetValue(DateAsStringProperty, value);
                    lblDateAsString.Text = value;
                }
            }
        }

        public DateTime Date
        {
            get => (DateTime)GetValue(DateProperty);
            set
            {
                // Comparing with _date rather than GetValue lets a binding-driven change still
                // reach UpdateDateFields, while setting the same date again does nothing.
                if (_date != value)
                {
                    _date = value;
                    SetValue(DateProperty, value);
                    UpdateDateFields(value);
                }
            }
        }

        public bool MonthWildcard
        {
            get => (bool)GetValue(MonthWildcardProperty);
            set
            {
                // When reached from the change callback the stored value already equals value, so
                // nothing happens; picker indices move only through UpdateMonthField.
                if (MonthWildcard != value)
                {
                    SetValue(MonthWildcardProperty, value);
                }
            }
        }

        public bool YearWildcard
        {
            get => (bool)GetValue(YearWildcardProperty);
            set
            {
                if (YearWildcard != value)
                {
                    SetValue(YearWildcardProperty, value);
                }
            }
        }

        public bool IsDateValide
        {
            get => (bool)GetValue(IsDateValideProperty);
            set => SetValue(IsDateValideProperty, value);
        }

        private void UpdateDateFields(DateTime date)
        {
            // A day whose text is not in Const.ListOfDays gives -1, which leaves the day picker
            // with no selection.
            pkrDay.SelectedIndex = Const.ListOfDays.IndexOf(date.Day.ToString());
            // Must run after _date is assigned, since both helpers read _date rather than the
            // argument.
            UpdateMonthField();
            UpdateYearField();
        }

        public void UpdateMonthField()
        {
            if (MonthWildcard)
            {
                // With the wildcard on, the index comes from _date.Month alone: January selects
                // the first entry, any other month the last.
                pkrMonth.SelectedIndex = _date.Month == 1 ? 0 : Const.ListOfMonths.Count - 1;
            }
            else
            {
                pkrMonth.SelectedIndex = Const.ListOfMonths.IndexOf(_date.Month.ToString());
            }
        }

        public void UpdateYearField()
        {
            if (YearWildcard)
            {
                pkrYear.SelectedIndex = 0;
            }
            else
            {
                // A year missing from the list gives -1 and clears the year selection.
                pkrYear.SelectedIndex = Const.ListOfYearsWithWildcards.IndexOf(_date.Year.ToString());
            }
        }

        /// <summary>
        /// Returns -1 when value is not in list.
        /// </summary>
        int GetIndex(System.Collections.Generic.List<string> list, string value)
        {
            return list.IndexOf(value);
        }

        private void DateChanged(object sender, EventArgs e)
        {
            // Convert.ToInt16 turns a null selection into 0; the resulting string then fails
            // CheckDate, so no DateTime is built from it.
            int day = Convert.ToInt16(pkrDay.SelectedItem);
            // A wildcard or empty month falls back to January, which has 31 days, so days 29 to 31
            // still give a constructible DateTime.
            int month = 1;
            // The flag is written before validation, so it changes even when the date is rejected
            // below.
            MonthWildcard = IsItemWildcardsItem(pkrMonth.SelectedItem);
            if (pkrMonth.SelectedItem != null
                && !MonthWildcard) month = Convert.ToInt16(pkrMonth.SelectedItem.ToString());
            int year = DateTime.Today.Year;

            // to prevent the processing of illegal dates, the first leap year is set as the year
            if (month == 2 && day == 29)
            {
                // Only the year is synthetic here; a concrete year read below overrides it, and
                // CheckDate rejects 29.2 in a non-leap year before the DateTime is built.
                for (; !DateTime.IsLeapYear(year); year++)
                {
                }
            }

            YearWildcard = IsItemWildcardsItem(pkrYear.SelectedItem);
            if (pkrYear.SelectedItem != null && !YearWildcard)
            {
                year = Convert.ToInt16(pkrYear.SelectedItem.ToString());
            }

            // Example: day 29, month 2 and a year entry of "****" give "29.2.****", which the
            // regex's leap-day branch accepts; Date then uses the first leap year found above.
            string dateSelected = $"{pkrDay.SelectedItem}.{pkrMonth.SelectedItem}.{pkrYear.SelectedItem}";
            // On failure both DateAsString and Date keep their previous values.
            if (CheckDate(dateSelected))
            {
                DateAsString = dateSelected;
                Date = new DateTime(year, month, day);
            }
        }

        private bool IsItemWildcardsItem(object element)
        {
            bool isWildcard = false;
            if (element != null)
            {
                // Any "*" anywhere in the item's text counts, so "**" and "****" both mark a
                // wildcard.
                isWildcard = element.ToString().Contains("*");
            }
            return isWildcard;
        }

        private bool CheckDate(string dateString)
        {
            // Three branches: day 31 with a 31-day month or starred month; day 29 or 30 with any
            // month but February or a starred month; day 1 to 28 with any month. A separate branch
            // allows 29.2 only for leap years or a starred year. Separators are /, - or ., and the
            // backreference forces both to match; years are two digits, four digits starting 2 to
            // 9, or one to four stars.
            Regex reg = new Regex(@"^(?:(?:31(\/|-|\.)(?:0?[13578]|1[02]|[*]{1,2}))\1|(?:(?:29|30)(\/|-|\.)(?:0?[1,3-9]|1[0-2]|[*]{1,2})\2))(?:(?:(?:[2-9]\d)?\d{2}|(?:[*]{1,4})))$|^(?:29(\/|-|\.)0?2\3(?:(?:(?:[2-9]\d)?(?:0[48]|[2468][048]|[13579][26])|(?:(?:[2468][048]|[3579][26])00)|(?:[*]{1,4}))))$|^(?:0?[1-9]|1\d|2[0-8])(\/|-|\.)(?:(?:0?[1-9])|(?:1[0-2])|(?:[*]{1,2}))\4(?:(?:(?:[2-9]\d)?\d{2}|(?:[*]{1,4})))$", RegexOptions.IgnoreCase);
            var testMatch = reg.IsMatch(dateString);
            // All three pickers are coloured together, since the check covers the combined string
            // rather than one field.
            Color color = testMatch ? Color.Transparent : Color.Red;
            pkrDay.BackgroundColor = color;
            pkrMonth.BackgroundColor = color;
            pkrYear.BackgroundColor = color;
            IsDateValide = testMatch;
            return testMatch;
        }
    }
}
