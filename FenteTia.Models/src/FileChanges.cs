/*
 * Carries a list of changed ProductModel items; null unless set.
 */
using System.Collections.Generic;

namespace FenteTia.Models
{
    public class FileChanges
    {
        public List<ProductModel> Products
        {
            get;
            set;
        }
    }
}
