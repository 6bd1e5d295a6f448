// Stand-in for Messier16.Forms.Controls.PlatformTabbedPage: a TabbedPage with a colour for the selected tab.
using Xamarin.Forms;

namespace Messier16.Forms.Controls
{
    /// <summary>
    /// A tabbed page whose selected tab has its own colour.
    /// </summary>
    public class PlatformTabbedPage : TabbedPage
    {
        /// <summary>
        /// The bindable property of SelectedColor.
        /// </summary>
        public static readonly BindableProperty SelectedColorProperty =
            BindableProperty.Create(nameof(SelectedColor), typeof(Color), typeof(PlatformTabbedPage), Color.Default);

        /// <summary>
        /// The colour of the selected tab.
        /// </summary>
        public Color SelectedColor
        {
            get => (Color)GetValue(SelectedColorProperty);
            set => SetValue(SelectedColorProperty, value);
        }
    }
}
