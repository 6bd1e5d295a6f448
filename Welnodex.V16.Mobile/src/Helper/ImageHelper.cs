/*
 * Maps each ItemType to an image file name and builds tappable Image views from those names. The
 * file names sit in static readonly string fields, and a private dictionary from ItemType to file
 * name picks out the ones that GetSource can resolve. GetClickableViewElement looks up the name,
 * sizes the Image for the platform, and tags it by storing the ItemType in the view's resources
 * under the type's name. GetImageWithClickEvent adds a tap recognizer to such a view.
 * IsImageFromType and GetImageType later read that tag back, so they depend on views built through
 * GetClickableViewElement.
 */
using System.Collections.Generic;
using System.Linq;
using Welnodex.V16.Mobile.Definitions;
using Welnodex.V16.Mobile.Enums;
using Welnodex.V16.Mobile.Views;
using Xamarin.Forms;

namespace Welnodex.V16.Mobile.Helper
{
    /// <summary>
    /// Maps toolbar, table and device item types to image file names used as Image sources.
    /// </summary>
    public static class ImageHelper
    {
        /// <summary>
        /// Each field is static readonly rather than const, so code in other assemblies reads the
        /// file name at run time instead of compiling in a copy. The value must match the image
        /// asset's file name for the Image to find it.
        /// </summary>
        public static readonly string SOURCE_ADD = "add.png";
        public static readonly string SOURCE_ADD_AND_NEW = "add_and_new.png";
        /// <summary>
        /// ItemType.AddInactive resolves to this file and ItemType.Add to add.png, so callers
        /// switch between the two looks by changing the type they pass to GetSource.
        /// </summary>
        public static readonly string SOURCE_ADD_INACTIVE = "add_inactive.png";
        /// <summary>
        /// Some constants share one file: check.png serves save-and-continue, continue and check,
        /// and change.png serves change PIN and update. Replacing one of these files changes every
        /// use.
        /// </summary>
        public static readonly string SOURCE_BACK = "appbar_arrow_corner.png";
        /// <summary>
        /// This is the same string as SOURCE_CONTINUE and SOURCE_CHECK, so comparing two of these
        /// values to tell the actions apart reports them equal.
        /// </summary>
        public static readonly string SOURCE_SAVE_AND_CONTINUE = "check.png";
        public static readonly string SOURCE_CONTINUE = "check.png";
        public static readonly string SOURCE_CANCEL = "appbar_close.png";
        public static readonly string SOURCE_CHANNELS = "appbar_connect.png";
        public static readonly string SOURCE_MANUAL_HANDLING = "appbar_cursor_hand.png";
        public static readonly string SOURCE_CONFIGURATION = "appbar_lines_horizontal_4.png";
        /// <summary>
        /// The file name does not follow the constant's name, so look up the asset by the string
        /// value rather than by the constant.
        /// </summary>
        public static readonly string SOURCE_FIRMWARE_UPDATE = "appbar_social_twitter_retweet.png";
        public static readonly string SOURCE_APPLY_TEMPLATE = "apply_template.png";
        public static readonly string SOURCE_ARROW_DOWN = "arrow_down.png";
        public static readonly string SOURCE_ARROW_UP = "arrow_up.png";
        /// <summary>
        /// SOURCE_WITHOUT_CALENDAR is the calendar_31 file with a _without suffix. Neither calendar
        /// constant has an ItemType entry, so GetSource cannot return them.
        /// </summary>
        public static readonly string SOURCE_CALENDAR = "calendar_31.png";
        public static readonly string SOURCE_WITHOUT_CALENDAR = "calendar_31_without.png";
        public static readonly string SOURCE_CHART = "chart.png";
        public static readonly string SOURCE_TIME = "clock.png";
        public static readonly string SOURCE_TIME_INACTIVE = "clock_inactive.png";
        public static readonly string SOURCE_CONNECT = "connect.png";
        public static readonly string SOURCE_CYCLE = "cycle.png";
        public static readonly string SOURCE_CYCLE_INACTIVE = "cycle_inactive.png";
        /// <summary>
        /// The four timer data-state constants form two pairs, up-to-date and update, each with an
        /// active and an inactive file. None of them is in ItemImage, so GetSource cannot return
        /// them.
        /// </summary>
        public static readonly string SOURCE_TIMER_UP_TO_DATE_ACTIVE = "data_up_to_date_active.png";
        public static readonly string SOURCE_TIMER_UP_TO_DATE_INACTIVE = "data_up_to_date_inactive.png";
        public static readonly string SOURCE_TIMER_UPDATE_ACTIVE = "data_update_active.png";
        public static readonly string SOURCE_TIMER_UPDATE_INACTIVE = "data_update_inactive.png";
        public static readonly string SOURCE_DELETE = "delete.png";
        public static readonly string SOURCE_DISCONNECT = "disconnect.png";
        public static readonly string SOURCE_EDIT = "edit.png";
        public static readonly string SOURCE_FILTER = "filter.png";
        public static readonly string SOURCE_IMPULSE = "impulse.png";
        public static readonly string SOURCE_IMPULSE_INACTIVE = "impulse_inactive.png";
        public static readonly string SOURCE_RECEIVE = "inbox_in.png";
        public static readonly string SOURCE_SEND = "inbox_out.png";
        /// <summary>
        /// The manual mode icons come as active and inactive pairs for auto, fixoff, fixon and
        /// override. None of these is in ItemImage; ItemType.ManualHandling resolves to
        /// SOURCE_MANUAL_HANDLING instead.
        /// </summary>
        public static readonly string SOURCE_MANUAL_AUTO_ACTIVE = "manual_auto_active.png";
        public static readonly string SOURCE_MANUAL_AUTO_INACTIVE = "manual_auto_inactive.png";
        public static readonly string SOURCE_MANUAL_FIXOFF_ACTIVE = "manual_fixoff_active.png";
        public static readonly string SOURCE_MANUAL_FIXOFF_INACTIVE = "manual_fixoff_inactive.png";
        public static readonly string SOURCE_MANUAL_FIXON_ACTIVE = "manual_fixon_active.png";
        public static readonly string SOURCE_MANUAL_FIXON_INACTIVE = "manual_fixon_inactive.png";
        public static readonly string SOURCE_MANUAL_OVERRIDE_ACTIVE = "manual_override_active.png";
        public static readonly string SOURCE_MANUAL_OVERRIDE_INACTIVE = "manual_override_inactive.png";
        /// <summary>
        /// The astro correction images are stored under the file names shown here, so renaming the
        /// constant does not rename the asset.
        /// </summary>
        public static readonly string SOURCE_ASTRO_CORRECTION_ACTIVE = "neumann_active.png";
        public static readonly string SOURCE_ASTRO_CORRECTION_INACTIVE = "neumann_inactive.png";
        public static readonly string SOURCE_OUT_OF_SYNC = "out_of_sync.png";
        /// <summary>
        /// ItemType.ToolBarAdd resolves to this plus.png file, not to SOURCE_ADD.
        /// </summary>
        public static readonly string SOURCE_PLUS = "plus.png";
        public static readonly string SOURCE_RANDOM_OFF = "random_off.png";
        public static readonly string SOURCE_RANDOM_OFF_INACTIVE = "random_off_inactive.png";
        public static readonly string SOURCE_RANDOM_ON = "random_on.png";
        public static readonly string SOURCE_RANDOM_ON_INACTIVE = "random_on_inactive.png";
        public static readonly string SOURCE_SAVE = "save.png";
        public static readonly string SOURCE_SAVE_AND_NEW = "save_and_new.png";
        public static readonly string SOURCE_SCHEDULE = "schedule.png";
        public static readonly string SOURCE_BLUETOOTH_SEARCHING_START = "searching_bluetooth_start.png";
        public static readonly string SOURCE_SETTINGS = "settings.png";
        public static readonly string SOURCE_SHARE = "share.png";
        /// <summary>
        /// ItemType.ToolBarShare resolves to SOURCE_SHARE, share.png, not to this file.
        /// </summary>
        public static readonly string SOURCE_TOOLBAR_SHARE = "share_small.png";
        /// <summary>
        /// Sunrise and Sunset, with their Inactive types, are the only sun icons reachable through
        /// GetSource. The pre and post variants and the table sunrise and sunset files are not in
        /// ItemImage.
        /// </summary>
        public static readonly string SOURCE_SUNRISE = "sunrise.png";
        public static readonly string SOURCE_SUNRISE_INACTIVE = "sunrise_inactive.png";
        public static readonly string SOURCE_SUNRISE_POST_ACTIVE = "sunrise_post_active.png";
        public static readonly string SOURCE_SUNRISE_POST_INACTIVE = "sunrise_post_inactive.png";
        public static readonly string SOURCE_SUNRISE_PRE_ACTIVE = "sunrise_pre_active.png";
        public static readonly string SOURCE_SUNRISE_PRE_INACTIVE = "sunrise_pre_inactive.png";
        public static readonly string SOURCE_SUNSET = "sunset.png";
        public static readonly string SOURCE_SUNSET_INACTIVE = "sunset_inactive.png";
        public static readonly string SOURCE_SUNSET_POST_ACTIVE = "sunset_post_active.png";
        public static readonly string SOURCE_SUNSET_POST_INACTIVE = "sunset_post_inactive.png";
        public static readonly string SOURCE_SUNSET_PRE_ACTIVE = "sunset_pre_active.png";
        public static readonly string SOURCE_SUNSET_PRE_INACTIVE = "sunset_pre_inactive.png";
        public static readonly string SOURCE_SYNC = "sync.png";
        /// <summary>
        /// SOURCE_PULL_FROM_TIMER uses sync_to_device.png and SOURCE_PUSH_TO_TIMER uses
        /// sync_to_timer.png, so each file is named for where the data ends up.
        /// </summary>
        public static readonly string SOURCE_PULL_FROM_TIMER = "sync_to_device.png";
        public static readonly string SOURCE_PUSH_TO_TIMER = "sync_to_timer.png";
        public static readonly string SOURCE_TABLE = "table.png";
        public static readonly string SOURCE_TABLE_ADD_TEMPLATE = "table_add.png";
        public static readonly string SOURCE_TABLE_ARROW_DOWN = "table_arrow_down.png";
        public static readonly string SOURCE_TABLE_ARROW_UP = "table_arrow_up.png";
        public static readonly string SOURCE_TABLE_DELETE = "table_delete.png";
        public static readonly string SOURCE_TABLE_EDIT = "table_edit.png";
        public static readonly string SOURCE_TABLE_ADD = "table_plus.png";
        public static readonly string SOURCE_TABLE_START_SEARCH_DEVICES = "table_start_searching.png";
        public static readonly string SOURCE_TABLE_STOP_SEARCHING_DEVICES = "table_stop_searching.png";
        public static readonly string SOURCE_TABLE_SUNRISE = "table_sunrise.png";
        public static readonly string SOURCE_TABLE_SUNSET = "table_sunset.png";
        /// <summary>
        /// CLOSED uses the checked file and OPEN the unchecked one. Only the two inactive variants
        /// are in ItemImage, as SwitchClosedInactive and SwitchOpenedInactive, so GetSource cannot
        /// return the active files.
        /// </summary>
        public static readonly string SOURCE_SWITCH_CLOSED = "time_command_checked.png";
        public static readonly string SOURCE_SWITCH_CLOSED_INACTIVE = "time_command_checked_inactive.png";
        public static readonly string SOURCE_SWITCH_OPEN = "time_command_unchecked.png";
        public static readonly string SOURCE_SWITCH_OPEN_INACTIVE = "time_command_unchecked_inactive.png";
        public static readonly string SOURCE_TIMER_DEVICE_WELNODEX_OFFLINE = "timer_device_welnodex_offline.png";
        public static readonly string SOURCE_TIMER_DEVICE_DALVERA_OFFLINE = "timer_device_dalvera_offline.png";
        /// <summary>
        /// The offline and online device icons do not all follow one naming pattern. Some use a
        /// timer_device_ prefix and others use a _smart suffix, so match each file name exactly.
        /// </summary>
        public static readonly string SOURCE_TIMER_DEVICE_FMD_OFFLINE = "FMD_smart_offline.png";
        public static readonly string SOURCE_TIMER_DEVICE_TACTIC_OFFLINE = "tactic_smart_offline.png";
        public static readonly string SOURCE_TIMER_DEVICE_TASU_OFFLINE = "tasu_smart_offline.png";
        public static readonly string SOURCE_TIMER_DEVICE_TOPICA_OFFLINE = "topica_smart_offline.png";
        public static readonly string SOURCE_TIMER_DEVICE_WELNODEX_ONLINE = "timer_device_welnodex_online.png";
        public static readonly string SOURCE_TIMER_DEVICE_DALVERA_ONLINE = "timer_device_dalvera_online.png";
        public static readonly string SOURCE_TIMER_DEVICE_FMD_ONLINE = "FMD_smart_online.png";
        public static readonly string SOURCE_TIMER_DEVICE_TACTIC_ONLINE = "tactic_smart_online.png";
        public static readonly string SOURCE_TIMER_DEVICE_TASU_ONLINE = "tasu_smart_online.png";
        public static readonly string SOURCE_TIMER_DEVICE_TOPICA_ONLINE = "topica_smart_online.png";
        /// <summary>
        /// B10 has a single device image with no online and offline split, so
        /// ItemType.TimerDeviceB10 gives the same file whatever the connection state.
        /// </summary>
        public static readonly string SOURCE_TIMER_DEVICE_B10 = "B10_timer.png";
        /// <summary>
        /// Neither gardevan constant has an entry in ItemImage, so GetSource cannot return them.
        /// </summary>
        public static readonly string SOURCE_TIMER_DEVICE_GARDEVAN_OFFLINE = "gardevan_smart_offline.png";
        public static readonly string SOURCE_TIMER_DEVICE_GARDEVAN_ONLINE = "gardevan_smart_online.png";
        /// <summary>
        /// The table variants are the _small versions of the device and template icons above. Keep
        /// each pair in step when adding a device.
        /// </summary>
        public static readonly string SOURCE_TABLE_TIMER_DEVICE_WELNODEX_OFFLINE = "timer_device_welnodex_offline_small.png";
        public static readonly string SOURCE_TABLE_TIMER_DEVICE_DALVERA_OFFLINE = "timer_device_dalvera_offline_small.png";
        public static readonly string SOURCE_TABLE_TIMER_DEVICE_FMD_OFFLINE = "FMD_smart_offline_small.png";
        public static readonly string SOURCE_TABLE_TIMER_DEVICE_TACTIC_OFFLINE = "tactic_smart_offline_small.png";
        public static readonly string SOURCE_TABLE_TIMER_DEVICE_TASU_OFFLINE = "tasu_smart_offline_small.png";
        public static readonly string SOURCE_TABLE_TIMER_DEVICE_TOPICA_OFFLINE = "topica_smart_offline_small.png";
        public static readonly string SOURCE_TABLE_TIMER_DEVICE_WELNODEX_ONLINE = "timer_device_welnodex_online_small.png";
        public static readonly string SOURCE_TABLE_TIMER_DEVICE_DALVERA_ONLINE = "timer_device_dalvera_online_small.png";
        public static readonly string SOURCE_TABLE_TIMER_DEVICE_FMD_ONLINE = "FMD_smart_online_small.png";
        public static readonly string SOURCE_TABLE_TIMER_DEVICE_TACTIC_ONLINE = "tactic_smart_online_small.png";
        public static readonly string SOURCE_TABLE_TIMER_DEVICE_TASU_ONLINE = "tasu_smart_online_small.png";
        public static readonly string SOURCE_TABLE_TIMER_DEVICE_TOPICA_ONLINE = "topica_smart_online_small.png";
        public static readonly string SOURCE_TABLE_TIMER_DEVICE_B10 = "B10_timer_small.png";
        /// <summary>
        /// None of the template constants, full-size or _small, has an ItemType entry, so GetSource
        /// cannot return them.
        /// </summary>
        public static readonly string SOURCE_TIMER_TEMPLATE = "timer_template.png";
        public static readonly string SOURCE_TABLE_TIMER_TEMPLATE = "timer_template_small.png";
        public static readonly string SOURCE_TIMER_TEMPLATE_B10 = "B10_timer_template.png";
        public static readonly string SOURCE_TABLE_TIMER_TEMPLATE_B10 = "B10_timer_template_small.png";
        public static readonly string SOURCE_TIMER_TEMPLATE_FMD = "fmd_vektor.png";
        public static readonly string SOURCE_TABLE_TIMER_TEMPLATE_FMD = "fmd_vektor_small.png";
        public static readonly string SOURCE_TIMER_TEMPLATE_TACTIC = "tactic_vektor.png";
        public static readonly string SOURCE_TABLE_TIMER_TEMPLATE_TACTIC = "tactic_vektor_small.png";
        public static readonly string SOURCE_TIMER_TEMPLATE_TASU = "tasu_vektor.png";
        public static readonly string SOURCE_TABLE_TIMER_TEMPLATE_TASU = "tasu_vektor_small.png";
        public static readonly string SOURCE_TIMER_TEMPLATE_TOPICA = "topica_vektor.png";
        public static readonly string SOURCE_TABLE_TIMER_TEMPLATE_TOPICA = "topica_vektor_small.png";
        public static readonly string SOURCE_TIMER_TEMPLATE_GARDEVAN = "gardevan_vektor.png";
        public static readonly string SOURCE_TOOL_BAR_SETTINGS = "tool_bar_settings.png";
        /// <summary>
        /// ItemType.ToolBarStartSearching and ToolBarStopSearching resolve to the tool_bar_ start
        /// and stop files. The inactive start file and the table_ searching files are not in
        /// ItemImage.
        /// </summary>
        public static readonly string SOURCE_TOOL_BAR_START_SEARCHING = "tool_bar_start_searching.png";
        public static readonly string SOURCE_TOOL_BAR_START_SEARCHING_INACTIVE = "tool_bar_start_searching_inactive.png";
        public static readonly string SOURCE_TOOL_BAR_STOP_SEARCHING = "tool_bar_stop_searching.png";
        public static readonly string SOURCE_TOOL_BAR_TEMPLATES = "tool_bar_templates.png";
        public static readonly string SOURCE_TOOL_BAR_TIMER = "tool_bar_timer.png";
        public static readonly string SOURCE_TOOL_BAR_TIMER_DARK = "tool_bar_timer_dark.png";
        /// <summary>
        /// The _DARK timer and group files sit beside the plain ones. ItemType.Group resolves only
        /// to the plain tool_bar_timer_group.png.
        /// </summary>
        public static readonly string SOURCE_TOOL_BAR_TIMER_GROUP = "tool_bar_timer_group.png";
        public static readonly string SOURCE_TOOL_BAR_TIMER_GROUP_DARK = "tool_bar_timer_group_dark.png";
        public static readonly string SOURCE_NEXT = "next.png";
        public static readonly string SOURCE_AWS = "aws.png";
        public static readonly string SOURCE_AWS_ACTIVE = "aws_active_colored.png";
        public static readonly string SOURCE_AWS_INACTIVE = "aws_inactive_colored.png";
        public static readonly string SOURCE_AWS_ADD = "aws_add.png";
        /// <summary>
        /// The aws add, upload, active and inactive icons each have a _light file beside the plain
        /// or colored one. None of these is in ItemImage, so GetSource cannot return them.
        /// </summary>
        public static readonly string SOURCE_AWS_ADD_LIGHT = "aws_add_light.png";
        public static readonly string SOURCE_AWS_UPLOAD = "aws_upload.png";
        public static readonly string SOURCE_AWS_UPLOAD_LIGHT = "aws_upload_light.png";
        public static readonly string SOURCE_AWS_ACTIVE_LIGHT = "aws_active_light.png";
        public static readonly string SOURCE_AWS_INACTIVE_LIGHT = "aws_inactive_light.png";
        public static readonly string SOURCE_AWS_LOGIN = "login.png";
        public static readonly string SOURCE_AWS_LOGOUT = "logout.png";
        public static readonly string SOURCE_AWS_REGISTRATION = "registration.png";
        public static readonly string SOURCE_AWS_CHANGE_USER = "user.png";
        public static readonly string SOURCE_NETWORK = "network.png";
        public static readonly string SOURCE_NETWORK_ONLINE = "network_online.png";
        public static readonly string SOURCE_NETWORK_OFFLINE = "network_offline.png";
        public static readonly string SOURCE_TOOL_BAR_LAN_GATEWAY = "tool_bar_lan_gateway.png";
        public static readonly string SOURCE_LAN_GATEWAY = "lan_gateway.png";
        public static readonly string SOURCE_CHECK = "check.png";
        public static readonly string SOURCE_LOCKED = "lock.png";
        public static readonly string SOURCE_UNLOCKED = "unlock.png";
        /// <summary>
        /// Setting and removing a PIN use the light lock and light delete files rather than
        /// lock.png and delete.png.
        /// </summary>
        public static readonly string SOURCE_SET_PIN = "lock_light.png";
        public static readonly string SOURCE_CHANGE_PIN = "change.png";
        public static readonly string SOURCE_REMOVE_PIN = "delete_light.png";
        public static readonly string SOURCE_RESET = "reset.png";
        public static readonly string SOURCE_QUESTION = "question.png";
        public static readonly string SOURCE_SELECT_FILE = "select_file.png";
        public static readonly string SOURCE_CLOSE = "close.png";
        public static readonly string SOURCE_UPDATE = "change.png";

