/*
 * Code-behind for the group-editing page, bound to the EditGroupViewModel it is given. Saving asks
 * the model to save, then either leaves timer-list editing or closes the page and opens the groups
 * or template page, depending on the model's flags. Tapped timer rows are deselected straight
 * away.
 */
using System;

using Welnodex.V16.Mobile.Common;
using Welnodex.V16.Mobile.Enums;
using Welnodex.V16.Mobile.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welnodex.V16.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditGroupView : BaseContentPage
    {
        public EditGroupView(EditGroupViewModel model)
        {
            InitializeComponent();

            // The Model property casts BindingContext back to EditGroupViewModel, so assigning any
            // other type here would make every handler throw.
            BindingContext = model;
            // Falls back to an empty name when Translate returns null.
            PageName = Localisation.Translate("editGroup") ?? "";
        }

        private EditGroupViewModel Model
        {
            get { return (EditGroupViewModel) BindingContext; }
        }

        public Style ButtonStyleActive
        {
            get { return App.GetResource<Style>("OemImageButtonSelected"); }
        }

        public Style ButtonStyleInactive
        {
            get { return App.GetResource<Style>("OemImageButtonUnselected"); }
        }

        protected override void OnDisappearing()
        {
            OnDisappearing(true);
        }

        private void BtnSaveGroupClicked(object sender, EventArgs e)
        {
            Model.HandleSaveGroup();

            // While the timer list is being edited, saving only ends that mode and the page stays
            // open.
            if (Model.EditTimerList)
            {
                Model.EditTimerList = false;
            }
            else
            {
                // When FromGroupView is true, the Groups page opens with Add; otherwise the
                // Template page opens with Apply.
                if (Model.FromGroupView)
                {
                    EventOpenNewPageAfterClosingCurrentPage(PageType.Groups, PageFunction.Add, true);
                }
                else
                {
                    EventOpenNewPageAfterClosingCurrentPage(PageType.Template, PageFunction.Apply, true);
                }
            }
        }

        private void BtnEditTimersClicked(object sender, EventArgs e)
        {
            Model.EditTimerList = true;
        }

        private void OnTimerClicked(object sender, ItemTappedEventArgs e)
        {
            var listview = (ListView)sender;
            // Clearing the selection removes the row highlight after each tap.
            listview.SelectedItem = null;
        }
    }
}
