/*
 * Holds a user's permission switches and builds them from a flag string in which each position
 * holds one permission. FromFlags pads short strings with '0' to 70 characters and reads fixed
 * indexes, so positions it does not read are ignored. Super always comes out false and ViewTRAP
 * always true, whatever the string holds.
 */
namespace FenteTia.Models
{
    public class UserAccess
    {
        public bool CloseTRAP { get; set; }
        public bool OpenTRAP { get; set; }
        public bool DeleteItem { get; set; }
        public bool KLEISIMO_SE_ALOYNOY_TRAP { get; set; }
        public bool KLEISIMO_TRAPEZIOU_XORIS_EKSOFLISH { get; set; }
        public bool ANAFORES { get; set; }
        public bool EKDOSH_APOD { get; set; }
        public bool PROX_EKTYP { get; set; }
        public bool ALLAGH_AXIAS { get; set; }
        public bool ALLAGH_POSOT { get; set; }
        public bool EKPTOSH_EIDOUS { get; set; }
        public bool EKPTOSH_TRAPEZI_ME_APODIKSI { get;set;}
        public bool METAFORA_EIDON_SE_TRAPEZI { get; set; }
        public bool ViewTRAP { get; set; }
        public bool Super { get; set; }
        public bool DeleteItem_ME_APODIKSI { get; set; }
        public bool CloseDay { get; set; }
        public bool CloseDayWithOPEN_TRAPS { get; set; }
        public bool EKSOFLHSH_SE_ALOYNOY_TRAP { get; set; }
        public bool PARAGGELIA_SE_ALOYNOY_TRAP { get; set; }
        public bool EKDOSH_APOD_SE_ALLOU { get; set; }
        public bool METAFORA_EIDON_SE_TRAPEZI_ALLOU { get; set; }
        public bool EKPTOSH_EIDON_SE_TRAPEZI_ALLOU { get; set; }
        public bool METAFORA_CONFIRM { get; set; }
        public bool EPEKSERGASIA_SERVITORWN { get; set; }
        public bool DeleteDianomi { get; set; }
        public bool AllagiDianomea { get; set; }
        public bool Kerasma { get; set; }
        public bool CheckinSupervisor { get; set; }
        public bool CUSTOM_EKPTOSEIS { get; set; }

        /// <summary>
        /// Only the character '1' grants a permission; any other character, including the '0' used
        /// for padding, denies it.
        /// </summary>
        const char trueString = '1';

        /// <summary>
        /// A string of 70 or more characters is used as it is; characters past index 69 are never
        /// read.
        /// </summary>
        public static UserAccess FromFlags(string flags)
        {
            // Padding to 70 covers the highest index read, 69; e.g. a 50-character string gains
            // twenty '0's, so every permission at indexes 50 to 69 comes out denied.
            if (flags?.Length < 70)
            {
                flags = flags.PadRight(70, '0');
            }
            // Each property reads one fixed index, from 6 up to 69, and the indexes do not follow
            // property order. Changing an index changes which stored position grants that
            // permission, so it must match whatever writes the string.
            return new UserAccess
            {
                ALLAGH_AXIAS = flags[47] == trueString,
                ALLAGH_POSOT = flags[48] == trueString,
                AllagiDianomea = flags[66] == trueString,
                ANAFORES = flags[44] == trueString,
                CheckinSupervisor = flags[68] == trueString,
                CloseDay = flags[58] == trueString,
                CloseDayWithOPEN_TRAPS = flags[59] == trueString,
                CloseTRAP = flags[40] == trueString,
                CUSTOM_EKPTOSEIS = flags[69] == trueString,
                DeleteDianomi = flags[65] == trueString,
                DeleteItem = flags[42] == trueString,
                DeleteItem_ME_APODIKSI = flags[56] == trueString,
                EKDOSH_APOD = flags[45] == trueString,
                EKDOSH_APOD_SE_ALLOU = flags[60] == trueString,
                EKPTOSH_EIDON_SE_TRAPEZI_ALLOU = flags[64] == trueString,
                EKPTOSH_EIDOUS = flags[52] == trueString,
                EKPTOSH_TRAPEZI_ME_APODIKSI = flags[54] == trueString,
                EKSOFLHSH_SE_ALOYNOY_TRAP = flags[51] == trueString,
                EPEKSERGASIA_SERVITORWN = flags[6] == trueString,
                Kerasma = flags[17] == trueString,
                KLEISIMO_SE_ALOYNOY_TRAP = flags[49] == trueString,
                KLEISIMO_TRAPEZIOU_XORIS_EKSOFLISH = flags[50] == trueString,
                METAFORA_CONFIRM = flags[63] == trueString,
                METAFORA_EIDON_SE_TRAPEZI = flags[55] == trueString,
                METAFORA_EIDON_SE_TRAPEZI_ALLOU = flags[61] == trueString,
                OpenTRAP = flags[41] == trueString,
                PARAGGELIA_SE_ALOYNOY_TRAP = flags[43] == trueString,
                PROX_EKTYP = flags[46] == trueString,
                Super = false,
                ViewTRAP = true
            };
        }
    }

}