        /// <summary>
        /// Only the types listed here can be resolved by GetSource. Adding an ItemType without an
        /// entry makes lookups for it throw.
        /// </summary>
        private static readonly Dictionary<ItemType, string> ItemImage = new Dictionary<ItemType, string>() {
            { ItemType.Add, SOURCE_ADD },
            { ItemType.AddInactive, SOURCE_ADD_INACTIVE },
            { ItemType.Delete, SOURCE_DELETE },
            { ItemType.Channels, SOURCE_CHANNELS },
            { ItemType.Edit, SOURCE_EDIT },
            { ItemType.Configuration, SOURCE_CONFIGURATION },
            { ItemType.ManualHandling, SOURCE_MANUAL_HANDLING },
            { ItemType.ToolBarAdd, SOURCE_PLUS },
            { ItemType.ToolBarStartSearching, SOURCE_TOOL_BAR_START_SEARCHING },
            { ItemType.ToolBarStopSearching, SOURCE_TOOL_BAR_STOP_SEARCHING },
            { ItemType.ArrowDown, SOURCE_ARROW_DOWN },
            { ItemType.ArrowUp, SOURCE_ARROW_UP },
            { ItemType.Sunrise, SOURCE_SUNRISE },
            { ItemType.SunriseInactive, SOURCE_SUNRISE_INACTIVE },
            { ItemType.Sunset, SOURCE_SUNSET },
            { ItemType.SunsetInactive, SOURCE_SUNSET_INACTIVE },
            { ItemType.SwitchOpenedInactive, SOURCE_SWITCH_OPEN_INACTIVE },
            { ItemType.SwitchClosedInactive, SOURCE_SWITCH_CLOSED_INACTIVE },
            { ItemType.ToolBarSave, SOURCE_SAVE },
            { ItemType.ToolBarShare, SOURCE_SHARE },
            { ItemType.ToolBarSettings, SOURCE_SETTINGS },
            { ItemType.Cancel, SOURCE_CANCEL },
            { ItemType.Impulse, SOURCE_IMPULSE },
            { ItemType.ImpulseInactive, SOURCE_IMPULSE_INACTIVE },
            { ItemType.Cycle, SOURCE_CYCLE },
            { ItemType.CycleInactive, SOURCE_CYCLE_INACTIVE },
            { ItemType.RandomOff, SOURCE_RANDOM_OFF },
            { ItemType.RandomOn, SOURCE_RANDOM_ON },
            { ItemType.RandomOffInactive, SOURCE_RANDOM_OFF_INACTIVE },
            { ItemType.RandomOnInactive, SOURCE_RANDOM_ON_INACTIVE },
            { ItemType.Time, SOURCE_TIME },
            { ItemType.TimeInactive, SOURCE_TIME_INACTIVE },
            { ItemType.TimerDeviceWelnodexOnline, SOURCE_TIMER_DEVICE_WELNODEX_ONLINE },
            { ItemType.TimerDeviceWelnodexOffline, SOURCE_TIMER_DEVICE_WELNODEX_OFFLINE },
            { ItemType.TimerDeviceDalveraOnline, SOURCE_TIMER_DEVICE_DALVERA_ONLINE },
            { ItemType.TimerDeviceDalveraOffline, SOURCE_TIMER_DEVICE_DALVERA_OFFLINE },
            { ItemType.TimerDeviceB10, SOURCE_TIMER_DEVICE_B10 },
            { ItemType.TableAdd, SOURCE_TABLE_ADD },
            { ItemType.TableArrowDown, SOURCE_TABLE_ARROW_DOWN },
            { ItemType.TableArrowUp, SOURCE_TABLE_ARROW_UP },
            { ItemType.TableEdit, SOURCE_TABLE_EDIT },
            { ItemType.TableDelete, SOURCE_TABLE_DELETE },
            { ItemType.Group, SOURCE_TOOL_BAR_TIMER_GROUP },
            { ItemType.TimerDeviceFMDOnline, SOURCE_TIMER_DEVICE_FMD_ONLINE },
            { ItemType.TimerDeviceFMDOffline, SOURCE_TIMER_DEVICE_FMD_OFFLINE },
            { ItemType.TimerDeviceTacticOnline, SOURCE_TIMER_DEVICE_TACTIC_ONLINE },
            { ItemType.TimerDeviceTacticOffline, SOURCE_TIMER_DEVICE_TACTIC_OFFLINE },
            { ItemType.TimerDeviceTasuOnline, SOURCE_TIMER_DEVICE_TASU_ONLINE },
            { ItemType.TimerDeviceTasuOffline, SOURCE_TIMER_DEVICE_TASU_OFFLINE },
            { ItemType.TimerDeviceTopicaOnline, SOURCE_TIMER_DEVICE_TOPICA_ONLINE },
            { ItemType.TimerDeviceTopicaOffline, SOURCE_TIMER_DEVICE_TOPICA_OFFLINE }
        };

