/*
 * Reads typed settings from XML template elements through one fallback chain: the element's own
 * non-blank attribute first, then a list of inherited attributes searched from its end, then a
 * caller-supplied default. The instance methods add screen-size variants by appending a suffix
 * chosen from ScreenSize, trying the exact size, then a small/medium/large group, then the plain
 * name; ScreenSize therefore has to be set before they are called. The typed getters (float, bool,
 * thickness, alignment, color) parse the resolved string and fall back to their default when
 * parsing fails. ResolveTextBinding replaces {name} placeholders with values from a bindings
 * dictionary, optionally scoped by an inherited BindingContext attribute, and the responsive bool
 * resolver builds on it for bound and negated flags.
 */
using System.Xml.Linq;
using System.Globalization;
using System.Text;

namespace PrisaRix.Templates;

public class AttributeHelper
{
    /// <summary>
    /// Screen size used to pick the attribute suffix in every responsive lookup; it defaults to MD,
    /// and GetScreenSizeByWidth can compute it from a width.
    /// </summary>
    public ScreenSizes ScreenSize { get; set; } = ScreenSizes.MD;
    

    public static XAttribute GetAttributeOrDefault(string attrName, XElement element, IList<XAttribute> inheritedAttributes, string defaultValue)
    {
        var attr = element.Attribute(attrName);
        // Whitespace-only values count as absent, so Text=" " falls through to the inherited list
        // or the default.
        if (attr != null && !string.IsNullOrWhiteSpace(attr.Value))
        {
            return attr;
        }
        else
        {
            if (inheritedAttributes != null)
            {
                // Searching from the end makes the last matching entry win, so an entry appended
                // later overrides an earlier one with the same name.
                for (int i = inheritedAttributes.Count-1; i >= 0; i--)
                {
                    if (inheritedAttributes[i].Name == attrName)
                    {
                        return inheritedAttributes[i];
                    }
                }
            }

            // The result is a new attribute not attached to any element; XAttribute rejects a null
            // value, so callers that need null back use GetAttributeOrDefaultNull.
            return new XAttribute(attrName, defaultValue);
        }
    }
    public static XAttribute GetAttributeOrDefaultNull(string attrName, XElement element, IList<XAttribute> inheritedAttributes, string defaultValue)
    {
        var attr = element.Attribute(attrName);
        if (attr != null && !string.IsNullOrWhiteSpace(attr.Value))
        {
            return attr;
        }
        else
        {
            if (inheritedAttributes != null)
            {
                for (int i = inheritedAttributes.Count - 1; i >= 0; i--)
                {
                    if (inheritedAttributes[i].Name == attrName)
                    {
                        return inheritedAttributes[i];
                    }
                }
            }

            // Differs from GetAttributeOrDefault only here: a null default yields null, which lets
            // the responsive lookups tell "not found" apart from an empty value.
            if (defaultValue == null)
                return null;

            return new XAttribute(attrName, defaultValue);
        }
    }
    public static NRectangle GetPrerenderAreaAttribute(XElement element)
    {
        var attr = element.Attribute("RenderArea");
        if (attr != null)
        {
            // Only the element's own RenderArea is read; inherited attributes play no part here.
            return NRectangle.Parse( attr.Value );
        }

        return new NRectangle();
    }

    public XAttribute GetResponsiveAttributeOrDefault(string attrName, XElement element, IList<XAttribute> inheritedAttributes, string defaultValue)
    {
        // Example with ScreenSize LG and attrName "Margin": "Margin.lg" is tried, then "Margin.l",
        // then plain "Margin" with the default; each step also searches the inherited list.
        var attr = GetAttributeOrDefaultNull(attrName + GetResponsiveExtension(), element, inheritedAttributes, null);
        if (attr == null)
        {
            var attrTri = GetAttributeOrDefaultNull(attrName + GetResponsiveTriStateExtension(), element, inheritedAttributes, null);
            if (attrTri == null)
            {
                return GetAttributeOrDefault(attrName, element, inheritedAttributes, defaultValue);
            }
            else
            {
                return attrTri;
            }
        }
        else
        {
            return attr;
        }
    }
    public XAttribute GetResponsiveAttributeOrDefaultNull(string attrName, XElement element, IList<XAttribute> inheritedAttributes = null, string defaultValue = null)
    {
        var attr = GetAttributeOrDefaultNull(attrName + GetResponsiveExtension(), element, inheritedAttributes, null);
        if (attr == null)
        {
            var attrTri = GetAttributeOrDefaultNull(attrName + GetResponsiveTriStateExtension(), element, inheritedAttributes, null);
            if (attrTri == null)
            {
                // Unlike the non-null variant, a missing plain attribute with a null default
                // returns null instead of an attribute.
                return GetAttributeOrDefaultNull(attrName, element, inheritedAttributes, defaultValue);
            }
            else
            {
                return attrTri;
            }
        }
        else
        {
            return attr;
        }
    }
    public static string GetColorAttribute(string colorAttributeName, XElement element, IList<XAttribute> inheritedAttributes, string defaultValue)
    {
        var colorAttr = GetAttributeOrDefault(colorAttributeName, element, inheritedAttributes, defaultValue);
        if (colorAttr.Value != null)
        {
            // colorAttr comes from GetAttributeOrDefault, so it is the element's, an inherited one
            // or one built from defaultValue; its value is mapped from a color name to hex.
            return ColorHelper.ToHexColor(colorAttr.Value);
        }
        else
        {
            return ColorHelper.ToHexColor(defaultValue);
        }
    }

