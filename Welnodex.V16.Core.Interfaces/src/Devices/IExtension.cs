using System;

namespace Welnodex.V16.Core.Interfaces.Devices
{
    /// <summary>
    /// Interface to let a timer extension object have all properties
    /// </summary>
    public interface IExtension : ITalentoDevice
    {
        /// <summary>
        /// Redeclared from ITalentoDevice. An implementation backs both declarations with one
        /// property unless it implements them explicitly.
        /// </summary>
        Guid Id { get; set; }

        /// <summary>
        /// Device id string as reported by the extension. It is distinct from the Guid Id.
        /// </summary>
        string DeviceID { get; set; }

        /// <summary>
        /// Redeclared from ITalentoDevice with the same signature.
        /// </summary>
        string NativeMac { get; set; }
    }
}
