/*
 * Page that lets the user pick a firmware file and then confirm or decline pushing it to a LAN
 * gateway. The view model bound as BindingContext holds the chosen path and performs the push.
 */
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Utils.Logging;
using Welnodex.V16.Mobile.Common;
using Welnodex.V16.Mobile.ViewModels;
using System;
using System.Linq;
using Xamarin.Forms;
using Logger = Welnodex.V16.Core.Interfaces.Utils.Logging.Logger;

namespace Welnodex.V16.Mobile.Views
{
    public partial class LanFirmwareUpdateView : BaseContentPage
    {
        public LanFirmwareUpdateView(LanFirmwareUpdateViewModel model)
        {
            InitializeComponent();
            BindingContext = model;
            PageName = Localisation.Translate("firmwareUpdate");
        }

        private LanFirmwareUpdateViewModel Model => BindingContext as LanFirmwareUpdateViewModel;

        protected override void OnDisappearing()
        {
        }

        /// <summary>
        /// The available files come as a dictionary whose keys are listed in an action sheet, and
        /// the tapped key maps back to the file path passed to the view model. Cancellation is
        /// detected by comparing the result with the translated cancel label. Any exception is
        /// logged and swallowed, because an async void handler cannot report to its caller.
        /// </summary>
        private async void LoadFirmwareUpdateFileFromSystem(object sender, EventArgs e)
        {
            try
            {
                var files = Model.FileService.GetFirmwareUpdateFiles();
                string CANCEL_BY_USER = Localisation.Translate("cancel");
                string result = await DisplayActionSheet(Localisation.Translate("fileSelect"), CANCEL_BY_USER, null, files.Keys.ToArray());
                if (!result.Equals(CANCEL_BY_USER))
                {
                    Model.SetFirmwareUpdateFilePath(files[result]);
                }
            }
            catch (Exception ex)
            {
                Logger.Write(Level.Error, "LanFirmwareUpdateView->LoadFirmwareUpdateFileFromSystem Error: " + ex.Message);
            }
        }

        private async void OnYesClicked(object sender, EventArgs e)
        {
            // The page closes only after the push task has completed.
            await Model.PushToLanGateway(sender);
            EventCloseCurrentPage(null);
        }

        private void OnNoClicked(object sender, EventArgs e)
        {
            EventCloseCurrentPage(null);
        }
    }
}
