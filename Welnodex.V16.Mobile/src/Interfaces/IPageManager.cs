using Welnodex.V16.Core.Interfaces.Services;
using Welnodex.V16.Mobile.Enums;
using Xamarin.Forms;

namespace Welnodex.V16.Mobile.Interfaces
{
    /// <summary>
    /// Opens and closes the app's pages.
    /// </summary>
    public interface IPageManager
    {
        NavigationPage MainPage { get; }

        IDataService DataService { get; }

        void ChangeTabOnHomeView(PageType type);
    }
}
