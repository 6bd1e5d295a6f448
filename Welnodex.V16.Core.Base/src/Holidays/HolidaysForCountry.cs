using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Utils.Logging;

namespace Welnodex.V16.Core.Base
{
    /// <summary>
    /// The holidays of a country and region in a year, read from the holiday file in the holiday file
    /// directory. The file has a header line, then one holiday a line:
    /// Country;Regions;Name;Month;Day[;Weekday]. Regions is a comma separated list, empty for the whole
    /// country; Month 0 makes Day the number of days from Easter Sunday; a Weekday (0 Sunday to 6
    /// Saturday) makes the holiday the last such weekday on or before Month and Day.
    /// </summary>
    public class HolidaysForCountry
    {
        public const string HOLIDAY_FILE_NAME = "Holidays.csv";

        private const char SEPARATOR = ';';
        private const char REGION_SEPARATOR = ',';

        private readonly int _year;
        private readonly string _country;
        private readonly string _region;
        private readonly IFileSystem _fileSystem;

        /// <summary>
        /// Reads the holiday file through the application's file system.
        /// </summary>
        public HolidaysForCountry(int year, string country, string region)
            : this(year, country, region, ApplicationContext.Instance.FileSystem)
        {
        }

        /// <summary>
        /// An empty region gives the holidays of the whole country only.
        /// </summary>
        public HolidaysForCountry(int year, string country, string region, IFileSystem fileSystem)
        {
            _year = year;
            _country = country;
            _region = region ?? string.Empty;
            _fileSystem = fileSystem;
        }

        /// <summary>
        /// The fixed holidays (same date every year) or else the floating ones, dated in the year.
        /// </summary>
        public List<IHolidayCalculation> GetHolidays(bool fixedHolidays)
        {
            var holidays = new List<IHolidayCalculation>();
            foreach (var row in ReadRows(_fileSystem).Where(r => r[0] == _country))
            {
                var regions = row[1].Split(REGION_SEPARATOR, StringSplitOptions.RemoveEmptyEntries);
                if (regions.Length > 0 && !regions.Contains(_region))
                {
                    continue;
                }
                DayOfWeek? weekday = row.Length > 5 && row[5].Length > 0 ? (DayOfWeek)int.Parse(row[5]) : (DayOfWeek?)null;
                var holiday = new HolidayCalculation(row[2], int.Parse(row[3]), int.Parse(row[4]), weekday);
                if ((holiday.FixedFlag == 1) == fixedHolidays)
                {
                    holiday.CalculateDate(_year);
                    holidays.Add(holiday);
                }
            }
            return holidays;
        }

        /// <summary>
        /// The countries of the holiday file, in the order of the file.
        /// </summary>
        public static List<string> GetCountries(IFileSystem fileSystem)
        {
            return ReadRows(fileSystem).Select(r => r[0]).Distinct().ToList();
        }

        /// <summary>
        /// The regions that the holiday file names for the country, in alphabetical order; none for a
        /// country whose holidays are the same everywhere.
        /// </summary>
        public static List<string> GetRegions(IFileSystem fileSystem, string country)
        {
            return ReadRows(fileSystem).Where(r => r[0] == country)
                .SelectMany(r => r[1].Split(REGION_SEPARATOR, StringSplitOptions.RemoveEmptyEntries))
                .Distinct().OrderBy(r => r, StringComparer.Ordinal).ToList();
        }

        private static List<string[]> ReadRows(IFileSystem fileSystem)
        {
            var path = Path.Combine(fileSystem?.HolidayFileDirectory ?? string.Empty, HOLIDAY_FILE_NAME);
            var content = fileSystem?.LoadFile(path);
            if (string.IsNullOrEmpty(content))
            {
                Logger.Write(Level.Error, $"{nameof(HolidaysForCountry)}->{nameof(ReadRows)}: no holidays in {path}");
                return new List<string[]>();
            }
            return content.Split('\n').Skip(1)
                .Select(line => line.Trim().Split(SEPARATOR))
                .Where(r => r.Length >= 5)
                .ToList();
        }
    }
}
