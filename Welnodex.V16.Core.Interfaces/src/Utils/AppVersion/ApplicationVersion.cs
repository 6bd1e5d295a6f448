/*
 * Exposes pieces of one fixed dotted version string; every property splits the string on '.' again
 * each time it is read.
 */
namespace Welnodex.V16.Core.Interfaces.Utils.AppVersion
{
    public static class ApplicationVersion
    {
        private static readonly string _versionString = "2.3.9.2700";
        public static string Major => _versionString.Split('.')[0];
        public static string Minor => _versionString.Split('.')[1];
        public static string Patch => _versionString.Split('.')[2];
        public static string Revision => _versionString.Split('.')[3];
        /// <summary>
        /// ShortVersion joins parts 0 to 2, giving 2.3.9; LongVersion joins all four, giving
        /// 2.3.9.2700 back.
        /// </summary>
        public static string ShortVersion => _versionString.Split('.')[0] + "." + _versionString.Split('.')[1] + "." + _versionString.Split('.')[2];
        public static string LongVersion => _versionString.Split('.')[0] + "." + _versionString.Split('.')[1] + "." + _versionString.Split('.')[2] + "." + _versionString.Split('.')[3];
    }
}
