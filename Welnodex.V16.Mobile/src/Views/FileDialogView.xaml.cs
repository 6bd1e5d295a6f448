/*
 * Page for a file selection dialog, bound to the view model passed in and titled with a translated
 * string; its cancel and save handlers both just close the current page and make no view model
 * call here.
 */
using Welnodex.V16.Core.Interfaces.Utils.Logging;
using System;
using Welnodex.V16.Mobile.Common;
using Welnodex.V16.Mobile.ViewModels;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Mobile.Enums;
using Welnodex.V16.Mobile.Interfaces;

namespace Welnodex.V16.Mobile.Views
{
    public partial class FileDialogView : BaseContentPage
    {
        public FileDialogView (FileDialogViewModel model)
		{
			InitializeComponent ();

            BindingContext = model;
            this.PageName = Localisation.Translate ("fileSelect");
               
		}


        /// <summary>
        /// Does not call base.OnDisappearing(); it forwards to the overload that takes a flag,
        /// passing false.
        /// </summary>
        protected override void OnDisappearing()
        {
            OnDisappearing(false);
        }

        void CancelButtonClicked(object sender, EventArgs args)
        {
            this.EventCloseCurrentPage ();
        }

        void SaveButtonClicked(object sender, EventArgs e)
        {
            // Save closes the page the same way as cancel.
            this.EventCloseCurrentPage ();
        }
    }
}
