using System;
using System.Linq;
using Welnodex.V16.Core.Base.Helper;
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Devices;
using Welnodex.V16.Core.Interfaces.Utils.Logging;

namespace Welnodex.V16.Core.Base
{
    /// <summary>
    /// Keeps DataManager.TimerList and the timer files (one &lt;TimerID&gt;.tsml per timer or template) in step.
    /// </summary>
    public class TimerManager
    {
        /// <summary>The manager of the app.</summary>
        public static TimerManager Instance { get; } = new TimerManager();

        /// <summary>Adds a timer to the list; false when its TimerID is there already.</summary>
        public bool AddTimer(ITimer timer)
        {
            if (GetTimerById(timer.TimerID) != null)
            {
                return false;
            }
            DataManager.Instance.TimerList.Add(timer);
            return true;
        }

        /// <summary>Removes a timer from the list and deletes its file.</summary>
        public void DeleteTimer(Guid timerId)
        {
            var timer = GetTimerById(timerId);
            if (timer != null)
            {
                DataManager.Instance.TimerList.Remove(timer);
            }
            ApplicationContext.Instance.FileSystem.DeleteFile(DataHelper.GetTimerPathById(timerId));
        }

        /// <summary>The timer or template with this TimerID, or null.</summary>
        public ITimer GetTimerById(Guid timerId)
        {
            return DataManager.Instance.TimerList.FirstOrDefault(x => x.TimerID == timerId);
        }

        /// <summary>Writes the timer's file; on success its program counts as saved.</summary>
        public bool SaveTimer(ITimer timer)
        {
            var ok = ApplicationContext.Instance.FileSystem.SaveFile(DataHelper.GetTimerPathById(timer.TimerID), timer.ToXml().ToString());
            if (!ok)
            {
                Logger.Write(Level.Error, $"{nameof(TimerManager)}->{nameof(SaveTimer)}: {timer.Name} not saved");
            }
            else if (timer.TimerProgram != null)
            {
                timer.TimerProgram.HasChanged = false;
            }
            return ok;
        }
    }
}
