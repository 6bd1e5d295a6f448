/*
 * Declares a chart that draws a timer program with its settings and parameters onto an NGraphics
 * canvas within a rectangle. It maps a point back to a DateTime, given the control size, or to a
 * channel number.
 */
using System;
using System.Collections.Generic;
using Welnodex.V16.Core.Interfaces.Helper;
using NGraphics;

namespace Welnodex.V16.Core.Interfaces.Common
{
  public interface IChart
  {
    string ChartName { get; }

    List<ChartParameterType> RequiredParameter { get; set; }

    ZoomMode Zoom { get; }

    Margin ChartMargin { get; }

    ITimerProgram TimerProgram { get; set; }

    ITimerSettings TimerSettings { get; set; }

    ChartParameter Parameter { get; set; }

    void Draw(ICanvas canvas, Rect rect);

    DateTime GetDateTime(double x, double y, NGraphics.Point sizoOfControl);

    int GetChannel(double x, double y);
  }
}
