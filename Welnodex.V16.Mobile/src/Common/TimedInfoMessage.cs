/*
 * A bindable info or error message that removes itself from the collection it was given once a
 * timeout elapses. The caller builds it with a level, the text, the owning collection and a
 * timeout in milliseconds, adds it to that collection and calls StartTimer. StartTimer returns the
 * same instance, so creation and start can be chained.
 */
using Welnodex.V16.Core.Interfaces.Common;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Xamarin.Forms;

namespace Welnodex.V16.Mobile.Common
{
    public class TimedInfoMessage : INotifyPropertyChanged
    {
        private readonly ObservableCollection<TimedInfoMessage> _infoMessages;
        private readonly int _timeout;

        public TimedInfoMessage(Level level, string message, ObservableCollection<TimedInfoMessage> infoMessages, int timeout)
        {
            // Only the Error level sets the flag; every other level counts as plain info.
            Error = (level == Level.Error);
            Message = message;
            _timeout = timeout;
            _infoMessages = infoMessages;
        }

        private string _message;
        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;
                OnPropertyChanged(nameof(Message));
            }
        }

        private bool _error;
        public bool Error
        {
            get { return _error; }
            set
            {
                _error = value;
                OnPropertyChanged(nameof(Error));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public TimedInfoMessage StartTimer()
        {
            // Returning false in both paths stops the timer after one run; the removal itself is
            // posted to the main thread.
            Device.StartTimer(TimeSpan.FromMilliseconds(_timeout), () =>
            {
                try
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        _infoMessages.Remove(this);
                    });

                    return false;
                }
                catch (Exception)
                {
                    return false;
                }
            });

            return this;
        }

        public virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                try
                {
                    // Exceptions thrown by subscribers are swallowed, so a failing handler never
                    // reaches the setter's caller.
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
                }
                catch { }
            }
        }
    }
}
