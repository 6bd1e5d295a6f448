/*
 * Holds translation keys as constants, so callers refer to a key by name instead of typing its
 * string.
 */
namespace Welnodex.V16.Mobile.Resources.Localization
{
    /// <summary>
    /// Translation keys of the firmware update.
    /// </summary>
    public static class LocalisationKeys
    {
        /// <summary>
        /// nameof gives the identifier itself, so each value equals its own name, for example
        /// "backUpRequired".
        /// </summary>
        public const string backUpRequired = nameof(backUpRequired);
        public const string channelExtension = nameof(channelExtension);
        public const string error = nameof(error);
        public const string programReceiveError = nameof(programReceiveError);
        public const string timer = nameof(timer);
        public const string updateFileNotFound = nameof(updateFileNotFound);
    }
}
