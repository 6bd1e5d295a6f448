/*
 * Six column identifiers, numbered 0 to 5 in declaration order.
 */
namespace Welnodex.V16.Core.Interfaces.Enums
{
    public enum ColumnTimeCommandHeadline
    {
        DropDownUp,
        HeadlineText,
        Placeholder,
        IconAdd,
        IconEdit,
        IconDelete,
    }
}
