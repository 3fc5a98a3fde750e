namespace PrisaRix.Templates;

/// <summary>
/// Options for a single render pass; every flag defaults to false and the reference members to null
/// until set.
/// </summary>
public class XamlProcessorParams
{
	/// <summary> If False then the Ruler lines won't be drawed.</summary>\
	/// <remarks>Mainly used for debug purposes.</remarks>
	/// default: <c>False</c> 
	public bool DrawRuler { get; set; }

    /// <summary> If True, then any component that is out of its parent limits will be drawed.</summary>\
    /// <remarks>Mainly used for debug purposes.</remarks>
	/// default: <c>False</c>
	public bool OverDraw { get; set; }

	/// <summary> The rectangle that the system reports as the one that should be drawed.> </summary>\
	/// <remarks>Mainly used for previewing.</remarks>
	public NRectangle? RenderRegion { get; set; }

    /// <summary> If True then the Dictionary used on the template is a pre-rendered xml string. </summary>\
	/// default: <c>False</c>
	public bool IsPrerenderedXML { get; set; }

    /// <summary> The instance of the class used to resolve external resources. </summary>\
    /// <remarks>If not defined then the system won't be able to load images using a relative path.</remarks>
	public IResourceResolver ResourceResolver { get; set; }

    /// <summary> If True then the system will pre-calculate the required space instead of rendering it (mainly used to preview the space required). </summary>\
	/// default: <c>False</c>
    /// <remarks>useful to determine the size of the receipt.</remarks>
	public bool PreRender { get; set; }
    
    /// <summary>
    /// Public field rather than property, so it is not bound the way the properties are; its unit
    /// follows the drawing surface coordinates.
    /// </summary>
    public float PagingMargin;
}
