using System.Threading.Tasks;

namespace Welnodex.V16.Mobile.Interfaces
{
    /// <summary>
    /// Short notices shown to the user by the platform.
    /// </summary>
    public interface IMessage
    {
        Task LongAlert(string message);

        Task ShortAlert(string message);
    }
}
