/*
 * Describes one incoming delivery phone call: its line, caller, linked customers, call time and
 * whether it has been answered.
 */
using System;

namespace FenteTia.Models.Delivery
{
    public enum DeliveryPhoneAnswerType
    {
        Occupied, Free, Completed, PhoneAnswer, NewCall, ReRing
    }
    public class DeliveryCall
    {
        public int Id { get; set; }
        public string Phone { get; set; }
        public string LastName { get; set; }
        public int idPELAT { get; set; }
        public bool Answerd { get; set; }
        public byte LineId { get; set; }
        public int IdLOGAR { get; set; }
        /// <summary>
        /// Free is computed as the inverse of Answerd and has no storage, so setting Answerd
        /// changes it too.
        /// </summary>
        public bool Free => !Answerd;

        public DateTime CallTime { get; set; }

        public int[] OtherPelatIDs { get; set; }
        public int PhoneSysID { get; set; }
        public bool PhoneAnswerd { get; set; }
        public int PhoneSysColor { get; set; }
    }

}
