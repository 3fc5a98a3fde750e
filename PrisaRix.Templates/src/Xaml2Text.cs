/*
 * Lays out the children of a stack element for the text renderer, placing each child after the
 * previous one and adding up the sizes they return. It overrides DrawStack and calls DrawXElement
 * for each child, so nested elements recurse through the processor with a moving bound rectangle.
 * The returned width is capped at the parent width. The height is the summed or tallest child
 * height unless a Height attribute replaces it.
 */
using System;
using System.Xml.Linq;

namespace PrisaRix.Templates
{
    internal class Xaml2Text : XamlProcessor
    {

        protected override NSize DrawStack(XElement element, IGraphics g,NRectangle parentRect)
        {
            var orientationAttr = element.Attribute("Orientation");
            if (orientationAttr == null)
            {
                // With no Orientation attribute the layout is vertical. Only "Vertical" or "V"
                // select vertical; any other value lays the children out horizontally.
                orientationAttr = new XAttribute("Orientation", "Vertical");
            }
            var vertical = orientationAttr.Value == "Vertical" || orientationAttr.Value == "V";
            var defaultHeight = 0.0f;
            // Outside the pre-render pass, a positive Height attribute replaces the measured
            // height in the returned size.
            if (processorParams.PreRender == false)//do not use defaultHeight for PreRender
            {
                defaultHeight = AttributeHelper.GetFloatAttribute("Height", element);
            }
            NSize size;
            float maxNetWidth = 0;
            float maxNetHeight = 0;

             // The first child gets the whole parent rectangle; the bounds for later children are
             // built from this one.
             NRectangle rectBound = new NRectangle(parentRect.Left,parentRect.Top,parentRect.Width,parentRect.Height);

            foreach (var item in element.Elements())
            {
                size = this.DrawXElement(item, g, rectBound);
                if (vertical)
                {
                    maxNetWidth = Math.Min(parentRect.Width, Math.Max(size.Width, maxNetWidth));// total block will have the max width  among all
                    maxNetHeight += size.Height; //height is increased by the sum
                    // The next child starts below this one with height 0, while left and width
                    // stay as the parent's.
                    rectBound = new NRectangle(rectBound.Left,rectBound.Top + size.Height, rectBound.Width,0);
                    if (processorParams.PreRender == false && processorParams.RenderRegion == null)
                    {
                        if (parentRect.Height > 0)
                        {
                            // Stops at the first child whose bottom passes the parent's bottom and
                            // marks that spot with a red line, 3 thick, from x 0 to 400. With
                            // parent Top 0 and Height 40 and child heights 20 and 30, the next top
                            // is 50, which exceeds 40, so the line is drawn and the loop ends.
                            if (rectBound.Top > parentRect.Bottom)
                            {
                                //draw debug line
                                g.DrawLine(0, rectBound.Top, 400, rectBound.Top, ColorHelper.ToHexColor("red"), 3);
                                break;//stop if reach the max height if specified
                            }
                        }
                    }
                    if (parentRect.Height > 0)
                    {
                        // The overflowing child's height is already added, so children of height
                        // 20 and 30 in a 40-high parent make the stack report 50. This check also
                        // applies in pre-render or when a RenderRegion is set.
                        if (maxNetHeight > parentRect.Height)
                        {
                            break;//stop if reach the max height if specified
                        }
                    }
                    
                }
                else
                {
                    // Child widths add up and are capped at the parent width, so a parent width of
                    // 0 gives a width of 0.
                    maxNetWidth = Math.Min(parentRect.Width, maxNetWidth + size.Width); //wideness is increased by the sum
                    maxNetHeight = parentRect.Height > 0 ? Math.Min(parentRect.Height, Math.Max(maxNetHeight, size.Height)) : Math.Max(maxNetHeight, size.Height);  //total block will have the max height among all
                    // Each next child starts to the right of the previous one and gets the width
                    // that is left; the loop does not stop when that width runs out.
                    rectBound = new NRectangle(rectBound.Left + size.Width, rectBound.Top, rectBound.Width - size.Width, rectBound.Height);
                }
            }
            if (defaultHeight > 0)
            {
                return new NSize { Width = maxNetWidth, Height = defaultHeight };
            }
            else
            {
                return new NSize { Width = maxNetWidth, Height = maxNetHeight };
            }
        }
    }
}
