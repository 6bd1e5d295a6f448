/*
 * Page that drives firmware updates from its view model's property changes and user actions.
 * Whenever IsDeviceFirmwareUpdateComplete becomes true, or the user ignores the current device,
 * HandleFirmwareDeviceNextStep chooses what comes next. If updates remain, it reopens the Timer
 * page in firmware-update mode. Otherwise it shows a completion notice when timer extensions
 * exist, or else closes all pages. A separate handler lets the user pick a firmware file from an
 * action sheet and passes its path to the view model.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Utils.Logging;
using Welnodex.V16.Mobile.Common;
using Welnodex.V16.Mobile.Enums;
using Welnodex.V16.Mobile.ViewModels;
using Logger = Welnodex.V16.Core.Interfaces.Utils.Logging.Logger;

namespace Welnodex.V16.Mobile.Views
{
    public partial class FirmwareUpdateView : BaseContentPage
    {
        public FirmwareUpdateView (FirmwareUpdateViewModel model)
		{
			InitializeComponent ();

			BindingContext = model;
			this.PageName = Localisation.Translate("firmwareUpdate");

		    // This subscription is what triggers navigation once a device's update finishes.
		    model.PropertyChanged += ModelOnPropertyChanged;
		}

        private FirmwareUpdateViewModel Model => BindingContext as FirmwareUpdateViewModel;

        /// <summary>
        /// Left empty, so the base disappearing behaviour is not run for this page.
        /// </summary>
        protected override void OnDisappearing()
        {
           
        }

        void IgnoreFirmwareUpdateDevice(object sender, EventArgs e)
        {            
            HandleFirmwareDeviceNextStep();
        }

        private void ModelOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // Only this property is watched, and only a change to true acts, so setting the flag
            // back to false does nothing.
            if (propertyChangedEventArgs.PropertyName.Equals("IsDeviceFirmwareUpdateComplete"))
            {
                if (Model.IsDeviceFirmwareUpdateComplete)
                {
                    HandleFirmwareDeviceNextStep();                   
                }
            }
        }

        void HandleFirmwareDeviceNextStep()
        {
            if (!Model.AreAllFirmwareUpdatesComplete)
            {
                // Closes every page, then reopens the Timer page with Model.FirmwareDevices so the
                // update flow continues.
                EventOpenNewPageAfterClosingAllPages(PageType.Timer, PageFunction.FirmwareUpdate, Model.FirmwareDevices, false);
            }
            else
            {
                if (Model.HasTimerExtensions)
                {
                    EventOpenNewPageAfterClosingAllPages(PageType.Notification, PageFunction.View, new [] { Localisation.Translate("firmwareUpdateCompleteHeadline"), 
                        Localisation.Translate("firmwareUpdateCompleteMessage") }, false);
                }                
                else
                {                
                    EventCloseAllPages();
                }
            }
        }

        async void LoadFirmwareUpdateFileFromSystem(object sender, EventArgs e)
	    {
	        try
	        {
                var model = BindingContext as FirmwareUpdateViewModel;	           
	            var files = model.FileService.GetFirmwareUpdateFiles();
	            var CANCEL_BY_USER = Localisation.Translate("cancel");
               
                // The sheet lists the dictionary's keys; on cancel it returns the translated
                // cancel text, which is why that exact string is compared below.
                var action = await DisplayActionSheet(Localisation.Translate("fileSelect"), CANCEL_BY_USER, null, files.Keys.ToArray());

                 if (!action.Equals(CANCEL_BY_USER))
                 {
                     // The chosen key is looked up in the same dictionary to get the file path.
                     model.SetFirmwareUpdateFilePath(files[action]);
                 }
	        }
	        catch (Exception ex)
	        {
	            // Any failure, including from the file service, is only logged and the page stays
	            // as it is.
	            Logger.Write(Level.Error, "FirmwareUpdateView->LoadFirmwareUpdateFileFromSystem Error: " + ex.Message);
	        }	       	       
        }
    }
}
