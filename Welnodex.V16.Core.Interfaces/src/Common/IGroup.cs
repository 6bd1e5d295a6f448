/*
 * Holds a named, Guid-identified group of timer ids and converts it to and from an XML string.
 */
using Welnodex.V16.Core.Interfaces.Enums;
using System;
using System.Collections.ObjectModel;

namespace Welnodex.V16.Core.Interfaces.Common
{
    public interface IGroup
    {
        string Name { get; set; }
        Guid GroupId { get; set; }
        ObservableCollection<Guid> TimerList { get; set; }
        string ToXml();
        void FromXml(string xmlContent);
    }
}
