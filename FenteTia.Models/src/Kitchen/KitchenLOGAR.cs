/*
 * One order as the kitchen sees it: service type, table, persons count, order time and number,
 * comments and its item lines.
 */
using System;
using System.Collections.Generic;

namespace FenteTia.Models.Kitchen
{
    public class KitchenLOGAR
    {
        public int Id { get; set; }
        public short ATOMA { get; set; }
        public ServiceTypes ServiceType { get; set; }

        // Table number name
        public string TRAPEZI { get; set; }

        // Table number ID
        public int Id_TRAPEZI { get; set; }
        /// <summary>
        /// Items may be null until set, since nothing here creates the list.
        /// </summary>
        public List<KitchenTRANS> Items { get; set; }
        public DateTime DatePARAGELIAS { get; set; }
        public int OrderNo { get; set; }
        public string  Comments { get; set; }
    }
}