    public static float GetFloatAttribute(string attributeName, XElement element, IList<XAttribute> inheritedAttributes = null, float defaultValue = 0)
    {
        // A missing attribute yields "", which TryParse rejects, so defaultValue is returned;
        // InvariantCulture makes '.' the decimal separator on every machine culture.
        var toParse = GetAttributeOrDefault(attributeName, element, inheritedAttributes, "").Value;
        if (float.TryParse(toParse, CultureInfo.InvariantCulture, out float result))
        {
            return result;
        }
        else
        {
            return defaultValue;
        }
    }

    public static float? GetFloatAttributeNull(string attributeName, XElement element, IList<XAttribute> inheritedAttributes, float? defaultValue = null)
    {
        var toParse = GetAttributeOrDefault(attributeName, element, inheritedAttributes, "").Value;
        if (float.TryParse(toParse, CultureInfo.InvariantCulture, out float result))
        {
            return result;
        }
        else
        {
            return defaultValue;
        }
    }

    public static bool GetBoolAttribute(string attributeName, XElement element, IList<XAttribute> inheritedAttributes, bool defaultValue)
    {
        var toParse = GetAttributeOrDefault(attributeName, element, inheritedAttributes, "").Value;
        // bool.TryParse accepts "true" or "false" in any letter case; values such as "1" or "yes"
        // fall back to defaultValue.
        if (bool.TryParse(toParse, out var result))
        {
            return result;
        }
        else
        {
            return defaultValue;
        }
    }
    public bool GetResponsiveBoolAttribute(string attributeName, XElement element, IList<XAttribute> inheritedAttributes, bool defaultValue)
    {
        // Same parsing as GetBoolAttribute, but the value may come from a size-suffixed attribute
        // such as "Visible.sm" or "Visible.s".
        var toParse = GetResponsiveAttributeOrDefault(attributeName, element, inheritedAttributes, "").Value;

        if (bool.TryParse(toParse, out var result))
        {
            return result;
        }
        else
        {
            return defaultValue;
        }
    }

    public bool ResolveResponsiveBoolAttribute(string attributeName, XElement element, IDictionary<string, object> bindings , IList<XAttribute> inheritedAttributes, bool defaultValue)
    {
        try
        {
            // Three value forms are handled: "@expr" evaluated as an expression, "{x}" or "!{x}"
            // resolved from bindings, and a literal "true"/"false" optionally prefixed by "!".
            var attribute = GetResponsiveAttributeOrDefault(attributeName, element, inheritedAttributes, "");

            if (attribute.Value.StartsWith("@"))
            {
                // Placeholders are substituted first with invariant formatting, then the leading
                // '@' is dropped and the rest is handed to the expression evaluator.
                var toParse = ResolveTextBinding(null, attribute, bindings, inheritedAttributes , CultureInfo.InvariantCulture);
                var eval = new ExpressionEvaluation.ExpressionEval(toParse.Substring(1));

                return eval.EvaluateBool();
            }
            else
            {
                var result = attribute.Value;
                if (result.StartsWith("{") || result.StartsWith("!{"))
                {
                    // No inherited attributes are passed here, so an inherited BindingContext does
                    // not scope this lookup. Example: "!{IsHidden}" with IsHidden = true resolves
                    // to "!True", because the '!' before the brace is copied as literal text.
                    result = ResolveTextBinding(null, attribute, bindings, null, null);
                }
                var isNot = false;
                // Continuing the example, "!True" sets isNot and leaves "True", which parses to
                // true and is returned as false.
                if (result.StartsWith("!"))
                {
                    isNot = true;
                    result = result.Substring(1);
                }

                if (bool.TryParse(result, out var boolResult))
                {
                    if (isNot)
                        return !boolResult;

                    return boolResult;
                }
                else
                {
                    return defaultValue;
                }
            }

        }
        catch (Exception)
        {
            // Any failure in binding, index parsing or expression evaluation yields defaultValue
            // rather than propagating.
            return defaultValue;
        }
    }

