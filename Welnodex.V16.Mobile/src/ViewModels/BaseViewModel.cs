/*
 * Shared base for the view models, holding the data service, the Unity container and the resolved
 * IDevice. It derives screen facts from the device display and provides change notification along
 * with timed notification and error messages. Its own PropertyChanged event hides the one from
 * BindableObject, and OnPropertyChanged raises only this new event. The three-argument constructor
 * wires the services, while the parameterless one leaves them null and assumes a small device.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Welnodex.V16.Core.Interfaces.Devices;
using Welnodex.V16.Core.Interfaces.Services;
using Welnodex.V16.Mobile.Common;
using Welnodex.V16.Mobile.Definitions;
using Unity;
using XLabs.Platform.Device;
using Xamarin.Forms;
using IUnityContainer = Unity.IUnityContainer;
using CoreConst = Welnodex.V16.Core.Interfaces.Utils.Definitions.Const;

namespace Welnodex.V16.Mobile.ViewModels
{
    public abstract class BaseViewModel : BindableObject, INotifyPropertyChanged
    {
        private string _errorMessage;
        private string _notificationMessage;
        private int _watchFontSize;
        private string _watchString;

        protected BaseViewModel()
        {
            IsSmallDevice = true;
            NotificationTime = Const.NOTIFICATION_DISPLAY_TIME;
        }

        protected BaseViewModel(IUnityContainer container, IDataService dataService, FormParameters parameters)
        {
            DataService = dataService;
            Container = container;
            FirmwareDevice = container.Resolve<IDevice>();
            // The device counts as small when its screen diagonal in inches is below the shared
            // core limit.
            IsSmallDevice = FirmwareDevice.Display.ScreenSizeInches() < CoreConst.SMALL_DEVICE_MAXIMUM_SIZE;
            // MinimumSize is the shorter side of the display, so a 1080 by 1920 display gives
            // 1080.
            MinimumSize = (FirmwareDevice.Display.Height < FirmwareDevice.Display.Width
                ? FirmwareDevice.Display.Height
                : FirmwareDevice.Display.Width);
            NotificationTime = Const.NOTIFICATION_DISPLAY_TIME;
        }
        #region interfaces

        public IDataService DataService { get; set; }

        public IUnityContainer Container { get; }

        public IDevice FirmwareDevice { get; }

        private bool IsSmallDevice { get; }

        private int MinimumSize { get; }

        #endregion

        #region properties

        public int WatchFontSize
        {
            get => _watchFontSize;
            set
            {
                // Also raising WatchImageSize and the two constraint names lets bindings that
                // depend on the font size recompute. The constraint names are plain strings, so
                // the compiler does not check them after a rename.
                if (WatchFontSize != value)
                {
                    _watchFontSize = value;
                    OnPropertyChanged(nameof(WatchFontSize));
                    OnPropertyChanged(nameof(WatchImageSize));
                    OnPropertyChanged("WatchYConstraint");
                    OnPropertyChanged("WatchXConstraint");
                }
            }
        }

        public int WatchImageSize { get; set; }

        public string WatchString
        {
            get => _watchString;
            set
            {
                if (_watchString != value)
                {
                    _watchString = value;
                    OnPropertyChanged(nameof(WatchString));
                }
            }
        }

        /// <summary>
        /// Typed as object, but it always holds a boxed bool.
        /// </summary>
        public object ShowNotification => !String.IsNullOrEmpty(NotificationMessage);
        public bool ShowErrorMessage => !String.IsNullOrEmpty(ErrorMessage);

        #endregion

        public string NotificationMessage
        {
            get { return _notificationMessage; }
            set
            {
                if (NotificationMessage != value)
                {
                    _notificationMessage = value;
                    OnPropertyChanged(nameof(NotificationMessage));
                    OnPropertyChanged(nameof(ShowNotification));
                    // Each new value schedules a one-shot timer, and returning false stops it from
                    // repeating. After NotificationTime milliseconds the message is set to empty.
                    // That schedules one more timer, whose clear then matches the empty value and
                    // does nothing.
                    Device.StartTimer(TimeSpan.FromMilliseconds(NotificationTime), () =>
                    {
                        NotificationMessage = string.Empty; return false;
                    });
                }
            }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                // There is no equality check, so every assignment raises both names, even when the
                // text is the same.
                _errorMessage = value;
                OnPropertyChanged(nameof(ErrorMessage));
                OnPropertyChanged(nameof(ShowErrorMessage));
            }
        }

        protected double NotificationTime { get; set; }

        /// <summary>
        /// Because INotifyPropertyChanged is listed again on this class, bindings that use the
        /// interface subscribe to this new event rather than to BindableObject's.
        /// </summary>
        public new event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                try
                {
                    // An exception thrown by any handler is swallowed, which also stops the
                    // handlers after it in the invocation list from running.
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
                catch
                {
                    // ignored
                }
            }
        }

        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // Returns false and raises nothing when the default comparer finds the values equal.
            // For example, setting 5 over 5 returns false, while setting 5 over 4 stores the
            // value, raises the caller's property name and returns true.
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected void SaveTimerProgram()
        {
        }

        public virtual void RemoveEvents()
        {
        }
    }
}
