/*
 * Declares the user settings: language, time display and time zone, location and astro mode, chart
 * colours, account credentials, and first-run and consent flags. Besides the properties it
 * declares only LoadDefault and Clone, and Clone returns another IApplicationSettings.
 */
using System;
using System.Globalization;
using Welnodex.V16.Core.Interfaces.Utils;

namespace Welnodex.V16.Core.Interfaces.Common
{
	public interface IApplicationSettings
	{
	  CultureInfo Language { get; set; }

	  bool TimeSync { get; set; }

	  string TimeFormat { get; set; }

	  /// <summary>
	  /// A GeoPoint built through its constructor holds coordinates rounded to whole numbers.
	  /// </summary>
	  GeoPoint GeoData { get; set; }

	  ITimeZone TimeZone { get; set; }

	  bool Time24hMode { get; set; }

	  bool ShowNotification { get; set; }

	  bool IsAstroActive { get; set; }

	  DaylightSavingTime DaylightSavingTime { get; set; }

	  int FirstDayOfWeek { get; set; }

	  int DisplayLightSwitchOff { get; set; }

	  string ChartColorOn { get; set; }

	  string ChartColorOff { get; set; }

	  string ChartColorRandom { get; set; }

	  string ChartColorBackground { get; set; }

	  string ChartColorAstro { get; set; }

	  bool IsAwsAllowed { get; set; }

	  string Username { get; set; }

	  string Password { get; set; }

	  bool FirstRun { get; set; }

	  bool NeverAskAgainClicked { get; set; }

	  bool PrivacyPolicyAccepted { get; set; }

	  void LoadDefault();

	  IApplicationSettings Clone();
	}
}
