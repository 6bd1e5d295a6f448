using System;

namespace Welnodex.V16.Core.Interfaces.Common
{
    /// <summary>
    /// Tells that a file of the app's storage has changed.
    /// </summary>
    public class FileChangedEventArgs : EventArgs
    {
    }
}
