/*
 * One localized description of a category, tagged with IdLang.
 */
namespace FenteTia.Models
{
    public class CategoryLanguage
    {
        public int IdLang
        {
            get;
            set;
        }
        public string Descr
        {
            get;
            set;
        }
    }
}
