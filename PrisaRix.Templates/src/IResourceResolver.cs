using System.Threading.Tasks;

namespace PrisaRix.Templates;
/// <summary>
/// Needed only for relative image paths; absolute sources do not go through it.
/// </summary>
public interface IResourceResolver
{
	/// <summary>
	/// Returns a stream for the specific resource, this method is used to resolve images on the template.
	/// </summary>
	/// <param name="relPath">The relative path to an external resource.</param>
	/// <returns>The stream that the library can use to read and render the image.</returns>
	Task<System.IO.Stream> ResolveImageAsync(string relPath);
}