        /// <summary>
        /// Returns the stored file name string. Xamarin.Forms converts a string implicitly to an
        /// ImageSource when it is assigned to Image.Source, which is how GetClickableViewElement
        /// uses it. For example, ItemType.Cancel gives appbar_close.png.
        /// </summary>
        public static string GetSource(ItemType type) {
            // The indexer throws KeyNotFoundException for a type that is missing from ItemImage;
            // there is no fallback image.
            return ItemImage[type];
        }

        /// <summary>
        /// This works only for views built by GetClickableViewElement, which store the type's name
        /// as a resource key.
        /// </summary>
        public static bool IsImageFromType(View image, ItemType type) {
            // Matches by key string only. The check is true whenever any resource exists under the
            // type's name, and false for a view whose resources were replaced. An enum value with
            // no defined name turns into its number text, so (ItemType)999 looks for the key
            // "999".
            return image.Resources.ContainsKey(type.ToString());
        }


        /// <summary>
        /// Builds a fresh Image on each call, so one ItemType can back many views. An unmapped type
        /// throws inside GetSource before any view is created. The return type is View, so callers
        /// that need Image members, such as GetImageType, must cast.
        /// </summary>
        public static View GetClickableViewElement(ItemType type) {

            // Height is HEADLINE_HEIGHT_LARGE scaled by 0.9 on Android and by 0.75 on every other
            // platform. With a headline height of 40, that gives 36 on Android and 30 elsewhere.
            // The single resource entry is keyed by the type's name and holds the boxed ItemType.
            // It is the tag that IsImageFromType and GetImageType read back.
            var image = new Image()
            {
                Source = GetSource(type),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = Const.HEADLINE_HEIGHT_LARGE * (Device.RuntimePlatform == Device.Android ? 0.9 : 0.75),
                Resources = new ResourceDictionary() { {type.ToString(), type }}
			};

            
            // The image is returned without any gesture recognizer; GetImageWithClickEvent adds
            // one when the view must respond to taps.
            return image;
        }

