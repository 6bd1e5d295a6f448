/*
 * File access contract: Initialize takes an OEM version, an IFileSystem and a privacy-policy flag;
 * LoadFile maps a path to a string.
 */
using Welnodex.V16.Core.Interfaces.Common;
using Welnodex.V16.Core.Interfaces.Enums;

namespace Welnodex.V16.Core.Interfaces.Services
{
    public interface IFileService
    {
        void Initialize(OEMVersion version, IFileSystem fileSystem, bool privatePolicyRequiredInOem);

        string LoadFile(string path);
    }
}