    public Thickness GetResponsiveThicknessAttribute(string attributeName, XElement element, IList<XAttribute> inheritedAttributes, Thickness defaultValue)
    {
        // A null default makes a missing attribute come back as null, so the absent case is
        // handled without parsing.
        var attribute = GetResponsiveAttributeOrDefaultNull(attributeName, element, inheritedAttributes, null);        
        if(attribute == null)
        {
            return defaultValue;
        }

        try
        {
            // A value that Thickness.Parse rejects with an exception also falls back to
            // defaultValue.
            return Thickness.Parse(attribute.Value);
        }
        catch (Exception)
        {
            return defaultValue;
        }        
    }
    public static string GetStringAttribute(string attributeName, XElement element, IList<XAttribute> inheritedAttributes, string defaultValue)
    {
        return GetAttributeOrDefault(attributeName, element, inheritedAttributes, "").Value;
    }

    public string GetResponsiveStringAttribute(string attributeName, XElement element, IList<XAttribute> inheritedAttributes, string defaultValue)
    {
        // Unlike GetStringAttribute, this passes defaultValue through to the lookup.
        return GetResponsiveAttributeOrDefault(attributeName, element, inheritedAttributes, defaultValue).Value;
    }

    /// <summary>
    /// In some controls there are multiple aligment options (titles)
    /// this allows for custom attribute names which default to the 
    /// provided default values (provided by the control)
    /// </summary>
    /// <param name="attributeName"></param>
    /// <param name="element"></param>
    /// <param name="inheritedAttributes"></param>
    /// <param name="defaultValue"></param>
    /// <returns></returns>
    public static HorizontalTextAlignment GetHorizontalAligmantAttribute(string attributeName, XElement element, IList<XAttribute> inheritedAttributes, HorizontalTextAlignment defaultValue)
    {
        var attr = GetAttributeOrDefault(attributeName, element, inheritedAttributes, "");
        // Comparisons are exact and case-sensitive, so "right" or an empty value falls back to
        // defaultValue.
        if (attr.Value == "Right")
        {
            return HorizontalTextAlignment.Right;
        }
        else if (attr.Value == "Center")
        {
            return HorizontalTextAlignment.Center;
        }
        else if (attr.Value == "Left")
        {
            return HorizontalTextAlignment.Left;
        }

        return defaultValue;


    }

    /// <summary>
    /// In some controls there are multiple aligment options (bodys of text etc.)
    /// this allows for custom attribute names which default to the 
    /// provided default values (provided by the control)
    /// </summary>
    /// <param name="attributeName"></param>
    /// <param name="element"></param>
    /// <param name="inheritedAttributes"></param>
    /// <param name="defaultValue"></param>
    /// <returns></returns>
    public static VerticalTextAlignment GetVerticalAligmantAttribute(string attributeName, XElement element, IList<XAttribute> inheritedAttributes, VerticalTextAlignment defaultValue)
    {
        var attr = GetAttributeOrDefault(attributeName, element, inheritedAttributes, "");
        // Same exact, case-sensitive matching as the horizontal version.
        if (attr.Value == "Top")
        {
            return VerticalTextAlignment.Top;
        }
        else if (attr.Value == "Center")
        {
            return VerticalTextAlignment.Center;
        }
        else if (attr.Value == "Bottom")
        {
            return VerticalTextAlignment.Bottom;
        }

        return defaultValue;
    }

    public static XAttribute RectangleToAttribute(string attrName, NRectangle rect)
    {
        // Writes "Left,Top,Width,Height" with invariant formatting, e.g. a rectangle at 10,20
        // sized 300.5 by 40 becomes "10,20,300.5,40".
        return new XAttribute(
            attrName,
            $"{rect.Left.ToString(CultureInfo.InvariantCulture)},{rect.Top.ToString(CultureInfo.InvariantCulture)},{rect.Width.ToString(CultureInfo.InvariantCulture)},{rect.Height.ToString(CultureInfo.InvariantCulture)}");
    }

