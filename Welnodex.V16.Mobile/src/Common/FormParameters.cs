/*
 * Holds page parameters keyed by PageParameter. IEnumerable plus Add(key, value) allows
 * initializers such as new FormParameters { { key, value } }.
 */
using Welnodex.V16.Mobile.Enums;
using System.Collections;
using System.Collections.Generic;

namespace Welnodex.V16.Mobile.Common
{
    public class FormParameters : IEnumerable
    {
        public Dictionary<PageParameter, object> Parameters { get; set; }

        public FormParameters()
        {
            Parameters = new Dictionary<PageParameter, object>();
        }

        public IEnumerator GetEnumerator()
        {
            return Parameters.GetEnumerator();
        }

        public void Add(PageParameter key, object value)
        {
            // Dictionary.Add throws ArgumentException if the same key is added twice.
            Parameters.Add(key, value);
        }
    }
}
