/*
 * Hosts the apply-template screen, which switches between a timer-template list and a group list
 * held by ApplyTemplateViewModel and turns taps into navigation requests raised through
 * BaseContentPage events. Tapping a template or a group first asks the user to accept losing
 * unsaved changes. Switching tabs updates the view-model flags, replaces the toolbar items and
 * raises a reset so the host rebuilds the navigation bar. Group editing and deletion come from tap
 * gestures whose command parameter carries the IGroup.
 */
using System;
using System.Collections.Generic;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Mobile.Common;
using Welnodex.V16.Mobile.Enums;
using Welnodex.V16.Mobile.Helper;
using Welnodex.V16.Mobile.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welnodex.V16.Mobile.Views
{
    public partial class ApplyTemplateView : BaseContentPage
    {
        private bool _isDeletionInProgress;

        public ApplyTemplateView(ApplyTemplateViewModel model)
        {
            InitializeComponent();
            // Kept in a typed property so the handlers below use the view model without casting
            // BindingContext.
            Model = model;
            BindingContext = model;
            PageName = Localisation.Translate("applyTemplate");
        }

        private ApplyTemplateViewModel Model { get; }

        private ToolbarItem ToolbarItemAddGroup
        {
            // Builds a new ToolbarItem on every read, so each tab switch to groups gets a fresh
            // item bound to OpenAddGroupPage.
            get
            {
                var toolBarItem = new ToolbarItem
                {
                    Text = Localisation.Translate("addGroup"),
                    Order = ToolbarItemOrder.Primary,
                    Command = new Command(OpenAddGroupPage),
                    IsDestructive = true,
                    Icon = (FileImageSource)ImageHelper.GetSource(ItemType.ToolBarAdd)
                };
                return toolBarItem;
            }
        }

        private async void TemplateTimerClicked(object sender, ItemTappedEventArgs e)
        {
            var answer = await ShowWarningMessageLostChanges();
            if (!answer)
            {
                return;
            }
            // Applies the template before any navigation, so the pages opened next see its result.
            Model.ApplyTemplate();
            if (Model.SelectedTemplateTimer.IsLanTimer)
            {
                EventOpenNewPageAfterClosingAllPages(PageType.LanGateway, PageFunction.View);
            }
            else
            {
                // Waits for all pages to close and then pauses 100 ms before opening the timer
                // details for the template's TimerID on top of the timer list.
                await EventOpenNewPageAfterClosingAllPages(PageType.TimerList, PageFunction.View);
                await System.Threading.Tasks.Task.Delay(100);
                EventOpenNewPage(PageType.Timer, PageFunction.Details, Model.SelectedTemplateTimer.TimerID);
            }
        }

        private async void GroupClicked(object sender, ItemTappedEventArgs e)
        {
            var answer = await ShowWarningMessageLostChanges();
            if (!answer)
            {
                return;
            }
            var group = e.Item as IGroup;
            // Opens the timer page in transmission mode, passing the group's id as the page item.
            EventOpenNewPage(PageType.Timer, PageFunction.Transmission, group.GroupId);
        }

        private void OnTappedGroups(object sender, EventArgs e)
        {
            Model.IsGroups = true;
            Model.IsTimer = false;
            // The host reads BarItems through ToolBarDefinitions when the reset event fires, so
            // these must be set before raising it.
            BarItems = new List<ToolbarItem> { ToolbarItemAddGroup };
            EventResetNavigationItemBar();
        }

        private void OnTappedTimers(object sender, EventArgs e)
        {
            if (PageName.Contains("."))
            {
                PageName = PageName.TrimEnd('.');
            }
            else
            {
                PageName += ".";
            }
            Model.IsGroups = false;
            Model.IsTimer = true;
            // A null list leaves the toolbar definition's ItemList unset, so the timer tab shows
            // no add-group button.
            BarItems = null;
            EventResetNavigationItemBar();
        }

        private void OpenAddGroupPage()
        {
            // A new Guid is passed as the item for the group being added.
            EventOpenNewPageAfterClosingCurrentPage(PageType.EditGroup, PageFunction.Add, Guid.NewGuid());
        }

        private void EditGroupClicked(object sender, EventArgs e)
        {
            var tapEventArgs = e as TappedEventArgs;
            if (tapEventArgs == null)
            {
                return;
            }
            var group = tapEventArgs.Parameter as IGroup;
            if (group != null)
            {
                EventOpenNewPageAfterClosingCurrentPage(PageType.EditGroup, PageFunction.Edit, group.GroupId);
            }
        }

        private async void DeleteGroupClicked(object sender, EventArgs e)
        {
            // Blocks a second confirmation dialog while the first is still open, for example from
            // a double tap.
            if (_isDeletionInProgress)
            {
                return;
            }
            var tapEventArgs = e as TappedEventArgs;
            if (tapEventArgs == null)
            {
                return;
            }
            _isDeletionInProgress = true;
            var answer = await DisplayAlert(
            Localisation.Translate("warning"),
            Localisation.Translate("deleteGroupQuestion"),
            Localisation.Translate("ok"),
            Localisation.Translate("cancel"));
            if (answer)
            {
                var group = tapEventArgs.Parameter as IGroup;
                if (group != null)
                {
                    Model.DeleteGroup(group);
                }
            }
            // Cleared whether the user confirmed or cancelled, so a later tap can prompt again.
            _isDeletionInProgress = false;
        }
    }
}
