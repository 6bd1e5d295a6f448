/*
 * Holds a timer's customer data, copies it, and maps it to and from one XML element with
 * attributes Number, Name, Address, Info and Pin; ToXml and FromXml use the same attribute names,
 * so data written by one can be read back by the other.
 */
using System.Xml.Linq;
using Welnodex.V16.Core.Base.Helper;
using Welnodex.V16.Core.Interfaces.Common;

namespace Welnodex.V16.Core.Base
{
    /// <summary>
    /// The customer data a timer keeps.
    /// </summary>
    public class CustomerInfo : ICustomerInfo
    {
        /// <summary>Customer number.</summary>
        public string CustomerNumber { get; set; }

        /// <summary>Customer name.</summary>
        public string CustomerName { get; set; }

        /// <summary>Customer address.</summary>
        public string CustomerAddress { get; set; }

        /// <summary>Free text.</summary>
        public string CustomerAdditionalInfo { get; set; }

        /// <summary>PIN of the customer.</summary>
        public string PIN { get; set; }

        /// <summary>A copy of the data.</summary>
        public ICustomerInfo Clone()
        {
            // A shallow copy, but every field is a string, which cannot be changed in place, so
            // setting a property on the copy leaves the original as it was.
            return (ICustomerInfo)MemberwiseClone();
        }

        internal static XElement ToXml(ICustomerInfo c)
        {
            // A null customer gives a null element, not an empty one.
            return c == null ? null : new XElement(nameof(CustomerInfo), XmlHelper.Attr("Number", c.CustomerNumber),
                XmlHelper.Attr("Name", c.CustomerName), XmlHelper.Attr("Address", c.CustomerAddress),
                XmlHelper.Attr("Info", c.CustomerAdditionalInfo), XmlHelper.Attr("Pin", c.PIN));
        }

        internal static CustomerInfo FromXml(XElement e)
        {
            // A null element gives an empty CustomerInfo, so reading never returns null, even
            // where ToXml wrote no element.
            return e == null ? new CustomerInfo() : new CustomerInfo
            {
                CustomerNumber = e.ReadString("Number"), CustomerName = e.ReadString("Name"), CustomerAddress = e.ReadString("Address"),
                CustomerAdditionalInfo = e.ReadString("Info"), PIN = e.ReadString("Pin")
            };
        }
    }
}
