/*
 * Backs one cell that shows a channel's schedule for a single day. A bindable Expanded flag opens
 * or closes the cell. TimeCommands asks the calendar builder for that channel and date on every
 * read, so CalBuilder and Channel must be assigned before it is read.
 */
using Welnodex.V16.Core;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Mobile.Common;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Welnodex.V16.Mobile.ViewModels.Helper
{
    public class ChannelDayCellViewModel : BaseViewModel
    {
        /// <summary>
        /// Two-way by default with false as the initial value, so a bound view can both read and
        /// change whether the cell is open.
        /// </summary>
        public static BindableProperty ExpandedProperty = BindableProperty.Create(nameof(Expanded), typeof(bool), typeof(ChannelDayCellViewModel), false, BindingMode.TwoWay, null, null);

        public bool Expanded
        {
            get => (bool)GetValue(ExpandedProperty);
            set
            {
                SetValue(ExpandedProperty, value);
                OnPropertyChanged(nameof(Expanded));
            }
        }

        public CalendarBuilder CalBuilder;
        public IChannel Channel;
        public DateTime Date;
        public int SunriseMinute;
        public int SunsetMinute;

        /// <summary>
        /// The list is not cached: each get calls CommandsForDate again with the channel's offset
        /// id, so it reflects the builder's state at the time of the read.
        /// </summary>
        public List<ITimeCommand> TimeCommands => CalBuilder.CommandsForDate(Channel.ChannelIdWithOffset, Date);
    }
}
