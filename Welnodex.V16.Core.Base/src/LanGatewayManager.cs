using System;
using System.Linq;
using Welnodex.V16.Core.Base.Helper;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Devices;
using Welnodex.V16.Core.Interfaces.Utils.Logging;

namespace Welnodex.V16.Core.Base
{
    /// <summary>
    /// Keeps DataManager.LanGatewayList and the gateway files (one &lt;LanGatewayId&gt;.xml each, timers included) in step.
    /// </summary>
    public class LanGatewayManager
    {
        /// <summary>The manager of the app.</summary>
        public static LanGatewayManager Instance { get; } = new LanGatewayManager();

        /// <summary>Adds a gateway to the list; false when its id is there already.</summary>
        public bool AddLanGateway(ILanGateway lanGateway)
        {
            if (GetLanGatewayById(lanGateway.LanGatewayId) != null)
            {
                return false;
            }
            DataManager.Instance.LanGatewayList.Add(lanGateway);
            return true;
        }

        /// <summary>Deletes the gateway's file and then removes it from the list.</summary>
        public bool DeleteLanGateway(Guid lanGatewayId)
        {
            if (!ApplicationContext.Instance.FileSystem.DeleteFile(DataHelper.GetLanGatewayPathById(lanGatewayId)))
            {
                return false;
            }
            var lanGateway = GetLanGatewayById(lanGatewayId);
            if (lanGateway != null)
            {
                DataManager.Instance.LanGatewayList.Remove(lanGateway);
            }
            return true;
        }

        /// <summary>The gateway with this id, or null.</summary>
        public ILanGateway GetLanGatewayById(Guid lanGatewayId)
        {
            return DataManager.Instance.LanGatewayList.FirstOrDefault(x => x != null && x.LanGatewayId == lanGatewayId);
        }

        /// <summary>The gateway a timer is connected to, or null.</summary>
        public ILanGateway GetLanGatewayByTimerId(Guid timerId)
        {
            return DataManager.Instance.LanGatewayList.FirstOrDefault(x =>
                x?.LanGatewaySettings?.ConnectedTimers.Any(t => t.TimerID == timerId) == true);
        }

        /// <summary>Writes the gateway's file.</summary>
        public bool SaveLanGateway(ILanGateway lanGateway)
        {
            var ok = lanGateway != null &&
                     ApplicationContext.Instance.FileSystem.SaveFile(DataHelper.GetLanGatewayPathById(lanGateway.LanGatewayId), lanGateway.ToXml());
            if (!ok)
            {
                Logger.Write(Level.Error, $"{nameof(LanGatewayManager)}->{nameof(SaveLanGateway)}: {lanGateway?.Name} not saved");
                return false;
            }
            foreach (var timer in lanGateway.LanGatewaySettings?.ConnectedTimers.Where(t => t.TimerProgram != null) ?? Enumerable.Empty<ITimer>())
            {
                timer.TimerProgram.HasChanged = false;
            }
            return true;
        }
    }
}