    /// <summary>
    /// Builds the output by copying the literal text between placeholders and appending each
    /// resolved value. Example: "Hello {Name}!" with Name = "Ann" gives "Hello Ann!"; a value that
    /// cannot be resolved appends nothing.
    /// </summary>
    public static string ResolveTextBinding(XAttribute? formatAttr, XAttribute? TextAttr , IDictionary<string, object> bindings, IList<XAttribute> inheritedAttributes, CultureInfo? overrideCulture = null )
    {
        if (TextAttr == null)
        {
            return string.Empty;
        }

        // collect the resulting labels
        var ret = new StringBuilder();

        if (TextAttr == null) return "";
        if (TextAttr.Value == null) return "";
        string textTemplate = TextAttr.Value;

        const char bindingStart = '{';
        const char bindingEnd = '}';

        bool isBound = false;
        // Index of the last '}' consumed; starting at -1 makes the first search begin at position
        // 0.
        int prevBindingEndIndex = -1;
        int bindingStartIndex = -1;

        // Each pass finds the next '{' after the previous '}', so placeholders are handled left to
        // right and never overlap.
        while ((bindingStartIndex = textTemplate.IndexOf(bindingStart, prevBindingEndIndex + 1)) > -1)
        {
            isBound = true;

            // current value, if present will be appended to 
            // the string here, and we continue with the next binding.
            object? currentBindingValue = null;

            // A '{' with no matching '}' makes bindingEndIndex -1. The loop then stops, and the
            // rest of the text, brace included, is copied as literal text.
            var bindingEndIndex = textTemplate.IndexOf(bindingEnd, bindingStartIndex + 1);
            if (bindingEndIndex < 0)
                break;
            var bindingExpression = textTemplate.Substring(bindingStartIndex + 1, bindingEndIndex - bindingStartIndex - 1);

            object? context = bindings;

            // The last inherited BindingContext wins and is read again for every placeholder; when
            // one is present, the bracket branch below is not used.
            var BindingContextAttr = inheritedAttributes?.Where(x => x.Name == "BindingContext").LastOrDefault();

            if (BindingContextAttr != null)
            {
                // Example: BindingContext "Items[2]" splits into "Items" and "2", so placeholders
                // resolve against bindings["Items"][2].
                if (BindingContextAttr.Value.EndsWith("]"))
                {
                    var parts = BindingContextAttr.Value.Split(new char[] { '[', ']' }, StringSplitOptions.RemoveEmptyEntries);
                    // When the named binding is not a list, the whole text resolves to "", not
                    // just this placeholder.
                    if (bindings[parts[0]] is not System.Collections.IList)
                        return "";

                    var containerArray = bindings[parts[0]] as System.Collections.IList;

                    var elementIndex = int.Parse(parts[1]);
                    context = containerArray[elementIndex];
                }
                else
                {
                    if (BindingContextAttr is IDictionary<string, object> nestedBind)
                    {
                        context = nestedBind;
                    }                        
                    else
                    {
                        if (bindings.TryGetValue(BindingContextAttr.Value, out var v))
                        {
                            // A null bound value becomes a plain object, so the property lookup
                            // below finds nothing and the placeholder stays empty.
                            context = bindings[BindingContextAttr.Value] ?? new object();
                        }
                        else
                        {
                            // A context name that is not a binding key is kept as a string, and
                            // the string case below then outputs that text for any placeholder.
                            context = BindingContextAttr.Value;
                        }                            
                    }                        
                }

            }
            else if (bindingExpression.Contains('[')) // for direct binding accessed lists
            {
                // Example: "List[0].Title" splits into "List[0]" and "Title"; the expression
                // becomes "Title" and the context becomes bindings["List"][0] when index 0 is
                // within the list.
                var externalBindingAccess = bindingExpression.Split(new char[] { '.'  }, StringSplitOptions.RemoveEmptyEntries);
                if (externalBindingAccess.Length > 1)
                {
                    bindingExpression = externalBindingAccess[1]; // list[0].Title -> [0].Title => Title [0] => Bindings["List"][0]
                }

                var parts = externalBindingAccess[0].Split(new char[] { '[', ']' }, StringSplitOptions.RemoveEmptyEntries);
                var containerArray = bindings[parts[0]] as System.Collections.IList;

                var elementIndex = int.Parse(parts[1]);
                if (containerArray != null && elementIndex < containerArray.Count)
                {
                    context = containerArray[elementIndex];
                }
                
            }

            // Copies the literal text between the previous '}' and this '{'.
            if (bindingStartIndex > 0)
            {
                ret.Append(textTemplate.Substring(prevBindingEndIndex + 1, bindingStartIndex - prevBindingEndIndex - 1));
            }


            // Value lookup depends on the context type: dictionary by key, key/value pair by "Key"
            // or "Value", string as itself, anything else by a public property named like the
            // expression.
            if(context is IDictionary<string, object> contextDictionary)
            {
                if(!contextDictionary.TryGetValue(bindingExpression, out currentBindingValue))
                {
                }
            }
            else if(context is KeyValuePair<string, object> contextKvp)
            {
                // CurrentItem -> {Key} / {Value}
                if(bindingExpression == "Key")
                {
                    currentBindingValue = contextKvp.Key;
                }
                if(bindingExpression == "Value")
                {
                    currentBindingValue = contextKvp.Value;
                }                
            }
            else if(context is string strContext)
            {
            
                currentBindingValue = context;
            }
            else
            {
                // Reflection lookup; an unknown property name gives null, which appends nothing.
                currentBindingValue = context?.GetType().GetProperty(bindingExpression)?.GetValue(context);
            }

            if(currentBindingValue?.GetType() == typeof(string))
            {
                ret.Append((string)currentBindingValue);
            }
            else if(currentBindingValue?.GetType() == typeof(bool))
            {
                // Booleans are written as "True" or "False", which bool.TryParse in the callers
                // reads back.
                ret.Append(currentBindingValue.ToString());
            }            
            else if (currentBindingValue is IFormattable formattable)
            {
                try
                {
                    // The format attribute applies to every numeric or date placeholder in the
                    // text, e.g. "N2" turns 3.14159 into "3.14" under invariant culture; a null
                    // culture uses the current one, and a format that throws is skipped silently.
                    if (formatAttr != null)
                        ret.Append(formattable.ToString(formatAttr.Value, overrideCulture));
                    else
                        ret.Append(formattable.ToString(null, overrideCulture));
                }
                catch (Exception) { }
                    
            }

            prevBindingEndIndex = bindingEndIndex;
        }

        // Text without any '{' is returned unchanged; otherwise the text after the last '}' is
        // appended.
        if (!isBound)
        {
            ret.Append(textTemplate);
        }
        else if (prevBindingEndIndex + 1 < textTemplate.Length)
        {
            ret.Append(textTemplate.Substring(prevBindingEndIndex + 1));
        }

        return ret.ToString();
    }

