/*
 * Exposes the data service's group collection to the view and removes groups through that same
 * service. Groups is read straight from the service on each access, so after a delete a Groups
 * notification is enough for bindings to re-read it.
 */
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Services;
using Welnodex.V16.Core.Interfaces.Utils.Logging;
using Welnodex.V16.Mobile.Common;
using Unity;

namespace Welnodex.V16.Mobile.ViewModels
{
  public class GroupViewModel : BaseViewModel
  {
    public GroupViewModel(IUnityContainer container, IDataService dataService, FormParameters parameters) : base(
      container, dataService, parameters)
    {
    }

    public IGroup SelectedGroup { get; set; }

    /// <summary>
    ///   Gets the Groups.
    /// </summary>
    /// <value>The Groups.</value>
    public System.Collections.ObjectModel.ObservableCollection<IGroup> Groups => DataService.Groups;

    /// <summary>
    ///   Deletes the group.
    /// </summary>
    /// <param name="group">The group.</param>
    public void DeleteGroup(IGroup group)
    {
      DataService.DeleteGroup(group.GroupId);
      // Raised after the service call so bindings read the collection once the group has been
      // removed.
      OnPropertyChanged("Groups");
    }
  }
}
