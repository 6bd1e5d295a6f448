/*
 * Computes sunrise and sunset for a given date, each returned as an int.
 */
using System;
using Welnodex.V16.Core.Interfaces.Common;

namespace Welnodex.V16.Core.Interfaces.Common
{
  public interface IAstroHelper
  {
    int CalculateSunrise(DateTime date);

    int CalculateSunset(DateTime date);
  }
}
