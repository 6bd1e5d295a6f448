/*
 * Page showing a notification, bound to its view model, with the model's headline as title or
 * "Notification" when the headline is null.
 */
using Welnodex.V16.Mobile.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welnodex.V16.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationView : BaseContentPage
    {
	    public NotificationView(NotificationViewModel model)
        {
	        InitializeComponent();
	        BindingContext = model;
	        
	        PageName = model.Headline ?? "Notification";
        }

        public NotificationViewModel Model { get; private set; }
    }
}
