/*
 * Obsolete wrapper that pairs a deleted flag and idTRANS_TR with a ParagItemModel; its attribute
 * directs users to ParagItemModel itself.
 */
#nullable disable
using System;

namespace FenteTia.Models
{
    [Obsolete("Use ParagItemModel")]
    public class ChangeParagItemModel
    {
        public bool deleted
        {
            get;
            set;
        }
        public int idTRANS_TR
        {
            get;
            set;
        }
        public ParagItemModel newITEM
        {
            get;
            set;
        }
    }

}
