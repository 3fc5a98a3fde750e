/*
 * Folder name constants for product, category and display banner images.
 */
namespace FenteTia.Models
{
    public static class VirtualFolders
    {
        public const string PRODUCTIMAGES = "productimages";
        public const string CATEGORYIMAGES = "categoryimages";
        public const string DISPLAYBANNERIMAGES = "displaybannerimages";
    }
}
