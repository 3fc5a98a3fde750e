/*
 * String keys for cache entries, shared so that writers and readers of the same cached data use
 * identical names.
 */
namespace FenteTia.Constants
{
    public static class CacheConstants
    {
        public const string PARASTATIKA = "parastatika";
        public const string PELAT_LINIKIS = "pelatis_lianikis";
        public const string CREDIT_CARDS = "credidcards";
        public const string PRICELIST = "pricelist";
        public const string STOCK_REMAINING = "stock_remaining";
    }
}
