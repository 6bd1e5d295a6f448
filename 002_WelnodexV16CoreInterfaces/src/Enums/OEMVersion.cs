namespace Welnodex.V16.Core.Interfaces.Enums
{
    /// <summary>
    /// Brand variant of the app. It affects file handling, see IFileService.Initialize.
    /// </summary>
    public enum OEMVersion
    {
        Welnodex,
        Dalvera,
        TALLARA,
        Unknown,
    }
}
