/*
 * Holds a label text, a unit text and an integer value for a simple picker. Each setter stores the
 * new value and raises a change notification on every assignment, even when the value is
 * unchanged.
 */
namespace Welnodex.V16.Mobile.ViewModels.Controls
{
    public class SimplePickerViewModel : BaseViewModel
    {
        #region Fields
        private string _text;
        private string _unit;
        private int _value;
        #endregion
        #region Properties
        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                _text = value;
                OnPropertyChanged("lblText");
            }
        }

        public string Unit
        {
            get
            {
                return _unit;
            }
            set
            {
                _unit = value;
                OnPropertyChanged("lblUnit");
            }
        }

        /// <summary>
        /// Backed by _value, which reads as 0 until first assigned.
        /// </summary>
        public int PickerValue
        {
            get { return _value; }
            set
            {
                _value = value;
                OnPropertyChanged(nameof(PickerValue));
            }
        }
        #endregion

        public SimplePickerViewModel()
        {
            
        }
    }
}
