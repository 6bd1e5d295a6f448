using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welnodex.V16.Mobile.OEM
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StyleTALLARA : Application
    {
        /// <summary>
        /// Read before the Application constructor makes this object the current application.
        /// </summary>
        private readonly Application _current = Current;

        /// <summary>
        /// Loads style definitions compiled ahead of time from the paired markup.
        /// </summary>
        public StyleTALLARA()
        {
            InitializeComponent();
            // This object only carries resources, so the running app stays the current one.
            if (_current != null)
            {
                Current = _current;
            }
        }
    }
}
