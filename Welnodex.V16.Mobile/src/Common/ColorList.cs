/*
 * Declares an empty type with no members or behavior.
 */
namespace Welnodex.V16.Mobile.Common
{
    public class ColorList {}
}
