/*
 * Twelve translation keys, sorted alphabetically. Since the name is the key, renaming a member
 * changes which translation it finds.
 */
namespace Welnodex.V16.Mobile.Common
{
    /// <summary>
    /// Translation keys, used by their names.
    /// </summary>
    public enum DbWords
    {
        checkFirstConnection,
        details,
        failedToReadData,
        lanGateway,
        lanGatewaySettings,
        networkConfiguration,
        noIpAdr,
        oneOrMoreTimerLocked,
        pinFailed,
        readsuccess,
        sendingError,
        transmitsuccess
    }
}
