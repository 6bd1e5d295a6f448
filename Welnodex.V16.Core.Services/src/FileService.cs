namespace Welnodex.V16.Core.Services
{
    using Welnodex.V16.Core.Base;
    using Welnodex.V16.Core.Interfaces.Common;
    using Welnodex.V16.Core.Interfaces.Enums;
    using Welnodex.V16.Core.Interfaces.Services;

    public class FileService : IFileService
    {
        /// <summary>
        /// Sets up the shared ApplicationContext singleton with the version and file system, which
        /// LoadFile later reads from.
        /// </summary>
        public void Initialize(OEMVersion version, IFileSystem fileSystem, bool privatePolicyRequiredInOem)
        {
            ApplicationContext.Instance.Initialize(version, fileSystem);
            // If the OEM build does not require a privacy policy, acceptance is recorded as
            // already given; otherwise the setting is left unchanged.
            if (!privatePolicyRequiredInOem)
            {
                ApplicationContext.Instance.Settings.PrivacyPolicyAccepted = true;
            }
        }

        public string LoadFile(string path)
        {
            // Delegates to whatever file system was passed to Initialize.
            return ApplicationContext.Instance.FileSystem.LoadFile(path);
        }
    }
}
