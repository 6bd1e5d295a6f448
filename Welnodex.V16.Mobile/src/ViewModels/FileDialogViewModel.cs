/*
 * Supplies a default export file name and, when the OK command runs, publishes the chosen path
 * through MessagingCenter under the message key "Path", with this view model as sender.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace Welnodex.V16.Mobile.ViewModels
{
    public class FileDialogViewModel : BaseViewModel
    {
        private string _filePath;
        private ICommand _okButtonCommand;

        public FileDialogViewModel()
        {
            // Month and day are not zero-padded, so month 3 gives "3", not "03".
            this.FilePath = $"V16-{DateTime.Now.Year}-{DateTime.Now.Month}-{DateTime.Now.Day}.xml";
        }

        public string FilePath
        {
            get
            {
                return this._filePath;
            }
            set
            {
                if (this._filePath != value)
                {
                    this._filePath = value;
                    this.OnPropertyChanged(nameof(this.FilePath));
                }
            }
        }

        public ICommand SelectedFilePathCommand
        {
            get
            {
                // Created lazily on first read; the setter can replace it.
                return this._okButtonCommand ?? (this._okButtonCommand = new Command(this.HandleSelectedFilePath));
            }
            set
            {
                this._okButtonCommand = value;
            }
        }

        private void HandleSelectedFilePath()
        {
            MessagingCenter.Send(this, "Path", this.FilePath);
        }
    }
}
