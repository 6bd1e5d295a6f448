/*
 * Holds a single headline text for a headline box control; setting it stores the text and raises a
 * change notification.
 */
namespace Welnodex.V16.Mobile.ViewModels.Controls
{
    public class HeadlineBoxViewModel : BaseViewModel
    {
        #region Fields
        private string _mainText;
        #endregion

        #region Properties
        public string MainText
        {
            get
            {
                return _mainText;
            }
            set
            {
                // Stores and notifies on every assignment, with no equality check.
                _mainText = value;
                OnPropertyChanged("lblDateAsString");
            }
        }
        #endregion


        #region Constructors
        public HeadlineBoxViewModel()
        {

        }
        #endregion
    }
}
