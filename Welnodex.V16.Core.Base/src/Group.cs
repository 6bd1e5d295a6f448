using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using Welnodex.V16.Core.Base.Helper;
using Welnodex.V16.Core.Interfaces.Common;

namespace Welnodex.V16.Core.Base
{
    /// <summary>
    /// A named set of LAN timers, stored as &lt;Group Name GroupId&gt;&lt;Timer Id/&gt;...&lt;/Group&gt;.
    /// </summary>
    public class Group : IGroup
    {
        /// <summary>Name of the group.</summary>
        public string Name { get; set; }

        /// <summary>Key of the group and its file name.</summary>
        public Guid GroupId { get; set; }

        /// <summary>TimerIDs of the timers in the group.</summary>
        public ObservableCollection<Guid> TimerList { get; set; } = new ObservableCollection<Guid>();

        /// <summary>The group as XML.</summary>
        public string ToXml()
        {
            return new XElement(nameof(Group), XmlHelper.Attr("Name", Name), XmlHelper.Attr("GroupId", GroupId),
                TimerList.Select(id => new XElement("Timer", XmlHelper.Attr("Id", id)))).ToString();
        }

        /// <summary>Reads name, id and timers from XML.</summary>
        public void FromXml(string xmlContent)
        {
            var e = XElement.Parse(xmlContent);
            Name = e.ReadString("Name");
            GroupId = e.ReadGuid("GroupId");
            TimerList = new ObservableCollection<Guid>(e.Elements("Timer").Select(x => x.ReadGuid("Id")));
        }
    }
}
