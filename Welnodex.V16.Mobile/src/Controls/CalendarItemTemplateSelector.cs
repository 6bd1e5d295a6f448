/*
 * Chooses a cell for each list item by its runtime type: a DateTime becomes a date header, a
 * ChannelDayCellViewModel a channel-day cell, and anything else a time-command cell. The base
 * class wraps that choice in a DataTemplate whose factory calls SelectTemplate each time the
 * template is instantiated, so every instantiation builds a new cell.
 */
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Mobile.Definitions;
using Welnodex.V16.Mobile.ViewModels.Helper;
using Welnodex.V16.Mobile.Views.Helper;
using System;
using Xamarin.Forms;

namespace Welnodex.V16.Mobile.Controls
{
    public class CalendarItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ChannelDataTemplate { get; set; }

        /// <summary>
        /// Attached to each channel-day and time-command cell when it is created; handlers added
        /// later reach only cells created afterwards.
        /// </summary>
        public event EventHandler Clicked;

        public override Cell SelectTemplate(object item, BindableObject container)
        {
            if (item is DateTime)
            {
                return CreateDayHeader(item);
            }
            else if (item is ChannelDayCellViewModel)
            {
                return CreateChannelDayViewCell((ChannelDayCellViewModel)item, Clicked);
            }
            else
            {
                // Every item that is neither a DateTime nor a ChannelDayCellViewModel is cast to
                // ITimeCommand, so any other type throws InvalidCastException here.
                return CreateTimeCommandViewCell((ITimeCommand)item, Clicked);
            }
        }

        private Cell CreateDayHeader(object item)
        {
            ViewCell result = new ViewCell();
            var contentLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            contentLayout.BackgroundColor = Color.White;
            contentLayout.HeightRequest = 22;
            contentLayout.Padding = new Thickness(10, 0);
            // The date uses the current culture's names: short weekday, short month, day and
            // four-digit year.
            contentLayout.Children.Add(new Label
            {
                Text = ((DateTime)item).ToString("ddd, MMM d, yyyy"),
                FontSize = 12,
                VerticalOptions = LayoutOptions.Center
            });
            result.View = contentLayout;
            return result;
        }

        private Cell CreateChannelDayViewCell(ChannelDayCellViewModel item, EventHandler Clicked)
        {
            var cell = new ChannelDayViewCell(item);
            if (Clicked != null)
            {
                cell.Clicked += Clicked;
            }
            return cell;
        }

        private Cell CreateTimeCommandViewCell(ITimeCommand item, EventHandler Clicked)
        {
            var cell = new TimeCommandViewCell(item);
            if (Clicked != null)
            {
                cell.Clicked += Clicked;
            }
            return cell;
        }

    }

    public class DataTemplateSelector : Xamarin.Forms.DataTemplateSelector
    {
        /// <summary>
        /// Returns no cell; subclasses override it to supply the cell for an item.
        /// </summary>
        public virtual Cell SelectTemplate(object item, BindableObject container)
        {
            return null;
        }

        /// <summary>
        /// Hands the cell chosen for an item to the list that shows it.
        /// </summary>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            return new DataTemplate(() => SelectTemplate(item, container));
        }
    }
}
