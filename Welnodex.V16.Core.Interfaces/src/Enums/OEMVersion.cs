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
        DEV,
        Solbenex,
        WelnodexGMBH,

        // Other names of the versions above, as the callers write them.
        WELNODEX = Welnodex,
        DALVERA = Dalvera,
        Talento = Welnodex,
        none = Unknown,
    }
}
