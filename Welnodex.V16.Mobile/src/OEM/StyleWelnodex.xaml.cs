using Xamarin.Forms;
using Xamarin.Forms.Xaml;

// Resharper disable InconsistentNaming

namespace Welnodex.V16.Mobile.OEM
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StyleWelnodex : Application
    {
        /// <summary>
        /// Read before the Application constructor makes this object the current application.
        /// </summary>
        private readonly Application _current = Current;

        /// <summary>
        /// Resources declared in the paired XAML exist only after InitializeComponent runs.
        /// </summary>
        public StyleWelnodex()
        {
            // Must run before any page reads this class's styles.
            InitializeComponent();
            // This object only carries resources, so the running app stays the current one.
            if (_current != null)
            {
                Current = _current;
            }
        }
    }
}