    internal static ScreenSizes GetScreenSizeByWidth(float width)
    {
        // Thresholds are checked from widest down, so the first match wins: 800 gives MD, 540
        // gives SM, 249.9 gives XXS.
        if(width >= 1140)
        {
            return ScreenSizes.XL;
        }
        else if(width >= 960)
        {
            return ScreenSizes.LG;
        }
        else if(width >= 720)
        {
            return ScreenSizes.MD;
        }
        else if(width >= 540)
        {
            return ScreenSizes.SM;
        }
        else if(width >= 250)
        {
            return ScreenSizes.XS;
        }
        else 
        {
            return ScreenSizes.XXS;
        }
    }

    internal string GetResponsiveExtension()
    {
        // MD and any unlisted value both map to ".md".
        switch (ScreenSize)
        {
            case ScreenSizes.XXS:
                return ".xxs";
            case ScreenSizes.XS:
                return ".xs";
            case ScreenSizes.SM:
                return ".sm";
            case ScreenSizes.MD:
            default:
                return ".md";
            case ScreenSizes.LG:
                return ".lg";
            case ScreenSizes.XL:
                return ".xl";
        }
    }

    internal string GetResponsiveTriStateExtension()
    {
        // Groups sizes three ways: XXS, XS and SM share ".s", MD and unlisted values use ".m", LG
        // and XL share ".l", so one "Name.s" attribute covers every small size.
        switch (ScreenSize)
        {
            case ScreenSizes.XXS:
                return ".s";
            case ScreenSizes.XS:
                return ".s";
            case ScreenSizes.SM:
                return ".s";
            default:
            case ScreenSizes.MD:
                return ".m";
            case ScreenSizes.LG:
                return ".l";
            case ScreenSizes.XL:
                return ".l";
        }
    }
}
