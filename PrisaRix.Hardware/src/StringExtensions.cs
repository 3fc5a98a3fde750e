/*
 * Shortens a string to at most maxLength characters, e.g. "printer" with 3 gives "pri"; shorter
 * strings come back unchanged.
 */
namespace PrisaRix.Hardware
{
    public static class StringExtensions
    {
        public static string MaxLength(this string text, int maxLength)
        {
            if (text.Length > maxLength)
            {
                return text.Substring(0, maxLength);
            }
            return text;
        }
    }
}
