/*
 * Holds a toolbar title and its toolbar items; both start empty rather than null, so callers can
 * add items directly.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace Welnodex.V16.Mobile.Common
{
    public class ToolbarDefinition
    {
        public ToolbarDefinition()
        {
            Title = string.Empty;
            ItemList = new List<ToolbarItem>();
        }

        public string Title { get; set; }
        public List<ToolbarItem> ItemList { get; set; }
    }
}
