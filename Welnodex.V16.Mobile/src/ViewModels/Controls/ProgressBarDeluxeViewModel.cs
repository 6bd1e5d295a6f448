/*
 * Empty internal class with only a parameterless constructor and no state.
 */
namespace Welnodex.V16.Mobile.ViewModels.Controls
{
    class ProgressBarDeluxeViewModel 
    {
        public ProgressBarDeluxeViewModel()
        {
            
        }
    }
}
