/*
 * Lists OEM timer models with implicit numbers in declaration order, from B10 at 0 to UZ at 52. No
 * member has an explicit value, so inserting or reordering members shifts the number of every
 * later member. That change reaches every place where these values are stored or compared as
 * integers. IDataService.GetOemTypeFromId produces this type from an int id.
 */
namespace Welnodex.V16.Core.Interfaces.Enums
{
    public enum OemTimerType
    {
        //Up to now declared as B10
        B10,
        B15,
        B25,
        C15,
        C25,
        S25,
        W1,
        W2,
        A1,
        A2,
        FMDC15,
        tacticC15,
        tacticC25,
        tasuB25,
        topicaC15,
        /// <summary>
        /// Unknown is 15; Invalid and NO_TYPE below are aliases with that same value.
        /// </summary>
        Unknown,
        Default,
        Essential,
        Exclusiv,
        Plus,
        Compact,
        Trend,
        Easy,
        Premium,
        Premium2Channel,
        Premium3PlusChannel,
        TasuEssential,
        Welnodex,
        Tactic,
        Tactic_Bresser,
        Topica,
        FMD,
        Feig,
        Tags,
        Gardevan,
        B10T2D1,
        USB,
        BluetoothTestTimer,
        TACTIC2_BASIC_10,
        TOPICA2_SMALL_10,
        FMD2_SMALL_10,
        TOPICA2_SMALL_7,
        FMD_SMALL_8_1,
        Gate33,
        WL,
        GL,
        EINS,
        AM,
        GLC,
        AQWDG,
        AMX,
        AMFU,
        /// <summary>
        /// UZ is the last distinct value, 52.
        /// </summary>
        UZ,

        // Other names of the values above, as the callers write them.
        Invalid = Unknown,
        NO_TYPE = Unknown,
    }
}
