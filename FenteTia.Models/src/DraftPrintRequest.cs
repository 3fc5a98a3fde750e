/*
 * Asks for a draft print of order IdLogar with the given ParagItems; ParagItems stays null unless
 * it is set.
 */
namespace FenteTia.Models
{
    using System.Collections.Generic;

    public class DraftPrintRequest
    {
        public int IdLogar { get; set; }

        public List<ParagItemModel> ParagItems { get; set; }

        public bool Askforparees { get; set; }

        public byte YpoLogariasmos { get; set; }
        public bool SelfPrint { get; set; }
    }
}
