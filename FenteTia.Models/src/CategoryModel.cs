/*
 * Describes a menu category with its extras, display settings and per-language descriptions;
 * SubCategories nests further CategoryModel objects, so categories can form a tree.
 */
#nullable disable
using System.Collections.Generic;

namespace FenteTia.Models
{
    public class CategoryModel
    {
        public int Id
        {
            get;
            set;
        }
        public string perig
        {
            get;
            set;
        }
        public bool special
        {
            get;
            set;
        }
        public string logist_om
        {
            get;
            set;
        }
        public ExtraModel[] Extras
        {
            get;
            set;
        }
        public short order
        {
            get;
            set;
        }
        public byte Piato
        {
            get;
            set;
        }
        public string ColorHex
        {
            get;
            set;
        }
        public bool ShowonClient
        {
            get;
            set;
        }
        /// <summary>
        /// Nullable, unlike Id; nothing in this class checks that it refers to an existing
        /// category.
        /// </summary>
        public int? ParentId
        {
            get;
            set;
        }
        /// <summary>
        /// A count kept apart from SubCategories; nothing here makes it match the list's length.
        /// </summary>
        public int Children
        {
            get;
            set;
        }
        public string ImageURL
        {
            get;
            set;
        }
        public List<CategoryLanguage> Descriptions
        {
            get;
            set;
        }
        public List<CategoryModel> SubCategories
        {
            get;
            set;
        }
        /// <summary>
        /// Reads only Children, so a category with Children 2 and a null or empty SubCategories
        /// still reports true.
        /// </summary>
        public bool HasChildren => Children > 0;
    }
}
