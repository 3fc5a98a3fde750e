/*
 * Scans template text with regular expressions for quoted whole-value placeholders and for image
 * sources, and resolves a single brace-wrapped attribute against a bindings dictionary.
 */
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace PrisaRix.Templates;

public static class BindingHelper
{
    public static string[] GetBindingsFromXAML(string xamlTemplate)
    {
        var bindings = new HashSet<string>();
        try
        {

            // Matches only values made entirely of one placeholder, such as "{Title}"; each stored
            // entry is the whole match, quotes and braces included, and the set drops duplicates.
            MatchCollection matches = Regex.Matches(xamlTemplate, "\"{(\\w+})\"");

            foreach (Match match in matches)
            {
                var match0 = match.Captures[0].Value;
                if (!bindings.Contains(match0))
                {
                    bindings.Add(match0);
                }
            }
        }
        catch (Exception)
        {
            //ignored
        }
        return bindings.ToArray();
    }

    public static List<string> GetImagePaths(string xamlTemplate)
    {
        List<string> matchedStrings = new List<string>();

        string pattern = @"<Image[^>]*?Source\s*=\s*[""']?([^'"" >]+?)[ '""][^>]*?>";
        // Captures the Source value of each Image tag, case-insensitively and across line breaks;
        // duplicates are kept, e.g. <Image Source="a.png" /> yields "a.png".
        MatchCollection matches = Regex.Matches(xamlTemplate, pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
        foreach (Match match in matches)
        {
            string matchedString = match.Groups[1].Value;
            matchedStrings.Add(matchedString);
        }

        return matchedStrings;
    }

    internal static object GetBindingFromAttribute(XAttribute attribute, IDictionary<string, object> bindings)
    {
        if (attribute.Value.StartsWith("{"))
        {
            // Trim strips every leading and trailing brace, so "{Key}" looks up "Key"; a missing
            // key yields an empty string rather than null.
            if(bindings.TryGetValue(attribute.Value.Trim(new char[] { '{', '}' }), out var result))
            {
                return result;
            }
            else
            {
                return string.Empty;
            }
        }
        else
        {
            // Values not starting with '{' are returned as literal text.
            return attribute.Value;
        }
    }

}
