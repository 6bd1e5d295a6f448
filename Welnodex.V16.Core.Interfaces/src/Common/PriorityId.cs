/*
 * Five priority levels, VeryLow through VeryHigh, numbered 0 to 4 in declaration order.
 */
namespace Welnodex.V16.Core.Interfaces.Common
{
    public enum PriorityId
    {
        VeryLow,
        Low,
        Medium,
        High,
        VeryHigh
    }
}
