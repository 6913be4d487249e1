/*
 * Holds process-wide static fields that describe the docked drawer's hardware, network and
 * denomination setup, starting from placeholders such as "n/a", empty strings and zero until other
 * code assigns them, plus enums mapping currency and language names to numeric codes.
 */
namespace SolteNor
{
    using System;

    /// <summary>
    /// ST hardware/system configuration data
    /// </summary>
    internal static class DeviceConfiguration
    {
        /// <summary>
        /// Date data when last system update (TDT) received
        /// </summary>
        static internal DateTime LastSystemUpdate;
        static internal DateTime SystemDatetime;

        static internal int TillNumber = 0;
        static internal string TillName = "n/a";

        static internal string FirmwareVersion = "n/a";
        static internal string STCfile = "n/a";

        static internal string MACaddress = "";
        static internal string IPaddress = "";

        static internal string SubnetMask = "";
        static internal string Gateway = "";

        static internal int NetworkAdapterEnabled = 0;
        static internal int DISEnabled = 0;

        static internal string Currency = "";
        
        static internal int DrawerOpenings = 0;

        static internal int PhysicalCompartments = 0;
        static internal int ActiveCompartments = 0;
        static internal int ActiveCoinCompartments = 0;
        static internal int ActiveNoteCompartments = 0;

        static internal string Language = "";

        static internal int DefaultTCPIpPort = 8086;

        /// <summary>
        /// Both arrays are fixed at 15 elements, like the per-slot arrays in DeviceStatus, so an
        /// index above 14 throws IndexOutOfRangeException.
        /// </summary>
        static internal string[] Denom_Shortnames = new string[15];
        static internal int[] Denom_PenceValues = new int[15];

        /// <summary>
        /// Numbering starts at 1, so a code of 0 matches no named member; in Languages, COD takes 9
        /// rather than continuing at 5.
        /// </summary>
        public enum Currencies
        {
            GBP = 1,
            EUR = 2,
            USD = 3
        }

        public enum Languages
        {
            ENG = 1,
            FRA = 2,
            GER = 3,
            SPA = 4,
            COD = 9
        }
    }
}
