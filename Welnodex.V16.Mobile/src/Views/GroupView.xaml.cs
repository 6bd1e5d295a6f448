/*
 * Code-behind for the group list page: a toolbar add button and tap handlers open the group edit
 * page in add or edit mode, and delete taps ask for confirmation before passing the group to the
 * view model. A flag keeps a second delete dialog from opening while one is pending.
 */
using System.Collections.Generic;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Mobile.Common;
using Welnodex.V16.Mobile.Enums;
using Welnodex.V16.Mobile.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Welnodex.V16.Mobile.Helper;
using Grid = Xamarin.Forms.Grid;

namespace Welnodex.V16.Mobile.Views
{
    [XamlCompilation( XamlCompilationOptions.Compile )]
    public partial class GroupView
    {
        /// <summary>
        /// Set while the delete confirmation is open, so further delete taps return early until the
        /// user answers.
        /// </summary>
        private bool _isDeletionInProgress;
        
        public GroupView(GroupViewModel model)
        {
            InitializeComponent();
            Model = model;
            BindingContext = model;
            PageName = Localisation.Translate( "group" );
            BarItems = new List<ToolbarItem>{ToolbarItemAddGroup};

            EventResetNavigationItemBar();
        }

        private GroupViewModel Model { get; }

        /// <summary>
        /// Each read builds a new ToolbarItem, so the constructor stores the one instance it reads.
        /// </summary>
        private ToolbarItem ToolbarItemAddGroup
        {
            get
            {
                return new ToolbarItem
                {
                    Text = Localisation.Translate( "addGroup" ),
                    Order = ToolbarItemOrder.Primary,
                    Command = new Command( OpenAddGroupPage ),
                    IsDestructive = true,
                    Icon = ImageHelper.GetSource( ItemType.ToolBarAdd )
                };
            }
        }

        private void OpenAddGroupPage()
        {
            // A freshly generated Guid serves as the id for the group being added, whereas edit
            // passes the existing GroupId.
            EventOpenNewPageAfterClosingCurrentPage( PageType.EditGroup, PageFunction.Add, System.Guid.NewGuid(), true );
        }

        private void EditGroupClicked( object sender, System.EventArgs e )
        {
            // Only tap gestures carry the group in Parameter; other event args are ignored.
            if( !(e is TappedEventArgs tapEventArgs) )
            {
                return;
            }

            if( tapEventArgs.Parameter is IGroup item )
            {
                EventOpenNewPageAfterClosingCurrentPage( PageType.EditGroup, PageFunction.Edit, item.GroupId, true );
            }
        }

        private async void DeleteGroupClicked( object sender, System.EventArgs e )
        {
            if( _isDeletionInProgress ) return;
            if( !(e is TappedEventArgs tapEventArgs) ) return;

            _isDeletionInProgress = true;
            bool answer = await DisplayAlert( Localisation.Translate( "warning" ), Localisation.Translate( "deleteGroupQuestion" ), Localisation.Translate( "ok" ), Localisation.Translate( "cancel" ) );

            if( answer )
            {
                // The parameter is checked only after confirmation, so a non-IGroup parameter
                // deletes nothing even when the user presses ok.
                if( tapEventArgs.Parameter is IGroup item )
                {
                    Model.DeleteGroup( item );
                }
            }

            // Reached after either answer, re-enabling delete taps.
            _isDeletionInProgress = false;
        }

        /// <summary>
        /// Clears the selection after each tap so no row stays highlighted.
        /// </summary>
        private void OnGroupClicked( object sender, ItemTappedEventArgs e )
        {
            ( (ListView)sender ).SelectedItem = null;
        }
    }
}
