/*
 * Holds customer number, name, address, extra info and a PIN as editable strings, with Clone
 * returning an ICustomerInfo.
 */
namespace Welnodex.V16.Core.Interfaces.Common
{
    public interface ICustomerInfo
    {
        string CustomerNumber { get; set; }
        string CustomerName { get; set; }
        string CustomerAddress { get; set; }
        string CustomerAdditionalInfo { get; set; }
        string PIN { get; set; }

       ICustomerInfo Clone();
    }
}