        /// <summary>
        /// The same recognizer instance can be passed for many images; the handler tells them apart
        /// through GetImageType.
        /// </summary>
        public static View GetImageWithClickEvent(ItemType type, TapGestureRecognizer recognizer) {
            // The image is built and tagged first, so the recognizer's handler can later identify
            // it through GetImageType.
            var image = GetClickableViewElement(type);
            // The view comes new from GetClickableViewElement with no recognizers, so after this
            // line it holds exactly this one.
            image.GestureRecognizers.Add(recognizer);

            return image;
        }

        /// <summary>
        /// Reads the first resource value, which is the ItemType that GetClickableViewElement
        /// stored as the only entry. If other resources are added to the image later, the first
        /// value may no longer be that tag. Both branches yield an ItemType, so the nullable result
        /// is never null, and a HasValue check cannot detect an untagged image.
        /// </summary>
        public static ItemType? GetImageType(Image image) {
            // First() throws on an image with no resources. If the first value is not an ItemType,
            // the result is the enum value 0 rather than null.
            return (image.Resources.Values.First() is ItemType) ? 
                (ItemType)image.Resources.Values.First() : 0;
        }


        /// <summary>
        /// Returns the icon unchanged.
        /// </summary>
        public static View GetFormatedIcon(View icon) {
            // Callers get back the same instance they passed in, so any change made through the
            // result also applies to the original view.
            return icon;
        }
    }
}
