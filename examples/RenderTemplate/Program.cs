// Renders a PrisaRix template with a JSON bindings file to a PNG (the bitmap a receipt printer gets) or a PDF.
// usage: RenderTemplate <template.xml> <bindings.json> <out.png|out.pdf> [paper width in dots, default 576]
using System.Text.Json;
using PrisaRix.Templates;
using SkiaSharp;

if (args.Length < 3)
{
    Console.Error.WriteLine("usage: RenderTemplate <template.xml> <bindings.json> <out.png|out.pdf> [width]");
    return 2;
}
var template = File.ReadAllText(args[0]);
var bindings = ToBindings(JsonDocument.Parse(File.ReadAllText(args[1])).RootElement);
using var output = File.Create(args[2]);

if (args[2].EndsWith(".pdf", StringComparison.OrdinalIgnoreCase))
{
    new PDFGenerator().Generate(template, bindings, null, output);
}
else
{
    var width = args.Length > 3 ? int.Parse(args[3]) : 576;
    var generator = new BitmapGenerator(new NSize(width, 0), "#FFFFFF");
    using var bitmap = generator.Generate(template, bindings);
    bitmap.Encode(output, SKEncodedImageFormat.Png, 100);
}
Console.WriteLine($"wrote {args[2]}");
return 0;

// JSON values as templates bind them: strings, decimals, "true"/"false", arrays as lists of dictionaries.
static Dictionary<string, object> ToBindings(JsonElement json)
{
    var result = new Dictionary<string, object>();
    foreach (var property in json.EnumerateObject())
    {
        result[property.Name] = property.Value.ValueKind switch
        {
            JsonValueKind.String => property.Value.GetString(),
            JsonValueKind.Number => property.Value.GetDecimal(),
            JsonValueKind.True => "true",
            JsonValueKind.False => "false",
            JsonValueKind.Array => property.Value.EnumerateArray().Select(ToBindings).ToList(),
            _ => null,
        };
    }
    return result;
}
