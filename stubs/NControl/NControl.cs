// Stand-in for NControl and NControl.Controls: their Android renderers need no set-up off-device.
namespace NControl.Droid
{
    /// <summary>
    /// The NControl view renderer.
    /// </summary>
    public static class NControlViewRenderer
    {
        /// <summary>
        /// Registers the renderer; nothing is rendered off-device.
        /// </summary>
        public static void Init()
        {
        }
    }
}

namespace NControl.Controls.Droid
{
    /// <summary>
    /// The NControl.Controls renderers.
    /// </summary>
    public static class NControls
    {
        /// <summary>
        /// Registers the renderers; nothing is rendered off-device.
        /// </summary>
        public static void Init()
        {
        }
    }
}
