/*
 * Saves a timer program or application settings to a path and loads each back, with saveFile
 * overloaded on the saved object's type.
 */
using System;

namespace Welnodex.V16.Core.Interfaces.Common
{
    public interface IFileHandler
    {
        void saveFile(String filePath, ITimerProgram timerProgram);
        void saveFile(String filePath, IApplicationSettings configSettings);
        ITimerProgram loadTimerProgram(String path);
        IApplicationSettings loadApplicationConfigFile(String path);
    }
}
