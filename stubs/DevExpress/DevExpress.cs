// Stand-in for DevExpress Mobile: the start call and the data grid theme this app sets.
namespace DevExpress.Mobile
{
    /// <summary>
    /// Starts DevExpress Mobile.
    /// </summary>
    public static class Forms
    {
        /// <summary>
        /// Starts the controls; they need nothing off-device.
        /// </summary>
        public static void Init()
        {
        }
    }
}

namespace DevExpress.Mobile.DataGrid.Theme
{
    /// <summary>
    /// The theme of the data grids.
    /// </summary>
    public static class ThemeManager
    {
        /// <summary>
        /// The theme's name, e.g. "Dark".
        /// </summary>
        public static string ThemeName { get; set; }
    }
}
